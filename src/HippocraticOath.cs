/*
 * Builds and registers a gun whose projectiles carry an InjectionEffect. Add creates the gun and
 * moves its item key to the sgm prefix. It then copies a projectile module from one gun and switch
 * sounds and muzzle flash from another. Next it sets up a six-shot semi-automatic clip with
 * infinite ammo, then clones the first projectile to change its speed, damage, sprite and impact
 * effects. Finally it registers the gun with SPECIAL quality and takes it out of the loot tables.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Gungeon;
using Alexandria.ItemAPI;
using Alexandria.Misc;



namespace ScienceGunMad
{
    public class HippocraticOath : AdvancedGunBehavior
    {
        public static int ID;

        public static void Add()
        {
			//Sprite Manipulation
			Gun gun = ETGMod.Databases.Items.NewGun("Hippocratic Oath", "hippocraticoath");
            // Moves the key built from the gun's name under the same sgm prefix the passive items
            // use.
            Game.Items.Rename("outdated_gun_mods:hippocratic_oath", "sgm:hippocratic_oath");
            gun.gameObject.AddComponent<HippocraticOath>();
            gun.SetShortDescription("100% Bullet Availability");
            gun.SetLongDescription("These advanced capsules contain a highly caustic and mutagenic chemical, yet each pack is too small to guarantee a lethal dose.\n\nTo combat this, they have been designed to stick to the body surfaces of the living and the Gundead alike, building up in number before collectively intravenously injecting their payload as the weapon is reloaded.");
			gun.SetupSprite(null, "hippocraticoath_idle_001", 8);
			gun.SetAnimationFPS(gun.shootAnimation, 12);
            gun.SetAnimationFPS(gun.reloadAnimation, 6);
            //Add projectile module
            gun.AddProjectileModuleFrom(PickupObjectDatabase.GetById(56) as Gun, true, false);
            gun.gunSwitchGroup = (PickupObjectDatabase.GetById(12) as Gun).gunSwitchGroup;
            gun.muzzleFlashEffects = (PickupObjectDatabase.GetById(12) as Gun).muzzleFlashEffects;
            //Projectile
            gun.DefaultModule.ammoCost = 1;
            gun.DefaultModule.shootStyle = ProjectileModule.ShootStyle.SemiAutomatic;
            gun.DefaultModule.sequenceStyle = ProjectileModule.ProjectileSequenceStyle.Random;
            gun.reloadTime = 1f;
            gun.DefaultModule.cooldownTime = 0.18f;
            gun.DefaultModule.numberOfShotsInClip = 6;
            // 54 pixels at 32 per unit puts the barrel 1.6875 units forward and 1 unit up.
            gun.barrelOffset.transform.localPosition = new Vector3(54/32f, 1f, 0);
            gun.SetBaseMaxAmmo(300);
            gun.ammo = 300;
            // 300 is set as both the maximum and the current ammo, with InfiniteAmmo also enabled.
            gun.InfiniteAmmo = true;

            gun.gunClass = GunClass.SILLY;
            List<string> Impacts = new List<string>
            {
            "ScienceGunMad/Resources/VFX/hippocraticoath_impact_001",
            "ScienceGunMad/Resources/VFX/hippocraticoath_impact_002",
            "ScienceGunMad/Resources/VFX/hippocraticoath_impact_003",
            "ScienceGunMad/Resources/VFX/hippocraticoath_impact_004",
            "ScienceGunMad/Resources/VFX/hippocraticoath_impact_005",
            "ScienceGunMad/Resources/VFX/hippocraticoath_impact_006"
            };
            // The pool plays six frames at 16 fps, 7 by 14 in size, anchored middle-left. It is
            // used for both horizontal and vertical wall hits.
            VFXPool impactVFX = VFXToolbox.CreateVFXPool("Hippocratic Oath Impact VFX", Impacts, 16, new IntVector2(7,14), tk2dBaseSprite.Anchor.MiddleLeft);
            // Works on a clone in slot 0, so the changes below leave the source gun's projectile
            // prefab untouched.
            Projectile projectile = ProjectileUtility.InstantiateAndFakeprefab(gun.DefaultModule.projectiles[0]);
			gun.DefaultModule.projectiles[0] = projectile;
			// Speed is scaled relative to the copied projectile, while damage is replaced outright
			// with a fixed 2.5.
			projectile.baseData.speed *= 1.2f;
            projectile.baseData.damage = 2.5f;
            GunTools.SetProjectileSpriteRight(projectile, "hippocraticoath_proj", 10, 4, true, tk2dBaseSprite.Anchor.MiddleCenter, 10, 4);
            projectile.hitEffects.deathTileMapHorizontal = impactVFX;
            projectile.hitEffects.deathTileMapVertical = impactVFX;
            projectile.hitEffects.HasProjectileDeathVFX = true;

            // Added to the prefab, so every fired copy carries the injection behaviour.
            projectile.gameObject.AddComponent<InjectionEffect>();

            gun.DefaultModule.ammoType = GameUIAmmoType.AmmoType.CUSTOM;
			gun.DefaultModule.customAmmoType = CustomClipAmmoTypeToolbox.AddCustomAmmoType("HippocraticOath Bullets", "ScienceGunMad/Resources/hippocraticoath_clipfull", "ScienceGunMad/Resources/hippocraticoath_clipempty");
            gun.quality = PickupObject.ItemQuality.SPECIAL;
            ETGMod.Databases.Items.Add(gun, null, "ANY");
            ID = gun.PickupObjectId;

            // The gun is registered first and then removed from the loot tables, so it never shows
            // up as random loot.
            LootUtility.RemovePickupFromLootTables(gun);
        }
    }
}
