/*
 * Registers a semi-automatic pistol whose bullet damage grows with the number of guns its wielder
 * carries, and whose bullet splits into two child projectiles after travelling a set distance. Add
 * builds the main bullet and two child prefabs, alpha and beta, then attaches a GunProteinSplit
 * holding them to the bullet prefab. On each shot, GunProtein.PostProcessProjectile scales the
 * bullet's damage and stores the same factor on that split component. GunProteinSplit watches the
 * bullet's travelled distance every frame and fires both children once. It applies player stats,
 * the factor and synergy bonuses to the children, then removes the parent bullet.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Gungeon;
using Alexandria.ItemAPI;
using Alexandria.Misc;

namespace ScienceGunMad
{
    public class GunProtein : AdvancedGunBehavior
    {
        public static int ID;
        public static void Add()
        {
            Gun gun = ETGMod.Databases.Items.NewGun("G(un) Protein", "gunprotein");
            Game.Items.Rename("outdated_gun_mods:g(un)_protein", "sgm:gun_protein");

            gun.gameObject.AddComponent<GunProtein>();

            gun.SetShortDescription("Agunistic Interaction");
            gun.SetLongDescription("Grows stronger with each gun its wielder carries." +
                "\n\n" +
                "The G(un) Protein - Coupled Receptors(GPCR) are one of the most important superfamilies of receptors in Gundead biology, participating in a myriad of shooting - related physiological functions." +
                " " +
                "Once bound by a ligand, the suspiciously gun - like GPCR fires the G(un) Protein, whose subunits quickly separate to initiate their respective signaling pathways.");
            gun.SetupSprite(null, "gunprotein_idle_001", 8);
            
            gun.SetAnimationFPS(gun.shootAnimation, 12);
            gun.SetAnimationFPS(gun.reloadAnimation, 12);

            gun.AddProjectileModuleFrom(PickupObjectDatabase.GetById(56) as Gun, true, false);
            gun.muzzleFlashEffects = (PickupObjectDatabase.GetById(59) as Gun).muzzleFlashEffects;

            gun.DefaultModule.ammoCost = 1;
            gun.DefaultModule.shootStyle = ProjectileModule.ShootStyle.SemiAutomatic; // Beam Gun; Burst; Charged; Semi Automatic
            gun.DefaultModule.sequenceStyle = ProjectileModule.ProjectileSequenceStyle.Random; // Usually, this is for burst fire or multiple projectiles
            gun.reloadTime = 0.66f;
            gun.DefaultModule.cooldownTime = 0.2f;
            gun.DefaultModule.numberOfShotsInClip = 7;
            // Fiddling with gun values
            gun.barrelOffset.transform.localPosition = new Vector3(1.5f, 0.75f, 0f);
            gun.SetBaseMaxAmmo(170);
            gun.gunClass = GunClass.PISTOL;


            // Cloned from the module's own projectile so the damage, sprite and hit effects set
            // next belong only to this gun.
            Projectile projectile = gun.DefaultModule.projectiles[0].InstantiateAndFakeprefab();
            gun.DefaultModule.projectiles[0] = projectile;
            projectile.baseData.damage = 10f;
            projectile.SetProjectileSpriteRight("gprotein_proj", 8, 7, false, tk2dBaseSprite.Anchor.MiddleCenter, 8, 7);
            projectile.hitEffects = (PickupObjectDatabase.GetById(345) as Gun).DefaultModule.projectiles[0].hitEffects;

            // The alpha child has 10 base damage, a looping four-frame animation and a midair
            // death effect taken from gun 199's final projectile; it ends up as index 0 in Split.
            Projectile alpha = PickupObjectDatabase.GetById(56).GetComponent<Gun>().DefaultModule.projectiles[0].InstantiateAndFakeprefab();
            alpha.baseData.damage = 10f;
            VFXToolbox.AnimateProjectile(alpha, new List<string> { "gprotein_galpha_001", "gprotein_galpha_002", "gprotein_galpha_003", "gprotein_galpha_004" }, 12, tk2dSpriteAnimationClip.WrapMode.Loop, VFXToolbox.ConstructListOfSameValues(new IntVector2(7, 7), 4),
                VFXToolbox.ConstructListOfSameValues(false, 4), VFXToolbox.ConstructListOfSameValues(tk2dBaseSprite.Anchor.MiddleCenter, 4), VFXToolbox.ConstructListOfSameValues(true, 4), VFXToolbox.ConstructListOfSameValues(false, 4),
                VFXToolbox.ConstructListOfSameValues<Vector3?>(null, 4), VFXToolbox.ConstructListOfSameValues<IntVector2?>(new IntVector2(7, 7), 4), VFXToolbox.ConstructListOfSameValues<IntVector2?>(null, 4), VFXToolbox.ConstructListOfSameValues<Projectile>(null, 4), 0);
            alpha.hitEffects.overrideMidairDeathVFX = (PickupObjectDatabase.GetById(199) as Gun).DefaultModule.finalProjectile.hitEffects.enemy.effects[0].effects[0].effect;
            alpha.hitEffects.alwaysUseMidair = true;

            // The second split projectile (gbeta sprites). It becomes proj2 and is index 1 in
            // Split.
            Projectile beta = PickupObjectDatabase.GetById(56).GetComponent<Gun>().DefaultModule.projectiles[0].InstantiateAndFakeprefab();
            // Beta has half of alpha's base damage; its bonuses in Split differ (random status
            // effect, "Dimer Up") from alpha's (explosion, "GTPowered!").
            beta.baseData.damage = 5f;
            VFXToolbox.AnimateProjectile(beta, new List<string> { "gprotein_gbeta_001", "gprotein_gbeta_002", "gprotein_gbeta_003", "gprotein_gbeta_004" }, 12, tk2dSpriteAnimationClip.WrapMode.Loop, VFXToolbox.ConstructListOfSameValues(new IntVector2(7, 7), 4),
                VFXToolbox.ConstructListOfSameValues(false, 4), VFXToolbox.ConstructListOfSameValues(tk2dBaseSprite.Anchor.MiddleCenter, 4), VFXToolbox.ConstructListOfSameValues(true, 4), VFXToolbox.ConstructListOfSameValues(false, 4),
                VFXToolbox.ConstructListOfSameValues<Vector3?>(null, 4), VFXToolbox.ConstructListOfSameValues<IntVector2?>(new IntVector2(7, 7), 4), VFXToolbox.ConstructListOfSameValues<IntVector2?>(null, 4), VFXToolbox.ConstructListOfSameValues<Projectile>(null, 4), 0);
            beta.hitEffects.overrideMidairDeathVFX = (PickupObjectDatabase.GetById(504) as Gun).DefaultModule.projectiles[0].hitEffects.enemy.effects[0].effects[0].effect;
            beta.hitEffects.alwaysUseMidair = true;

            // The component sits on the bullet prefab, so every fired copy carries its own
            // instance with proj1 and proj2 already filled in.
            GunProteinSplit split = projectile.gameObject.AddComponent<GunProteinSplit>();
            split.proj1 = alpha;
            split.proj2 = beta;

            gun.DefaultModule.ammoType = GameUIAmmoType.AmmoType.CUSTOM;
            gun.DefaultModule.customAmmoType = CustomClipAmmoTypeToolbox.AddCustomAmmoType("GunProtein Bullets",
                "ScienceGunMad/Resources/GunClips/gunprotein_clipfull", "ScienceGunMad/Resources/GunClips/gunprotein_clipempty");

            gun.TrimGunSprites();

            gun.quality = PickupObject.ItemQuality.C;

            ETGMod.Databases.Items.Add(gun, false, "ANY");
            ID = gun.PickupObjectId;

            SaveAPI.SaveTools.SetupUnlockOnCustomFlag(gun, SaveAPI.CustomDungeonFlags.GENEKILLED_ABBEY, true);

        }

        /// <summary>
        /// The factor is 1 + 0.05 per gun held. For example, 4 guns give 1.2, so the 10-damage
        /// bullet deals 12; 10 guns give 1.5 and 15 damage.
        /// </summary>
        public override void PostProcessProjectile(Projectile projectile)
        {
            if (projectile && projectile.ProjectilePlayerOwner())
            {
                projectile.baseData.damage *= 1+(projectile.ProjectilePlayerOwner().inventory.AllGuns.Count * 0.05f);
                if (projectile.gameObject.GetComponent<GunProteinSplit>())
                {
                    // The same factor is handed to the split so the children scale by gun count
                    // too; without this, modifier stays at the constructor's 1.
                    projectile.gameObject.GetComponent<GunProteinSplit>().modifier = (1 + (projectile.ProjectilePlayerOwner().inventory.AllGuns.Count * 0.05f));
                }
            }
            base.PostProcessProjectile(projectile);
        }
    }

    public class GunProteinSplit : MonoBehaviour
    {
        public GunProteinSplit()
        {
            modifier = 1;
            distanceTo = 6f;
        }
        /// <summary>
        /// The static initializer reads the pickup database the first time this type is used, which
        /// here is the AddComponent call in GunProtein.Add. The database must therefore be loaded
        /// by then.
        /// </summary>
        public static ExplosionData explosiveRoundsExplosion = PickupObjectDatabase.GetById(304).gameObject.GetComponent<ComplexProjectileModifier>().ExplosionData;
        /// <summary>
        /// Filled in Start; Split draws one entry at random for the beta child.
        /// </summary>
        private List<GameActorEffect> effects;
        private bool splitStarted;
        /// <summary>
        /// World distance the bullet must cover before it splits; 6 unless changed.
        /// </summary>
        public float distanceTo;
        public Projectile self;
        /// <summary>
        /// Damage factor supplied by GunProtein.PostProcessProjectile; it stays 1 if that method
        /// never set it.
        /// </summary>
        public float modifier;
        public Projectile proj1;
        public Projectile proj2;
        private void Start()
        {
            this.self = base.GetComponent<Projectile>();
            this.effects = new List<GameActorEffect>()
            {
                StaticStatusEffects.greenFireEffect, StaticStatusEffects.hotLeadEffect, StaticStatusEffects.chaosBulletsFreeze, StaticStatusEffects.charmingRoundsEffect,
		        StaticStatusEffects.instantCheese, StaticStatusEffects.SunlightBurn, StaticStatusEffects.tripleCrossbowSlowEffect, StaticStatusEffects.wolfDebuff
            };
        }

        private void Update()
        {
            
            // splitStarted makes this fire only once, even on frames before the parent is gone. If
            // the bullet is destroyed before passing distanceTo, no split happens at all.
            if (this.self && this.self.m_distanceElapsed > this.distanceTo && !this.splitStarted)
            {
                this.splitStarted = true;
                this.Split();
            }
        }

        /// <summary>
        /// Both children spawn at the parent's centre, aimed along its current heading and tied to
        /// the same player. The parent is removed at the end whether or not either child was
        /// created.
        /// </summary>
        public void Split()
        {
            List<Projectile> splits = new List<Projectile>();
            splits.Add(proj1.InstantiateAndFireInDirection(self.specRigidbody.UnitCenter, self.Direction.ToAngle(), 45, self.ProjectilePlayerOwner()).GetComponent<Projectile>());
            splits.Add(proj2.InstantiateAndFireInDirection(self.specRigidbody.UnitCenter, self.Direction.ToAngle(), 45, self.ProjectilePlayerOwner()).GetComponent<Projectile>());
            for (int i = 0; i < 2; i++)
            {
                // A child that failed to spawn is skipped instead of being modified.
                if (splits[i])
                {
                    splits[i].Owner = self.Owner;
                    splits[i].Shooter = self.Shooter;
                    // Without a player owner, the children keep their prefab stats and get no
                    // synergy bonus or status effect.
                    if (self.ProjectilePlayerOwner())
                    {
                        // The player's own post-processing runs first, then the stats are
                        // multiplied in here. For example, alpha at 10 damage with a damage stat
                        // of 1.5 and a modifier of 1.2 ends at 18.
                        self.ProjectilePlayerOwner().DoPostProcessProjectile(splits[i]);
                        splits[i].baseData.damage *= self.ProjectilePlayerOwner().stats.GetStatValue(PlayerStats.StatType.Damage);
                        splits[i].baseData.damage *= modifier;
                        splits[i].baseData.range *= self.ProjectilePlayerOwner().stats.GetStatValue(PlayerStats.StatType.RangeMultiplier);
                        splits[i].baseData.speed *= self.ProjectilePlayerOwner().stats.GetStatValue(PlayerStats.StatType.ProjectileSpeed);
                        splits[i].baseData.force *= self.ProjectilePlayerOwner().stats.GetStatValue(PlayerStats.StatType.KnockbackMultiplier);

                        // Index 0 is always proj1 (alpha) and index 1 is proj2 (beta), following
                        // the order of the two Add calls above.
                        if (i == 0)
                        {
                            if (self.ProjectilePlayerOwner().PlayerHasActiveSynergy("Alpha Subunit"))
                            {
                                ExplosiveModifier addThis = splits[i].gameObject.AddComponent<ExplosiveModifier>();
                                addThis.doExplosion = true;
                                addThis.explosionData = explosiveRoundsExplosion;
                            }
                            if (self.ProjectilePlayerOwner().PlayerHasActiveSynergy("GTPowered!"))
                            {
                                splits[i].baseData.damage *= 1.2f;
                                splits[i].baseData.speed *= 2f;
                                splits[i].damageTypes |= CoreDamageTypes.Electric;
                                // Pushes the doubled baseData speed onto the child, which is
                                // already in flight.
                                splits[i].UpdateSpeed();
                            }
                        }
                        if (i == 1)
                        {
                            // One of the eight listed effects is chosen per split, so successive
                            // beta children can carry different effects.
                            splits[i].statusEffectsToApply.Add(BraveUtility.RandomElement(effects));
                            if (self.ProjectilePlayerOwner().PlayerHasActiveSynergy("Dimer Up"))
                            {
                                // Doubling comes after every other multiplier: 5 base × 1.2
                                // modifier = 6, then 12 (with a damage stat of 1).
                                splits[i].baseData.damage *= 2f;
                            }
                        }
                    }
                }
            }
            // The parent is removed so only the two children carry on.
            self.DieInAir();
        }
    }
}
