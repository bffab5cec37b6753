using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ScienceGunMad
{
    /// <summary>
    /// Builds the mod's effects on tk2d sprites: VFX templates with one animation, pools of them,
    /// animated projectiles and rising labels. Sprites are found by name in one shared collection.
    /// </summary>
    public static class VFXToolbox
    {
        private static readonly tk2dSpriteCollectionData VFXCollection = new tk2dSpriteCollectionData { name = "ScienceGunMad VFX" };

        /// <summary>
        /// The result is a template: it stays inactive, and each spawned copy plays the "start" clip, which
        /// loops when loops is set and otherwise uses wrapMode; a copy that does not loop removes itself
        /// when the clip completes.
        /// </summary>
        public static GameObject CreateVFX(string name, List<string> spritePaths, int fps, IntVector2 dims, tk2dBaseSprite.Anchor anchorType, bool usesZHeight = false, float zHeightOffset = 0, float emissivePower = -1, Color? emissiveColour = null, tk2dSpriteAnimationClip.WrapMode wrapMode = tk2dSpriteAnimationClip.WrapMode.Once, bool loops = false)
        {
            GameObject vfx = new GameObject(name);
            tk2dSprite sprite = vfx.AddComponent<tk2dSprite>();
            sprite.SetSprite(VFXCollection, VFXCollection.GetSpriteIdByName(spritePaths[0]));
            if (usesZHeight)
            {
                sprite.HeightOffGround = zHeightOffset;
            }
            if (emissivePower >= 0)
            {
                sprite.usesOverrideMaterial = true;
                sprite.renderer.material.EnableKeyword("EMISSIVE_ON");
                sprite.renderer.material.SetFloat("_EmissivePower", emissivePower);
            }
            tk2dSpriteAnimator animator = vfx.AddComponent<tk2dSpriteAnimator>();
            animator.DefaultClip = new tk2dSpriteAnimationClip
            {
                name = "start",
                frames = spritePaths.ToArray(),
                fps = fps,
                wrapMode = loops ? tk2dSpriteAnimationClip.WrapMode.Loop : wrapMode
            };
            animator.clips.Add(animator.DefaultClip);
            animator.playAutomatically = true;
            if (!loops)
            {
                // A one-shot copy goes once its frames have played.
                vfx.AddComponent<SpriteAnimatorKiller>();
            }
            FakePrefab.MarkAsFakePrefab(vfx);
            return vfx;
        }

        public static VFXPool CreateVFXPool(string name, List<string> spritePaths, int fps, IntVector2 dims, tk2dBaseSprite.Anchor anchor = tk2dBaseSprite.Anchor.MiddleCenter)
        {
            VFXObject vfxObject = new VFXObject { effect = CreateVFX(name, spritePaths, fps, dims, anchor) };
            return new VFXPool { effects = new VFXComplex[] { new VFXComplex { effects = new VFXObject[] { vfxObject } } } };
        }

        /// <summary>
        /// Gives the projectile an "idle" clip of the named frames, starting on the first. A collider
        /// override of the first frame, where its anchor may change colliders, resizes the hitbox (16
        /// pixels to a unit); the other per-frame settings shape the art, which is kept by name only.
        /// </summary>
        public static void AnimateProjectile(Projectile proj, List<string> names, int fps, tk2dSpriteAnimationClip.WrapMode wrapMode, List<IntVector2> pixelSizes, List<bool> lighteneds, List<tk2dBaseSprite.Anchor> anchors, List<bool> anchorsChangeColliders, List<bool> fixesScales, List<Vector3?> manualOffsets, List<IntVector2?> overrideColliderPixelSizes, List<IntVector2?> overrideColliderOffsets, List<Projectile> overrideProjectilesToCopyFrom, int loopStart)
        {
            tk2dSprite sprite = proj.gameObject.GetOrAddComponent<tk2dSprite>();
            sprite.SetSprite(VFXCollection, VFXCollection.GetSpriteIdByName(names[0]));
            tk2dSpriteAnimator animator = proj.gameObject.GetOrAddComponent<tk2dSpriteAnimator>();
            animator.DefaultClip = new tk2dSpriteAnimationClip { name = "idle", frames = names.ToArray(), fps = fps, wrapMode = wrapMode, loopStart = loopStart };
            animator.clips.Add(animator.DefaultClip);
            if (anchorsChangeColliders[0] && overrideColliderPixelSizes[0].HasValue)
            {
                IntVector2 size = overrideColliderPixelSizes[0].Value;
                proj.specRigidbody.UnitDimensions = new Vector2(size.x / 16f, size.y / 16f);
            }
        }

        public static List<T> ConstructListOfSameValues<T>(T value, int length)
        {
            List<T> list = new List<T>();
            for (int i = 0; i < length; i++)
            {
                list.Add(value);
            }
            return list;
        }

        /// <summary>
        /// Shows the text at the position; it rises at speed units a second and fades out over the
        /// duration, then goes.
        /// </summary>
        public static void DoRisingStringFade(string text, Vector2 position, Color colour, float speed, float duration)
        {
            GameObject label = new GameObject("Rising String");
            label.transform.position = position;
            tk2dTextMesh textMesh = label.AddComponent<tk2dTextMesh>();
            textMesh.text = text;
            textMesh.color = colour;
            GameManager.Instance.StartCoroutine(RiseAndFade(textMesh, speed, duration));
        }

        private static IEnumerator RiseAndFade(tk2dTextMesh textMesh, float speed, float duration)
        {
            Color colour = textMesh.color;
            for (float elapsed = 0f; elapsed < duration; elapsed += BraveTime.DeltaTime)
            {
                if (!textMesh)
                {
                    yield break;
                }
                textMesh.transform.position += new Vector3(0f, speed * BraveTime.DeltaTime, 0f);
                textMesh.color = colour.WithAlpha(colour.a * (1f - elapsed / duration));
                yield return null;
            }
            Object.Destroy(textMesh.gameObject);
        }

        /// <summary>
        /// A copy with its own ignore list, so adding to it leaves the original alone.
        /// </summary>
        public static ExplosionData CopyExplosionData(ExplosionData other)
        {
            return new ExplosionData { damage = other.damage, damageRadius = other.damageRadius, ignoreList = new List<SpeculativeRigidbody>(other.ignoreList) };
        }
    }
}
