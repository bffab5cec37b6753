// Stand-in for the game's core services (Assembly-CSharp): the game manager, time, spawning, caches,
// explosions, loot, sound, stats and the small shared types and extension methods the plugin uses.
using System;
using System.Collections.Generic;
using System.IO;
using Dungeonator;
using UnityEngine;

public class BraveBehaviour : MonoBehaviour
{
    public AIActor aiActor
    {
        get { return GetComponent<AIActor>(); }
    }

    public tk2dBaseSprite sprite
    {
        get { return GetComponent<tk2dBaseSprite>(); }
    }

    public SpeculativeRigidbody specRigidbody
    {
        get { return GetComponent<SpeculativeRigidbody>(); }
    }

    public HealthHaver healthHaver
    {
        get { return GetComponent<HealthHaver>(); }
    }

    public KnockbackDoer knockbackDoer
    {
        get { return GetComponent<KnockbackDoer>(); }
    }

    public BehaviorSpeculator behaviorSpeculator
    {
        get { return GetComponent<BehaviorSpeculator>(); }
    }

    public GameActor gameActor
    {
        get { return GetComponent<GameActor>(); }
    }

    public AIAnimator aiAnimator
    {
        get { return GetComponent<AIAnimator>(); }
    }

    public Projectile projectile
    {
        get { return GetComponent<Projectile>(); }
    }
}

public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; internal set; }

    internal readonly List<PlayerController> m_players = new List<PlayerController>();

    public PlayerController PrimaryPlayer
    {
        get { return m_players.Count > 0 ? m_players[0] : null; }
    }

    public PlayerController[] AllPlayers
    {
        get { return m_players.ToArray(); }
    }

    public Dungeon Dungeon { get; set; }

    public GameMode CurrentGameMode { get; set; }

    public enum GameMode
    {
        NORMAL,
        BOSSRUSH,
    }
}

public class GlobalDungeonData
{
    public enum ValidTilesets
    {
        CASTLEGEON,
        FORGEGEON,
        CATHEDRALGEON,
    }
}

[Serializable]
public class SharedDungeonSettings
{
    public ExplosionData DefaultExplosionData;
}

/// <summary>
/// Players start as the Pilot; mods add their characters with ETGModCompatibility.ExtendEnum.
/// </summary>
public enum PlayableCharacters
{
    Pilot,
}

/// <summary>
/// Where the game keeps its save files; the host may point it elsewhere.
/// </summary>
public static class SaveManager
{
    public static string SavePath = Path.Combine(AppContext.BaseDirectory, "saves");
}

public static class BraveTime
{
    public static float DeltaTime { get; internal set; }
}

public static class BraveUtility
{
    public static T RandomElement<T>(List<T> list)
    {
        return list[UnityEngine.Random.Range(0, list.Count)];
    }
}

public static class BraveMathCollege
{
    public static Vector2 ClosestPointOnRectangle(Vector2 point, Vector2 origin, Vector2 dimensions)
    {
        return new Vector2(Math.Clamp(point.x, origin.x, origin.x + dimensions.x), Math.Clamp(point.y, origin.y, origin.y + dimensions.y));
    }

    /// <summary>
    /// Where a target moving at its velocity meets a shot of the given speed fired from aimOrigin.
    /// </summary>
    public static Vector2 GetPredictedPosition(Vector2 targetOrigin, Vector2 targetVelocity, Vector2 aimOrigin, float firingSpeed)
    {
        Vector2 offset = targetOrigin - aimOrigin;
        float a = targetVelocity.x * targetVelocity.x + targetVelocity.y * targetVelocity.y - firingSpeed * firingSpeed;
        float b = 2f * (offset.x * targetVelocity.x + offset.y * targetVelocity.y);
        float c = offset.x * offset.x + offset.y * offset.y;
        float time;
        if (Math.Abs(a) < 1E-05f)
        {
            time = Math.Abs(b) < 1E-05f ? 0f : -c / b;
        }
        else
        {
            float discriminant = b * b - 4f * a * c;
            if (discriminant < 0f)
            {
                return targetOrigin;
            }
            float root = (float)Math.Sqrt(discriminant);
            float first = (-b - root) / (2f * a);
            float second = (-b + root) / (2f * a);
            time = first > 0f && (first < second || second <= 0f) ? first : second;
        }
        return time > 0f ? targetOrigin + targetVelocity * time : targetOrigin;
    }

    internal static Vector2 DegreesToVector(float angle)
    {
        double radians = angle * Math.PI / 180.0;
        return new Vector2((float)Math.Cos(radians), (float)Math.Sin(radians));
    }
}

/// <summary>
/// No sound plays; each posted event is recorded by name.
/// </summary>
public static class AkSoundEngine
{
    public static readonly List<string> PostedEvents = new List<string>();

    public static void PostEvent(string eventName, GameObject gameObject)
    {
        // PostEvent returns nothing here, while the Wwise call of the same name returns an ID for
        // the event it started playing.
        PostedEvents.Add(eventName);
    }
}

public static class ResourceCache
{
    public static UnityEngine.Object Acquire(string resourceName)
    {
        return VanillaContent.Resource(resourceName);
    }
}

public static class ShaderCache
{
    private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

    public static Shader Acquire(string shaderName)
    {
        // Any name gives a shader here: an unknown name yields a new, empty Shader object that
        // carries only that name. Unity's Shader.Find returns null for a name it does not know.
        if (!s_shaders.TryGetValue(shaderName, out Shader shader))
        {
            shader = new Shader { name = shaderName };
            s_shaders[shaderName] = shader;
        }
        return shader;
    }
}

public class SpawnManager
{
    private static SpawnManager s_instance;
    private GameObject m_vfx;

    public static SpawnManager Instance
    {
        get { return s_instance ?? (s_instance = new SpawnManager()); }
    }

    public Transform VFX
    {
        get
        {
            if (!m_vfx)
            {
                m_vfx = new GameObject("VFX");
            }
            return m_vfx.transform;
        }
    }

    public static GameObject SpawnVFX(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        return UnityEngine.Object.Instantiate(prefab, position, rotation);
    }

    public static GameObject SpawnProjectile(GameObject prefab, Vector3 position, Quaternion rotation, bool ignoresPools)
    {
        // ignoresPools has no effect. Each call makes a fresh copy with Object.Instantiate, while
        // the game's spawner reuses pooled objects unless it is told to ignore pools.
        return UnityEngine.Object.Instantiate(prefab, position, rotation);
    }
}

/// <summary>
/// There is no physics: collision exceptions on overlap have nothing to act on.
/// </summary>
public class PhysicsEngine
{
    public static PhysicsEngine Instance { get; } = new PhysicsEngine();

    public void RegisterOverlappingGhostCollisionExceptions(SpeculativeRigidbody specRigidbody)
    {
    }
}

public static class StaticReferenceManager
{
    public static List<Projectile> AllProjectiles
    {
        // Each read builds a new list from a scene search, so adding to or removing from the
        // returned list changes nothing that later reads see. The game keeps one shared list that
        // projectiles join and leave.
        get { return new List<Projectile>(UnityEngine.Object.FindObjectsOfType<Projectile>()); }
    }
}

[Serializable]
public class ExplosionData
{
    public float damage = 35f;
    public float damageRadius = 4f;
    public List<SpeculativeRigidbody> ignoreList = new List<SpeculativeRigidbody>();
}

public static class Exploder
{
    /// <summary>
    /// Damages every living thing with health within the radius, except the bodies the data ignores.
    /// </summary>
    public static void Explode(Vector3 position, ExplosionData data, Vector2 sourceNormal)
    {
        foreach (HealthHaver health in UnityEngine.Object.FindObjectsOfType<HealthHaver>())
        {
            Vector2 center = health.specRigidbody ? health.specRigidbody.UnitCenter : (Vector2)health.transform.position;
            if (health.IsAlive && !data.ignoreList.Contains(health.specRigidbody) && Vector2.Distance(center, position) <= data.damageRadius)
            {
                health.ApplyDamage(data.damage, center - (Vector2)position, "Explosion", CoreDamageTypes.None, DamageCategory.Normal);
            }
        }
    }
}

public static class LootEngine
{
    /// <summary>
    /// The player picks up a copy of the item.
    /// </summary>
    public static void TryGivePrefabToPlayer(GameObject item, PlayerController player, bool flipCoin)
    {
        GameObject copy = UnityEngine.Object.Instantiate(item, player.transform.position, Quaternion.identity);
        copy.GetComponent<PickupObject>().Pickup(player);
    }
}

public interface ILabelItem
{
}

public static class GameObjectExtensions
{
    public static T GetOrAddComponent<T>(this GameObject obj) where T : Component
    {
        return obj.GetComponent<T>() ?? obj.AddComponent<T>();
    }
}

public static class Vector2Extensions
{
    public static float ToAngle(this Vector2 vector)
    {
        return (float)(Math.Atan2(vector.y, vector.x) * 180.0 / Math.PI);
    }

    public static Vector3 ToVector3ZisY(this Vector2 vector, float zOffset = 0)
    {
        return new Vector3(vector.x, vector.y, vector.y + zOffset);
    }

    public static Vector3 ToVector3ZUp(this Vector2 vector, float z)
    {
        return new Vector3(vector.x, vector.y, z);
    }
}

public static class Vector3Extensions
{
    public static Vector2 XY(this Vector3 vector)
    {
        return new Vector2(vector.x, vector.y);
    }

    public static RoomHandler GetAbsoluteRoom(this Vector3 position)
    {
        Dungeon dungeon = GameManager.Instance ? GameManager.Instance.Dungeon : null;
        return dungeon == null ? null : dungeon.rooms.Find(room => room.Contains(position));
    }
}

public static class ColorExtensions
{
    public static Color WithAlpha(this Color color, float alpha)
    {
        return new Color(color.r, color.g, color.b, alpha);
    }
}

public struct IntVector2
{
    public int x;
    public int y;

    public IntVector2(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}

[Flags]
public enum CoreDamageTypes
{
    None = 0,
    Electric = 64,
}

public enum DamageCategory
{
    Normal,
    Unstoppable,
    BlackBullet,
}

public enum EffectResistanceType
{
    None,
}

public enum ColliderType
{
    HitBox,
}

public enum GunClass
{
    NONE,
    PISTOL,
    RIFLE,
    SHOTGUN,
    FULLAUTO,
    EXPLOSIVE,
    SILLY,
}

public class GameUIAmmoType
{
    public enum AmmoType
    {
        SMALL_BULLET,
        CUSTOM,
    }
}

[Serializable]
public class StatModifier
{
    public PlayerStats.StatType statToBoost;
    public ModifyMethod modifyType;
    public float amount;

    public enum ModifyMethod
    {
        ADDITIVE,
    }
}

public class PlayerStats
{
    private readonly Dictionary<StatType, float> m_values = new Dictionary<StatType, float>();

    /// <summary>
    /// Every stat starts at 1; the host sets others.
    /// </summary>
    public float GetStatValue(StatType stat)
    {
        return m_values.TryGetValue(stat, out float value) ? value : 1f;
    }

    public void SetStatValue(StatType stat, float value)
    {
        m_values[stat] = value;
    }

    public enum StatType
    {
        Damage,
        RangeMultiplier,
        ProjectileSpeed,
        KnockbackMultiplier,
        DamageToBosses,
        AdditionalItemCapacity,
    }
}
