/*
 * Checks what loading the plugin leaves in the game, and what the geneticistinfo console command
 * prints on an empty save. The first test calls World.Load, which runs the plugin only once per
 * process. It then reads the registered items, mutant enemies, synergies, effect prefabs and the
 * single custom character straight from the game's databases and the plugin's static fields. The
 * second test resets the save and clears the console output before running the command, so the
 * output holds only that command's lines.
 */
using System.Linq;
using Alexandria.CharacterAPI;
using Alexandria.ItemAPI;
using Gungeon;
using ScienceGunMad;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void LoadingThePluginRegistersItemsCompanionsSynergiesAndTheCharacter()
    {
        World.Load();

        // Each name must resolve under the sgm prefix to the same object the pickup database holds
        // for its id. It must also not be registered under the outdated_gun_mods prefix.
        string[] items = { "gene_driver", "genetic_code", "hippocratic_oath", "medmate", "spent_driver", "gun_protein", "eppendorfle", "wombullets", "autoclaver", "lr_injector", "centrifuger" };
        foreach (string item in items)
        {
            PickupObject pickup = Game.Items["sgm:" + item];
            Assert.NotNull(pickup);
            Assert.Same(pickup, PickupObjectDatabase.GetById(pickup.PickupObjectId));
            Assert.Null(Game.Items["outdated_gun_mods:" + item]);
        }

        // There are fifteen mutants across both lists. Each one, loaded by GUID, needs a
        // MutantController, an attack animation, the two companion movement behaviours in that
        // order, and a flying flag that matches the list it came from.
        Assert.Equal(15, InitialiseMutants.walkingMutantGUIDS.Count + InitialiseMutants.flyingMutantGUIDS.Count);
        foreach (string guid in InitialiseMutants.walkingMutantGUIDS.Concat(InitialiseMutants.flyingMutantGUIDS))
        {
            AIActor mutant = EnemyDatabase.GetOrLoadByGuid(guid);
            Assert.NotNull(mutant.GetComponent<MutantController>());
            Assert.Contains("attack", mutant.aiAnimator.Animations.Keys);
            Assert.IsType<SimpleCompanionApproach>(mutant.behaviorSpeculator.MovementBehaviors[0]);
            Assert.IsType<CompanionFollowPlayerBehavior>(mutant.behaviorSpeculator.MovementBehaviors[1]);
            Assert.Equal(InitialiseMutants.flyingMutantGUIDS.Contains(guid), mutant.IsFlying);
        }
        Assert.Equal(BasicBeamController.BeamBoneType.Straight, InitialiseMutants.mutantLaser.GetComponent<BasicBeamController>().boneType);

        // Synergies are compared in order, so inserting or reordering one anywhere but the end
        // breaks this check.
        Assert.Equal(new[] { "Alpha Subunit", "GTPowered!", "Dimer Up", "Chemiclave", "The Miracle of Birth", "Lab Accident", "Regungitation" }, CustomSynergies.Synergies.Select(synergy => synergy.NameKey));
        // Each of these three gun ids must carry the Dimer Up modifier component.
        foreach (int gun in new[] { 483, 516, 381 })
        {
            Assert.NotNull(PickupObjectDatabase.GetById(gun).GetComponent<ExtantGunModifiers.DimerUpSynergyModifier>());
        }
        Assert.NotNull(Module.hippocraticOathSticky.GetComponent<BuffVFXAnimator>());
        Assert.All(new[] { Module.lilGoopy, Module.spinningArrow, Module.centrifuged }, vfx => Assert.NotNull(vfx.GetComponent<tk2dSpriteAnimator>()));

        // Single fails if the plugin registers no custom character, or more than one.
        CustomCharacterData geneticist = Loader.Characters.Single();
        Assert.Equal("Geneticist", geneticist.nameShort);
        Assert.Equal(new[] { "crouch", "pose", "thumbs_up" }, geneticist.idleDoer.phases.Select(phase => phase.outAnimation));
        // The loadout is compared item by item and in this order against the registered prefabs.
        Assert.Equal(new[] { "sgm:gene_driver", "sgm:hippocratic_oath", "sgm:medmate" }.Select(name => Game.Items[name]), geneticist.loadout);
        // The Hippocratic Oath is a starting item and must stay out of the general loot table.
        Assert.DoesNotContain(Game.Items["sgm:hippocratic_oath"], ETGMod.Databases.Items.LootTable);
        Assert.Equal(UnlockHandler.geneID, geneticist.identity);
    }

    [Fact]
    public void GeneticistInfoOnAFreshSaveListsEveryItemAsLocked()
    {
        World.FreshSave();
        // Clearing first keeps earlier tests' console lines out of the index checks below.
        ETGModConsole.Output.Clear();

        ETGModConsole.RunCommand("geneticistinfo");

        Assert.Equal("Thank you for playing!", ETGModConsole.Output[0]);
        Assert.Equal("<color=#00d6e6>- Item Unlocks -</color>", ETGModConsole.Output[1]);
        // Eight lines: the thank-you line, the heading, and six item lines, all locked. The first
        // item is the Autoclaver, and the last names the Advanced Dragun kill.
        Assert.Equal(8, ETGModConsole.Output.Count);
        Assert.All(ETGModConsole.Output.Skip(2), line => Assert.Contains("[Locked]</color> ", line));
        Assert.StartsWith("Autoclaver ", ETGModConsole.Output[2]);
        Assert.EndsWith("Kill The Advanced Dragun as The Geneticist.", ETGModConsole.Output[7]);
    }
}
