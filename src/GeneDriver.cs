/*
 * An active item that samples enemies and, after five samples, turns them into a genetic code
 * item. While it is held, an arrow marks the nearest weakened, non-boss enemy within range. Using
 * the item on that enemy records a profile of it, with health, flight, speed, attack cooldowns and
 * listed traits and stat mods, then dissolves it with a burn effect. Once five profiles are
 * stored, the next use merges them, averaging the numbers and rolling traits, flight and shooting
 * by how often they appeared, and gives the player a GeneticCode carrying the result with a random
 * colour and mutant GUID. CanBeUsed and NearestValidEnemy apply the same health, boss and distance
 * test. Once five genetic codes are held, the driver replaces itself with a spent driver.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Gungeon;
using Alexandria.ItemAPI;
using System.Reflection;
using Dungeonator;
using Alexandria.Misc;

namespace ScienceGunMad
{
    /// <summary>
    /// GetLabel supplies the ILabelItem text, which is the number of stored profiles.
    /// </summary>
    public class GeneDriver : PlayerItem, ILabelItem
    {
        /// <summary>
        /// Profiles gathered since the last merge. DoEffect adds one per extraction and clears the
        /// list after a merge, so in normal use it holds zero to five entries.
        /// </summary>
        public List<GeneticProfile> CurrentStoredGeneticProfiles = new List<GeneticProfile>();
        /// <summary>
        /// Static prefab built by Init and instantiated at the feet of each sampled enemy, so Init
        /// must run before any extraction.
        /// </summary>
        public static GameObject GeneExtractionVFX;
        /// <summary>
        /// Keyed by enemy GUID. GenerateGeneticProfile copies the whole list for a matching enemy,
        /// and an enemy missing from this table adds no traits. The same trait coming from several
        /// profiles gains weight in MergeGeneticProfiles.
        /// </summary>
        public Dictionary<string, List<TraitType>> enemyTraits = new Dictionary<string, List<TraitType>>()
        {
            {"70216cae6c1346309d86d4a0b4603045", new List<TraitType> {TraitType.LEAD} },//gunjurer
            {"3cadf10c489b461f9fb8814abc1a09c1", new List<TraitType> {TraitType.RADIAL_ATTACK} },//candy skull
            {"8bb5578fba374e8aae8e10b754e61d62", new List<TraitType> {TraitType.HOMING} },//cubulon
            {"e5cffcfabfae489da61062ea20539887", new List<TraitType> {TraitType.SPLIT_SHOT} },//gun cultist
            {"d4a9836f8ab14f3fadd0f597438b1f1f", new List<TraitType> {TraitType.VOMIT} },//pumpkin bomb
            {"5f3abc2d561b4b9c9e72b879c6f10c7e", new List<TraitType> {TraitType.TRIPLE_SHOT, TraitType.FIRE_TRAIL} },//banana guy
            {"05cb719e0178478685dc610f8b3e8bfc", new List<TraitType> {TraitType.EXPLOSIVE_SHOT} },//heavy fish
            {"4db03291a12144d69fe940d5a01de376", new List<TraitType> {TraitType.TELEPORTATION} },//old knight
            {"56f5a0f2c1fc4bc78875aea617ee31ac", new List<TraitType> {TraitType.TELEPORTATION} },//old red shotgun kin
            {"e21ac9492110493baef6df02a2682a0d", new List<TraitType> {TraitType.RADIAL_ATTACK} },//skull snail
            {"128db2f0781141bcb505d8f00f9e4d47", new List<TraitType> {TraitType.TRIPLE_SHOT} },//black shotgun kin
            {"b54d89f9e802455cbb2b8a96a31e8259", new List<TraitType> {TraitType.TRIPLE_SHOT} },//green shotgun kin
            {"2752019b770f473193b08b4005dc781f", new List<TraitType> {TraitType.TRIPLE_SHOT, TraitType.LEAD } },//blue shotgun kin
            {"7f665bd7151347e298e4d366f8818284", new List<TraitType> {TraitType.TRIPLE_SHOT} },//red shotgun kin
            {"b1770e0f1c744d9d887cc16122882b4f", new List<TraitType> {TraitType.TRIPLE_SHOT, TraitType.PROJECTILE_CHAIN } },//bullet shotgun kin
            {"1bd8e49f93614e76b140077ff2e33f2b", new List<TraitType> {TraitType.TRIPLE_SHOT} },//brown shotgun kin
            {"044a9f39712f456597b9762893fbc19c", new List<TraitType> {TraitType.TRIPLE_SHOT, TraitType.WIGGLE, TraitType.FLAK } },//magic shotgun kin
            {"37340393f97f41b2822bc02d14654172", new List<TraitType> {TraitType.RADIAL_ATTACK, TraitType.BOUNCY } },//bee
            {"ddf12a4881eb43cfba04f36dd6377abb", new List<TraitType> {TraitType.TRIPLE_SHOT} },//robot bullet kin
            {"86dfc13486ee4f559189de53cfb84107", new List<TraitType> { TraitType.TRIPLE_SHOT} },//black bullet kin
            {"0239c0680f9f467dbe5c4aab7dd1eca6", new List<TraitType> {TraitType.BLOBULON_TRAIL} },//blue spirit
            {"042edb1dfb614dc385d5ad1b010f2ee3", new List<TraitType> {TraitType.BLOBULON_TRAIL} },//yellow spirit
            {"42be66373a3d4d89b91a35c9ff8adfec", new List<TraitType> {TraitType.BLOBULON_TRAIL} },//red spirit
            {"e61cab252cfb435db9172adc96ded75f", new List<TraitType> {TraitType.POISON_TRAIL, TraitType.POISON_INFLICT} },//green poison spirit
            {"fe3fe59d867347839824d5d9ae87f244", new List<TraitType> {TraitType.POISON_TRAIL, TraitType.POISON_INFLICT} },//yellow poison spirit
            {"b8103805af174924b578c98e95313074", new List<TraitType> {TraitType.POISON_TRAIL, TraitType.POISON_INFLICT} },//red poison spirit
            {"022d7c822bc146b58fe3b0287568aaa2", new List<TraitType> {TraitType.TRIPLE_SHOT, TraitType.FREEZE_INFLICT} },//ice spirit
            {"ccf6d241dad64d989cbcaca2a8477f01", new List<TraitType> {TraitType.FIRE_TRAIL} },//fire spirit
            {"062b9b64371e46e195de17b6f10e47c8", new List<TraitType> {TraitType.BLOBULON_TRAIL, TraitType.RADIAL_ATTACK, TraitType.PROJECTILE_CHAIN } },//final blobulord
            {"116d09c26e624bca8cca09fc69c714b3", new List<TraitType> {TraitType.RADIAL_ATTACK, TraitType.WIGGLE } },//fallen beetle
            {"864ea5a6a9324efc95a0dd2407f42810", new List<TraitType> {TraitType.RADIAL_ATTACK, TraitType.BLOBULON_TRAIL } },//horned beetle
            {"0b547ac6b6fc4d68876a241a88f5ca6a", new List<TraitType> {TraitType.RADIAL_ATTACK, TraitType.BOUNCE_RETURN } },//claybulon
            {"1bc2a07ef87741be90c37096910843ab", new List<TraitType> {TraitType.RADIAL_ATTACK, TraitType.BLOBULON_TRAIL, TraitType.BOUNCY, TraitType.FIRE_PROJECTILE_TRAIL, TraitType.POISON_PROJECTILE_TRAIL, TraitType.BOUNCE_RETURN } },//lich
            {"af84951206324e349e1f13f9b7b60c1a", new List<TraitType> {TraitType.HOMING, TraitType.FLAK } },//professor goopton
            {"21dd14e5ca2a4a388adab5b11b69a1e1", new List<TraitType> {TraitType.TRIPLE_SHOT, TraitType.LASER_PROJECTILES} },//leadbulin
            {"d5a7b95774cd41f080e517bea07bf495", new List<TraitType> {TraitType.PROJECTILE_CHAIN } },//mutant bullet kin
            {"2d4f8b5404614e7d8b235006acde427a", new List<TraitType> {TraitType.SPLIT_SHOT } },//keybulon
            {"b4666cb6ef4f4b038ba8924fd8adf38f", new List<TraitType> {TraitType.EXPLOSIVE_SHOT, TraitType.SELF_DETONATE } },//gas bulon
            {"7ec3e8146f634c559a7d58b19191cd43", new List<TraitType> { TraitType.TELEPORTATION, TraitType.TELEPORTING_BULLETS } },//metal gear rex
            {"1a4872dafdb34fd29fe8ac90bd2cea67", new List<TraitType> {TraitType.RADIAL_ATTACK, TraitType.BOUNCY } },//cannonbalrog
            {"981d358ffc69419bac918ca1bdf0c7f7", new List<TraitType> {TraitType.RADIAL_ATTACK } },//aged bullat
            {"206405acad4d4c33aac6717d184dc8d4", new List<TraitType> {TraitType.TELEPORTATION } },//bullat
            {"c4fba8def15e47b297865b18e36cbef8", new List<TraitType> {TraitType.TELEPORTATION, TraitType.BULLET_REFLECTION } },//mine flayer
            {"9b2cf2949a894599917d4d391a0b7394", new List<TraitType> { TraitType.TELEPORTATION} },//gun nut
            {"56fb939a434140308b8f257f0f447829", new List<TraitType> { TraitType.TELEPORTING_BULLETS, TraitType.HOMING} },//arms dealer
            {"c0ff3744760c4a2eb0bb52ac162056e6", new List<TraitType> { TraitType.DELAYED_MOTION } },//green revolvenant
            {"6f22935656c54ccfb89fca30ad663a64", new List<TraitType> { TraitType.DELAYED_MOTION} },//gold revolvenant
            {"a400523e535f41ac80a43ff6b06dc0bf", new List<TraitType> { TraitType.DELAYED_MOTION} },//blue revolkin
            {"216fd3dfb9da439d9bd7ba53e1c76462", new List<TraitType> { TraitType.DELAYED_MOTION} },//gold revolkin
            {"78e0951b097b46d89356f004dda27c42", new List<TraitType> { TraitType.DELAYED_MOTION} },//black revolkin
            {"f155fd2759764f4a9217db29dd21b7eb", new List<TraitType> { TraitType.SELF_SHUNT, TraitType.FREEZE_INFLICT} },//apprentice gunjurer
            {"ec8ea75b557d4e7b8ceeaacdf6f8238c", new List<TraitType> { TraitType.SEXTUPLE_SHOT} },//ammoconda
            {"463d16121f884984abe759de38418e48", new List<TraitType> { TraitType.PROJECTILE_CHAIN} },//gunbine
            {"383175a55879441d90933b5c4e60cf6f", new List<TraitType> { TraitType.SEXTUPLE_SHOT, TraitType.FLAK} },//gunreaper
            {"ac986dabc5a24adab11d48a4bccf4cb1", new List<TraitType> { TraitType.LASER_PROJECTILES, TraitType.PLUS_SHOT} },//van darkly
            {"48d74b9c65f44b888a94f9e093554977", new List<TraitType> { TraitType.LASER_PROJECTILES, TraitType.X_SHOT} },//thark
            {"c5a0fd2774b64287bf11127ca59dd8b4", new List<TraitType> { TraitType.LASER_PROJECTILES, TraitType.X_SHOT} },//ox
            {"b67ffe82c66742d1985e5888fd8e6a03", new List<TraitType> { TraitType.LASER_PROJECTILES, TraitType.PLUS_SHOT} },//trigger twin
            {"d9632631a18849539333a92332895ebd", new List<TraitType> { TraitType.LASER_PROJECTILES, TraitType.PLUS_SHOT} },//trigun twins
            {"1898f6fe1ee0408e886aaf05c23cc216", new List<TraitType> { TraitType.LASER_PROJECTILES, TraitType.PLUS_SHOT} },//ak47
            {"abd816b0bcbf4035b95837ca931169df", new List<TraitType> { TraitType.LASER_PROJECTILES, TraitType.X_SHOT} },//conroy
            {"07d06d2b23cc48fe9f95454c839cb361", new List<TraitType> { TraitType.LASER_PROJECTILES, TraitType.X_SHOT} },//veteran shotgun kin
            {"57255ed50ee24794b7aac1ac3cfb8a95", new List<TraitType> { TraitType.SELF_SHUNT} },//old coordinate kin
            {"9b4fb8a2a60a457f90dcf285d34143ac", new List<TraitType> { TraitType.TRIPLE_SHOT, TraitType.BULLET_REFLECTION} },//boss kin
            {"2b6854c0849b4b8fb98eb15519d7db1c", new List<TraitType> { TraitType.RADIAL_ATTACK} },//candle kid
            {"4d37ce3d666b4ddda8039929225b7ede", new List<TraitType> { TraitType.SELF_DETONATE} },//bomb kid
            {"c0260c286c8d4538a697c5bf24976ccf", new List<TraitType> { TraitType.SELF_DETONATE} },//new bomb kid
            {"19b420dec96d4e9ea4aebc3398c0ba7a", new List<TraitType> { TraitType.SELF_DETONATE, TraitType.BLANK, TraitType.SELF_SHUNT} },//stick kid
            {"5f15093e6f684f4fb09d3e7e697216b4", new List<TraitType> { TraitType.SELF_DETONATE} },//bomb
            {"6b7ef9e5d05b4f96b04f05ef4a0d1b18", new List<TraitType> { TraitType.SELF_SHUNT} },//chancellor
            {"98fdf153a4dd4d51bf0bafe43f3c77ff", new List<TraitType> { TraitType.SELF_SHUNT, TraitType.ELECTRIC_SHOT} },//chair
            {"c5b11bfc065d417b9c4d03a5e385fe2c", new List<TraitType> { TraitType.FLAK} },//cultist
            {"ffdc8680bdaa487f8f31995539f74265", new List<TraitType> { TraitType.FIRE_INFLICT, TraitType.FIRE_TRAIL, TraitType.SELF_SHUNT, TraitType.RADIAL_ATTACK } },//cursed cultist
            {"d8a445ea4d944cc1b55a40f22821ae69", new List<TraitType> { TraitType.FIRE_INFLICT, TraitType.FIRE_TRAIL, TraitType.BULLET_EXHAUST_SHUNT, TraitType.RADIAL_ATTACK } },//old chancellor
            {"43426a2e39584871b287ac31df04b544", new List<TraitType> { TraitType.TELEPORTATION, TraitType.TELEPORTING_BULLETS, TraitType.FLAK } },//fake gunjurer
            {"9d50684ce2c044e880878e86dbada919", new List<TraitType> { TraitType.FIRE_INFLICT, TraitType.FIRE_TRAIL } },//manuel
            {"f905765488874846b7ff257ff81d6d0c", new List<TraitType> { TraitType.SPORE_CLOUD} },//budgie
            {"72d2f44431da43b8a3bae7d8a114a46d", new List<TraitType> { TraitType.BULLET_EXHAUST_SHUNT} },//ledge
            {"226fd90be3a64958a5b13cb0a4f43e97", new List<TraitType> { TraitType.SELF_SHUNT} },//cage
            {"3b0bd258b4c9432db3339665cc61c356", new List<TraitType> { TraitType.RADIAL_ATTACK} },//wallmonger
            {"37de0df92697431baa47894a075ba7e9", new List<TraitType> { TraitType.FIRE_INFLICT} },//kcmf
            {"98ca70157c364750a60f5e0084f9d3e2", new List<TraitType> { TraitType.TELEPORTATION, TraitType.WEB_PROJECTILE_TRAIL} },//tarantula
            {"8a9e9bedac014a829a48735da6daf3da", new List<TraitType> { TraitType.X_SHOT} },//maze bot
            {"80ab6cd15bfc46668a8844b2975c6c26", new List<TraitType> { TraitType.TRIPLE_SHOT} },//duct
            {"e861e59012954ab2b9b6977da85cb83c", new List<TraitType> { TraitType.LEAD} },//lead maiden
            {"cd4a4b7f612a4ba9a720b9f97c52f38c", new List<TraitType> { TraitType.HOMING, TraitType.HOMING_BOUNCE, TraitType.BULLET_REFLECTION} },//bookllets
            {"98ea2fe181ab4323ab6e9981955a9bca", new List<TraitType> { TraitType.RADIAL_ATTACK} },//mouser
            {"b70cbd875fea498aa7fd14b970248920", new List<TraitType> { TraitType.BULLET_EXHAUST_SHUNT} },//pot of greed
            {"3e98ccecf7334ff2800188c417e67c15", new List<TraitType> { TraitType.TELEPORTING_BULLETS} },//cannon bullet
            {"eed5addcc15148179f300cc0d9ee7f94", new List<TraitType> { TraitType.SPORE_CLOUD} },//blobulord boss
            {"9215d1a221904c7386b481a171e52859", new List<TraitType> { TraitType.HOMING, TraitType.HOMING_BOUNCE, TraitType.BULLET_REFLECTION} },//boss bullet
            {"844657ad68894a4facb1b8e1aef1abf9", new List<TraitType> { TraitType.WIGGLE, TraitType.PROJECTILE_CHAIN } }//inik
        };//traits do not account for ammomonomicon or nakatomione locations as the former are too many and too inconsistent and the latter usually serve as cameos
        /// <summary>
        /// Weight added in MergeGeneticProfiles for each profile that carries one of these traits,
        /// in place of the default 0.25. For example, TRIPLE_SHOT from three profiles sums to 0.6,
        /// while an unlisted trait from three profiles reaches 0.75.
        /// </summary>
        public Dictionary<TraitType, float> overrideDominance = new Dictionary<TraitType, float>()
        {
            {TraitType.RADIAL_ATTACK, 0.15f},
            {TraitType.TRIPLE_SHOT, 0.20f},
        };
        /// <summary>
        /// Stat mods keyed by enemy GUID. They are copied into each profile and then concatenated,
        /// uncombined, into the merged profile, so extracting the same enemy twice passes its mods
        /// on twice.
        /// </summary>
        public Dictionary<string, List<InherentStatMod>> inherentEnemyStatMods = new Dictionary<string, List<InherentStatMod>>()
        {
            { "6b7ef9e5d05b4f96b04f05ef4a0d1b18", new List<InherentStatMod>
            {
                new InherentStatMod{ stat= MutantStatType.KNOCKBACK, amount=2 },
                new InherentStatMod{ stat= MutantStatType.DAMAGE, amount=0.5f },
            } },//chancellor
            { "98fdf153a4dd4d51bf0bafe43f3c77ff", new List<InherentStatMod>
            {
                new InherentStatMod{ stat= MutantStatType.KNOCKBACK, amount=2 },
            } },//chair
            { "31a3ea0c54a745e182e22ea54844a82d", new List<InherentStatMod>
            {
                new InherentStatMod{ stat= MutantStatType.ACCURACY, amount=0.2f },
                new InherentStatMod{ stat= MutantStatType.SHOTSPEED, amount=2 },
            } },//old chancellor
            { "c5b11bfc065d417b9c4d03a5e385fe2c", new List<InherentStatMod>
            {
                new InherentStatMod{ stat= MutantStatType.ACCURACY, amount=0.2f },
                new InherentStatMod{ stat= MutantStatType.SHOTSPEED, amount=2 },
            } },//cultist
        };
        /// <summary>
        /// Palette from which DoEffect picks the mutant's colour at random on each merge.
        /// </summary>
        public static List<Color> colours = new List<Color>
        {
            new Color(0.9490196f, 0.45490196f, 0.88235295f),
            Color.red,
            new Color(0.9411765f, 0.627451f, 0.08627451f),
            Color.yellow,
            Color.green,
            Color.blue,
            new Color(0.67058825f, 0.08627451f, 0.9411765f),
            Color.cyan,
            new Color(0.50980395f, 0.9019608f, 0.88235295f)
        };

        /// <summary>
        /// Enemy the arrow was last placed over. Update compares it with NearestValidEnemy so the
        /// arrow is only rebuilt when the target changes.
        /// </summary>
        private AIActor lastnearestenemy;
        /// <summary>
        /// Arrow effect currently shown, if any; it is destroyed before a new arrow is created.
        /// </summary>
        private GameObject extantArrow;

        /// <summary>
        /// Builds the item prefab and the static extraction VFX. This must run once before any
        /// GeneDriver instance is used.
        /// </summary>
        public static void Init()
        {
            string itemName = "Gene Driver";
            string resourcePath = "ScienceGunMad/Resources/genedriver";
            GameObject gameObject = new GameObject(itemName);
            var driver = gameObject.AddComponent<GeneDriver>();
            ItemBuilder.AddSpriteToObject(itemName, resourcePath, gameObject);
            string shortDesc = "Monster Mashing";
            string longDesc = "A marvel of modern science. After weakening enemies through clinical application of bullets, the Gene Driver can be used to extract part of the creature's genetic code.\n\nCollecting enough genetic information allows the user to engineer a monster of their very own, combining the traits of the sample subjects!\n\nPlease note that the Gene Driver has not, and will not be submitted to the ethics board for review.";
            ItemBuilder.SetupItem(driver, shortDesc, longDesc, "sgm");
            // Timed cooldown of 0.2 seconds between uses.
            ItemBuilder.SetCooldownType(driver, ItemBuilder.CooldownType.Timed, 0.2f);
            // Holding the driver adds one to the player's active item capacity.
            ItemBuilder.AddPassiveStatModifier(driver, PlayerStats.StatType.AdditionalItemCapacity, 1f, StatModifier.ModifyMethod.ADDITIVE);
            driver.consumable = false;
            driver.quality = ItemQuality.EXCLUDED;

            List<string> animationPaths = new List<string>()
            {
                "ScienceGunMad/Resources/VFX/geneextractionvfx_001",
                "ScienceGunMad/Resources/VFX/geneextractionvfx_002",
                "ScienceGunMad/Resources/VFX/geneextractionvfx_003",
                "ScienceGunMad/Resources/VFX/geneextractionvfx_004",
                "ScienceGunMad/Resources/VFX/geneextractionvfx_005",
                "ScienceGunMad/Resources/VFX/geneextractionvfx_006",
                "ScienceGunMad/Resources/VFX/geneextractionvfx_007",
                "ScienceGunMad/Resources/VFX/geneextractionvfx_008"
            };

            // 60 / 6 is integer division giving 10 frames per second, so the eight frames play
            // over 0.8 seconds. The lower-centre anchor lines the effect up with the enemy's
            // WorldBottomCenter, where it is spawned.
            GeneExtractionVFX = VFXToolbox.CreateVFX("GeneExtractionVFX", animationPaths, 60 / 6,
                dims: new IntVector2(48, 67), anchorType: tk2dBaseSprite.Anchor.LowerCenter);
        }


        public string GetLabel()
        {
            // The label is only the profile count, so it reads 0 right after a merge.
            return CurrentStoredGeneticProfiles.Count().ToString();
        }
        /// <summary>
        /// Chooses between merging and extracting by the stored count. CanBeUsed allows a call only
        /// when one of the two branches has valid input.
        /// </summary>
        public override void DoEffect(PlayerController user)
        {
            // With five profiles stored, the use merges them instead of extracting; CanBeUsed
            // returns true here even with no enemy nearby.
            if (CurrentStoredGeneticProfiles.Count() >= 5)
            {
                //Create a custom mutant and give it to the player
                GeneticProfile mergedCode = MergeGeneticProfiles();
                // Trait names of the merged profile, shown rising over the player one per second.
                List<string> text = new List<string>();
                foreach (var trait in mergedCode.traits)
                {
                    text.Add(trait.ToString());
                }
                // Runs on the player, so the names keep rising after SpendDriver below removes
                // the driver.
                user.StartCoroutine(doTimedText(text, LastOwner.CenterPosition, Color.green));

                // A fresh copy of the GeneticCode pickup is instantiated, so each merge yields a
                // separate item carrying its own profile, colour and mutant GUID.
                GameObject geneticcodeprefab = UnityEngine.Object.Instantiate((PickupObjectDatabase.GetById(GeneticCode.ID) as GeneticCode).gameObject);
                GeneticCode geneticCode = geneticcodeprefab.GetComponent<GeneticCode>();
                geneticCode.chosenMutantColour = BraveUtility.RandomElement(colours);
                geneticCode.profile = mergedCode;
                // The rolled flying flag decides which mutant GUID pool is drawn from.
                if (mergedCode.flying)
                    geneticCode.chosenMutantGuid = BraveUtility.RandomElement(InitialiseMutants.flyingMutantGUIDS);
                else
                    geneticCode.chosenMutantGuid = BraveUtility.RandomElement(InitialiseMutants.walkingMutantGUIDS);
                PassiveItem passiveItem = geneticCode.GetComponent<PassiveItem>();
                EncounterTrackable encounterTrackable = passiveItem.GetComponent<EncounterTrackable>();
                // The encounter notification is turned off and the pickup VFX suppressed, so the
                // item is added without the usual pickup fanfare.
                if (encounterTrackable != null)
                {
                    encounterTrackable.DoNotificationOnEncounter = false;
                }
                passiveItem.suppressPickupVFX = true;
                passiveItem.Pickup(LastOwner);
                // Cleared only after the pickup, so the next use starts a new collection and the
                // label drops to 0.
                CurrentStoredGeneticProfiles.Clear();
            }
            else
            {
                //Get blasted enemy
                var enemy = MathsAndLogicHelper.GetNearestEnemyToPosition(user.CenterPosition);
                // Uses the same nearest-enemy lookup as CanBeUsed, so the sampled enemy is the one
                // that passed the health and distance test. Passing true shows its trait names
                // above it.
                CurrentStoredGeneticProfiles.Add(GenerateGeneticProfile(enemy, true));
                // The extraction effect is placed at the enemy's bottom centre before the enemy is
                // erased.
                UnityEngine.Object.Instantiate(GeneExtractionVFX, enemy.sprite.WorldBottomCenter, Quaternion.identity);
                // Zero motion keeps the dissolving copy in place. The coroutine runs on the player
                // because the enemy is erased inside it.
                user.StartCoroutine(HandleEnemyDeath(enemy, Vector2.zero));
            }
            // Checked after either branch, so the merge that hands over the fifth genetic code
            // also swaps the driver out during the same use.
            if (user.GetNumberOfItemInInventory(GeneticCode.ID) >= 5)
            {
                //Remove self, add spent parts
                user.StartCoroutine(SpendDriver(user, this));
            }
            base.DoEffect(user);
        }
        /// <summary>
        /// Each string becomes a rising, fading label at the same position, started one second
        /// apart. For example, three traits start at 0, 1 and 2 seconds, and the coroutine ends at
        /// 3 seconds. A null list shows nothing.
        /// </summary>
        public IEnumerator doTimedText(List<string> text, Vector2 position, Color textColor)
        {
            if (text != null)
            {
                foreach (var t in text)//for each label
                {
                    VFXToolbox.DoRisingStringFade(t, position, textColor, 3, 1);
                    yield return new WaitForSeconds(1);//wait a bit, so the VFX system doesn't process them all at once
                }
            }
        }
        /// <summary>
        /// The coroutine has no yield before its work, so StartCoroutine runs all of it at once. It
        /// removes the driver by its pickup ID, gives the spent driver, and plays a ring effect and
        /// a break sound at the player.
        /// </summary>
        public static IEnumerator SpendDriver(PlayerController user, GeneDriver item)
        {
            user.RemoveActiveItem(item.PickupObjectId);
            LootEngine.TryGivePrefabToPlayer(PickupObjectDatabase.GetById(SpentDriver.ID).gameObject, user, false);
            UnityEngine.Object.Instantiate(SpentDriver.HighPriestImplosionRing, user.specRigidbody.UnitCenter, Quaternion.identity);
            AkSoundEngine.PostEvent("Play_obj_computer_break_01", user.gameObject);
            yield break;
        }
        /// <summary>
        /// Only DoEffect calls this, and only with at least five stored profiles, so the averaged
        /// lists below are never empty.
        /// </summary>
        public GeneticProfile MergeGeneticProfiles()
        {
            //Avg out ranged values, roll flying and bullet shooting by frequency, pick traits based on frequency      
            GeneticProfile merged = new GeneticProfile();
            // Each flying or shooting profile adds 0.2, so with five profiles the total is the
            // share of profiles that fly or shoot. For example, three flyers give a 0.6 chance.
            float flyingFrequency = 0;
            float bulletFrequency = 0;
            List<float> moveSpeeds = new List<float>();
            List<float> hps = new List<float>();
            List<float> fireRates = new List<float>();

            // Maps each distinct trait to its summed weight across all profiles.
            Dictionary<TraitType, float> traitDict = new Dictionary<TraitType, float>();

            foreach (var profile in CurrentStoredGeneticProfiles)
            {
                if (profile.flying) flyingFrequency += 0.2f;
                if (profile.shootsBullets) bulletFrequency += 0.2f;
                moveSpeeds.Add(profile.speed);
                hps.Add(profile.maxHP);
                fireRates.Add(profile.fireRate);
                // Stat mods are appended as they are, without combining duplicates.
                merged.inherentStatMods.AddRange(profile.inherentStatMods);
                foreach (var trait in profile.traits)
                {
                    if (traitDict.ContainsKey(trait))
                    {
                        // A repeated trait adds its override weight, or 0.25 by default.
                        // RADIAL_ATTACK in four profiles reaches 0.6, while a default trait in
                        // four profiles reaches 1.0.
                        traitDict[trait] += overrideDominance.ContainsKey(trait) ? overrideDominance[trait] : 0.25f;
                    }
                    else
                    {
                        traitDict.Add(trait, overrideDominance.ContainsKey(trait) ? overrideDominance[trait] : 0.25f);
                    }
                }
            }
            //guarantee 1-3 random traits depending on how many there are
            if (traitDict.Keys.Count > 10)
            {
                for (int i = 0; i < 3; i++)
                {
                    // The integer Random.Range excludes its maximum, so j runs from 0 to Count -
                    // 1. Count is read again after each removal.
                    int j = UnityEngine.Random.Range(0, traitDict.Count);
                    merged.traits.Add(traitDict.ElementAt(j).Key);
                    traitDict.Remove(traitDict.ElementAt(j).Key);
                }
            }
            else if (traitDict.Keys.Count >= 5)
            {
                for (int i = 0; i < 2; i++)
                {
                    int j = UnityEngine.Random.Range(0, traitDict.Count);
                    merged.traits.Add(traitDict.ElementAt(j).Key);
                    traitDict.Remove(traitDict.ElementAt(j).Key);
                }
            }
            else if (traitDict.Keys.Count > 0)
            {
                int j = UnityEngine.Random.Range(0, traitDict.Count);
                merged.traits.Add(traitDict.ElementAt(j).Key);
                traitDict.Remove(traitDict.ElementAt(j).Key);
            }

            //run chance on the rest
            foreach (var trait in traitDict.Keys)
            {
                // Each remaining trait is kept when a roll in 0 to 1 is at most its weight, so a
                // weight of 1 or more always passes. A default trait in all five profiles sums to
                // 1.25 and is always kept.
                if (UnityEngine.Random.value <= traitDict[trait]) merged.traits.Add(trait);
            }

            if (UnityEngine.Random.value <= flyingFrequency) merged.flying = true;
            if (UnityEngine.Random.value <= bulletFrequency) merged.shootsBullets = true;
            // Damage is a third of the mean max HP. For example, HPs of 15, 20, 25, 30 and 60
            // average 30, giving a damage of 10.
            merged.damagePerAttack = hps.ToArray().Average() / 3;
            merged.speed = moveSpeeds.ToArray().Average();
            // Averages each profile's cooldown sum produced by GenerateGeneticProfile.
            merged.fireRate = fireRates.ToArray().Average();
            return merged;
        }
        public override bool CanBeUsed(PlayerController user)
        {
            // A ready merge is always usable, whether or not an enemy is near.
            if (CurrentStoredGeneticProfiles.Count() >= 5) return true;
            var enemy = MathsAndLogicHelper.GetNearestEnemyToPosition(user.CenterPosition);
            // An extraction needs the nearest enemy within 5 units to have a HealthHaver, not be a
            // boss, and have under 8 current health. NearestValidEnemy applies the same test for
            // the arrow.
            if (enemy != null && Vector2.Distance(enemy.Position, user.CenterPosition) <= 5f)
            {
                if (enemy.healthHaver && !enemy.healthHaver.IsBoss && enemy.healthHaver.currentHealth < 8f)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Removes the enemy at once and shows a dissolving copy of its current sprite instead. The
        /// copy glows and burns out over 2.5 seconds while drifting one unit per second along
        /// motionDirection, then is destroyed. A zero direction normalizes to zero, so the copy
        /// stays still.
        /// </summary>
        public static IEnumerator HandleEnemyDeath(AIActor target, Vector2 motionDirection)
        {
            // Borrows the particle prefab from the CombineEvaporateEffect on the first projectile
            // of gun 519's alternate volley.
            CombineEvaporateEffect origEvap = ((PickupObjectDatabase.GetById(519) as Gun).alternateVolley.projectiles[0].projectiles[0]).GetComponent<CombineEvaporateEffect>();

            // From here on the real enemy is gone, and everything the player sees is the sprite
            // copy.
            target.EraseFromExistenceWithRewards(false);

            Transform imageParent = CreateEmptySprite(target);
            tk2dSprite spriteCopy = imageParent.GetComponentInChildren<tk2dSprite>();
            GameObject particleObject = UnityEngine.Object.Instantiate(origEvap.ParticleSystemToSpawn, spriteCopy.WorldCenter.ToVector3ZisY(0f), Quaternion.identity);
            ParticleSystem part = particleObject.GetComponent<ParticleSystem>();
            particleObject.transform.parent = imageParent;
            if (spriteCopy)
            {
                particleObject.transform.position = spriteCopy.WorldCenter;
                Bounds bounds = spriteCopy.GetBounds();
                ParticleSystem.ShapeModule shape = part.shape;
                // The particle emitter shape is sized to the sprite's full width and height
                // (extents doubled) with a thin depth, so particles spread over the whole copy.
                shape.scale = new Vector3(bounds.extents.x * 2f, bounds.extents.y * 2f, 0.125f);
            }
            float elapsed = 0f;
            float duration = 2.5f;
            // Switches the copy's material to its tinting and emissive keywords and lifts the
            // brightness clamp before the emissive and burn values are animated.
            spriteCopy.renderer.material.DisableKeyword("TINTING_OFF");
            spriteCopy.renderer.material.EnableKeyword("TINTING_ON");
            spriteCopy.renderer.material.DisableKeyword("EMISSIVE_OFF");
            spriteCopy.renderer.material.EnableKeyword("EMISSIVE_ON");
            spriteCopy.renderer.material.DisableKeyword("BRIGHTNESS_CLAMP_ON");
            spriteCopy.renderer.material.EnableKeyword("BRIGHTNESS_CLAMP_OFF");
            spriteCopy.renderer.material.SetFloat("_EmissiveThresholdSensitivity", 5);
            spriteCopy.renderer.material.SetFloat("_EmissiveColorPower", 1);
            int emId = Shader.PropertyToID("_EmissivePower");
            // t runs from 0 to 1 over 2.5 seconds. At 1.25 seconds t is 0.5, giving an emissive
            // power of 5.5 and a burn amount of 0.5.
            while (elapsed < duration)
            {
                elapsed += BraveTime.DeltaTime;
                float t = elapsed / duration;
                spriteCopy.renderer.material.SetFloat(emId, Mathf.Lerp(1, 10, t));
                spriteCopy.renderer.material.SetFloat("_BurnAmount", t);
                imageParent.position += motionDirection.ToVector3ZisY().normalized * BraveTime.DeltaTime;
                yield return null;
            }
            // Destroying the parent also removes the child sprite and the particle system attached
            // to it.
            UnityEngine.Object.Destroy(imageParent.gameObject);
            yield break;
        }
        /// <summary>
        /// Makes a standalone sprite with the enemy's collection and current frame at the enemy's
        /// position. It is wrapped in a parent centred on the sprite, so moving the parent moves
        /// the sprite and any particles attached to it.
        /// </summary>
        private static Transform CreateEmptySprite(AIActor target)
        {
            GameObject container = new GameObject("suck image");
            container.layer = target.gameObject.layer;
            tk2dSprite sprite = container.AddComponent<tk2dSprite>();
            container.transform.parent = SpawnManager.Instance.VFX;
            sprite.SetSprite(target.sprite.Collection, target.sprite.spriteId);
            sprite.transform.position = target.sprite.transform.position;
            GameObject imageParent = new GameObject("image parent");
            // The parent is positioned at the sprite's world centre before the sprite is
            // reparented, so the sprite keeps its place on screen.
            imageParent.transform.position = sprite.WorldCenter;
            sprite.transform.parent = imageParent.transform;
            sprite.usesOverrideMaterial = true;
            // Copies the enemy's palette texture when it has one, so recoloured variants keep
            // their colours while dissolving.
            if (target.optionalPalette != null)
            {
                sprite.renderer.material.SetTexture("_PaletteTex", target.optionalPalette);
            }
            return imageParent.transform;
        }
        /// <summary>
        /// An enemy that is null, lacks a HealthHaver or has an empty GUID gets a default profile
        /// with zero stats and no traits.
        /// </summary>
        public GeneticProfile GenerateGeneticProfile(AIActor enemy, bool doText = false)
        {
            GeneticProfile profile = new GeneticProfile();
            if (enemy && enemy.healthHaver && !string.IsNullOrEmpty(enemy.EnemyGuid))
            {
                profile.maxHP = enemy.healthHaver.maximumHealth;
                profile.flying = enemy.IsFlying;
                profile.speed = enemy.BaseMovementSpeed;

                if (enemyTraits.ContainsKey(enemy.EnemyGuid)) profile.traits.AddRange(enemyTraits[enemy.EnemyGuid]);
                if (inherentEnemyStatMods.ContainsKey(enemy.EnemyGuid)) profile.inherentStatMods.AddRange(inherentEnemyStatMods[enemy.EnemyGuid]);

                List<float> cds = new List<float>();
                List<float> attackCds = new List<float>();
                // Shooting is detected on top-level attack behaviours and one level into behaviour
                // groups. Cooldowns are read only from top-level BasicAttackBehavior entries.
                if (enemy.behaviorSpeculator)
                {
                    foreach (var behav in enemy.behaviorSpeculator.AttackBehaviors)
                    {
                        if (BehaviourShootsBullets(behav))
                        {
                            profile.shootsBullets = true;
                        }
                        List<AttackBehaviorBase> behavs = null;
                        if (behav.IsAttackBehaviorGroup(out behavs))
                        {
                            foreach (var behav1 in behavs)
                            {
                                if (BehaviourShootsBullets(behav1))
                                {
                                    profile.shootsBullets = true;
                                }
                            }
                        }
                        if (behav is BasicAttackBehavior)
                        {
                            cds.Add((behav as BasicAttackBehavior).Cooldown);
                            attackCds.Add((behav as BasicAttackBehavior).AttackCooldown);
                        }
                    }
                }
                // Defaults apply when no cooldowns are found, giving a fireRate of 1 + 0.5 = 1.5.
                // For example, cooldowns of 2 and 4 with attack cooldowns of 1 and 1 give 3 + 1 =
                // 4.
                if (cds.Count == 0) cds.Add(1);
                if (attackCds.Count == 0) attackCds.Add(0.5f);
                float realCD = cds.Count >= 2 ? cds.ToArray().Average() : cds[0];
                float realAttackCD = attackCds.Count >= 2 ? attackCds.ToArray().Average() : attackCds[0];
                profile.fireRate = realCD + realAttackCD;
            }

            // The label position is read now, while the enemy still exists. The coroutine runs on
            // the GameManager, so the labels keep going after the enemy is erased.
            if (profile.traits != null && doText)
            {
                List<string> text = new List<string>();
                foreach (var trait in profile.traits)
                {
                    text.Add(trait.ToString());
                }
                if (text.Count > 0)
                {
                    // Profiles with no traits show no labels.
                    GameManager.Instance.StartCoroutine(doTimedText(text, enemy.sprite.WorldTopCenter, Color.white));
                }
            }
            return profile;
        }
        public bool BehaviourShootsBullets(AttackBehaviorBase behav)
        {
            // Counts as a shooter if the behaviour is one of these five types; any other behaviour
            // type does not set shootsBullets.
            if (behav is ShootGunBehavior || behav is ShootBehavior || behav is ShootBeamBehavior || behav is SpinAttackBehavior || behav is WizardSpinShootBehavior) return true;
            return false;
        }

        /// <summary>
        /// Returns null when there is no owner or no enemy, or when the nearest enemy fails the
        /// same test as in CanBeUsed. Each read does a fresh nearest-enemy lookup.
        /// </summary>
        public AIActor NearestValidEnemy
        {
            get
            {
                if (LastOwner == null)
                {
                    return null;
                }
                AIActor result = MathsAndLogicHelper.GetNearestEnemyToPosition(LastOwner.CenterPosition);
                if (result == null) return null;
                if (result.healthHaver && !result.healthHaver.IsBoss && result.healthHaver.currentHealth < 8f
                    && Vector2.Distance(result.Position, LastOwner.CenterPosition) <= 5f)
                {
                    return result;
                }
                return null;
            }
        }
        public override void Update()
        {
            // The arrow is only rebuilt when the valid target changes, including a change to or
            // from null.
            if (this.lastnearestenemy != this.NearestValidEnemy)
            {
                if (extantArrow)
                {
                    UnityEngine.Object.Destroy(extantArrow);
                }
                if (this.NearestValidEnemy != null)
                {
                    // The arrow is attached to the enemy with a (0, 2) offset.
                    extantArrow = this.NearestValidEnemy.PlayEffectOnActor(Module.spinningArrow, new Vector3(0, 2), true, true, false);
                }
                // Stored even when null, so with no target the arrow is not rebuilt every frame.
                this.lastnearestenemy = this.NearestValidEnemy;
            }
            base.Update();
        }
        /// <summary>
        /// Data carried from extraction into the merge and then into GeneticCode. damagePerAttack
        /// is only set by MergeGeneticProfiles; extraction leaves it at zero.
        /// </summary>
        public class GeneticProfile
        {
            public float speed;
            public float maxHP;
            public bool flying;
            public List<TraitType> traits = new List<TraitType>();
            public bool shootsBullets;
            public float fireRate;
            public float damagePerAttack;
            public List<InherentStatMod> inherentStatMods = new List<InherentStatMod>();
        }
        public class InherentStatMod
        {
            public MutantStatType stat;
            public float amount;
            /// <summary>
            /// Defaults to true, and none of the entries in inherentEnemyStatMods change it.
            /// </summary>
            public bool multiplicative = true;
        }
        public enum MutantStatType
        {
            SPEED,
            DAMAGE,
            FIRERATE,
            SHOTSPEED,
            KNOCKBACK,
            ACCURACY,
        }
        /// <summary>
        /// Trait names are shown on screen through ToString, so renaming a value changes the label
        /// text players see.
        /// </summary>
        public enum TraitType
        {
            LEAD,
            RADIAL_ATTACK,
            HOMING,
            SPLIT_SHOT,
            VOMIT,
            TRIPLE_SHOT,
            FLAK,
            WIGGLE,
            BOUNCY,
            TELEPORTATION,
            EXPLOSIVE_SHOT,
            SELF_SHUNT,
            ELECTRIC_SHOT,
            POISON_TRAIL,
            FIRE_TRAIL,
            BLOBULON_TRAIL,
            FIRE_INFLICT,
            POISON_INFLICT,
            POISON_PROJECTILE_TRAIL,
            FIRE_PROJECTILE_TRAIL,
            BULLET_REFLECTION,
            TELEPORTING_BULLETS,
            SPORE_CLOUD,
            HOMING_BOUNCE,
            WEB_PROJECTILE_TRAIL,
            PROJECTILE_CHAIN,
            FREEZE_INFLICT,
            BOUNCE_RETURN,
            SELF_DETONATE,
            DELAYED_MOTION,
            SEXTUPLE_SHOT,
            PLUS_SHOT,
            X_SHOT,
            LASER_PROJECTILES,
            BLANK,
            BULLET_EXHAUST_SHUNT,
        }
    }
}
