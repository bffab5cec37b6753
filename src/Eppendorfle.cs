/*
 * Registers a full-auto rifle whose bullets are copies of the Hippocratic Oath gun's first
 * projectile. It also registers a custom clip type that LR Injector later uses by name. Add builds
 * and registers the gun once. PostProcessProjectile then runs on each shot: if the shot carries an
 * InjectionEffect and the owning player has the "Lab Accident" synergy, it turns on that effect's
 * poison pool.
 */
using UnityEngine;
using System;
using Gungeon;
using Alexandria.ItemAPI;
using Alexandria.Misc;

namespace ScienceGunMad
{
    public class Eppendorfle : AdvancedGunBehavior
    {
        public static int ID;
        /// <summary>
        /// Reads HippocraticOath.ID, so that field must already hold the other gun's id when this
        /// runs. It registers the "Eppendorfle Bullets" clip type that LRInjector.Add refers to by
        /// the same name.
        /// </summary>
        public static void Add()
        {
            Gun gun = ETGMod.Databases.Items.NewGun("Eppendorfle", "eppendorfle");
            Game.Items.Rename("outdated_gun_mods:eppendorfle", "sgm:eppendorfle");
            
            gun.gameObject.AddComponent<Eppendorfle>();

            gun.SetShortDescription("For a Lysis");
            gun.SetLongDescription(
                "A true feat of maniacal engineering, this custom-made rifle has been designed to utilize chemical-laden eppendorfs as ammunition, which have been modified to stick to enemies and open upon receiving a remote command."
                + "\n\n" +
                "Its creation would come about in the strangest of ways: in a rage - filled afternoon after the Geneticist's large hands mishandled his eppendorfs one too many times. Although its modified eppendorf ammunition might seem complex, in reality its new features have been made using the simplest of materials: sticky glue, polyethylene, glitter, and a tiny, genetically modified muscle  creature sensitive to infrared and attached to the eppendorf's opening and inner wall.Elementary!");
            gun.SetupSprite(null, "eppendorfle_idle_001", 8);
            gun.SetAnimationFPS(gun.shootAnimation, 16);
            gun.SetAnimationFPS(gun.reloadAnimation, 12);

            // The module taken from gun 56 only provides the slot and its settings; its projectile
            // is swapped out at index 0 further down.
            gun.AddProjectileModuleFrom(PickupObjectDatabase.GetById(56) as Gun, true, false);
            gun.muzzleFlashEffects = (PickupObjectDatabase.GetById(59) as Gun).muzzleFlashEffects;

            gun.DefaultModule.ammoCost = 1;
            gun.DefaultModule.shootStyle = ProjectileModule.ShootStyle.Automatic; // Beam Gun; Burst; Charged; Semi Automatic
            gun.DefaultModule.sequenceStyle = ProjectileModule.ProjectileSequenceStyle.Random; // Usually, this is for burst fire or multiple projectiles
            gun.reloadTime = 1f;
            gun.DefaultModule.cooldownTime = 0.1f;
            gun.DefaultModule.numberOfShotsInClip = 30;
            // Fiddling with gun values
            gun.barrelOffset.transform.localPosition = new Vector3(1.9375f, 0.4375f, 0f);
            gun.SetBaseMaxAmmo(500);
            gun.gunClass = GunClass.FULLAUTO;

            // InstantiateAndFakeprefab gives this gun its own copy, separate from the projectile
            // the source gun keeps.
            Projectile projectile = (PickupObjectDatabase.GetById(HippocraticOath.ID) as Gun).DefaultModule.projectiles[0].InstantiateAndFakeprefab();
            gun.DefaultModule.projectiles[0] = projectile;
            gun.DefaultModule.ammoType = GameUIAmmoType.AmmoType.CUSTOM;
            gun.DefaultModule.customAmmoType = CustomClipAmmoTypeToolbox.AddCustomAmmoType("Eppendorfle Bullets",
                "ScienceGunMad/Resources/GunClips/eppendorfle_clipfull", "ScienceGunMad/Resources/GunClips/eppendorfle_clipempty");

            gun.TrimGunSprites();

            gun.quality = PickupObject.ItemQuality.C;

            ETGMod.Databases.Items.Add(gun, false, "ANY");
            // Read only after Items.Add, so it holds the id the database assigned to this gun.
            ID = gun.PickupObjectId;

            SaveAPI.SaveTools.SetupUnlockOnCustomFlag(gun, SaveAPI.CustomDungeonFlags.GENEKILLED_BOSSRUSH, true);
        }

        public override void PostProcessProjectile(Projectile projectile)
        {
            // Each check is ordered so the next one only runs on a live projectile. Shots without
            // an InjectionEffect, or fired by a non-player, pass through unchanged.
            if (projectile && projectile.gameObject.GetComponent<InjectionEffect>() && projectile.ProjectilePlayerOwner() 
                && projectile.ProjectilePlayerOwner().PlayerHasActiveSynergy("Lab Accident"))
            {
                projectile.gameObject.GetComponent<InjectionEffect>().doPoisonPool = true;
            }
            base.PostProcessProjectile(projectile);
        }
    }
}
