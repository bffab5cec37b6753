// Stand-in for Alexandria's helpers (namespace Alexandria.Misc): projectile spawning and steering,
// nearest enemies, goop types, shadow bullets, death events, enum extension, loot tables, blanks,
// beams, animations and a few extension methods, written from the plugin's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dungeonator;
using UnityEngine;

namespace Alexandria.Misc
{
    public static class ProjectileUtility
    {
        /// <summary>
        /// A copy of the projectile that serves as a template of its own.
        /// </summary>
        public static Projectile InstantiateAndFakeprefab(this Projectile target)
        {
            GameObject copy = UnityEngine.Object.Instantiate(target.gameObject);
            Engine.MarkAsFakePrefab(copy);
            return copy.GetComponent<Projectile>();
        }

        /// <summary>
        /// Fires a copy at the angle, turned by up to half the variance either way.
        /// </summary>
        public static GameObject InstantiateAndFireInDirection(this Projectile projectileToSpawn, Vector2 spawnPosition, float angle, float angleVariance, PlayerController playerToScaleAccuracyOff = null)
        {
            float spread = UnityEngine.Random.Range(-angleVariance, angleVariance) / 2f;
            // playerToScaleAccuracyOff is ignored here, so the spread is never scaled by the
            // player's accuracy stat. Alexandria, unlike this stub, widens or narrows the variance
            // by that stat.
            return SpawnManager.SpawnProjectile(projectileToSpawn.gameObject, spawnPosition, Quaternion.Euler(0f, 0f, angle + spread), false);
        }

        /// <summary>
        /// Turns a bullet back, or at the nearest enemy, for its new owner.
        /// </summary>
        public static void ReflectBullet(Projectile p, bool retargetReflectedBullet, GameActor newOwner, float minReflectedBulletSpeed, bool doPostProcessing, float scaleModifier, float baseDamage, float spread)
        {
            p.Owner = newOwner;
            Vector2 toEnemy = retargetReflectedBullet ? p.GetVectorToNearestEnemy() : Vector2.zero;
            Vector2 direction = toEnemy != Vector2.zero ? toEnemy : p.Direction * -1f;
            p.SendInDirection(BraveMathCollege.DegreesToVector(direction.ToAngle() + UnityEngine.Random.Range(-spread, spread) / 2f), false);
            p.baseData.speed = Math.Max(p.baseData.speed, minReflectedBulletSpeed);
            p.UpdateSpeed();
            p.baseData.damage = baseDamage;
            p.RuntimeUpdateScale(scaleModifier);
            if (doPostProcessing && newOwner is PlayerController player)
            {
                player.DoPostProcessProjectile(p);
            }
        }

        public static PlayerController ProjectilePlayerOwner(this Projectile bullet)
        {
            return bullet.Owner as PlayerController;
        }

        public static void SendInRandomDirection(this Projectile bullet)
        {
            bullet.SendInDirection(BraveMathCollege.DegreesToVector(UnityEngine.Random.Range(0f, 360f)), false);
        }

        public static Vector2 GetVectorToNearestEnemy(this Projectile bullet)
        {
            AIActor enemy = MathsAndLogicHelper.GetNearestEnemyToPosition(bullet.transform.position);
            return enemy ? enemy.CenterPosition - (Vector2)bullet.transform.position : Vector2.zero;
        }
    }

    public static class MathsAndLogicHelper
    {
        /// <summary>
        /// The nearest living enemy in the primary player's current room, or null.
        /// </summary>
        public static AIActor GetNearestEnemyToPosition(Vector2 position)
        {
            PlayerController player = GameManager.Instance ? GameManager.Instance.PrimaryPlayer : null;
            RoomHandler room = player ? player.CurrentRoom : null;
            if (room == null)
            {
                return null;
            }
            return room.GetActiveEnemies(RoomHandler.ActiveEnemyType.All).OrderBy(enemy => Vector2.Distance(enemy.CenterPosition, position)).FirstOrDefault();
        }

        public static Vector2 CalculateVectorBetween(Vector2 startVector, Vector2 endVector)
        {
            return endVector - startVector;
        }
    }

    public static class GoopUtility
    {
        /// <summary>
        /// Each goop here is a new, empty definition that carries only a name. Alexandria instead
        /// loads the game's own goop assets, with their colours and effects.
        /// </summary>
        public static GoopDefinition PoisonDef = new GoopDefinition { name = "poison goop" };
        public static GoopDefinition FireDef = new GoopDefinition { name = "fire goop" };
        public static GoopDefinition GreenFireDef = new GoopDefinition { name = "green fire goop" };
        public static GoopDefinition BlobulonGoopDef = new GoopDefinition { name = "blobulon goop" };
        public static GoopDefinition WebDef = new GoopDefinition { name = "web goop" };
        public static GoopDefinition WaterDef = new GoopDefinition { name = "water goop" };
    }

    public static class ShadowBulletDoer
    {
        /// <summary>
        /// Fires copies of the shot, one every pauseLength, from where it is now along its heading.
        /// </summary>
        public static void SpawnChainedShadowBullets(Projectile originalProj, int numToSpawn, float pauseLength, float chainScaleMult = 1, Projectile overrideProj = null, bool shadowcolour = false)
        {
            GameManager.Instance.StartCoroutine(SpawnChain(originalProj, overrideProj ? overrideProj : originalProj, originalProj.transform.position, originalProj.Direction, numToSpawn, pauseLength, chainScaleMult, shadowcolour));
        }

        private static IEnumerator SpawnChain(Projectile original, Projectile template, Vector2 position, Vector2 direction, int numToSpawn, float pauseLength, float chainScaleMult, bool shadowcolour)
        {
            GameActor owner = original.Owner;
            SpeculativeRigidbody shooter = original.Shooter;
            for (int i = 0; i < numToSpawn; i++)
            {
                yield return new WaitForSeconds(pauseLength);
                if (!template)
                {
                    yield break;
                }
                Projectile shadow = SpawnManager.SpawnProjectile(template.gameObject, position, Quaternion.Euler(0f, 0f, direction.ToAngle()), false).GetComponent<Projectile>();
                shadow.Owner = owner;
                shadow.Shooter = shooter;
                shadow.SendInDirection(direction, true);
                shadow.RuntimeUpdateScale((float)Math.Pow(chainScaleMult, i + 1));
                if (shadowcolour)
                {
                    shadow.AdjustPlayerProjectileTint(new Color(0.35f, 0.25f, 0.65f), 1, 0f);
                }
            }
        }
    }

    public static class CustomActions
    {
        public static Action<HealthHaver> OnAnyHealthHaverDie;
    }

    public static class ETGModCompatibility
    {
        private static readonly Dictionary<(Type, string, string), object> s_values = new Dictionary<(Type, string, string), object>();

        /// <summary>
        /// One new value per (guid, name), after the enum's own values; the same pair gives the same value.
        /// </summary>
        public static T ExtendEnum<T>(string guid, string name) where T : Enum
        {
            (Type, string, string) key = (typeof(T), guid, name);
            if (!s_values.TryGetValue(key, out object value))
            {
                int highest = Enum.GetValues(typeof(T)).Cast<object>().Select(Convert.ToInt32).DefaultIfEmpty(-1).Max();
                value = Enum.ToObject(typeof(T), highest + 1 + s_values.Keys.Count(existing => existing.Item1 == typeof(T)));
                s_values[key] = value;
            }
            return (T)value;
        }
    }

    public static class LootUtility
    {
        public static void RemovePickupFromLootTables(PickupObject po)
        {
            ETGMod.Databases.Items.LootTable.Remove(po);
        }
    }

    public static class PlayerUtility
    {
        /// <summary>
        /// Clears the bullets that no player owns within the blank's radius.
        /// </summary>
        public static void DoEasyBlank(PlayerController blankOwner, Vector2 blankPosition, EasyBlankType type)
        {
            // The blank type and the owner are ignored, and this stub only kills bullets that no
            // player owns within 5 units. Alexandria instead triggers an in-game blank (a
            // silencer) sized by the type.
            foreach (Projectile bullet in UnityEngine.Object.FindObjectsOfType<Projectile>())
            {
                if (!(bullet.Owner is PlayerController) && Vector2.Distance(bullet.transform.position, blankPosition) <= 5f)
                {
                    bullet.DieInAir();
                }
            }
        }
    }

    public enum EasyBlankType
    {
        MINI,
    }

    public static class BeamAPI
    {
        public static BasicBeamController GenerateBeamPrefab(Projectile projectile, string spritePath, Vector2 colliderDimensions, Vector2 colliderOffsets, List<string> beamAnimationPaths, int beamFPS, List<string> impactVFXAnimationPaths, int beamImpactFPS, Vector2 impactVFXColliderDimensions, Vector2 impactVFXColliderOffsets)
        {
            // The sprite and clips are recorded only by name, and the collider and impact collider
            // sizes and offsets are ignored. Alexandria builds the beam's hitbox and impact effect
            // from them.
            projectile.gameObject.GetOrAddComponent<tk2dSprite>().SetSpriteByName(spritePath);
            tk2dSpriteAnimator animator = projectile.gameObject.GetOrAddComponent<tk2dSpriteAnimator>();
            animator.clips.Add(new tk2dSpriteAnimationClip { name = "beam_idle", frames = beamAnimationPaths.ToArray(), fps = beamFPS });
            animator.clips.Add(new tk2dSpriteAnimationClip { name = "beam_impact", frames = impactVFXAnimationPaths.ToArray(), fps = beamImpactFPS });
            return projectile.gameObject.AddComponent<BasicBeamController>();
        }

        /// <summary>
        /// A live copy of the beam at the shooter (or the fixed position), aimed at the angle, for the duration.
        /// </summary>
        public static BeamController FreeFireBeamFromAnywhere(Projectile projectileToSpawn, PlayerController owner, GameObject otherShooter, Vector2 fixedPosition, float targetAngle, float duration, bool skipChargeTime, bool followDirOnProjectile, float angleOffsetFromProjectileAngle)
        {
            Vector2 origin = fixedPosition != Vector2.zero ? fixedPosition : (Vector2)otherShooter.transform.position;
            GameObject beam = UnityEngine.Object.Instantiate(projectileToSpawn.gameObject, origin, Quaternion.Euler(0f, 0f, targetAngle));
            beam.SetActive(true);
            Projectile projectile = beam.GetComponent<Projectile>();
            projectile.Owner = owner;
            projectile.Shooter = owner ? owner.specRigidbody : null;
            projectile.Direction = BraveMathCollege.DegreesToVector(targetAngle + angleOffsetFromProjectileAngle);
            GameManager.Instance.StartCoroutine(EndBeam(beam, duration));
            return beam.GetComponent<BeamController>();
        }

        private static IEnumerator EndBeam(GameObject beam, float duration)
        {
            yield return new WaitForSeconds(duration);
            UnityEngine.Object.Destroy(beam);
        }
    }

    public static class AnimationUtilityExtensions
    {
        /// <summary>
        /// Adds one clip per direction, its frames recorded by folder, and the directional animation over them.
        /// </summary>
        public static void AdvAddAnimation(this AIAnimator animator, string name, DirectionalAnimation.DirectionType directionality, Alexandria.ItemAPI.CompanionBuilder.AnimationType type, List<DirectionalAnimationData> animations)
        {
            tk2dSpriteAnimator spriteAnimator = animator.gameObject.GetOrAddComponent<tk2dSpriteAnimator>();
            foreach (DirectionalAnimationData data in animations)
            {
                // Each clip gets the folder path as its single frame, and the animation type is
                // ignored. Alexandria loads every sprite in the folder as a frame.
                spriteAnimator.clips.Add(new tk2dSpriteAnimationClip { name = data.subAnimationName, frames = new[] { data.pathDirectory }, fps = data.fps, wrapMode = data.wrapMode });
            }
            animator.Animations[name] = new DirectionalAnimation { Type = directionality, AnimNames = animations.ConvertAll(data => data.subAnimationName).ToArray() };
        }

        public class DirectionalAnimationData
        {
            public string subAnimationName;
            public tk2dSpriteAnimationClip.WrapMode wrapMode;
            public int fps;
            public string pathDirectory;
        }
    }

    /// <summary>
    /// Keeps its object out of collisions; without physics there are none to skip.
    /// </summary>
    public class NoCollideBehaviour : MonoBehaviour
    {
    }

    public static class MiscExtensions
    {
        public static Vector2 ClosestPointOnRigidBody(this SpeculativeRigidbody target, Vector2 origin)
        {
            PixelCollider hitbox = target.GetPixelCollider(ColliderType.HitBox);
            return BraveMathCollege.ClosestPointOnRectangle(origin, hitbox.UnitBottomLeft, hitbox.UnitDimensions);
        }

        public static bool IsAttackBehaviorGroup(this AttackBehaviorBase behavior, out List<AttackBehaviorBase> behaviors)
        {
            behaviors = behavior is AttackBehaviorGroup group ? group.AttackBehaviors.ConvertAll(item => item.Behavior) : null;
            return behaviors != null;
        }

        public static void SwitchShader(this AIActor actor)
        {
            actor.sprite.renderer.material.shader = ShaderCache.Acquire("Brave/LitCutoutUber");
        }

        public static GoopDefinition Clone(this GoopDefinition goop)
        {
            return UnityEngine.Object.Instantiate(goop);
        }
    }
}
