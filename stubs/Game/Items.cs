// Stand-in for the game's pickups (Assembly-CSharp): passive and active items, guns and their modules,
// the item database and synergy entries. Items are picked up into the player's lists and dropped with
// DisableEffect; an active item's use goes through CanBeUsed then DoEffect; a gun's fire hands each new
// projectile to the player's and the gun behaviours' post-processing.
using System;
using System.Collections.Generic;
using Alexandria.ItemAPI;
using UnityEngine;

public class PickupObject : BraveBehaviour
{
    public ItemQuality quality;
    public List<StatModifier> passiveStatModifiers = new List<StatModifier>();

    public int PickupObjectId { get; internal set; } = -1;

    public virtual void Pickup(PlayerController player)
    {
    }

    public enum ItemQuality
    {
        EXCLUDED = -100,
        SPECIAL = -50,
        COMMON = 0,
        C = 2,
        A = 4,
    }
}

public class PassiveItem : PickupObject
{
    public bool CanBeDropped = true;
    public bool suppressPickupVFX;

    public PlayerController Owner { get; private set; }

    public override void Pickup(PlayerController player)
    {
        Owner = player;
        transform.parent = player.transform;
        player.passiveItems.Add(this);
    }

    public virtual void DisableEffect(PlayerController player)
    {
        Owner = null;
    }

    public static bool IsFlagSetForCharacter(PlayerController player, Type flagType)
    {
        return player && player.passiveItems.Exists(flagType.IsInstanceOfType);
    }
}

public class PlayerItem : PickupObject
{
    public bool consumable = true;
    public float timeCooldown;

    public PlayerController LastOwner { get; private set; }

    public override void Pickup(PlayerController player)
    {
        LastOwner = player;
        transform.parent = player.transform;
        player.activeItems.Add(this);
    }

    public virtual void DoEffect(PlayerController user)
    {
    }

    public virtual bool CanBeUsed(PlayerController user)
    {
        return true;
    }

    public virtual void Update()
    {
    }

    /// <summary>
    /// The player uses the item: nothing happens unless CanBeUsed allows it.
    /// </summary>
    public bool Use(PlayerController user)
    {
        if (!CanBeUsed(user))
        {
            return false;
        }
        DoEffect(user);
        return true;
    }
}

public class BulletStatusEffectItem : PassiveItem
{
    public GameActorFireEffect FireModifierEffect;
    public GameActorHealthEffect HealthModifierEffect;
    public GameActorFreezeEffect FreezeModifierEffect;
}

public class ComplexProjectileModifier : PassiveItem
{
    public ExplosionData ExplosionData;
    public Projectile CollisionSpawnProjectile;
}

public class RatchetScouterItem : PassiveItem
{
    public GameObject VFXHealthBar;
}

public class BattleStandardItem : PassiveItem
{
    public static float BattleStandardCompanionDamageMultiplier = 2f;
}

public class Gun : PickupObject
{
    public ProjectileVolleyData alternateVolley;
    public VFXPool muzzleFlashEffects = new VFXPool();
    public Transform barrelOffset;
    public float reloadTime = 1f;
    public GunClass gunClass;
    public string gunSwitchGroup;
    public string shootAnimation;
    public string reloadAnimation;
    public int maxAmmo = 100;
    public bool InfiniteAmmo;
    public Action<PlayerController, Gun, bool> OnReloadPressed;

    public ProjectileModule DefaultModule { get; set; } = new ProjectileModule();
    public int ammo { get; set; } = 100;
    public bool LuteCompanionBuffActive { get; set; }
    public float CurrentAngle { get; set; }
    public GameActor CurrentOwner { get; internal set; }

    /// <summary>
    /// A gun object with its barrel, as the game's gun prefabs are made.
    /// </summary>
    internal static Gun Build(string name)
    {
        GameObject gameObject = new GameObject(name);
        Gun gun = gameObject.AddComponent<Gun>();
        gameObject.AddComponent<EncounterTrackable>();
        gun.barrelOffset = new GameObject("Barrel").transform;
        gun.barrelOffset.parent = gun.transform;
        return gun;
    }

    public override void Pickup(PlayerController player)
    {
        CurrentOwner = player;
        transform.parent = player.transform;
        player.inventory.AllGuns.Add(this);
        if (!player.inventory.CurrentGun)
        {
            player.inventory.CurrentGun = this;
        }
    }

    /// <summary>
    /// Fires one shot of the default module along CurrentAngle from the barrel.
    /// </summary>
    public Projectile Fire()
    {
        // Each call spawns one projectile with no cooldown, clip or reload check. It keeps firing
        // at zero ammo, and ammo drops below zero. The game's gun respects its module's cooldown
        // and clip and stops firing when it is out of ammo.
        GameObject shot = SpawnManager.SpawnProjectile(DefaultModule.projectiles[0].gameObject, barrelOffset.position, Quaternion.Euler(0f, 0f, CurrentAngle), false);
        Projectile projectile = shot.GetComponent<Projectile>();
        projectile.Owner = CurrentOwner;
        projectile.Shooter = CurrentOwner ? CurrentOwner.specRigidbody : null;
        projectile.PossibleSourceGun = this;
        if (CurrentOwner is PlayerController player)
        {
            player.DoPostProcessProjectile(projectile);
        }
        foreach (GunBehaviour behaviour in gameObject.GetComponents<GunBehaviour>())
        {
            behaviour.PostProcessProjectile(projectile);
        }
        foreach (AdvancedGunBehavior behaviour in gameObject.GetComponents<AdvancedGunBehavior>())
        {
            behaviour.PostProcessProjectile(projectile);
        }
        if (!InfiniteAmmo)
        {
            ammo -= DefaultModule.ammoCost;
        }
        return projectile;
    }
}

[Serializable]
public class ProjectileModule
{
    public List<Projectile> projectiles = new List<Projectile>();
    public Projectile finalProjectile;
    public int ammoCost = 1;
    public ShootStyle shootStyle;
    public ProjectileSequenceStyle sequenceStyle;
    public float cooldownTime = 0.15f;
    public int numberOfShotsInClip = 6;
    public GameUIAmmoType.AmmoType ammoType;
    public string customAmmoType;

    public enum ShootStyle
    {
        SemiAutomatic,
        Automatic,
    }

    public enum ProjectileSequenceStyle
    {
        Random,
    }
}

[Serializable]
public class ProjectileVolleyData
{
    public List<ProjectileModule> projectiles = new List<ProjectileModule>();
}

public class FireOnReloadSynergyProcessor : MonoBehaviour
{
    public DirectedBurstSettings DirectedBurstSettings;
}

[Serializable]
public class DirectedBurstSettings
{
    public ProjectileInterface ProjectileInterface;
}

[Serializable]
public class ProjectileInterface
{
    public Projectile SpecifiedProjectile;
}

/// <summary>
/// A synergy is active while the player holds every mandatory item and, if the entry lists any, one of
/// the optional ones.
/// </summary>
public class AdvancedSynergyEntry
{
    public string NameKey;
    public List<int> MandatoryItemIDs = new List<int>();
    public List<int> OptionalItemIDs = new List<int>();

    public bool SynergyIsActive(PlayerController player)
    {
        return MandatoryItemIDs.TrueForAll(id => player.GetNumberOfItemInInventory(id) > 0)
            && (OptionalItemIDs.Count == 0 || OptionalItemIDs.Exists(id => player.GetNumberOfItemInInventory(id) > 0));
    }
}

public static class PickupObjectDatabase
{
    private static readonly Dictionary<int, PickupObject> s_items = new Dictionary<int, PickupObject>();
    private static int s_nextId = 824;

    public static PickupObject GetById(int id)
    {
        VanillaContent.EnsureBuilt();
        return s_items.TryGetValue(id, out PickupObject item) ? item : null;
    }

    /// <summary>
    /// Puts the item in the database under the given ID, or the next free one.
    /// </summary>
    internal static void Add(PickupObject item, int id = -1)
    {
        VanillaContent.EnsureBuilt();
        item.PickupObjectId = id >= 0 ? id : s_nextId++;
        s_items[item.PickupObjectId] = item;
    }
}
