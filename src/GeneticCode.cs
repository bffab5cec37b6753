/*
 * Runs a passive item that spawns an enemy, looked up by chosenMutantGuid, as a companion that
 * follows the player. Init registers the item, which cannot be dropped and has its quality set to
 * EXCLUDED. Init also builds three shared projectile prefabs from the first projectile of another
 * gun: a plain copy, a slow, double-damage, piercing spore-drift variant, and a copy of that
 * variant with drift turned off. On pickup the item subscribes to floor loads and spawns the
 * companion, and each new floor destroys and respawns it. DisableEffect destroys the companion and
 * unsubscribes. When a profile is set, it drives the trait checks, the companion's speed and its
 * tint.
 */
using System;
using Gungeon;
using UnityEngine;
using Alexandria.ItemAPI;
using Alexandria.Misc;


namespace ScienceGunMad
{
    public class GeneticCode : PassiveItem
    {
        public static int ID;

        public static void Init()
        {
            string name = "Genetic Code";
            string resourcepath = "ScienceGunMad/Resources/geneticcode";
            GameObject gameObject = new GameObject(name);
            var behav = gameObject.AddComponent<GeneticCode>();
            ItemBuilder.AddSpriteToObject(name, resourcepath, gameObject);

            string shortdesc = "Ultimate Life Form?";
            string longdesc = "The complete synthetic genome of one of the Geneticist's darling abominations.\n\nSuccess and failure are abstract in the world of gene synthesis.";
            ItemBuilder.SetupItem(behav, shortdesc, longdesc, "sgm");

            behav.CanBeDropped = false;
            behav.quality = ItemQuality.EXCLUDED;
            AlexandriaTags.SetTag(behav, "companion");

            // The ID is read only after SetupItem has run on the behaviour.
            ID = behav.PickupObjectId;

            BaseBullet = ProjectileUtility.InstantiateAndFakeprefab((PickupObjectDatabase.GetById(86) as Gun).DefaultModule.projectiles[0]);
            SporeBullet = ProjectileUtility.InstantiateAndFakeprefab((PickupObjectDatabase.GetById(86) as Gun).DefaultModule.projectiles[0]);
            GunTools.SetProjectileSpriteRight(SporeBullet, "enemystylespore_projectile", 14, 14, true, tk2dBaseSprite.Anchor.MiddleCenter, 14, 14);

            var motion = SporeBullet.gameObject.GetOrAddComponent<MotionChange>();
            motion.SporeDrift = true;

            // Both changes are relative to the copied projectile, so a base speed of 20 becomes 4
            // and a base damage of 5 becomes 10.
            SporeBullet.baseData.speed *= 0.2f;
            SporeBullet.baseData.damage *= 2;
            var pierce = SporeBullet.gameObject.AddComponent<PierceProjModifier>();
            // The PierceProjModifier is newly added, so this raises its default penetration by
            // one.
            pierce.penetration++;

            // The clone is taken after every SporeBullet change above, so it keeps the same
            // sprite, speed, damage and piercing and differs only in the SporeDrift flag.
            NonSporeDrift = ProjectileUtility.InstantiateAndFakeprefab(SporeBullet);
            NonSporeDrift.GetComponent<MotionChange>().SporeDrift = false;
        }

        public string chosenMutantGuid;

        public Color chosenMutantColour;

        public GeneDriver.GeneticProfile profile;

        /// <summary>
        /// Returns false whenever no profile has been assigned, whatever trait is asked for.
        /// </summary>
        public bool HasTrait(GeneDriver.TraitType toFind)
        {
            if (profile != null) {
                if(profile.traits.Contains(toFind))
                    return true;
            }
            return false;
        }

        public static Projectile BaseBullet;
        public static Projectile SporeBullet;
        public static Projectile NonSporeDrift;
        public static Projectile LaserBeam;

        private GameObject m_extantCompanion;
        public GameObject ExtantCompanion { get { return m_extantCompanion; } }

        /// <summary>
        /// Creates the companion from the enemy prefab at the owner's position and hands it to a
        /// MutantController. The tint is always applied. Speed, colour override and approach
        /// distance are applied only when a profile exists, because the Speed getter reads profile.
        /// </summary>
        private void CreateCompanion(PlayerController owner)
        {
            var companionObject = EnemyDatabase.GetOrLoadByGuid(chosenMutantGuid);
            Vector3 startPos = owner.transform.position;
            m_extantCompanion = UnityEngine.Object.Instantiate<GameObject>(companionObject.gameObject, startPos, Quaternion.identity);
            var mutantController = m_extantCompanion.GetOrAddComponent<MutantController>();
            mutantController.Initialize(owner);
            if (mutantController.specRigidbody) {
                PhysicsEngine.Instance.RegisterOverlappingGhostCollisionExceptions(mutantController.specRigidbody);
            }
            mutantController.tint = chosenMutantColour;
            if (profile != null) {
                mutantController.profile = profile;
                var aiActor = m_extantCompanion.GetComponent<AIActor>();
                var behaviorSpeculator = m_extantCompanion.GetComponent<BehaviorSpeculator>();
                aiActor.BaseMovementSpeed = Speed;
                aiActor.MovementSpeed = Speed;
                // Uses the chosen RGB at half alpha, under the "Mutant Colour" key.
                aiActor.gameActor.RegisterOverrideColor(new Color(chosenMutantColour.r, chosenMutantColour.g, chosenMutantColour.b, 0.5f), "Mutant Colour");
                // Companions that do not shoot close in to a desired distance of 1 unit.
                if (!profile.shootsBullets)
                {
                    (behaviorSpeculator.MovementBehaviors.Find(x => x is SimpleCompanionApproach) as SimpleCompanionApproach).DesiredDistance = 1f;
                }
            }
        }

        /// <summary>
        /// Rebuilds the companion and tries to keep its location. An override position wins over
        /// the current one. Vector2.zero acts as "no position", so a companion that sat exactly at
        /// the origin, with no override given, stays at the owner's position.
        /// </summary>
        public void ForceCompanionRegeneration(PlayerController owner, Vector2? overridePosition)
        {
            Vector2 oldPos = Vector2.zero;
            if (m_extantCompanion) {
                oldPos = m_extantCompanion.transform.position.XY();
            }
            if (overridePosition.HasValue) {
                oldPos = overridePosition.Value;
            }
            DestroyCompanion();

            CreateCompanion(owner);
            if (m_extantCompanion && oldPos != Vector2.zero) {
                m_extantCompanion.transform.position = oldPos.ToVector3ZisY(0);
                var rigidbody = m_extantCompanion.GetComponent<SpeculativeRigidbody>();
                if (rigidbody) {
                    // Reinitializing makes the physics body follow the teleported transform.
                    rigidbody.Reinitialize();
                }
            }
        }

        /// <summary>
        /// Only clears the reference. The old object is left alive, and DestroyCompanion will then
        /// ignore it.
        /// </summary>
        public void ForceDisconnectCompanion()
        {
            m_extantCompanion = null;
        }

        private void DestroyCompanion()
        {
            // Unity's overloaded bool also treats an already destroyed object as absent.
            if (!m_extantCompanion) { return; }
            UnityEngine.Object.Destroy(m_extantCompanion);
            m_extantCompanion = null;
        }

        public override void Pickup(PlayerController player)
        {
            base.Pickup(player);
            // This subscription is removed again in DisableEffect. Without that, later floors
            // would keep spawning companions.
            player.OnNewFloorLoaded += HandleNewFloor;
            CreateCompanion(player);
        }

        private void HandleNewFloor(PlayerController player)
        {
            DestroyCompanion();
            CreateCompanion(player);
        }

        public override void DisableEffect(PlayerController player)
        {
            DestroyCompanion();
            if (player) {
                player.OnNewFloorLoaded -= HandleNewFloor;
            }
            base.DisableEffect(player);
        }

        private float Speed {
            get {
                // A stat-modified profile speed of 5 gives 6.5 here. This getter throws if profile
                // is null, so it is used only inside the profile check.
                return MutantController.ModifyByStats(profile.speed, GeneDriver.MutantStatType.SPEED, profile) * 1.3f;
            }
        }
    }
}
