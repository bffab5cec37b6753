using System.Linq;
using Alexandria.ItemAPI;
using ScienceGunMad;
using StandIn;
using UnityEngine;
using Xunit;

public class WombulletsMedMateTests
{
    private const float Frame = 1f / 60f;

    private static MutantController[] Mutants()
    {
        return UnityEngine.Object.FindObjectsOfType<MutantController>();
    }

    private static void Kill(PlayerController player, AIActor enemy, int times, bool fatal = true)
    {
        for (int i = 0; i < times; i++)
        {
            player.OnAnyEnemyReceivedDamage(10f, fatal, enemy.healthHaver);
        }
    }

    [Fact]
    public void EverySixthKillSpawnsARandomMutantAtTheDeadEnemy()
    {
        PlayerController player = World.NewRun();
        World.Give<Wombullets>(player, "sgm:wombullets");
        AIActor enemy = World.Enemy(new Vector2(30f, 30f));

        Kill(player, enemy, 5);
        Kill(player, enemy, 3, false);
        Assert.Empty(Mutants());
        Kill(player, enemy, 1);

        MutantController mutant = Mutants().Single();
        GeneDriver.GeneticProfile profile = mutant.profile;
        Assert.Equal(new Vector2(30f, 30f), (Vector2)mutant.transform.position);
        Assert.Same(player, mutant.aiActor.CompanionOwner);
        Assert.Contains(mutant.tint, GeneDriver.colours);
        Assert.Contains(mutant.aiActor.EnemyGuid, profile.flying ? InitialiseMutants.flyingMutantGUIDS : InitialiseMutants.walkingMutantGUIDS);
        Assert.InRange(profile.damagePerAttack, 5f, 33f);
        Assert.InRange(profile.fireRate, 0.25f, 4f);
        Assert.InRange(profile.speed, 5f, 12f);
        Assert.Equal((profile.speed, profile.speed), (mutant.aiActor.BaseMovementSpeed, mutant.aiActor.MovementSpeed));
        Assert.Equal(2, profile.traits.Count);
        Assert.Equal(profile.shootsBullets ? 5f : 1f, mutant.behaviorSpeculator.MovementBehaviors.OfType<SimpleCompanionApproach>().Single().DesiredDistance);

        Kill(player, enemy, 5);
        Assert.Single(Mutants());
        Kill(player, enemy, 1);
        Assert.Equal(2, Mutants().Length);
    }

    [Fact]
    public void TheMiracleOfBirthNeedsFourKillsAndMutantsGoOnRoomClearOrDrop()
    {
        PlayerController player = World.NewRun();
        Wombullets wombullets = World.Give<Wombullets>(player, "sgm:wombullets");
        World.Give<PassiveItem>(player, "turtle_problem");
        AIActor enemy = World.Enemy(new Vector2(30f, 30f));

        Kill(player, enemy, 4);
        Assert.Single(Mutants());
        player.OnRoomClearEvent(player);
        Host.Step(Frame);
        Assert.Empty(Mutants());

        Kill(player, enemy, 4);
        player.DropPassiveItem(wombullets);
        Host.Step(Frame);
        Assert.Empty(Mutants());
        Assert.Null(player.OnAnyEnemyReceivedDamage);
        Assert.Null(player.OnRoomClearEvent);
    }

    [Fact]
    public void MedMateGivesADamagedEnemyOneHealthBar()
    {
        PlayerController player = World.NewRun();
        World.Give<MedMate>(player, "sgm:medmate");
        AIActor enemy = World.Enemy(new Vector2(30f, 30f));

        player.OnAnyEnemyReceivedDamage(2f, false, enemy.healthHaver);
        player.OnAnyEnemyReceivedDamage(2f, false, enemy.healthHaver);

        SimpleHealthBarController bar = UnityEngine.Object.FindObjectsOfType<SimpleHealthBarController>().Single();
        Assert.Equal((enemy.specRigidbody, enemy.healthHaver), (bar.target, bar.healthHaver));
        Assert.True(enemy.healthHaver.HasRatchetHealthBar);
    }

    [Theory]
    [InlineData(true, false, false)]
    [InlineData(false, true, false)]
    [InlineData(false, false, true)]
    public void MedMateSkipsBossesEnemiesWithABarAndWorksOnlyWhileHeld(bool boss, bool hasBar, bool dropped)
    {
        PlayerController player = World.NewRun();
        MedMate medMate = World.Give<MedMate>(player, "sgm:medmate");
        AIActor enemy = World.Enemy(new Vector2(30f, 30f));
        enemy.healthHaver.IsBoss = boss;
        enemy.healthHaver.HasHealthBar = hasBar;
        if (dropped)
        {
            player.DropPassiveItem(medMate);
        }

        player.OnAnyEnemyReceivedDamage?.Invoke(2f, false, enemy.healthHaver);

        Assert.Empty(UnityEngine.Object.FindObjectsOfType<SimpleHealthBarController>());
        Assert.False(enemy.healthHaver.HasRatchetHealthBar);
    }
}
