// Stand-in for the ETGMod API: the item database that registers guns and items with IDs and console
// names, the console that keeps commands and prints its log, global coroutines, the wait for the game
// manager, and the gun setup extensions.
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using Gungeon;
using UnityEngine;

public static class ETGMod
{
    public static Action<IEnumerator> StartGlobalCoroutine = routine => ETGModMainBehaviour.Instance.StartCoroutine(routine);

    public static class Databases
    {
        public static readonly ItemDB Items = new ItemDB();
    }
}

public class ItemDB
{
    /// <summary>
    /// The pickups in the loot pool, which every added item joins.
    /// </summary>
    public readonly List<PickupObject> LootTable = new List<PickupObject>();

    /// <summary>
    /// A new gun under the console name "outdated_gun_mods:" and its name in lower case with underscores.
    /// </summary>
    public Gun NewGun(string gunName, string gunNameShort)
    {
        Gun gun = Gun.Build(gunName);
        Engine.MarkAsFakePrefab(gun.gameObject);
        Game.Items.Add("outdated_gun_mods:" + gunName.ToLowerInvariant().Replace(' ', '_'), gun);
        return gun;
    }

    public void Add(PickupObject value, bool updateSpriteCollections, string floor)
    {
        PickupObjectDatabase.Add(value);
        LootTable.Add(value);
    }

    public void Add(Gun value, tk2dSpriteCollectionData collection, string floor)
    {
        Add(value, false, floor);
    }
}

public static class ETGModConsole
{
    public static readonly ConsoleCommandGroup Commands = new ConsoleCommandGroup();

    /// <summary>
    /// Every line logged, in order.
    /// </summary>
    public static readonly List<string> Output = new List<string>();

    public static void Log(string text)
    {
        Output.Add(text);
        Console.WriteLine(text);
    }

    /// <summary>
    /// Runs a typed line: the first word names the command, the rest are its arguments.
    /// </summary>
    public static void RunCommand(string line)
    {
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        if (!Commands.m_groups.TryGetValue(words[0], out Action<string[]> action))
        {
            Log("Command not found: " + words[0]);
            return;
        }
        action(words[1..]);
    }
}

public class ConsoleCommandGroup
{
    internal readonly Dictionary<string, Action<string[]>> m_groups = new Dictionary<string, Action<string[]>>();

    public void AddGroup(string key, Action<string[]> action)
    {
        m_groups[key] = action;
    }
}

[BepInPlugin(GUID, "ETGMod", "1.0.0")]
public class ETGModMainBehaviour : BaseUnityPlugin
{
    public const string GUID = "etgmodding.etg.mtgapi";

    public static ETGModMainBehaviour Instance { get; internal set; }

    public static void WaitForGameManagerStart(Action<GameManager> callback)
    {
        Instance.StartCoroutine(WaitForGameManager(callback));
    }

    private static IEnumerator WaitForGameManager(Action<GameManager> callback)
    {
        while (!GameManager.Instance)
        {
            yield return null;
        }
        callback(GameManager.Instance);
    }
}

public static class FakePrefab
{
    /// <summary>
    /// The object becomes an inactive template; Instantiate makes live copies of it.
    /// </summary>
    public static void MarkAsFakePrefab(GameObject obj)
    {
        Engine.MarkAsFakePrefab(obj);
    }
}

public static class GunExt
{
    public static void SetShortDescription(this Gun gun, string text)
    {
        gun.GetComponent<EncounterTrackable>().journalShortDescription = text;
    }

    public static void SetLongDescription(this Gun gun, string text)
    {
        gun.GetComponent<EncounterTrackable>().journalLongDescription = text;
    }

    /// <summary>
    /// The default sprite names the gun's idle, fire and reload animations ("x_idle_001" gives "x_fire").
    /// </summary>
    public static void SetupSprite(this Gun gun, tk2dSpriteCollectionData collection, string defaultSprite, int fps)
    {
        (gun.GetComponent<tk2dSprite>() ?? gun.gameObject.AddComponent<tk2dSprite>()).SetSpriteByName(defaultSprite);
        string prefix = defaultSprite.Replace("_idle_001", "");
        gun.shootAnimation = prefix + "_fire";
        gun.reloadAnimation = prefix + "_reload";
        tk2dSpriteAnimator animator = gun.gameObject.AddComponent<tk2dSpriteAnimator>();
        foreach (string clipName in new[] { prefix + "_idle", gun.shootAnimation, gun.reloadAnimation })
        {
            animator.clips.Add(new tk2dSpriteAnimationClip { name = clipName, frames = new[] { clipName + "_001" }, fps = fps });
        }
        animator.DefaultClip = animator.clips[0];
    }

    public static void SetAnimationFPS(this Gun gun, string name, int fps)
    {
        gun.GetComponent<tk2dSpriteAnimator>().GetClipByName(name).fps = fps;
    }

    /// <summary>
    /// Gives the gun a module like the other gun's: a copy of it when cloned, and copies of its
    /// projectiles when those are cloned too.
    /// </summary>
    public static void AddProjectileModuleFrom(this Gun gun, Gun other, bool cloned, bool clonedProjectiles)
    {
        ProjectileModule module = cloned ? Engine.DeepCopy(other.DefaultModule) : other.DefaultModule;
        if (clonedProjectiles)
        {
            module.projectiles = module.projectiles.ConvertAll(Alexandria.Misc.ProjectileUtility.InstantiateAndFakeprefab);
        }
        gun.DefaultModule = module;
    }

    public static void SetBaseMaxAmmo(this Gun gun, int ammo)
    {
        gun.maxAmmo = ammo;
        gun.ammo = ammo;
    }
}

namespace Gungeon
{
    public static class Game
    {
        public static readonly IDPool<PickupObject> Items = new IDPool<PickupObject>();
    }

    /// <summary>
    /// Objects by console name.
    /// </summary>
    public class IDPool<T>
    {
        private readonly Dictionary<string, T> m_entries = new Dictionary<string, T>();

        public T this[string id]
        {
            get
            {
                VanillaContent.EnsureBuilt();
                return m_entries.TryGetValue(id, out T value) ? value : default(T);
            }
        }

        public void Add(string id, T value)
        {
            if (m_entries.ContainsKey(id))
            {
                throw new ArgumentException("ID " + id + " is already taken.");
            }
            m_entries[id] = value;
        }

        public void Rename(string source, string target)
        {
            if (!m_entries.TryGetValue(source, out T value))
            {
                throw new KeyNotFoundException("No object under ID " + source + ".");
            }
            m_entries.Remove(source);
            Add(target, value);
        }
    }
}
