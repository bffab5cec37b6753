/*
 * Stages single kills and checks which of the Geneticist's save flags, and which item unlocks,
 * follow from each. Kill starts a run, sets the tileset and game mode, and builds an enemy
 * carrying the given GUID and boss marks. It registers that enemy as the database entry for the
 * GUID, then spawns a copy and deals more damage than its health. Every test starts from
 * World.FreshSave, so all flags are clear before the kill. Locks pairs each locked item with the
 * flag that should unlock it.
 */
using System;
using System.Linq;
using Alexandria.CharacterAPI;
using Gungeon;
using SaveAPI;
using UnityEngine;
using Xunit;

public class UnlockTests
{
    private const string Rat = "4d164ba3f62648809a4a82c90fc22cae";
    private const string AdvancedDragun = "05b8afe0b6cc4fffa9dc6036fa24c8ec";
    private const string Lich = "7c5d5f09911e49b78ae644d2b50ff3bf";

    /// <summary>
    /// The Autoclaver pair must stay first, because the Dragun test skips one entry to check that
    /// the rest stay locked.
    /// </summary>
    private static readonly (string item, CustomDungeonFlags flag)[] Locks =
    {
        ("sgm:autoclaver", CustomDungeonFlags.GENEKILLED_DRAGUN),
        ("sgm:gun_protein", CustomDungeonFlags.GENEKILLED_ABBEY),
        ("sgm:eppendorfle", CustomDungeonFlags.GENEKILLED_BOSSRUSH),
        ("sgm:lr_injector", CustomDungeonFlags.GENEKILLED_RAT),
        ("sgm:wombullets", CustomDungeonFlags.GENEKILLED_LICH),
        ("sgm:centrifuger", CustomDungeonFlags.GENEKILLED_ADVDRAGUN),
    };

    /// <summary>
    /// A run as the Geneticist, or as the default character, on the tileset; the enemy of the GUID is
    /// in the enemy database as the game's content would be, and one of it is then killed.
    /// </summary>
    private static void Kill(GlobalDungeonData.ValidTilesets tileset, bool bossRush, string guid, bool boss, bool subboss, bool asGeneticist)
    {
        // Null spawns the default character; the rows that kill this way expect no flag at all.
        World.NewRun(asGeneticist ? Loader.Characters.Single() : null);
        GameManager.Instance.Dungeon.tileIndices.tilesetId = tileset;
        GameManager.Instance.CurrentGameMode = bossRush ? GameManager.GameMode.BOSSRUSH : GameManager.GameMode.NORMAL;
        // The template gets 100 health at (30, 30), and the spawned copy then takes 150 damage, so
        // a single hit kills it.
        AIActor prefab = World.Enemy(new Vector2(30f, 30f), 100f, guid);
        prefab.healthHaver.IsBoss = boss;
        prefab.healthHaver.IsSubboss = subboss;
        // The template is registered under the GUID before a copy is spawned, so lookups of that
        // GUID during the kill find this enemy.
        FakePrefab.MarkAsFakePrefab(prefab.gameObject);
        EnemyDatabase.Register(guid, prefab);
        AIActor enemy = UnityEngine.Object.Instantiate(prefab.gameObject, new Vector3(30f, 30f), Quaternion.identity).GetComponent<AIActor>();
        enemy.healthHaver.ApplyDamage(150f, Vector2.zero, "test", CoreDamageTypes.None, DamageCategory.Normal);
    }

    /// <summary>
    /// An item counts as unlocked when its EncounterTrackable prerequisites are met against the
    /// current save.
    /// </summary>
    private static bool Unlocked(string item)
    {
        return Game.Items[item].GetComponent<EncounterTrackable>().PrerequisitesMet();
    }

    [Fact]
    public void KillingTheDragunAsTheGeneticistSetsTheFlagAndUnlocksTheAutoclaverOnly()
    {
        World.FreshSave();

        Kill(GlobalDungeonData.ValidTilesets.FORGEGEON, false, "test_dragun", true, false, true);

        Assert.True(SaveAPIManager.GetFlag(CustomDungeonFlags.GENEKILLED_DRAGUN));
        Assert.True(Unlocked("sgm:autoclaver"));
        // Skip(1) drops the Autoclaver pair, so the other five items must all still be locked.
        Assert.All(Locks.Skip(1), locked => Assert.False(Unlocked(locked.item)));
        ETGModConsole.Output.Clear();
        ETGModConsole.RunCommand("geneticistinfo");
        // Output[2] is the first item line after the thank-you line and the heading. It now reads
        // unlocked, while the next item line stays locked.
        Assert.Equal("Autoclaver <color=#04eb00>[Unlocked]</color>!", ETGModConsole.Output[2]);
        Assert.Contains("[Locked]", ETGModConsole.Output[3]);
    }

    /// <summary>
    /// Each row gives one kill and the single flag it should set, or null for none. A boss on
    /// FORGEGEON sets the boss rush flag in boss rush mode, but nothing when it is also a subboss
    /// or killed by another character. A boss on CATHEDRALGEON sets the Abbey flag, while a
    /// non-boss there sets nothing. A boss on CASTLEGEON sets nothing. The three named GUIDs set
    /// their flags with no boss mark, but only when the Geneticist kills them.
    /// </summary>
    [Theory]
    [InlineData(GlobalDungeonData.ValidTilesets.FORGEGEON, true, "test_boss", true, false, true, CustomDungeonFlags.GENEKILLED_BOSSRUSH)]
    [InlineData(GlobalDungeonData.ValidTilesets.CATHEDRALGEON, false, "test_boss", true, false, true, CustomDungeonFlags.GENEKILLED_ABBEY)]
    [InlineData(GlobalDungeonData.ValidTilesets.CASTLEGEON, false, "test_boss", true, false, true, null)]
    [InlineData(GlobalDungeonData.ValidTilesets.FORGEGEON, false, "test_boss", true, true, true, null)]
    [InlineData(GlobalDungeonData.ValidTilesets.CATHEDRALGEON, false, "test_boss", false, false, true, null)]
    [InlineData(GlobalDungeonData.ValidTilesets.FORGEGEON, false, "test_boss", true, false, false, null)]
    [InlineData(GlobalDungeonData.ValidTilesets.CASTLEGEON, false, Rat, false, false, true, CustomDungeonFlags.GENEKILLED_RAT)]
    [InlineData(GlobalDungeonData.ValidTilesets.CASTLEGEON, false, AdvancedDragun, false, false, true, CustomDungeonFlags.GENEKILLED_ADVDRAGUN)]
    [InlineData(GlobalDungeonData.ValidTilesets.CASTLEGEON, false, Lich, false, false, true, CustomDungeonFlags.GENEKILLED_LICH)]
    [InlineData(GlobalDungeonData.ValidTilesets.CASTLEGEON, false, Rat, false, false, false, null)]
    public void EachKillSetsOnlyItsOwnFlag(GlobalDungeonData.ValidTilesets tileset, bool bossRush, string guid, bool boss, bool subboss, bool asGeneticist, CustomDungeonFlags? expected)
    {
        World.FreshSave();

        Kill(tileset, bossRush, guid, boss, subboss, asGeneticist);

        // Every flag is checked, so a kill that sets an extra flag fails its row. When expected is
        // null, flag == expected is false for every flag.
        foreach (CustomDungeonFlags flag in Enum.GetValues<CustomDungeonFlags>())
        {
            Assert.Equal(flag == expected, SaveAPIManager.GetFlag(flag));
        }
    }

    [Fact]
    public void AFlagSetInOneRunIsReadBackFromTheSave()
    {
        World.FreshSave();
        Kill(GlobalDungeonData.ValidTilesets.CASTLEGEON, false, Lich, false, false, true);

        // Setup loads the save again, as FreshSave does after deleting the file, so the checks
        // below see the flag as it was saved.
        SaveAPIManager.Setup("sgm");

        Assert.True(SaveAPIManager.GetFlag(CustomDungeonFlags.GENEKILLED_LICH));
        Assert.True(Unlocked("sgm:wombullets"));
        Assert.False(Unlocked("sgm:autoclaver"));
    }
}
