// Stand-in for Alexandria's item API (namespace Alexandria.ItemAPI): gun behaviours, synergies, the
// item, companion and gun builders, tags and custom ammo types, written from the plugin's calls.
using System;
using System.Collections.Generic;
using Gungeon;
using UnityEngine;

namespace Alexandria.ItemAPI
{
    public class AdvancedGunBehavior : MonoBehaviour
    {
        public Gun gun
        {
            get { return GetComponent<Gun>(); }
        }

        protected virtual void Update()
        {
        }

        public virtual void PostProcessProjectile(Projectile projectile)
        {
        }
    }

    public class GunBehaviour : MonoBehaviour
    {
        public virtual void PostProcessProjectile(Projectile projectile)
        {
        }
    }

    public static class CustomSynergies
    {
        /// <summary>
        /// The synergies added so far.
        /// </summary>
        public static readonly List<AdvancedSynergyEntry> Synergies = new List<AdvancedSynergyEntry>();

        /// <summary>
        /// The console names are resolved to item IDs now, so every item must already be registered.
        /// </summary>
        public static void Add(string name, List<string> mandatoryConsoleIDs, List<string> optionalConsoleIDs, bool optional)
        {
            AdvancedSynergyEntry entry = new AdvancedSynergyEntry { NameKey = name };
            entry.MandatoryItemIDs = mandatoryConsoleIDs.ConvertAll(ItemId);
            entry.OptionalItemIDs = optionalConsoleIDs == null ? new List<int>() : optionalConsoleIDs.ConvertAll(ItemId);
            Synergies.Add(entry);
        }

        private static int ItemId(string consoleID)
        {
            PickupObject item = Game.Items[consoleID];
            if (!item)
            {
                throw new ArgumentException("No item is registered as " + consoleID);
            }
            return item.PickupObjectId;
        }

        public static bool PlayerHasActiveSynergy(this PlayerController player, string synergyNameToCheck)
        {
            return player && Synergies.Exists(entry => entry.NameKey == synergyNameToCheck && entry.SynergyIsActive(player));
        }
    }

    public static class ItemBuilder
    {
        /// <summary>
        /// The sprite is recorded by its resource path; no image is read.
        /// </summary>
        public static void AddSpriteToObject(string name, string resourcePath, GameObject obj)
        {
            obj.GetOrAddComponent<tk2dSprite>().SetSpriteByName(resourcePath);
        }

        /// <summary>
        /// Registers the item under "idPool:" and its object's name in lower case with underscores.
        /// </summary>
        public static void SetupItem(PickupObject item, string shortDesc, string longDesc, string idPool)
        {
            EncounterTrackable trackable = item.gameObject.GetOrAddComponent<EncounterTrackable>();
            trackable.journalShortDescription = shortDesc;
            trackable.journalLongDescription = longDesc;
            Engine.MarkAsFakePrefab(item.gameObject);
            Game.Items.Add(idPool + ":" + item.gameObject.name.ToLowerInvariant().Replace(' ', '_'), item);
            ETGMod.Databases.Items.Add(item, false, "ANY");
        }

        public static void SetCooldownType(PlayerItem item, CooldownType cooldownType, float value)
        {
            item.timeCooldown = value;
        }

        public static void AddPassiveStatModifier(PickupObject po, PlayerStats.StatType statType, float amount, StatModifier.ModifyMethod method)
        {
            po.passiveStatModifiers.Add(new StatModifier { statToBoost = statType, amount = amount, modifyType = method });
        }

        public enum CooldownType
        {
            Timed,
        }
    }

    public static class CompanionBuilder
    {
        /// <summary>
        /// A companion prefab with sprite, body, health, actor and behaviour speculator, in the enemy
        /// database under its GUID. Hitbox sizes are in pixels, 16 to a unit.
        /// </summary>
        public static GameObject BuildPrefab(string name, string guid, string defaultSpritePath, IntVector2 hitboxOffset, IntVector2 hitBoxSize)
        {
            GameObject prefab = new GameObject(name);
            prefab.AddComponent<tk2dSprite>().SetSpriteByName(defaultSpritePath);
            prefab.AddComponent<SpeculativeRigidbody>().UnitDimensions = new Vector2(hitBoxSize.x / 16f, hitBoxSize.y / 16f);
            prefab.AddComponent<HealthHaver>();
            AIActor actor = prefab.AddComponent<AIActor>();
            prefab.AddComponent<BehaviorSpeculator>();
            Engine.MarkAsFakePrefab(prefab);
            EnemyDatabase.Register(guid, actor);
            return prefab;
        }

        public enum AnimationType
        {
            Idle,
            Move,
            Other,
        }
    }

    public static class AlexandriaTags
    {
        public static readonly Dictionary<int, List<string>> Tags = new Dictionary<int, List<string>>();

        public static void SetTag(PickupObject obj, string tag)
        {
            if (!Tags.TryGetValue(obj.PickupObjectId, out List<string> tags))
            {
                tags = new List<string>();
                Tags[obj.PickupObjectId] = tags;
            }
            tags.Add(tag);
        }
    }

    public static class CustomClipAmmoTypeToolbox
    {
        /// <summary>
        /// Clip sprites (full, empty) by ammo type name.
        /// </summary>
        public static readonly Dictionary<string, string[]> AmmoTypes = new Dictionary<string, string[]>();

        public static string AddCustomAmmoType(string name, string ammoTypeSpritePath, string ammoBackgroundSpritePath)
        {
            AmmoTypes[name] = new[] { ammoTypeSpritePath, ammoBackgroundSpritePath };
            return name;
        }
    }

    public static class GunTools
    {
        public static void SetProjectileSpriteRight(this Projectile proj, string name, int pixelWidth, int pixelHeight, bool lightened, tk2dBaseSprite.Anchor anchor, int overrideColliderPixelWidth, int overrideColliderPixelHeight)
        {
            proj.gameObject.GetOrAddComponent<tk2dSprite>().SetSpriteByName(name);
            proj.gameObject.GetOrAddComponent<SpeculativeRigidbody>().UnitDimensions = new Vector2(overrideColliderPixelWidth / 16f, overrideColliderPixelHeight / 16f);
        }

        /// <summary>
        /// Trimming only changes how the sprites are drawn.
        /// </summary>
        public static void TrimGunSprites(this Gun gun)
        {
        }

        public static PlayerController GunPlayerOwner(this Gun gun)
        {
            return gun.CurrentOwner as PlayerController;
        }
    }

    public class SimpleCompanionApproach : MovementBehaviorBase
    {
        public float DesiredDistance;
    }
}
