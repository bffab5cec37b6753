/*
 * Registers an automatic gun whose bullets, on a nonfatal hit, have a 20% chance to take over a
 * non-boss enemy for 10 seconds. A take-over spawns an invisible, harmless projectile that orbits
 * the enemy at radius 3. Its CentrifugerHiddenOrbiter component slows the enemy, turns its
 * targeting from players to enemies, and aims it at the orbiter. Each frame, it also strips
 * cooldown and range limits from the enemy's attacks. Active take-overs are tracked in a static
 * list shared by all bullets, so a second proc on the same enemy only restarts its timer. When the
 * time runs out or the enemy is gone, EndEffect restores the stored attack settings and targeting,
 * stuns the enemy for 3 seconds, and with the Regungitation synergy sprays five bullets from it.
 */
using BepInEx;
using Alexandria.ItemAPI;
using Alexandria.Misc;
using Gungeon;
using System;
using System.Collections.Generic;
using UnityEngine;
using SaveAPI;

namespace ScienceGunMad
{

    public class Centrifuger : AdvancedGunBehavior
    {
		public static int ID;
        /// <summary>
        /// Prefab for the invisible orbiter, built at the end of Add; bullets instantiate copies of
        /// it, so Add must run before any bullet hits.
        /// </summary>
        public static Projectile hiddenOrbiter;
        public static void Add()
        {
            Gun gun = ETGMod.Databases.Items.NewGun("Centrifuger", "centrifuger");

            Game.Items.Rename("outdated_gun_mods:centrifuger", "sgm:centrifuger");
            gun.gameObject.AddComponent<Centrifuger>();

            gun.SetShortDescription("Spiiiiiiiiin!");
            gun.SetLongDescription("A telekinetic tool used as both a novel method for centrifuging samples and for the entertainment of bored researchers, the Centrifuger was" +
                                   " created by a partnership between a wizard that loved science and a scientist that loved magic." +
                                   "\n\nAlthough their invention would become a great success, it wouldn't be long before both lost their respective jobs.");
            
            gun.SetupSprite(null, "centrifuger_idle_001", 8);
            gun.SetAnimationFPS(gun.shootAnimation, 16);
            gun.SetAnimationFPS(gun.reloadAnimation, 12);
            
            // Copies the firing module of gun 86 as a base; its projectile slot is overwritten
            // below.
            gun.AddProjectileModuleFrom(PickupObjectDatabase.GetById(86) as Gun, true, false);
            gun.muzzleFlashEffects = (PickupObjectDatabase.GetById(145) as Gun).muzzleFlashEffects;
            
            gun.DefaultModule.ammoCost = 1;
            gun.DefaultModule.shootStyle = ProjectileModule.ShootStyle.Automatic;
            gun.DefaultModule.sequenceStyle = ProjectileModule.ProjectileSequenceStyle.Random;
            gun.reloadTime = 1.2f;
            // With a 0.1 s cooldown and 40 shots a clip, a full clip lasts about 4 s.
            gun.DefaultModule.cooldownTime = 0.1f;
            gun.DefaultModule.numberOfShotsInClip = 40;
            gun.barrelOffset.transform.localPosition = new Vector3(1.5f, 0.4375f, 0f);
            gun.SetBaseMaxAmmo(600);
            gun.gunClass = GunClass.EXPLOSIVE;

            // The bullet is a fresh copy of gun 56's first projectile with 3 damage, carrying the
            // proc logic in CentrifugerBullets.
            var projectile = ProjectileUtility.InstantiateAndFakeprefab((PickupObjectDatabase.GetById(56) as Gun).DefaultModule.projectiles[0]);
            projectile.baseData.damage = 3f;
            projectile.gameObject.AddComponent<CentrifugerBullets>();
            VFXToolbox.AnimateProjectile(projectile, new List<string>() 
            {
                "centrifugerproj_001",
                "centrifugerproj_002",
                "centrifugerproj_003",
                "centrifugerproj_004",
            }, 12, tk2dSpriteAnimationClip.WrapMode.Loop,
                VFXToolbox.ConstructListOfSameValues(new IntVector2(8, 8), 4),
                VFXToolbox.ConstructListOfSameValues(true, 4),
                VFXToolbox.ConstructListOfSameValues(tk2dBaseSprite.Anchor.MiddleCenter, 4),
                VFXToolbox.ConstructListOfSameValues(true, 4),
                VFXToolbox.ConstructListOfSameValues(false, 4),
                VFXToolbox.ConstructListOfSameValues<Vector3?>(null, 4),
                VFXToolbox.ConstructListOfSameValues<IntVector2?>(new IntVector2(7, 7), 4),
                VFXToolbox.ConstructListOfSameValues<IntVector2?>(null, 4),
                VFXToolbox.ConstructListOfSameValues<Projectile>(null, 4), 0);
            // Takes gun 61's projectile hit-effects object as is instead of building new VFX.
            projectile.hitEffects = (PickupObjectDatabase.GetById(61) as Gun).DefaultModule.projectiles[0].hitEffects;
            gun.DefaultModule.projectiles[0] = projectile;
            gun.DefaultModule.ammoType = GameUIAmmoType.AmmoType.CUSTOM;
            gun.DefaultModule.customAmmoType = CustomClipAmmoTypeToolbox.AddCustomAmmoType("Centrifuger Bullets",
                "ScienceGunMad/Resources/GunClips/centrifuger_clipfull",
                "ScienceGunMad/Resources/GunClips/centrifuger_clipempty");
            gun.TrimGunSprites();
            gun.quality = PickupObject.ItemQuality.A;
            ETGMod.Databases.Items.Add(gun, false, "ANY");
            ID = gun.PickupObjectId;
			// The gun stays locked until the custom flag GENEKILLED_ADVDRAGUN is set.
			SaveTools.SetupUnlockOnCustomFlag(gun, CustomDungeonFlags.GENEKILLED_ADVDRAGUN);

            hiddenOrbiter = ProjectileUtility.InstantiateAndFakeprefab((PickupObjectDatabase.GetById(56) as Gun).DefaultModule.projectiles[0]);
            // The orbiter ignores walls and other bodies, deals no damage and has unbounded range.
            // It therefore lasts until EndEffect destroys it, and it only serves as a moving point
            // for the enemy to aim at.
            hiddenOrbiter.specRigidbody.CollideWithTileMap = false;
            hiddenOrbiter.gameObject.AddComponent<NoCollideBehaviour>();
            hiddenOrbiter.gameObject.AddComponent<CentrifugerHiddenOrbiter>();
            hiddenOrbiter.baseData.damage = 0;
            hiddenOrbiter.baseData.speed = 30;
            hiddenOrbiter.baseData.range = float.MaxValue;
        }
    }
    
    /// <summary>
    /// Proc logic on each Centrifuger bullet; it decides whether a hit starts or refreshes a
    /// take-over.
    /// </summary>
    public class CentrifugerBullets : MonoBehaviour
    {
        /// <summary>
        /// Per-bullet chance that a qualifying hit starts a take-over; a roll of Random.value at or
        /// below it succeeds, so 0.2 is about one hit in five.
        /// </summary>
        public float procChance = 0.2f;
        /// <summary>
        /// Orbiters alive across all bullets, each tied to one enemy through its center field;
        /// entries are added on spawn and removed only in EndEffect.
        /// </summary>
        public static List<CentrifugerHiddenOrbiter> orbiters = new List<CentrifugerHiddenOrbiter>();
            
        Projectile self;

        private void Start()
        {
            self = GetComponent<Projectile>();
            self.OnHitEnemy += OnHitEnemy;
        }

        void OnHitEnemy(Projectile self, SpeculativeRigidbody body, bool fatal)
        {
            // Killing hits, bodies without a behaviour speculator and failed rolls are ignored
            // before any list lookup.
            if (!fatal && body && body.behaviorSpeculator != null && UnityEngine.Random.value <= procChance)
            {
                // Bosses are never taken over.
                if (body.healthHaver && body.healthHaver.IsBoss) { return; }
                
                // At most one orbiter per enemy: a repeat proc finds the existing one by its
                // target body.
                var existingOrbiter = orbiters.Find(x => x.center == body);
                if (existingOrbiter != null) 
                {
                    // Restarting the timer extends the take-over; e.g. a proc at 8 s gives the
                    // enemy a fresh 10 s instead of 2.
                    existingOrbiter.timeElapsed = 0;
                    return;
                }
                else
                {
                    // Spawns the prefab copy at the enemy's centre and hides its sprite; the owner
                    // is copied from the bullet that hit.
                    var Orbiter = GameObject.Instantiate(Centrifuger.hiddenOrbiter.gameObject, body.UnitCenter, Quaternion.identity).GetComponent<Projectile>();
                    Orbiter.sprite.renderer.enabled = false;
                    Orbiter.Owner = self.Owner;
                    
                    // A fixed 3-unit orbit around the hit enemy instead of the player, with an
                    // endless lifespan so only EndEffect stops it.
                    var orbit = new OrbitProjectileMotionModule();
                    orbit.lifespan = float.MaxValue;
                    orbit.MinRadius = 3f;
                    orbit.MaxRadius = 3f;
                    orbit.usesAlternateOrbitTarget = true;
                    orbit.OrbitGroup = -1000;
                    orbit.alternateOrbitTarget = body;
                    Orbiter.OverrideMotionModule = orbit;
                    var comp = Orbiter.GetComponent<CentrifugerHiddenOrbiter>();
                    // Initialise runs right after instantiation, before the component's Start, so
                    // the enemy's original attack stats are stored before the first Update
                    // overwrites them.
                    comp.Initialise(body);

                    // The spray on ending is decided once, at spawn, from the shooter's synergies.
                    if (self && self.ProjectilePlayerOwner() && self.ProjectilePlayerOwner().PlayerHasActiveSynergy("Regungitation"))
                    {
                        comp.gobOnDeath = true;
                    }
                    orbiters.Add(comp);
                    return;
                }
            }
        }
    }
    
    /// <summary>
    /// Drives one take-over: it holds the enemy's original attack settings, forces its attacks each
    /// frame, and undoes everything in EndEffect.
    /// </summary>
    public class CentrifugerHiddenOrbiter : MonoBehaviour
    {
        /// <summary>
        /// Snapshot of the attack fields that ProcessAttack overwrites, kept so RepairBehaviour can
        /// put them back.
        /// </summary>
        public class AttackBehaviorStats
        {
            public float Cooldown = 0;

            public bool RequiresLineOfSight = false;
            public float MinRange = -1;
            public float Range = -1;

            public bool LineOfSightShootGun = false;

            public bool EmptiesClip = false;
            public bool RespectReload = false;
        }

        /// <summary>
        /// Seconds since spawn or since the last repeat proc; the take-over ends once it passes 10.
        /// </summary>
        public float timeElapsed = 0;
        
        private Projectile self;
        public SpeculativeRigidbody center;
        public SpeculativeRigidbody ownBody;
        /// <summary>
        /// Original settings keyed by attack behaviour, filled once in Initialise and read back
        /// only by RepairBehaviour.
        /// </summary>
        private Dictionary<AttackBehaviorBase, AttackBehaviorStats> statdictionary = new Dictionary<AttackBehaviorBase, AttackBehaviorStats>();

        public GameObject vfx;
        /// <summary>
        /// Set once a continuous attack has been seen during the current cycle; ForceHandleAttack
        /// uses it to hold the cooldown after that attack ends.
        /// </summary>
        private bool m_attackedThisCycle;
        /// <summary>
        /// Counts down every frame; the speculator's held cooldown is only released once this
        /// reaches 0, which spaces the forced attacks out.
        /// </summary>
        private float customAttackCooldown = 0f;
        public bool gobOnDeath = false;

        void Start()
        {
            self = GetComponent<Projectile>();
            ownBody = GetComponent<SpeculativeRigidbody>();
            // Destruction from any cause runs EndEffect, so the enemy is restored even when the
            // orbiter dies without a timeout.
            self.OnDestruction += ImDestroyed;
        }
        
        void ImDestroyed(Projectile proj)
        {
            EndEffect(false);
        }

        public void Initialise(SpeculativeRigidbody target)
        {
            this.center = target;
            if (center)
            {
                // Hooks the enemy's pre-movement so that each frame ModifyVelocity slows it down;
                // EndEffect unhooks it.
                center.OnPreMovement += ModifyVelocity;

                if (center.gameActor)
                {
                    // Keeps the returned effect object so EndEffect can destroy it.
                    vfx = center.gameActor.PlayEffectOnActor(Module.centrifuged, new Vector3(0, 1), true, true);
                }
                
                if (center.aiActor)
                {
                    // The enemy stops targeting players and may target enemies; Update then points
                    // OverrideTarget at the orbiter.
                    center.aiActor.CanTargetPlayers = false;
                    center.aiActor.CanTargetEnemies = true;
                }

                if (center.behaviorSpeculator)
                {
                    foreach (var attack in center.behaviorSpeculator.AttackBehaviors)
                    {
                        StoreAttackStats(attack);
                    }
                }
            }
        }
        
        /// <summary>
        /// Walks an attack tree, recording basic attacks and recursing into groups; null entries,
        /// already-stored entries and other attack kinds are skipped, so RepairBehaviour leaves
        /// those untouched.
        /// </summary>
        private void StoreAttackStats(AttackBehaviorBase attack)
        {
            if (attack == null || statdictionary.ContainsKey(attack)) { return; }
            
            if (attack is BasicAttackBehavior)
            {
                AttackBehaviorStats stat = new AttackBehaviorStats();
                var BasicAttack = attack as BasicAttackBehavior;
                stat.Cooldown = BasicAttack.Cooldown;
                stat.RequiresLineOfSight = BasicAttack.RequiresLineOfSight;
                stat.MinRange = BasicAttack.MinRange;
                stat.Range = BasicAttack.Range;
                
                // Shooting attacks also get their own line-of-sight, empties-clip and
                // respect-reload flags saved.
                if (BasicAttack is ShootGunBehavior)
                {
                    var ShootAttack = BasicAttack as ShootGunBehavior;
                    stat.LineOfSightShootGun = ShootAttack.LineOfSight;
                    stat.EmptiesClip = ShootAttack.EmptiesClip;
                    stat.RespectReload = ShootAttack.RespectReload;
                }
                
                statdictionary.Add(attack, stat);
            }
            else if (attack is AttackBehaviorGroup)
            {
                // A group stores nothing itself; only its members' behaviours are recorded.
                var AttackGroup = attack as AttackBehaviorGroup;
                for (int i = 0; i < AttackGroup.AttackBehaviors.Count; i++)
                {
                    StoreAttackStats(AttackGroup.AttackBehaviors[i].Behavior);
                }
            }
        }

        void Update()
        {
            timeElapsed += BraveTime.DeltaTime;
            if (center)
            {
                // Attacks are forced on every frame while the enemy exists, including the frame on
                // which the timeout then ends the effect.
                ForceHandleAttack();
                
                if (timeElapsed > 10f)
                {
                    EndEffect(true);
                    return;
                }
                else
                {
                    // Re-asserts the orbiter as the target each frame, in case the enemy's own
                    // logic has changed it.
                    if (center.aiActor != null && center.aiActor.OverrideTarget != ownBody)
                    {
                        center.aiActor.OverrideTarget = ownBody;
                    }
                }
            }
            else
            {
                // The enemy's body is gone, so the effect ends and the orbiter destroys itself.
                EndEffect(true);
                return;
            }
        }

        /// <summary>
        /// Runs before each movement step and cuts velocity to a tenth, e.g. 5 units/s becomes 0.5.
        /// </summary>
        public void ModifyVelocity(SpeculativeRigidbody myRigidbody)
        {
            myRigidbody.Velocity *= 0.1f;
        }

        /// <summary>
        /// Mirror of StoreAttackStats: it writes the saved values back into basic attacks and
        /// recurses into groups; attacks without a saved entry keep whatever ProcessAttack set.
        /// </summary>
        public void RepairBehaviour(AttackBehaviorBase behav)
        {
            if (behav is BasicAttackBehavior)
            {
                if (statdictionary.ContainsKey(behav))
                {
                    var BasicAttack = behav as BasicAttackBehavior;
                    BasicAttack.Cooldown = statdictionary[behav].Cooldown;
                    BasicAttack.RequiresLineOfSight = statdictionary[behav].RequiresLineOfSight;
                    BasicAttack.MinRange = statdictionary[behav].MinRange;
                    BasicAttack.Range = statdictionary[behav].Range;
                    
                    if (BasicAttack is ShootGunBehavior)
                    {
                        var ShootAttack = BasicAttack as ShootGunBehavior;
                        ShootAttack.LineOfSight = statdictionary[behav].LineOfSightShootGun;
                        ShootAttack.EmptiesClip = statdictionary[behav].EmptiesClip;
                        ShootAttack.RespectReload = statdictionary[behav].RespectReload;
                    }
                }
            }
            else if (behav is AttackBehaviorGroup)
            {
                var AttackGroup = behav as AttackBehaviorGroup;
                for (int i = 0; i < AttackGroup.AttackBehaviors.Count; i++)
                {
                    RepairBehaviour(AttackGroup.AttackBehaviors[i].Behavior);
                }
            }
        }

        /// <summary>
        /// Tears down a take-over; doDestroy is true when Update ends the effect, and false when
        /// the call comes from the orbiter's own destruction.
        /// </summary>
        public void EndEffect(bool doDestroy)
        {
            if (vfx)
            {
                Destroy(vfx);
            }
            // Removing the entry lets a later proc on the same enemy spawn a fresh orbiter.
            if (CentrifugerBullets.orbiters.Contains(this))
            {
                CentrifugerBullets.orbiters.Remove(this);
            }

            if (center)
            {
                // The spray needs the synergy flag and a primary player to own the bullets.
                if (gobOnDeath && GameManager.Instance.PrimaryPlayer != null)
                {
                    // One random direction, from 0 to 359 degrees, is used both for the muzzle
                    // flash and as the aim for all five bullets.
                    var degrees = UnityEngine.Random.Range(0, 360);
                    (PickupObjectDatabase.GetById(207) as Gun).muzzleFlashEffects.SpawnAtPosition((Vector3)center.UnitCenter, degrees);
                    for (int i = 0; i < 5; i++)
                    {
                        // Five copies of gun 207's first projectile leave the enemy's centre with
                        // 45 degrees of spread around that direction.
                        var bullet = ProjectileUtility.InstantiateAndFireInDirection((PickupObjectDatabase.GetById(207) as Gun).DefaultModule.projectiles[0], 
                            center.UnitCenter, degrees, 45f ).GetComponent<Projectile>();
                        bullet.Owner = GameManager.Instance.PrimaryPlayer;
                        bullet.Speed *= UnityEngine.Random.Range(1.2f, 0.8f);
                        bullet.UpdateSpeed();
                        // The bullets ignore the enemy they spawned from.
                        bullet.specRigidbody.RegisterGhostCollisionException(center);
                    }
                }
                center.OnPreMovement -= ModifyVelocity;
                // Stats, the cooldown and targeting are only restored and the stun only applied
                // when the enemy has no health component or is still alive.
                if (center.behaviorSpeculator && (!center.healthHaver || center.healthHaver.IsAlive))
                {
                    foreach (var attack in center.behaviorSpeculator.AttackBehaviors)
                    {
                        RepairBehaviour(attack);
                    }
                    // Frees a cooldown that ForceHandleAttack may have left held at max.
                    center.behaviorSpeculator.AttackCooldown = 0f;
                    // A 3-second stun follows the take-over before the enemy acts again.
                    center.behaviorSpeculator.Stun(3f);
                    if (center.aiActor)
                    {
                        center.aiActor.CanTargetPlayers = true;
                        center.aiActor.CanTargetEnemies = false;
                    }
                }
                // The enemy is done with, so the second run (from ImDestroyed, once ForceDestruction
                // below fires OnDestruction) neither spits nor stuns again.
                center = null;
            }
            
            // Destroying the orbiter fires OnDestruction, which re-enters EndEffect with doDestroy
            // false.
            if (self & doDestroy) { self.ForceDestruction(); }
        }

        /// <summary>
        /// Lets the enemy finish one continuous attack, holds its cooldown at float.MaxValue, and
        /// releases it after customAttackCooldown runs out. For example, if an attack ends 0.1 s
        /// after a release, the next one can start about 0.15 s later. The per-attack overrides are
        /// then reapplied every frame.
        /// </summary>
        public void ForceHandleAttack()
        {
            if (center.behaviorSpeculator)
            {
                customAttackCooldown -= BraveTime.DeltaTime;
                if (center.behaviorSpeculator.AttackCooldown <= 0f)
                {
                    // A running continuous attack marks that the current cycle has used its
                    // attack.
                    if (!m_attackedThisCycle && center.behaviorSpeculator.ActiveContinuousAttackBehavior != null)
                    {
                        m_attackedThisCycle = true;
                    }
                    // Once that attack has finished, the held cooldown blocks new attacks until
                    // the timed release below.
                    if (m_attackedThisCycle && center.behaviorSpeculator.ActiveContinuousAttackBehavior == null)
                    {
                        center.behaviorSpeculator.AttackCooldown = float.MaxValue;
                    }
                }
                else if (customAttackCooldown <= 0f)
                {
                    // Reopens the speculator for a new cycle and restarts the 0.25 s spacing
                    // timer.
                    m_attackedThisCycle = false;
                    center.behaviorSpeculator.AttackCooldown = 0f;
                    customAttackCooldown = 0.25f;
                }
                
                if (center.behaviorSpeculator.AttackBehaviors != null)
                {
                    for (int i = 0; i < center.behaviorSpeculator.AttackBehaviors.Count; i++)
                    {
                        AttackBehaviorBase attackBehaviorBase = center.behaviorSpeculator.AttackBehaviors[i];
                        ProcessAttack(attackBehaviorBase);
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the cooldown, line-of-sight and range limits on basic attacks so that they
        /// can fire at any distance; groups are handled member by member.
        /// </summary>
        private void ProcessAttack(AttackBehaviorBase attack)
        {
            if (attack == null) { return; }
            
            if (attack is BasicAttackBehavior)
            {
                var BasicAttack = attack as BasicAttackBehavior;
                BasicAttack.Cooldown = 0;
                BasicAttack.RequiresLineOfSight = false;
                BasicAttack.MinRange = -1;
                BasicAttack.Range = -1;

                // Teleports get the opposite treatment: they require line of sight and a minimum
                // range of 1000 against a maximum of 0.1, so no distance falls inside their
                // window.
                if (attack is TeleportBehavior)
                {
                    BasicAttack.RequiresLineOfSight = true;
                    BasicAttack.MinRange = 1000;
                    BasicAttack.Range = 0.1f;
                }
                // Shooting attacks also lose their own line-of-sight requirement and no longer
                // empty the clip or wait for reloads.
                if (BasicAttack is ShootGunBehavior)
                {
                    var ShootAttack = BasicAttack as ShootGunBehavior;
                    ShootAttack.LineOfSight = false;

                    ShootAttack.EmptiesClip = false;
                    ShootAttack.RespectReload = false;
                }
            }
            else if (attack is AttackBehaviorGroup)
            {
                var AttackGroup = attack as AttackBehaviorGroup;
                for (var i = 0; i < AttackGroup.AttackBehaviors.Count; i++)
                {
                    ProcessAttack(AttackGroup.AttackBehaviors[i].Behavior);
                }
            }
        }
    }
}
