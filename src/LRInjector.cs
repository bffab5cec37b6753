/*
 * Registers a slow semi-automatic rifle that fires copies of the Hippocratic Oath gun's injection
 * projectile. Both the hit damage and the injection damage are set to 15, and the projectile speed
 * is raised to 200. All setup happens once in Add. The class overrides nothing, so no per-shot
 * code of its own lives here.
 */
using UnityEngine;
using System.Linq;
using System;
using Gungeon;
using Alexandria.ItemAPI;
using Alexandria.Misc;

namespace ScienceGunMad
{
    public class LRInjector : AdvancedGunBehavior
    {
        public static int ID;
        public static void Add()
        {
            Gun gun = ETGMod.Databases.Items.NewGun("LR Injector", "lrinjector");
            Game.Items.Rename("outdated_gun_mods:lr_injector", "sgm:lr_injector");
            
            gun.gameObject.AddComponent<Eppendorfle>();

            gun.SetShortDescription("Better Not Hit a Nerve");
            gun.SetLongDescription(
                "The Long Range Injector was originally used by doctors from the No Questions Asked! Criminal's Clinic, the wealthiest health corporation of lawless sectors in the galaxy, to administer drugs to their patients with the guaranteed confidentiality of being kilometers apart from one another." 
                +
                " Although it is outdated by today's standards, these tools have found themselves being used for a new purpose in the hands of those somehow even less willing to abide by the Hippocratic Oath."
                +
                "\n\n" +
                "Shots inflict very little damage, but deliver a very powerful toxin upon reloading.");
            gun.SetupSprite(null, "lrinjector_idle_001", 8);
            gun.SetAnimationFPS(gun.shootAnimation, 12);
            gun.SetAnimationFPS(gun.reloadAnimation, 10);

            gun.AddProjectileModuleFrom(PickupObjectDatabase.GetById(56) as Gun, true, false);
            // Switch group from gun 49 and muzzle flash from gun 176 take the place of those from
            // gun 56, which only supplies the projectile module.
            gun.gunSwitchGroup = (PickupObjectDatabase.GetById(49) as Gun).gunSwitchGroup;
            gun.muzzleFlashEffects = (PickupObjectDatabase.GetById(176) as Gun).muzzleFlashEffects;

            gun.DefaultModule.ammoCost = 1;
            gun.DefaultModule.shootStyle = ProjectileModule.ShootStyle.SemiAutomatic; // Beam Gun; Burst; Charged; Semi Automatic
            gun.DefaultModule.sequenceStyle = ProjectileModule.ProjectileSequenceStyle.Random; // Usually, this is for burst fire or multiple projectiles
            gun.reloadTime = 1.5f;
            gun.DefaultModule.cooldownTime = 1f;
            gun.DefaultModule.numberOfShotsInClip = 5;
            // Fiddling with gun values
            gun.barrelOffset.transform.localPosition = new Vector3(2.375f, 0.625f, 0f);
            gun.SetBaseMaxAmmo(90);
            gun.gunClass = GunClass.RIFLE;

            // Cloned so that setting the injection damage and speed here leaves the Hippocratic
            // Oath gun's own projectile as it was. GetComponent expects the clone to carry an
            // InjectionEffect like its source.
            Projectile projectile = (PickupObjectDatabase.GetById(HippocraticOath.ID) as Gun).DefaultModule.projectiles[0].InstantiateAndFakeprefab();
            // The injection effect keeps its own damage value, separate from the hit damage set on
            // the next line; both are 15.
            projectile.gameObject.GetComponent<InjectionEffect>().baseDamage = 15f;
            projectile.baseData.damage = 15f;
            projectile.baseData.speed = 200f;
            
            gun.DefaultModule.projectiles[0] = projectile;
            gun.DefaultModule.ammoType = GameUIAmmoType.AmmoType.CUSTOM;
            // No clip type is registered here; the name must match the one Eppendorfle.Add
            // registers.
            gun.DefaultModule.customAmmoType = "Eppendorfle Bullets";

            gun.TrimGunSprites();

            gun.quality = PickupObject.ItemQuality.C;

            ETGMod.Databases.Items.Add(gun, false, "ANY");
            // Read after Items.Add so it holds the id the database assigned.
            ID = gun.PickupObjectId;

            SaveAPI.SaveTools.SetupUnlockOnCustomFlag(gun, SaveAPI.CustomDungeonFlags.GENEKILLED_RAT, true);

        }
    }
}
