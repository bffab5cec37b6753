// The stand-in host, playing BepInEx and the running game for the example and the tests: it loads a
// plugin from its [BepInPlugin] attribute (refusing it when a hard dependency is not loaded), starts
// the game manager, steps frames, and sets up a run with its room and players.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Alexandria.CharacterAPI;
using BepInEx;
using Dungeonator;
using UnityEngine;

namespace StandIn
{
    public static class Host
    {
        public const string AlexandriaGUID = "alexandria.etgmod.alexandria";

        /// <summary>
        /// The GUIDs of the plugins loaded so far; ETGMod and Alexandria load first.
        /// </summary>
        public static readonly List<string> LoadedPlugins = new List<string>();

        private static void Boot()
        {
            if (ETGModMainBehaviour.Instance)
            {
                return;
            }
            ETGModMainBehaviour.Instance = Persistent("ETGMod").AddComponent<ETGModMainBehaviour>();
            LoadedPlugins.Add(ETGModMainBehaviour.GUID);
            LoadedPlugins.Add(AlexandriaGUID);
        }

        /// <summary>
        /// Loads the plugin class of the assembly as BepInEx does; its Start runs on the next frame.
        /// </summary>
        public static BaseUnityPlugin LoadPlugin(Assembly assembly)
        {
            Boot();
            foreach (Type type in assembly.GetTypes())
            {
                BepInPlugin info = type.GetCustomAttribute<BepInPlugin>();
                if (info == null || !typeof(BaseUnityPlugin).IsAssignableFrom(type))
                {
                    continue;
                }
                foreach (BepInDependency dependency in type.GetCustomAttributes<BepInDependency>())
                {
                    if (dependency.Flags.HasFlag(BepInDependency.DependencyFlags.HardDependency) && !LoadedPlugins.Contains(dependency.DependencyGUID))
                    {
                        throw new InvalidOperationException(info.Name + " needs " + dependency.DependencyGUID + ", which is not loaded.");
                    }
                }
                Paths.PluginPath = Path.GetDirectoryName(assembly.Location);
                BaseUnityPlugin plugin = (BaseUnityPlugin)Persistent(info.Name).AddComponent(type);
                LoadedPlugins.Add(info.GUID);
                return plugin;
            }
            throw new InvalidOperationException(assembly.GetName().Name + " holds no [BepInPlugin] class.");
        }

        /// <summary>
        /// The game manager starts, with a new run, and whatever waited for it runs.
        /// </summary>
        public static void StartGameManager()
        {
            if (!GameManager.Instance)
            {
                GameManager.Instance = Persistent("GameManager").AddComponent<GameManager>();
            }
            NewRun();
        }

        /// <summary>
        /// Clears the last run's objects, players and goop; the dungeon is one room from (0, 0) to (100, 100).
        /// </summary>
        public static void NewRun()
        {
            foreach (GameObject gameObject in Engine.s_objects.ToArray())
            {
                if (gameObject.activeSelf && !gameObject.m_persistent && !gameObject.transform.m_parent)
                {
                    UnityEngine.Object.Destroy(gameObject);
                }
            }
            GameManager.Instance.m_players.Clear();
            GameManager.Instance.CurrentGameMode = GameManager.GameMode.NORMAL;
            GameManager.Instance.Dungeon = new Dungeon { sharedSettingsPrefab = VanillaContent.SharedSettings };
            GameManager.Instance.Dungeon.rooms.Add(new RoomHandler(Vector2.zero, new Vector2(100f, 100f)));
            DeadlyDeadlyGoopManager.s_managers.Clear();
            Step(0f);
        }

        /// <summary>
        /// A player at the position; as a custom character it has that identity and starting loadout.
        /// </summary>
        public static PlayerController SpawnPlayer(Vector2 position, CustomCharacterData character = null)
        {
            GameObject gameObject = new GameObject("Player");
            gameObject.transform.position = position;
            gameObject.AddComponent<tk2dSprite>().SetSpriteByName("player");
            gameObject.AddComponent<SpeculativeRigidbody>();
            gameObject.AddComponent<HealthHaver>();
            gameObject.AddComponent<KnockbackDoer>();
            PlayerController player = gameObject.AddComponent<PlayerController>();
            GameManager.Instance.m_players.Add(player);
            if (character != null)
            {
                player.characterIdentity = character.identity;
                foreach (PickupObject item in character.loadout)
                {
                    LootEngine.TryGivePrefabToPlayer(item.gameObject, player, false);
                }
            }
            return player;
        }

        public static void Step(float deltaTime)
        {
            BraveTime.DeltaTime = deltaTime;
            Engine.Step(deltaTime);
        }

        /// <summary>
        /// Steps frames of the given length for the given time.
        /// </summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            int frames = (int)Math.Round(seconds / deltaTime);
            for (int i = 0; i < frames; i++)
            {
                Step(deltaTime);
            }
        }

        private static GameObject Persistent(string name)
        {
            GameObject gameObject = new GameObject(name);
            gameObject.m_persistent = true;
            return gameObject;
        }
    }
}
