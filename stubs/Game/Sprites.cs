// Stand-in for the 2D Toolkit sprite classes the game uses. No image is read or drawn: a sprite records
// its sprite by name in a collection, and an animator records its clips and their frames by name and
// times the clip it plays.
using System;
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteCollectionData : UnityEngine.Object
{
    internal static readonly tk2dSpriteCollectionData s_shared = new tk2dSpriteCollectionData { name = "SpriteCollection" };
    public readonly List<string> spriteNames = new List<string>();

    public int GetSpriteIdByName(string spriteName)
    {
        if (!spriteNames.Contains(spriteName))
        {
            spriteNames.Add(spriteName);
        }
        return spriteNames.IndexOf(spriteName);
    }
}

/// <summary>
/// A sprite is one unit square centred on its object.
/// </summary>
public class tk2dBaseSprite : BraveBehaviour
{
    public Renderer renderer { get; } = new Renderer();
    public tk2dSpriteCollectionData Collection { get; internal set; }
    public int spriteId { get; internal set; }
    public Color color { get; set; } = Color.white;
    public bool usesOverrideMaterial { get; set; }
    public float HeightOffGround { get; set; }

    public string CurrentSpriteName
    {
        get { return Collection ? Collection.spriteNames[spriteId] : null; }
    }

    public Vector2 WorldCenter
    {
        get { return transform.position; }
    }

    public Vector2 WorldTopCenter
    {
        get { return WorldCenter + new Vector2(0f, 0.5f); }
    }

    public Vector2 WorldBottomCenter
    {
        get { return WorldCenter - new Vector2(0f, 0.5f); }
    }

    public void PlaceAtPositionByAnchor(Vector3 position, Anchor anchor)
    {
        transform.position = position;
    }

    public void UpdateZDepth()
    {
    }

    internal void SetSpriteByName(string spriteName)
    {
        Collection = tk2dSpriteCollectionData.s_shared;
        spriteId = Collection.GetSpriteIdByName(spriteName);
    }

    public enum Anchor
    {
        LowerCenter,
        MiddleLeft,
        MiddleCenter,
    }
}

public class tk2dSprite : tk2dBaseSprite
{
    public List<tk2dBaseSprite> attachedRenderers = new List<tk2dBaseSprite>();

    public bool IsPerpendicular { get; set; }

    public void SetSprite(tk2dSpriteCollectionData newCollection, int spriteId)
    {
        Collection = newCollection;
        this.spriteId = spriteId;
    }

    public Bounds GetBounds()
    {
        return new Bounds(WorldCenter, new Vector3(1f, 1f, 0f));
    }

    public void AttachRenderer(tk2dBaseSprite attachment)
    {
        attachedRenderers.Add(attachment);
    }
}

[Serializable]
public class tk2dSpriteAnimationClip
{
    public string name;
    public string[] frames;
    public float fps;
    public WrapMode wrapMode;
    public int loopStart;

    public enum WrapMode
    {
        Loop,
        Once,
    }
}

public class tk2dSpriteAnimator : BraveBehaviour
{
    public List<tk2dSpriteAnimationClip> clips = new List<tk2dSpriteAnimationClip>();
    public tk2dSpriteAnimationClip DefaultClip;
    public bool playAutomatically;
    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;
    private float m_clipTime;

    /// <summary>
    /// Plays the default clip when set to play automatically: a clip that wraps once completes when its
    /// frames have played (frame count over fps, in seconds). Looping and 0 fps clips never complete.
    /// </summary>
    private void Update()
    {
        if (!playAutomatically || DefaultClip == null || DefaultClip.wrapMode != tk2dSpriteAnimationClip.WrapMode.Once || DefaultClip.fps <= 0f || m_clipTime < 0f)
        {
            return;
        }
        m_clipTime += BraveTime.DeltaTime;
        if (m_clipTime >= DefaultClip.frames.Length / DefaultClip.fps - 1e-4f)
        {
            m_clipTime = -1f;
            AnimationCompleted?.Invoke(this, DefaultClip);
        }
    }

    public tk2dSpriteAnimationClip GetClipByName(string clipName)
    {
        return clips.Find(clip => clip.name == clipName);
    }
}

/// <summary>
/// Removes its object once its animator completes a clip.
/// </summary>
public class SpriteAnimatorKiller : BraveBehaviour
{
    private void Start()
    {
        GetComponent<tk2dSpriteAnimator>().AnimationCompleted += (animator, clip) => Destroy(gameObject);
    }
}

/// <summary>
/// A line of text shown in the world.
/// </summary>
public class tk2dTextMesh : MonoBehaviour
{
    public string text;
    public Color color;
}
