using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gungeon;
using ScienceGunMad;
using StandIn;
using UnityEngine;
using Xunit;

// The game world is one per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the plugin once through the host, as the example does, and sets up each test's run.
/// </summary>
public static class World
{
    private static bool s_loaded;

    public static void Load()
    {
        if (s_loaded)
        {
            return;
        }
        s_loaded = true;
        SaveManager.SavePath = Path.Combine(Path.GetTempPath(), "sgm-tests-" + Guid.NewGuid().ToString("N"));
        Host.LoadPlugin(typeof(Module).Assembly);
        Host.Step(0f);
        Host.StartGameManager();
    }

    /// <summary>
    /// Deletes the plugin's save file and loads the empty save.
    /// </summary>
    public static void FreshSave()
    {
        Load();
        Directory.CreateDirectory(SaveManager.SavePath);
        File.Delete(Path.Combine(SaveManager.SavePath, "sgm.save"));
        SaveAPI.SaveAPIManager.Setup("sgm");
    }

    /// <summary>
    /// A new run with a player at (20, 20), not in combat, and a fixed random seed.
    /// </summary>
    public static PlayerController NewRun(Alexandria.CharacterAPI.CustomCharacterData character = null)
    {
        Load();
        Host.NewRun();
        UnityEngine.Random.InitState(7);
        return Host.SpawnPlayer(new Vector2(20f, 20f), character);
    }

    public static AIActor Enemy(Vector2 position, float health = 10f, string guid = "test_enemy")
    {
        GameObject gameObject = new GameObject("Enemy");
        gameObject.transform.position = position;
        gameObject.AddComponent<tk2dSprite>();
        gameObject.AddComponent<SpeculativeRigidbody>();
        HealthHaver healthHaver = gameObject.AddComponent<HealthHaver>();
        healthHaver.maximumHealth = health;
        healthHaver.currentHealth = health;
        gameObject.AddComponent<KnockbackDoer>();
        gameObject.AddComponent<BehaviorSpeculator>();
        AIActor actor = gameObject.AddComponent<AIActor>();
        actor.EnemyGuid = guid;
        return actor;
    }

    /// <summary>
    /// The player picks up a copy of the item and this returns it.
    /// </summary>
    public static T Give<T>(PlayerController player, PickupObject item) where T : PickupObject
    {
        LootEngine.TryGivePrefabToPlayer(item.gameObject, player, false);
        List<PickupObject> held = new List<PickupObject>(player.passiveItems);
        held.AddRange(player.activeItems);
        held.AddRange(player.inventory.AllGuns);
        return (T)held.Last(pickup => pickup.PickupObjectId == item.PickupObjectId);
    }

    public static T Give<T>(PlayerController player, string consoleName) where T : PickupObject
    {
        return Give<T>(player, Game.Items[consoleName]);
    }

    /// <summary>
    /// A Genetic Code with a profile and mutant, picked up as the Gene Driver hands it over.
    /// </summary>
    public static GeneticCode GiveGeneticCode(PlayerController player, GeneDriver.GeneticProfile profile, string mutantGuid = "sgm:mutant_redholeguy")
    {
        GeneticCode code = UnityEngine.Object.Instantiate(PickupObjectDatabase.GetById(GeneticCode.ID).gameObject).GetComponent<GeneticCode>();
        code.chosenMutantGuid = mutantGuid;
        code.chosenMutantColour = Color.green;
        code.profile = profile;
        code.Pickup(player);
        return code;
    }

    public static List<Projectile> ProjectilesOwnedBy(GameActor owner)
    {
        return UnityEngine.Object.FindObjectsOfType<Projectile>().Where(projectile => projectile.Owner == owner && !projectile.GetComponent<BeamController>()).ToList();
    }

    /// <summary>
    /// The live sprites on objects of that name.
    /// </summary>
    public static List<tk2dSprite> SpritesNamed(string objectName)
    {
        return UnityEngine.Object.FindObjectsOfType<tk2dSprite>().Where(sprite => sprite.gameObject.name == objectName).ToList();
    }

    public static float NormalisedAngle(float angle)
    {
        return ((angle % 360f) + 360f) % 360f;
    }
}
