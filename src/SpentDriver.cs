/*
 * Builds a reusable active item that fires a copy of another gun's first projectile. When that
 * shot hurts an enemy without killing it, every companion held by the owner's GeneticCode items is
 * pointed at that enemy. Init creates and registers the item, caches a VFX object from an enemy's
 * animator, and records the item's ID. DoEffect spawns and configures the shot and hooks
 * OnHitEnemy onto it.
 */
using Alexandria.ItemAPI;
using Alexandria.Misc;
using UnityEngine;

namespace ScienceGunMad
{
    public class SpentDriver : PlayerItem
    {
        public static GameObject HighPriestImplosionRing;
        public static int ID;
        public static void Init()
        {
            string itemName = "Spent Driver";
            string resourceName = "ScienceGunMad/Resources/spentdriver";
            var obj = new GameObject(itemName);
            var item = obj.AddComponent<SpentDriver>();
            ItemBuilder.AddSpriteToObject(itemName, resourceName, obj);
            string shortDesc = "Graveyard Smashing";
            string longDesc = "With it's valuable mutant-gestating chemicals spent, the Gene Driver automatically converts to combat mode- capable of firing a weak laser to redirect abominations.";
            ItemBuilder.SetupItem(item, shortDesc, longDesc, "sgm");
            // Three-second timed cooldown, and the item adds one slot of active item capacity
            // while held.
            ItemBuilder.SetCooldownType(item, ItemBuilder.CooldownType.Timed, 3f);
            ItemBuilder.AddPassiveStatModifier(item, PlayerStats.StatType.AdditionalItemCapacity, 1f, StatModifier.ModifyMethod.ADDITIVE);
            item.consumable = false;
            item.quality = PickupObject.ItemQuality.EXCLUDED;

            // Walks every effect in the OtherVFX entry named "mergo"; because the field is
            // assigned in the innermost loop, it ends up holding the last effect found, or keeps
            // its prior value if none is found.
            var airAnimator = EnemyDatabase.GetOrLoadByGuid("6c43fddfd401456c916089fdd1c99b1c").aiAnimator;
            var otherVfx = airAnimator.OtherVFX;
            foreach (var vfx in otherVfx)
            {
                if (vfx.name == "mergo")
                {
                    foreach (var vfxcomplex in vfx.vfxPool.effects)
                    {
                        foreach (var vfxobj in vfxcomplex.effects)
                        {
                            HighPriestImplosionRing = vfxobj.effect;
                        }
                    }
                }
            }
            ID = item.PickupObjectId;
        }

        public override void DoEffect(PlayerController user)
        {
            Projectile tetherPrefab = (PickupObjectDatabase.GetById(383) as Gun).DefaultModule.projectiles[0];
            // Spawned at the user's sprite center and aimed along the current gun's angle, or at 0
            // degrees when no gun is held.
            GameObject tether = SpawnManager.SpawnProjectile(tetherPrefab.gameObject, user.sprite.WorldCenter, Quaternion.Euler(0f, 0f, (user.CurrentGun == null) ? 0f : user.CurrentGun.CurrentAngle), true);
            Projectile projectile = tether.GetComponent<Projectile>();
            AkSoundEngine.PostEvent("Play_WPN_zapper_shot_01", user.gameObject);
            if (projectile != null)
            {
                projectile.Owner = user;
                projectile.Shooter = user.specRigidbody;
                projectile.baseData.damage = 10f;
                // Strips the bounce and pierce modifiers, so this copy neither bounces nor pierces
                // the way its source projectile may.
                Destroy(projectile.GetComponent<BounceProjModifier>());
                Destroy(projectile.GetComponent<PierceProjModifier>());
                projectile.OnHitEnemy += this.OnHitEnemy;
            }
            base.DoEffect(user);
        }

        public void OnHitEnemy(Projectile self, SpeculativeRigidbody enemy, bool fatal)
        {
            // Fatal hits are skipped, since the target would no longer be there to chase. Each
            // GeneticCode with a companion present retargets it, so several such items all
            // redirect.
            if (!fatal)
            {
                if (self && self.ProjectilePlayerOwner() && enemy && enemy.healthHaver)
                {
                    foreach (var item in self.ProjectilePlayerOwner().passiveItems)
                    {
                        if (item is GeneticCode && (item as GeneticCode).ExtantCompanion != null)
                        {
                            (item as GeneticCode).ExtantCompanion.GetComponent<AIActor>().OverrideTarget = enemy;
                        }
                    }
                }
            }
        }

        public override bool CanBeUsed(PlayerController user) { return true; }
    }
}
