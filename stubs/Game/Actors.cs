// Stand-in for the game's actors (Assembly-CSharp): players, enemies, companions, health, bodies,
// animators, behaviour speculators and the enemy database. There is no AI or physics: a body moves by
// its velocity. Damage to enemies, kills and room clears raise the players' events as the game does;
// the host raises what comes from outside the model (new floors, gun changes).
using System;
using System.Collections.Generic;
using Alexandria.Misc;
using Dungeonator;
using UnityEngine;

public class GameActor : BraveBehaviour
{
    public List<GameActorEffect> m_activeEffects = new List<GameActorEffect>();
    public readonly Dictionary<string, Color> m_overrideColors = new Dictionary<string, Color>();

    public Vector2 CenterPosition
    {
        get { return specRigidbody ? specRigidbody.UnitCenter : (Vector2)transform.position; }
    }

    public virtual Gun CurrentGun
    {
        get { return null; }
    }

    public GameObject PlayEffectOnActor(GameObject effect, Vector3 offset, bool attached = true, bool alreadyMiddleCenter = false, bool useHitbox = false)
    {
        GameObject instance = SpawnManager.SpawnVFX(effect, (Vector3)CenterPosition + offset, Quaternion.identity);
        if (attached)
        {
            instance.transform.parent = transform;
        }
        return instance;
    }

    public void RegisterOverrideColor(Color overrideColor, string source)
    {
        m_overrideColors[source] = overrideColor;
    }

    /// <summary>
    /// An effect already on the actor is not stacked again.
    /// </summary>
    public void ApplyEffect(GameActorEffect effect, float sourcePartial = 1, Projectile sourceProjectile = null)
    {
        if (effect != null && !m_activeEffects.Exists(active => active == effect || active.effectIdentifier != null && active.effectIdentifier == effect.effectIdentifier))
        {
            m_activeEffects.Add(effect);
        }
    }
}

public class AIActor : GameActor
{
    public string EnemyGuid { get; set; }
    public bool IsBlackPhantom { get; set; }
    public bool CanTargetPlayers { get; set; } = true;
    public bool CanTargetEnemies { get; set; }
    public bool IsFlying { get; private set; }
    public float BaseMovementSpeed { get; set; } = 2f;
    public float MovementSpeed { get; set; } = 2f;
    public SpeculativeRigidbody OverrideTarget { get; set; }
    public PlayerController CompanionOwner { get; internal set; }
    public Texture optionalPalette;
    public Vector3 ActorShadowOffset;

    public Vector2 Position
    {
        get { return transform.position; }
    }

    public AIBulletBank bulletBank
    {
        get { return GetComponent<AIBulletBank>(); }
    }

    public void EraseFromExistenceWithRewards(bool suppressDeathSounds)
    {
        Destroy(gameObject);
    }

    public void SetIsFlying(bool value, string reason, bool adjustShadow, bool modifyPathing)
    {
        IsFlying = value;
    }

    public void RemoveAllEffects()
    {
        m_activeEffects.Clear();
    }
}

public class PlayerController : GameActor
{
    public PlayerStats stats = new PlayerStats();
    public PlayableCharacters characterIdentity;
    public List<PassiveItem> passiveItems = new List<PassiveItem>();
    public List<PlayerItem> activeItems = new List<PlayerItem>();
    public Action<PlayerController> OnNewFloorLoaded;
    public Action<PlayerController> OnRoomClearEvent;
    public Action<float, bool, HealthHaver> OnAnyEnemyReceivedDamage;
    public Action<Gun, Gun, bool> GunChanged;
    /// <summary>
    /// The player's own projectile post-processing, run on each shot it fires.
    /// </summary>
    public Action<Projectile, float> PostProcessProjectile;

    public GunInventory inventory { get; } = new GunInventory();

    public bool IsInCombat { get; set; }

    public RoomHandler CurrentRoom
    {
        get { return transform.position.GetAbsoluteRoom(); }
    }

    public override Gun CurrentGun
    {
        get { return inventory.CurrentGun; }
    }

    public int GetNumberOfItemInInventory(int itemID)
    {
        return passiveItems.FindAll(item => item.PickupObjectId == itemID).Count
            + activeItems.FindAll(item => item.PickupObjectId == itemID).Count
            + inventory.AllGuns.FindAll(gun => gun.PickupObjectId == itemID).Count;
    }

    public void RemoveActiveItem(int pickupId)
    {
        PlayerItem item = activeItems.Find(active => active.PickupObjectId == pickupId);
        if (item)
        {
            activeItems.Remove(item);
            Destroy(item.gameObject);
        }
    }

    public void DoPostProcessProjectile(Projectile p)
    {
        PostProcessProjectile?.Invoke(p, 1f);
    }

    /// <summary>
    /// The player drops a passive item; it stops applying.
    /// </summary>
    public void DropPassiveItem(PassiveItem item)
    {
        passiveItems.Remove(item);
        item.transform.parent = null;
        item.DisableEffect(this);
    }
}

public class GunInventory
{
    public List<Gun> AllGuns { get; } = new List<Gun>();

    public Gun CurrentGun { get; set; }
}

public class HealthHaver : BraveBehaviour
{
    public float currentHealth = 10f;
    public float maximumHealth = 10f;

    public bool IsBoss { get; set; }
    public bool IsSubboss { get; set; }
    public bool HasHealthBar { get; set; }
    public bool HasRatchetHealthBar { get; set; }
    public bool IsDead { get; private set; }

    public bool IsAlive
    {
        get { return !IsDead; }
    }

    /// <summary>
    /// Lowers health; at zero the actor dies and every death listener hears of it. Damage to an
    /// enemy (not a companion) is told to every player; a killed enemy leaves the world at the end
    /// of the frame, and when it was its room's last, the players in that room hear the room clear.
    /// </summary>
    public void ApplyDamage(float damage, Vector2 direction, string sourceName, CoreDamageTypes damageTypes, DamageCategory damageCategory, bool ignoreInvulnerabilityFrames = false, PixelCollider hitPixelCollider = null, bool ignoreDamageCaps = false)
    {
        // Only health and the events are modelled here. Direction, damage types and category,
        // invulnerability frames, the hit collider and damage caps are all ignored, so every
        // positive hit lands in full. The game can reduce or block damage through these.
        if (IsDead || damage <= 0f)
        {
            return;
        }
        currentHealth = Math.Max(0f, currentHealth - damage);
        IsDead = currentHealth <= 0f;
        bool enemy = aiActor && !aiActor.CompanionOwner;
        PlayerController[] players = enemy && GameManager.Instance ? GameManager.Instance.AllPlayers : new PlayerController[0];
        foreach (PlayerController player in players)
        {
            player.OnAnyEnemyReceivedDamage?.Invoke(damage, IsDead, this);
        }
        if (!IsDead)
        {
            return;
        }
        CustomActions.OnAnyHealthHaverDie?.Invoke(this);
        if (enemy)
        {
            Destroy(gameObject);
            RoomHandler room = transform.position.GetAbsoluteRoom();
            if (room != null && room.GetActiveEnemies(RoomHandler.ActiveEnemyType.All).Count == 0)
            {
                foreach (PlayerController player in players)
                {
                    if (player.CurrentRoom == room)
                    {
                        player.OnRoomClearEvent?.Invoke(player);
                    }
                }
            }
        }
    }
}

/// <summary>
/// No physics: the last knockback taken is recorded as direction times force.
/// </summary>
public class KnockbackDoer : BraveBehaviour
{
    public Vector2 LastKnockback;

    public void ApplyKnockback(Vector2 direction, float force, bool immutable = false)
    {
        LastKnockback = direction.normalized * force;
    }
}

public class SpeculativeRigidbody : BraveBehaviour
{
    public Vector2 UnitDimensions = new Vector2(1f, 1f);
    public Action<SpeculativeRigidbody> OnPreMovement;
    public List<SpeculativeRigidbody> ghostCollisionExceptions = new List<SpeculativeRigidbody>();

    public Vector2 Velocity { get; set; }

    public bool CollideWithTileMap { get; set; } = true;

    public Vector2 UnitCenter
    {
        get { return transform.position; }
    }

    public Vector2 UnitBottomCenter
    {
        get { return UnitCenter - new Vector2(0f, UnitDimensions.y / 2f); }
    }

    /// <summary>
    /// This is an empty body in this stub. In the game, it rebuilds the body's colliders.
    /// </summary>
    public void Reinitialize()
    {
    }

    /// <summary>
    /// Each call returns a new box centred on the body, and the preferred type is ignored. The game
    /// instead returns one of the body's own pixel colliders.
    /// </summary>
    public PixelCollider GetPixelCollider(ColliderType preferredPrimaryType)
    {
        return new PixelCollider { UnitBottomLeft = UnitCenter - UnitDimensions * 0.5f, UnitDimensions = UnitDimensions };
    }

    public void RegisterGhostCollisionException(SpeculativeRigidbody specRigidbody)
    {
        ghostCollisionExceptions.Add(specRigidbody);
    }

    /// <summary>
    /// Each frame the movement listeners run, then the body moves by its velocity.
    /// </summary>
    private void Update()
    {
        OnPreMovement?.Invoke(this);
        transform.position += (Vector3)(Velocity * BraveTime.DeltaTime);
    }
}

public class PixelCollider
{
    public Vector2 UnitBottomLeft { get; set; }

    public Vector2 UnitDimensions { get; set; }
}

public class AIAnimator : BraveBehaviour
{
    public List<NamedVFXPool> OtherVFX = new List<NamedVFXPool>();
    public Dictionary<string, DirectionalAnimation> Animations = new Dictionary<string, DirectionalAnimation>();
    public string PlayingAnimation;

    public void PlayUntilFinished(string name, bool suppressOtherAnimations, string overrideWarpName, float warpClipDuration, bool skipChildAnimators)
    {
        PlayingAnimation = name;
    }

    [Serializable]
    public class NamedVFXPool
    {
        public string name;
        public VFXPool vfxPool;
    }
}

[Serializable]
public class DirectionalAnimation
{
    public DirectionType Type;
    public string[] AnimNames;

    public enum DirectionType
    {
        TwoWayHorizontal,
        FourWayCardinal,
    }
}

public class AIBulletBank : BraveBehaviour
{
    public List<Entry> Bullets = new List<Entry>();

    public Entry GetBullet(string bulletName)
    {
        return Bullets.Find(entry => entry.Name == bulletName);
    }

    [Serializable]
    public class Entry
    {
        public string Name;
        public GameObject BulletObject;
    }
}

public class CompanionController : BraveBehaviour
{
    protected PlayerController m_owner;
    public bool CanCrossPits;

    public void Initialize(PlayerController owner)
    {
        m_owner = owner;
        aiActor.CompanionOwner = owner;
    }

    public virtual void Update()
    {
    }
}

public class BehaviorSpeculator : BraveBehaviour
{
    private float m_stunTimer;

    public List<AttackBehaviorBase> AttackBehaviors { get; } = new List<AttackBehaviorBase>();
    public List<MovementBehaviorBase> MovementBehaviors { get; } = new List<MovementBehaviorBase>();
    public float AttackCooldown { get; set; }
    public AttackBehaviorBase ActiveContinuousAttackBehavior { get; set; }

    public bool IsStunned
    {
        get { return m_stunTimer > 0f; }
    }

    public void Stun(float duration)
    {
        m_stunTimer = Math.Max(m_stunTimer, duration);
    }

    private void Update()
    {
        m_stunTimer -= BraveTime.DeltaTime;
    }
}

[Serializable]
public class AttackBehaviorBase
{
}

public class BasicAttackBehavior : AttackBehaviorBase
{
    public float Cooldown;
    public float AttackCooldown;
    public bool RequiresLineOfSight;
    public float MinRange;
    public float Range;
}

public class AttackBehaviorGroup : AttackBehaviorBase
{
    public List<AttackGroupItem> AttackBehaviors = new List<AttackGroupItem>();

    [Serializable]
    public class AttackGroupItem
    {
        public AttackBehaviorBase Behavior;
    }
}

public class ShootGunBehavior : BasicAttackBehavior
{
    public bool LineOfSight;
    public bool EmptiesClip;
    public bool RespectReload;
}

public class ShootBehavior : BasicAttackBehavior
{
}

public class ShootBeamBehavior : BasicAttackBehavior
{
}

public class SpinAttackBehavior : BasicAttackBehavior
{
}

public class WizardSpinShootBehavior : BasicAttackBehavior
{
}

public class TeleportBehavior : BasicAttackBehavior
{
}

[Serializable]
public class MovementBehaviorBase
{
}

public class CompanionFollowPlayerBehavior : MovementBehaviorBase
{
    public string[] IdleAnimations;
    public float CatchUpRadius;
    public float CatchUpAccelTime;
    public float CatchUpSpeed;
    public float CatchUpMaxSpeed;
}

public class EncounterTrackable : BraveBehaviour
{
    public bool DoNotificationOnEncounter = true;
    public string journalShortDescription;
    public string journalLongDescription;
    public List<DungeonPrerequisite> prerequisites = new List<DungeonPrerequisite>();

    /// <summary>
    /// An item is unlocked while every prerequisite holds.
    /// </summary>
    public bool PrerequisitesMet()
    {
        return prerequisites.TrueForAll(prerequisite => prerequisite.CheckConditionsFulfilled());
    }
}

[Serializable]
public class DungeonPrerequisite
{
    /// <summary>
    /// The base prerequisite always passes in this stub, so a list of them never locks an item. The
    /// game's prerequisites test conditions such as flags and stats.
    /// </summary>
    public virtual bool CheckConditionsFulfilled()
    {
        return true;
    }
}

public class SimpleHealthBarController : MonoBehaviour
{
    public SpeculativeRigidbody target;
    public HealthHaver healthHaver;

    public void Initialize(SpeculativeRigidbody srb, HealthHaver h)
    {
        target = srb;
        healthHaver = h;
    }
}

public class CharacterSelectIdleDoer
{
    public CharacterSelectIdlePhase[] phases;
}

public class CharacterSelectIdlePhase
{
    public string outAnimation;
}

/// <summary>
/// Records the actor a buff effect sits on.
/// </summary>
public class BuffVFXAnimator : BraveBehaviour
{
    public BuffAnimationStyle animationStyle;
    public float AdditionalPierceDepth;
    public GameActor target;
    public Vector2 pierceDirection;

    public void Initialize(GameActor target)
    {
        this.target = target;
    }

    public void InitializePierce(GameActor target, Vector2 sourceVec)
    {
        this.target = target;
        pierceDirection = sourceVec;
    }

    public enum BuffAnimationStyle
    {
        Random,
    }
}

public abstract class AppliedEffectBase : MonoBehaviour
{
    public abstract void Initialize(AppliedEffectBase source);

    public abstract void AddSelfToTarget(GameObject target);
}

public class CombineEvaporateEffect : MonoBehaviour
{
    public GameObject ParticleSystemToSpawn;
}

public static class EnemyDatabase
{
    private static readonly Dictionary<string, AIActor> s_entries = new Dictionary<string, AIActor>();

    public static AIActor GetOrLoadByGuid(string guid)
    {
        VanillaContent.EnsureBuilt();
        return guid != null && s_entries.TryGetValue(guid, out AIActor prefab) ? prefab : null;
    }

    /// <summary>
    /// Adds an enemy prefab under its GUID, as the game's content and the companion builder do.
    /// </summary>
    public static void Register(string guid, AIActor prefab)
    {
        prefab.EnemyGuid = guid;
        s_entries[guid] = prefab;
    }
}
