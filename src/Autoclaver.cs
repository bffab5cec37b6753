/*
 * Registers a shotgun-class automatic gun that fires slow, translucent smoke puffs, which pierce
 * and leave water goop where they hit. Each puff carries an AutoclaverCleaner. On every nonfatal
 * enemy hit, the cleaner deals 10 extra damage for each status effect on the enemy and then strips
 * all of its effects. While the gun is held with the Chemiclave synergy, Autoclaver's Update
 * irradiates one random enemy near the player every 2 seconds, which gives the cleaner effects to
 * consume. The static ID is only set once Add has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BepInEx;
using Gungeon;
using SaveAPI;
using Dungeonator;
using Alexandria.ItemAPI;
using Alexandria.Misc;

namespace ScienceGunMad
{

    /// <summary>
    /// Attached to the gun's object in Add; its Update runs only the synergy timer and then defers
    /// to the base behaviour.
    /// </summary>
    public class Autoclaver : AdvancedGunBehavior
    {
        /// <summary>
        /// Seconds left before the next irradiation check. It starts at 0, so the first check
        /// happens on the first frame the synergy conditions hold, and it only counts down while
        /// they keep holding.
        /// </summary>
        public float synergyPoisonTimer = 0;
		/// <summary>
		/// Pickup ID assigned by the item database; it stays 0 until Add has registered the gun.
		/// </summary>
		public static int ID;
        public static void Add()
        {
            Gun gun = ETGMod.Databases.Items.NewGun("Autoclaver", "autoclaver");

            // Moves the gun's console name from the "outdated_gun_mods" prefix to the "sgm"
            // prefix.
            Game.Items.Rename("outdated_gun_mods:autoclaver", "sgm:autoclaver");
            gun.gameObject.AddComponent<Autoclaver>();

            gun.SetShortDescription("Prevents Guntamination");
            gun.SetLongDescription("A portable autoclave intended to be used for the ranged sterilization of laboratory equipment. Very popular among germophobes." +
                                   "\n\nThe Geneticist was known for his liberal use of this device, back when he was still allowed to show his face in public; as well as his" +
                                   " mildly more conservative use of it, when one of his undergrads no longer had a face to show in public.");

            gun.SetupSprite(null, "autoclaver_idle_001", 8);
            gun.SetAnimationFPS(gun.shootAnimation, 16);
            
            // Copies the firing module of the gun with ID 520 as a base; its projectile slot is
            // overwritten further down once the smoke puff is built.
            gun.AddProjectileModuleFrom(PickupObjectDatabase.GetById(520) as Gun, true, false);
            gun.muzzleFlashEffects = (PickupObjectDatabase.GetById(12) as Gun).muzzleFlashEffects;
            
            gun.DefaultModule.ammoCost = 1;
            gun.DefaultModule.shootStyle = ProjectileModule.ShootStyle.Automatic;
            gun.DefaultModule.sequenceStyle = ProjectileModule.ProjectileSequenceStyle.Random;
            gun.reloadTime = 1.0f;
            // With a 0.05 s cooldown and 30 shots a clip, a full clip empties in about 1.5 s
            // before the 1 s reload.
            gun.DefaultModule.cooldownTime = 0.05f;
            gun.DefaultModule.numberOfShotsInClip = 30;
            gun.barrelOffset.transform.localPosition = new Vector3(1.25f, 0.75f, 0f);
            gun.SetBaseMaxAmmo(1000);
            gun.gunClass = GunClass.SHOTGUN;

            // Works on a new copy of the first projectile of gun 56, so the changes below apply
            // only to this gun's puff.
            Projectile proj = ProjectileUtility.InstantiateAndFakeprefab((PickupObjectDatabase.GetById(56) as Gun).DefaultModule.projectiles[0]);
            
            // Twelve looping frames at 12 fps; each of the per-frame lists after it is built with
            // 12 entries so that it lines up one-to-one with the frame names.
            VFXToolbox.AnimateProjectile(proj, new List<string>() 
            {
                "smokeproj_001",
                "smokeproj_002",
                "smokeproj_003",
                "smokeproj_004",
                "smokeproj_005",
                "smokeproj_006",
                "smokeproj_007",
                "smokeproj_008",
                "smokeproj_009",
                "smokeproj_010",
                "smokeproj_011",
                "smokeproj_012",
            }, 12, tk2dSpriteAnimationClip.WrapMode.Loop,
                VFXToolbox.ConstructListOfSameValues(new IntVector2(48, 48), 12),
                VFXToolbox.ConstructListOfSameValues(false, 12),
                VFXToolbox.ConstructListOfSameValues(tk2dBaseSprite.Anchor.MiddleCenter, 12),
                VFXToolbox.ConstructListOfSameValues(true, 12),
                VFXToolbox.ConstructListOfSameValues(false, 12),
                VFXToolbox.ConstructListOfSameValues<Vector3?>(null, 12),
                VFXToolbox.ConstructListOfSameValues<IntVector2?>(new IntVector2(26, 26), 12),
                VFXToolbox.ConstructListOfSameValues<IntVector2?>(null, 12),
                VFXToolbox.ConstructListOfSameValues<Projectile>(null, 12), 0);
            
            proj.sprite.renderer.material.shader = ShaderCache.Acquire("Brave/LitBlendUber");
            proj.sprite.renderer.material.SetFloat("_VertexColor", 1.0f);
            // The 0.65 alpha is read again below to tint both impact VFX, so the puffs and their
            // impacts share one translucency.
            proj.sprite.color = proj.sprite.color.WithAlpha(0.65f);
            proj.sprite.usesOverrideMaterial = true;
            // Scales the copied base speed, e.g. a base of 20 becomes 13.
            proj.baseData.speed *= 0.65f;
            proj.baseData.force = 0;
            // Low direct damage; most of the gun's damage comes from the cleaner's per-effect
            // bonus.
            proj.baseData.damage = 2;
            proj.gameObject.GetOrAddComponent<AutoclaverCleaner>();

            PierceProjModifier pierce = proj.gameObject.GetOrAddComponent<PierceProjModifier>();
            // Adds 100 to the pierce count and lets puffs pass through breakables, so a single
            // puff keeps going through a crowd and hits each enemy along its path.
            pierce.penetration += 100;
            pierce.penetratesBreakables = true;

            VFXPool smokeyDissipate = VFXToolbox.CreateVFXPool("SmokePoof", new List<string>() {
                "ScienceGunMad/Resources/VFX/smokeimpact_vfx_001",
                "ScienceGunMad/Resources/VFX/smokeimpact_vfx_002",
                "ScienceGunMad/Resources/VFX/smokeimpact_vfx_003",
                "ScienceGunMad/Resources/VFX/smokeimpact_vfx_004",
                "ScienceGunMad/Resources/VFX/smokeimpact_vfx_005",
            }, 10, new IntVector2(48, 48));
            var smokeDisOBJ = smokeyDissipate.effects[0].effects[0].effect.GetComponent<tk2dBaseSprite>();
            smokeDisOBJ.renderer.material.shader = ShaderCache.Acquire("Brave/LitBlendUber");
            smokeDisOBJ.renderer.material.SetFloat("_VertexColor", 1.0f);
            // Tints the wall-impact sprite from the projectile's colour at 0.65 alpha.
            smokeDisOBJ.color = proj.sprite.color.WithAlpha(0.65f);
            smokeDisOBJ.usesOverrideMaterial = true;
            // The larger 48x48 pool plays on wall hits, on any death and as the mid-air death
            // effect; enemy hits get the smaller pool below.
            proj.hitEffects.tileMapVertical = smokeyDissipate;
            proj.hitEffects.tileMapHorizontal = smokeyDissipate;
            proj.hitEffects.deathAny = smokeyDissipate;
            proj.hitEffects.overrideMidairDeathVFX = smokeyDissipate.effects[0].effects[0].effect;

            VFXPool smokeyDissipateSmall = VFXToolbox.CreateVFXPool("SmokePoof Small", new List<string>() {
                "ScienceGunMad/Resources/VFX/smokeenemyimpact_vfx_001",
                "ScienceGunMad/Resources/VFX/smokeenemyimpact_vfx_002",
                "ScienceGunMad/Resources/VFX/smokeenemyimpact_vfx_003",
                "ScienceGunMad/Resources/VFX/smokeenemyimpact_vfx_004",
                "ScienceGunMad/Resources/VFX/smokeenemyimpact_vfx_005",
                "ScienceGunMad/Resources/VFX/smokeenemyimpact_vfx_006",
            }, 10, new IntVector2(24, 24));
            var smokeDisOBJSmall = smokeyDissipateSmall.effects[0].effects[0].effect.GetComponent<tk2dBaseSprite>();
            smokeDisOBJSmall.renderer.material.shader = ShaderCache.Acquire("Brave/LitBlendUber");
            smokeDisOBJSmall.renderer.material.SetFloat("_VertexColor", 1.0f);
            smokeDisOBJSmall.color = proj.sprite.color.WithAlpha(0.65f);
            smokeDisOBJSmall.usesOverrideMaterial = true;
            proj.hitEffects.enemy = smokeyDissipateSmall;

            // Each collision spreads water goop in a radius of 2 around the impact.
            GoopModifier goop = proj.gameObject.AddComponent<GoopModifier>();
            goop.goopDefinition = GoopUtility.WaterDef;
            goop.SpawnGoopOnCollision = true;
            goop.CollisionSpawnRadius = 2f;
            
            // Installs the finished puff as the module's only projectile, replacing the one copied
            // from gun 520.
            gun.DefaultModule.projectiles[0] = proj;
            gun.DefaultModule.ammoType = GameUIAmmoType.AmmoType.CUSTOM;
            gun.DefaultModule.customAmmoType = CustomClipAmmoTypeToolbox.AddCustomAmmoType("Autoclaver Bullets",
                "ScienceGunMad/Resources/GunClips/autoclaver_clipfull",
                "ScienceGunMad/Resources/GunClips/autoclaver_clipempty");
            gun.TrimGunSprites();
            gun.quality = PickupObject.ItemQuality.C;
            ETGMod.Databases.Items.Add(gun, false, "ANY");
            ID = gun.PickupObjectId;

			// The gun stays locked until the custom flag GENEKILLED_DRAGUN is set.
			SaveTools.SetupUnlockOnCustomFlag(gun, CustomDungeonFlags.GENEKILLED_DRAGUN);
        }

        protected override void Update()
        {
            // Runs the synergy only while the owner exists, this gun is the one in hand, and
            // Chemiclave is active; in any other state the timer freezes.
            if (gun && gun.GunPlayerOwner() && gun.GunPlayerOwner().CurrentGun.PickupObjectId == this.gun.PickupObjectId && gun.GunPlayerOwner().PlayerHasActiveSynergy("Chemiclave"))
            {
                if (synergyPoisonTimer <= 0)
                {
                    var owner = this.gun.GunPlayerOwner();

                    if (owner && owner.CurrentRoom != null)
                    {
                        // Keeps only active enemies in the owner's room whose centres lie within
                        // 3.5 units of the owner's centre.
                        List<AIActor> enemies = owner.CurrentRoom.GetActiveEnemies(RoomHandler.ActiveEnemyType.All)
                            .FindAll(x => Vector2.Distance(owner.CenterPosition, x.CenterPosition) < 3.5f);

                        if (enemies != null && enemies.Count > 0)
                        {
                            // Irradiates one enemy, picked at random from those in range.
                            BraveUtility.RandomElement(enemies).ApplyEffect(StaticStatusEffects.irradiatedLeadEffect);
                        }
                    }

                    // The 2 s reset happens whether or not an enemy was in range, so an empty
                    // check still waits the full interval.
                    synergyPoisonTimer = 2.0f;
                }
                else { synergyPoisonTimer -= BraveTime.DeltaTime; }
            }
            base.Update();
        }
    }
    
    /// <summary>
    /// Component on each puff that turns an enemy's status effects into bonus damage when the puff
    /// hits it.
    /// </summary>
    public class AutoclaverCleaner : MonoBehaviour
    {
        Projectile self;

        private void Start()
        {
            self = GetComponent<Projectile>();
            // Subscribes in Start, so the handler exists only once the puff object is live.
            self.OnHitEnemy += OnHitEnemy;
        }

        void OnHitEnemy(Projectile proj, SpeculativeRigidbody enemy, bool fatal)
        {
            // Skips killing blows and bodies without an AI actor or health, so the bonus never
            // lands on an enemy the hit already killed.
            if (enemy && enemy.aiActor && enemy.healthHaver && !fatal)
            {
                float bonusDamage = 0;

                // Ten damage per active effect; e.g. an enemy with 2 effects takes 20 extra damage
                // on top of the puff's own 2.
                if (enemy.aiActor.m_activeEffects != null && enemy.aiActor.m_activeEffects.Count > 0) { bonusDamage += enemy.aiActor.m_activeEffects.Count * 10f; }
                if (bonusDamage > 0f) 
                {
                    // Unstoppable-category damage with no direction, credited to "Autoclaved"; it
                    // only fires when at least one effect was present.
                    enemy.healthHaver.ApplyDamage(bonusDamage, Vector2.zero, "Autoclaved", CoreDamageTypes.None, DamageCategory.Unstoppable, false, null, true);
                    // The burst uses the mid-air death VFX of gun 228's first projectile.
                    enemy.aiActor.PlayEffectOnActor((PickupObjectDatabase.GetById(228) as Gun).DefaultModule.projectiles[0].hitEffects.overrideMidairDeathVFX, Vector3.zero);
                }
                // Effects are cleared on every nonfatal hit, even when there were none, so each
                // effect pays out once and is then consumed.
                enemy.aiActor.RemoveAllEffects();
            }
        }
    }
}
