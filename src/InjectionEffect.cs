/*
 * Delays damage until a reload. InjectionEffect sits on a Projectile object and attaches an
 * InjectedComponent to each hit target that has a HealthHaver. The component records the
 * projectile's source gun and owning player, shows a sticky VFX on the target, and waits for that
 * gun's reload press or for the player's gun change. Either event removes both handlers and deals
 * one hit of baseDamage scaled by the player's Damage stat, with knockback. If that hit kills, it
 * can also leave a poison pool. The VFX and the component itself are then destroyed.
 */
using System;
using UnityEngine;
using Alexandria.Misc;

namespace ScienceGunMad
{
    public class InjectionEffect : AppliedEffectBase
    {
        public float baseDamage = 2.5f;
        public bool doPoisonPool;

        /// <summary>
        /// Does nothing; all setup happens per target in AddSelfToTarget.
        /// </summary>
        public override void Initialize(AppliedEffectBase source)
        {
            return;
        }

        public override void AddSelfToTarget(GameObject target)
        {
            if (target.GetComponent<HealthHaver>() == null) return; //only apply to objects with a healthhaver

            // AddComponent always adds a new component, so repeated hits stack separate
            // injections, and each one fires on the same reload.
            InjectedComponent newComponent = target.AddComponent<InjectedComponent>();
            newComponent.baseDamage = this.baseDamage;
            newComponent.doPoisonPool = this.doPoisonPool;
            newComponent.Init(target.GetComponent<HealthHaver>().gameActor, this);
        }
    }
    public class InjectedComponent : MonoBehaviour
    {
        public float baseDamage = 2.5f;
        public HealthHaver hh;
        /// <summary>
        /// Set only when the VFX has a BuffVFXAnimator and the projectile had a non-zero
        /// LastVelocity; DoEffect deals nothing while this is still zero.
        /// </summary>
        private Vector2 m_cachedSourceVector = Vector2.zero;
        public Gun m_attachedGun;
        public PlayerController m_player;
        private GameObject instantiatedVFX;
        public bool doPoisonPool;

        public void Init(GameActor target, InjectionEffect source)
        {
            if (!source)
                return;

            hh = base.GetComponent<HealthHaver>();
            // The projectile is taken from the object the effect sits on. The gun and player come
            // from PossibleSourceGun when it is set, otherwise from the owner's current gun.
            Projectile projectile = source.GetComponent<Projectile>();
            if (hh != null)
            {
                if (projectile.PossibleSourceGun != null)
                {
                    m_attachedGun = projectile.PossibleSourceGun;
                    m_player = projectile.PossibleSourceGun.CurrentOwner as PlayerController;
                    projectile.PossibleSourceGun.OnReloadPressed += ExplodeOnReload;
                    if (m_player)
                    {
                        m_player.GunChanged += this.GunChanged;
                    }
                }
                else if (projectile && projectile.Owner && projectile.Owner.CurrentGun)
                {
                    m_attachedGun = projectile.Owner.CurrentGun;
                    m_player = projectile.Owner as PlayerController;
                    projectile.Owner.CurrentGun.OnReloadPressed += ExplodeOnReload;
                    if (m_player)
                    {
                        m_player.GunChanged += this.GunChanged;
                    }
                }
            }


            instantiatedVFX = SpawnManager.SpawnVFX(Module.hippocraticOathSticky, base.transform.position, Quaternion.identity);
            tk2dSprite vfxSprite = instantiatedVFX.GetComponent<tk2dSprite>();
            tk2dSprite targetSprite = base.GetComponent<tk2dSprite>();
            if (vfxSprite != null && targetSprite != null)
            {
                targetSprite.AttachRenderer(vfxSprite);
                vfxSprite.HeightOffGround = 0.1f;
                vfxSprite.IsPerpendicular = true;
                vfxSprite.usesOverrideMaterial = true;
            }
            BuffVFXAnimator buffVFXAnimator = instantiatedVFX.GetComponent<BuffVFXAnimator>();
            if (buffVFXAnimator != null)
            {
                if (projectile && projectile.LastVelocity != Vector2.zero)
                {
                    m_cachedSourceVector = projectile.LastVelocity;
                    buffVFXAnimator.InitializePierce(base.GetComponent<GameActor>(), projectile.LastVelocity);
                }
                else
                {
                    buffVFXAnimator.Initialize(base.GetComponent<GameActor>());
                }
            }
        }

        private void Disconnect()
        {
            if (m_player)
                m_player.GunChanged -= this.GunChanged;

            if (m_attachedGun)
                m_attachedGun.OnReloadPressed -= ExplodeOnReload;
        }
        private void GunChanged(Gun previousGun, Gun currentGun, bool newGun)
        {
            Disconnect();
            DoEffect();
        }
        private void ExplodeOnReload(PlayerController player, Gun gun, bool actual)
        {
            Disconnect();
            DoEffect();
        }

        private void DoEffect()
        {
            // Example: baseDamage 2.5 with a Damage stat of 1.2 deals 3, and knockback is 5 times
            // the KnockbackMultiplier stat. If no player was found, nothing is dealt, but cleanup
            // below still runs.
            if (hh && hh.IsAlive && m_player && m_cachedSourceVector != Vector2.zero)
            {
                SpawnManager.SpawnVFX(Module.lilGoopy, instantiatedVFX.transform.position, Quaternion.identity);
                hh.ApplyDamage(baseDamage * m_player.stats.GetStatValue(PlayerStats.StatType.Damage), m_cachedSourceVector.normalized, "SCIENCE", CoreDamageTypes.None, DamageCategory.BlackBullet);
                if (hh.knockbackDoer)
                {
                    hh.knockbackDoer.ApplyKnockback(m_cachedSourceVector.normalized, 5 * m_player.stats.GetStatValue(PlayerStats.StatType.KnockbackMultiplier));
                }
                // Checked after the damage is applied, so the poison circle of radius 2.5 appears
                // only when this hit killed the target.
                if (hh.IsDead && doPoisonPool && hh.specRigidbody)
                {
                    DeadlyDeadlyGoopManager.GetGoopManagerForGoopType(GoopUtility.PoisonDef).AddGoopCircle(hh.specRigidbody.UnitCenter, 2.5f);
                }
            }
            if (instantiatedVFX)
            {
                UnityEngine.Object.Destroy(instantiatedVFX);
            }
            UnityEngine.Object.Destroy(this);
        }

        /// <summary>
        /// Also reached through the Destroy in DoEffect, so Disconnect can run twice; removing a
        /// handler that is no longer subscribed has no effect on a C# event.
        /// </summary>
        private void OnDestroy()
        {
            Disconnect();
        }
    }
}
