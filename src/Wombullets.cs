/*
 * Passive item that counts kills made by its holder and, on every sixth kill, spawns a randomised
 * mutant ally where the enemy died. With "The Miracle of Birth" synergy it spawns on every fourth
 * kill instead. Pickup hooks AnyDamageDealt and RoomClear onto player events, and DisableEffect
 * unhooks them. currentMutants keeps every spawned object so that clearing a room or losing the
 * item destroys them all. The kill counter resets only when a mutant spawns, so progress carries
 * over between rooms.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Gungeon;
using Alexandria.ItemAPI;

namespace ScienceGunMad
{
    public class Wombullets : PassiveItem
    {
        public static int ID;
        /// <summary>
        /// Builds the object, sprite and journal text, then registers the item through SetupItem
        /// with the "sgm" prefix. ID is read only after that call.
        /// </summary>
        public static void Init()
        {


            //The name of the item
            string itemName = "Wombullets";

            //Refers to an embedded png in the project.
            string resourceName = "ScienceGunMad/Resources/wombullets";

            //Create new GameObject
            GameObject obj = new GameObject(itemName);

            //Add a PassiveItem component to the object
            var item = obj.AddComponent<Wombullets>();

            //Adds a sprite component to the object and adds your texture to the item sprite collection
            ItemBuilder.AddSpriteToObject(itemName, resourceName, obj);

            //Ammonomicon entry variables
            string shortDesc = "Baby Boomer";
            string longDesc = "Every sixth enemy killed spawns a randomised mutant for the rest of the room."
            +
            "\n\n" +
            "One of the Geneticist's many inventions to be baselessly condemned as a \"crime against humanity\" by his peers. Originally intended as a way to utilize trees' \"limitless birthing potential\", it wasn't long before the Geneticist discovered that his creation did not actually create a womb inside an organism, but rather simply infected his subjects with a parasitoid that fed on their living flesh until emerging after their host's excruciating death."
                +
            "\n\n" +
            "Unsurprisingly, he considered this development a complete success.";

            ItemBuilder.SetupItem(item, shortDesc, longDesc, "sgm");

            //Set the rarity of the item
            item.quality = PickupObject.ItemQuality.A;

            ID = item.PickupObjectId;

            SaveAPI.SaveTools.SetupUnlockOnCustomFlag(item, SaveAPI.CustomDungeonFlags.GENEKILLED_LICH, true);
        }
        public int enemiesKilled = 0;
        public List<GameObject> currentMutants = new List<GameObject>();
        /// <summary>
        /// Read on every kill, and the check uses &gt;=. So if the synergy is gained while the
        /// counter stands at 4 or 5, the next kill already spawns a mutant.
        /// </summary>
        public int EnemiesRequired
        {
            get
            {
                return this.Owner && (this.Owner.PlayerHasActiveSynergy("The Miracle of Birth")) ? 4 : 6;
            }
        }

        /// <summary>
        /// Non-fatal hits are ignored. The killed enemy's position becomes the spawn point.
        /// </summary>
        private void AnyDamageDealt(float amt, bool fatal, HealthHaver target)
        {
            if (fatal)
            {
                this.enemiesKilled++;
                if(enemiesKilled >= EnemiesRequired)
                {
                    // Half of all spawns fly. The flag picks which GUID list the prefab comes from
                    // and is also stored in the profile.
                    bool flying = UnityEngine.Random.value <= 0.5f;
                    AIActor mutantPrefab = EnemyDatabase.GetOrLoadByGuid(flying ? BraveUtility.RandomElement(InitialiseMutants.flyingMutantGUIDS) : BraveUtility.RandomElement(InitialiseMutants.walkingMutantGUIDS));
                    Vector3 position = target.transform.position;
                    GameObject spawn = UnityEngine.Object.Instantiate<GameObject>(mutantPrefab.gameObject, position, Quaternion.identity);
                    var controller = spawn.GetOrAddComponent<MutantController>();
                    controller.Initialize(this.Owner);
                    if (controller.specRigidbody)
                    {
                        PhysicsEngine.Instance.RegisterOverlappingGhostCollisionExceptions(controller.specRigidbody);
                    }
                    Color colour = BraveUtility.RandomElement(GeneDriver.colours);
                    controller.tint = colour;
                    // Kept in a local because the same value feeds the profile and both movement
                    // speeds below.
                    float speed = UnityEngine.Random.Range(5f, 12f);
                    // Float Random.Range can return either end of its range, while the int
                    // overload excludes its maximum, so each trait is 0 to 35. The two traits may
                    // come out the same.
                    controller.profile = new GeneDriver.GeneticProfile
                    {
                        damagePerAttack = UnityEngine.Random.Range(5f, 33f),
                        flying = flying,
                        speed = speed,
                        traits =
                        {
                            (GeneDriver.TraitType)UnityEngine.Random.Range(0,36),
                            (GeneDriver.TraitType)UnityEngine.Random.Range(0,36)
                        },
                        shootsBullets = UnityEngine.Random.value <= 0.5f,
                        fireRate = UnityEngine.Random.Range(0.25f,4f)
                    };
                    AIActor aiActor = spawn.GetComponent<AIActor>();
                    BehaviorSpeculator behaviorSpeculator = spawn.GetComponent<BehaviorSpeculator>();
                    aiActor.BaseMovementSpeed = speed;
                    aiActor.MovementSpeed = speed;
                    // The tint is applied at half alpha under the "Mutant Colour" key, not at the
                    // colour's own alpha.
                    aiActor.gameActor.RegisterOverrideColor(new Color(colour.r, colour.g, colour.b, 0.5f), "Mutant Colour");
                    // Mutants that don't shoot get a desired distance of 1 on their companion
                    // approach behaviour.
                    if (!controller.profile.shootsBullets)
                    {
                        (behaviorSpeculator.MovementBehaviors.Find(x => x is SimpleCompanionApproach) as SimpleCompanionApproach).DesiredDistance = 1f;
                    }

                    currentMutants.Add(spawn);
                    // This is the only place the counter resets; room changes leave it untouched.
                    enemiesKilled = 0;
                }
            }
        }

        public void DeleteMutants()
        {
            // Destroys every tracked object from the back, then Clear empties the list so no stale
            // entries remain for the next room.
            for(int i = currentMutants.Count - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(currentMutants[i]);
            }
            currentMutants.Clear();
        }

        public void RoomClear(PlayerController player)
        {
            DeleteMutants();
        }

        public override void Pickup(PlayerController player)
        {
            base.Pickup(player);
            player.OnAnyEnemyReceivedDamage += AnyDamageDealt;
            player.OnRoomClearEvent += RoomClear;
        }
        /// <summary>
        /// Guarded on player because the handlers are unhooked from it. Mutants are destroyed first
        /// so none outlive the item.
        /// </summary>
        public override void DisableEffect(PlayerController player)
        {
            if (player)
            {
                DeleteMutants();
                player.OnAnyEnemyReceivedDamage -= AnyDamageDealt;
                player.OnRoomClearEvent -= RoomClear;
            }
            base.DisableEffect(player);
        }
    }
}
