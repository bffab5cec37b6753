// Stand-in for the game's projectiles (Assembly-CSharp): projectiles, their data, hit effects, VFX
// pools, motion modules, modifiers, beams, status effects and goop. A projectile moves along its
// direction each frame and counts the distance flown; a hit runs the hit callbacks and adds the
// projectile's AppliedEffectBase components to the target. Modifiers carry their settings only; goop
// managers record the goop laid.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Projectile : BraveBehaviour
{
    public ProjectileData baseData = new ProjectileData();
    public ProjectileImpactVFXPool hitEffects = new ProjectileImpactVFXPool();
    public List<GameActorEffect> statusEffectsToApply = new List<GameActorEffect>();
    public CoreDamageTypes damageTypes;
    public GameActorSpeedEffect speedEffect;
    public Vector3 LastPosition;
    public Vector2 Direction;
    public float m_distanceElapsed;
    public float AdditionalScaleMultiplier = 1f;
    public Color? TintColor;
    public Action<Projectile, SpeculativeRigidbody, bool> OnHitEnemy;
    public Action<Projectile> OnDestruction;
    private bool m_destroying;

    public GameActor Owner { get; set; }
    public SpeculativeRigidbody Shooter { get; set; }
    public ProjectileMotionModule OverrideMotionModule { get; set; }
    public Gun PossibleSourceGun { get; set; }
    public Vector2 LastVelocity { get; private set; }
    public float Speed { get; set; }

    private void Start()
    {
        if (Direction == Vector2.zero)
        {
            Direction = BraveMathCollege.DegreesToVector(transform.rotation.eulerAngles.z);
        }
        UpdateSpeed();
    }

    private void Update()
    {
        if (GetComponent<BeamController>())
        {
            // A beam's projectile carries its data and stays where the beam is.
            return;
        }
        float deltaTime = BraveTime.DeltaTime;
        LastPosition = transform.position;
        if (OverrideMotionModule != null)
        {
            OverrideMotionModule.Move(this, deltaTime);
        }
        else
        {
            transform.position += (Vector3)(Direction.normalized * (Speed * deltaTime));
        }
        Vector2 moved = (Vector2)transform.position - (Vector2)LastPosition;
        LastVelocity = deltaTime > 0f ? moved * (1f / deltaTime) : Vector2.zero;
        m_distanceElapsed += moved.magnitude;
        if (m_distanceElapsed > baseData.range)
        {
            DieInAir();
        }
    }

    /// <summary>
    /// The projectile strikes a body: damage, the hit callbacks, its status effects and applied effects,
    /// then it is spent unless it still pierces. Bodies it is told to pass through are not hit.
    /// </summary>
    public void HitEnemy(SpeculativeRigidbody enemy)
    {
        if (!enemy || m_destroying || specRigidbody && specRigidbody.ghostCollisionExceptions.Contains(enemy))
        {
            return;
        }
        bool fatal = false;
        if (enemy.healthHaver && enemy.healthHaver.IsAlive)
        {
            enemy.healthHaver.ApplyDamage(baseData.damage, Direction, "projectile", damageTypes, DamageCategory.Normal);
            fatal = enemy.healthHaver.IsDead;
        }
        OnHitEnemy?.Invoke(this, enemy, fatal);
        if (enemy.gameActor && !fatal)
        {
            foreach (GameActorEffect effect in statusEffectsToApply)
            {
                enemy.gameActor.ApplyEffect(effect, 1f, this);
            }
        }
        foreach (AppliedEffectBase effect in gameObject.GetComponents<AppliedEffectBase>())
        {
            effect.AddSelfToTarget(enemy.gameObject);
        }
        PierceProjModifier pierce = GetComponent<PierceProjModifier>();
        if (pierce && pierce.penetration > 0)
        {
            pierce.penetration--;
        }
        else
        {
            ForceDestruction();
        }
    }

    public void UpdateSpeed()
    {
        Speed = baseData.speed;
    }

    public void DieInAir(bool suppressInAirEffects = false, bool allowActorSpawns = true, bool allowProjectileSpawns = true, bool killedEarly = false)
    {
        // Every argument is ignored and no death effect plays. The game's DieInAir shows the
        // projectile's midair death VFX unless suppressInAirEffects is set.
        ForceDestruction();
    }

    public void ForceDestruction()
    {
        if (m_destroying)
        {
            return;
        }
        m_destroying = true;
        OnDestruction?.Invoke(this);
        Destroy(gameObject);
    }

    public void SendInDirection(Vector2 dirVec, bool resetDistance, bool updateRotation = true)
    {
        Direction = dirVec.normalized;
        if (resetDistance)
        {
            m_distanceElapsed = 0f;
        }
        if (updateRotation)
        {
            transform.rotation = Quaternion.Euler(0f, 0f, Direction.ToAngle());
        }
    }

    public void RuntimeUpdateScale(float multiplier)
    {
        // Only the stored multiplier changes here. Nothing on the object is rescaled, while the
        // game resizes the projectile's sprite and collider.
        AdditionalScaleMultiplier *= multiplier;
    }

    public void AdjustPlayerProjectileTint(Color targetTintColor, int priority, float lerpTime)
    {
        // priority and lerpTime are ignored, and the tint is stored at once. The game fades toward
        // the colour over lerpTime and lets a higher priority win.
        TintColor = targetTintColor;
    }
}

[Serializable]
public class ProjectileData
{
    public float damage = 5f;
    public float speed = 20f;
    public float range = 60f;
    public float force = 10f;
}

[Serializable]
public class ProjectileImpactVFXPool
{
    public VFXPool enemy = new VFXPool();
    public VFXPool tileMapVertical = new VFXPool();
    public VFXPool tileMapHorizontal = new VFXPool();
    public VFXPool deathAny = new VFXPool();
    public VFXPool deathTileMapHorizontal = new VFXPool();
    public VFXPool deathTileMapVertical = new VFXPool();
    public GameObject overrideMidairDeathVFX;
    public bool alwaysUseMidair;
    public bool HasProjectileDeathVFX;
}

[Serializable]
public class VFXPool
{
    public VFXComplex[] effects = new VFXComplex[0];

    public void SpawnAtPosition(Vector3 position, float zRotation)
    {
        foreach (VFXComplex complex in effects)
        {
            foreach (VFXObject vfx in complex.effects)
            {
                SpawnManager.SpawnVFX(vfx.effect, position, Quaternion.Euler(0f, 0f, zRotation));
            }
        }
    }
}

[Serializable]
public class VFXComplex
{
    public VFXObject[] effects = new VFXObject[0];
}

[Serializable]
public class VFXObject
{
    public GameObject effect;
}

/// <summary>
/// Moves a projectile in place of its straight flight.
/// </summary>
[Serializable]
public class ProjectileMotionModule
{
    public virtual void Move(Projectile projectile, float deltaTime)
    {
        projectile.transform.position += (Vector3)(projectile.Direction.normalized * (projectile.Speed * deltaTime));
    }
}

/// <summary>
/// This module inherits the base straight-line move, so the projectile flies straight here. The
/// game's helix module weaves it from side to side.
/// </summary>
public class HelixProjectileMotionModule : ProjectileMotionModule
{
}

/// <summary>
/// Circles the orbit target at its radius, at the projectile's speed.
/// </summary>
public class OrbitProjectileMotionModule : ProjectileMotionModule
{
    public float lifespan;
    public float MinRadius;
    public float MaxRadius;
    public bool usesAlternateOrbitTarget;
    public int OrbitGroup;
    public SpeculativeRigidbody alternateOrbitTarget;
    private float m_angle;

    /// <summary>
    /// Circles the alternate target; once that target has died or gone, the projectile dies in air.
    /// </summary>
    public override void Move(Projectile projectile, float deltaTime)
    {
        // lifespan, MinRadius and OrbitGroup are never read. The projectile circles only the
        // alternate target, at MaxRadius, and flies straight when there is no alternate target.
        if (usesAlternateOrbitTarget && (!alternateOrbitTarget || alternateOrbitTarget.healthHaver && alternateOrbitTarget.healthHaver.IsDead))
        {
            projectile.DieInAir();
            return;
        }
        if (!usesAlternateOrbitTarget || MaxRadius <= 0f)
        {
            base.Move(projectile, deltaTime);
            return;
        }
        m_angle += (float)(projectile.Speed * deltaTime / MaxRadius * 180.0 / Math.PI);
        projectile.transform.position = alternateOrbitTarget.UnitCenter + BraveMathCollege.DegreesToVector(m_angle) * MaxRadius;
    }
}

public class PierceProjModifier : BraveBehaviour
{
    public int penetration = 1;
    public bool penetratesBreakables;
}

public class BounceProjModifier : BraveBehaviour
{
    public int numberOfBounces = 1;
    public bool bouncesTrackEnemies;
    public float bounceTrackRadius;
    public Action<BounceProjModifier, SpeculativeRigidbody> OnBounceContext;
}

public class HomingModifier : BraveBehaviour
{
    public float HomingRadius;
    public float AngularVelocity;
}

public class ExplosiveModifier : BraveBehaviour
{
    public bool doExplosion;
    public ExplosionData explosionData;
}

public class GoopModifier : BraveBehaviour
{
    public GoopDefinition goopDefinition;
    public bool SpawnGoopOnCollision;
    public bool SpawnGoopInFlight;
    public float CollisionSpawnRadius;
    public float InFlightSpawnFrequency;
    public float InFlightSpawnRadius;
    public bool SpawnAtBeamEnd;
    public float BeamEndRadius;
}

public class SpawnProjModifier : BraveBehaviour
{
    public bool SpawnedProjectilesInheritAppearance;
    public float SpawnedProjectileScaleModifier;
    public bool SpawnedProjectilesInheritData;
    public bool spawnProjectilesOnCollision;
    public bool spawnProjecitlesOnDieInAir;
    public bool doOverrideObjectCollisionSpawnStyle;
    public int startAngle;
    public int numberToSpawnOnCollison;
    public Projectile projectileToSpawnOnCollision;
    public CollisionSpawnStyle collisionSpawnStyle;

    public enum CollisionSpawnStyle
    {
        RADIAL,
        FLAK_BURST,
    }
}

public class TeleportProjModifier : BraveBehaviour
{
    public VFXPool teleportVfx;
    public float teleportCooldown;
    public float teleportPauseTime;
    public float distToTeleport;
    public float behindTargetDistance;
    public float leadAmount;
    public float minAngleToTeleport;
}

public class PlayerProjectileTeleportModifier : BraveBehaviour
{
    public VFXPool teleportVfx;
    public float teleportCooldown;
    public float teleportPauseTime;
    public TeleportTrigger trigger;
    public float distToTeleport;
    public float behindTargetDistance;
    public float leadAmount;
    public float minAngleToTeleport;
    public int numTeleports;
    public TeleportType type;

    public enum TeleportTrigger
    {
        AngleToTarget,
        DistanceFromTarget,
    }

    public enum TeleportType
    {
        BackToSpawn,
        BehindTarget,
    }
}

public class BeamController : BraveBehaviour
{
    public Color? TintColor;

    public void AdjustPlayerBeamTint(Color targetTintColor, int priority, float lerpTime)
    {
        // priority and lerpTime are ignored, and the tint is stored at once rather than faded in
        // as the game does.
        TintColor = targetTintColor;
    }
}

public class BasicBeamController : BeamController
{
    public BeamBoneType boneType;
    public bool interpolateStretchedBones = true;
    public bool ContinueBeamArtToWall;
    public float homingRadius;
    public float homingAngularVelocity;
    public int reflections;
    public GoopModifier m_beamGoopModifier;

    public enum BeamBoneType
    {
        Projectile,
        Straight,
    }
}

public class BeamExplosiveModifier : BraveBehaviour
{
    public float chancePerTick;
    public float tickDelay;
    public ExplosionData explosionData;
}

[Serializable]
public class GameActorEffect
{
    public string effectIdentifier;
}

public class GameActorFireEffect : GameActorEffect
{
}

public class GameActorHealthEffect : GameActorEffect
{
}

public class GameActorFreezeEffect : GameActorEffect
{
}

public class GameActorSpeedEffect : GameActorEffect
{
    public float duration;
    public Color TintColor;
    public Color DeathTintColor;
    public bool AppliesTint;
    public bool AppliesDeathTint;
    public EffectResistanceType resistanceType;
    public float SpeedMultiplier = 1f;
    public GameObject OverheadVFX;
    public bool AffectsEnemies = true;
    public bool AffectsPlayers = true;
    public bool AppliesOutlineTint;
    public Color OutlineTintColor;
    public bool PlaysVFXOnActor;
}

public class GoopDefinition : UnityEngine.Object
{
    public GameActorSpeedEffect SpeedModifierEffect;
    public bool playerStepsChangeLifetime = true;
}

/// <summary>
/// One manager per goop type; it records every circle and arc of goop laid as (centre, radius).
/// </summary>
public class DeadlyDeadlyGoopManager
{
    internal static readonly Dictionary<GoopDefinition, DeadlyDeadlyGoopManager> s_managers = new Dictionary<GoopDefinition, DeadlyDeadlyGoopManager>();
    public readonly List<(Vector2 center, float radius)> laidGoop = new List<(Vector2 center, float radius)>();

    public static DeadlyDeadlyGoopManager GetGoopManagerForGoopType(GoopDefinition goopDef)
    {
        if (!s_managers.TryGetValue(goopDef, out DeadlyDeadlyGoopManager manager))
        {
            manager = new DeadlyDeadlyGoopManager();
            s_managers[goopDef] = manager;
        }
        return manager;
    }

    public void AddGoopCircle(Vector2 center, float radius)
    {
        laidGoop.Add((center, radius));
    }

    public void TimedAddGoopCircle(Vector2 center, float radius, float duration, bool suppressSplashes)
    {
        laidGoop.Add((center, radius));
    }

    public void TimedAddGoopArc(Vector2 origin, float radius, float arcDegrees, Vector2 direction, float duration)
    {
        // Only the origin and radius are kept. The arc's angle, direction and duration are
        // dropped, so an arc is recorded as a full circle, while the game lays goop in just the
        // arc.
        laidGoop.Add((origin, radius));
    }
}
