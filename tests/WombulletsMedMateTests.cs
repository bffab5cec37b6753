/*
 * Exercises the Wombullets and MedMate passive items in a live run. Armed gives the player gun 56
 * and leaves a 100-health bystander at (60, 60), so the room does not clear until the test
 * chooses. Kill fires gun 56 into a fresh 1-health enemy for each count, adding exactly that many
 * kills at the given spot. Mutants finds the spawned mutants by their MutantController, which is
 * how the Wombullets tests count what the kills produced.
 */
using System.Linq;
using Alexandria.ItemAPI;
using ScienceGunMad;
using StandIn;
using UnityEngine;
using Xunit;

public class WombulletsMedMateTests
{
    /// <summary>
    /// One step at sixty frames per second, enough for room-clear and drop handling to run once.
    /// </summary>
    private const float Frame = 1f / 60f;

    private static MutantController[] Mutants()
    {
        return UnityEngine.Object.FindObjectsOfType<MutantController>();
    }

    /// <summary>
    /// The player gives itself gun 56 and stands by an enemy that keeps the room from clearing.
    /// </summary>
    private static Gun Armed(PlayerController player, out AIActor bystander)
    {
        bystander = World.Enemy(new Vector2(60f, 60f), 100f);
        return World.Give<Gun>(player, PickupObjectDatabase.GetById(56));
    }

    /// <summary>
    /// Gun 56 shoots that many enemies of 1 health dead at the position, one by one.
    /// </summary>
    private static void Kill(Gun gun, Vector2 position, int enemies)
    {
        for (int i = 0; i < enemies; i++)
        {
            // Every shot gets a new enemy, so each pass adds one kill.
            gun.Fire().HitEnemy(World.Enemy(position, 1f).specRigidbody);
        }
    }

    [Fact]
    public void EverySixthKillSpawnsARandomMutantAtTheDeadEnemy()
    {
        PlayerController player = World.NewRun();
        World.Give<Wombullets>(player, "sgm:wombullets");
        Gun gun = Armed(player, out AIActor bystander);

        Kill(gun, new Vector2(30f, 30f), 5);
        // Hits that kill nothing must not advance the count. After five kills and three hits there
        // is still no mutant, and the sixth kill brings one.
        for (int i = 0; i < 3; i++)
        {
            gun.Fire().HitEnemy(bystander.specRigidbody);
        }
        Assert.Empty(Mutants());
        Kill(gun, new Vector2(30f, 30f), 1);

        // Single fails if the sixth kill spawned no mutant, or more than one.
        MutantController mutant = Mutants().Single();
        GeneDriver.GeneticProfile profile = mutant.profile;
        // The mutant stands where the enemy died and belongs to the player. It also uses a Gene
        // Driver colour and comes from the list that matches its flying flag.
        Assert.Equal(new Vector2(30f, 30f), (Vector2)mutant.transform.position);
        Assert.Same(player, mutant.aiActor.CompanionOwner);
        Assert.Contains(mutant.tint, GeneDriver.colours);
        Assert.Contains(mutant.aiActor.EnemyGuid, profile.flying ? InitialiseMutants.flyingMutantGUIDS : InitialiseMutants.walkingMutantGUIDS);
        // Profile ranges: damage 5 to 33, fire rate 0.25 to 4, and speed 5 to 12, with speed
        // copied into both movement speeds.
        Assert.InRange(profile.damagePerAttack, 5f, 33f);
        Assert.InRange(profile.fireRate, 0.25f, 4f);
        Assert.InRange(profile.speed, 5f, 12f);
        Assert.Equal((profile.speed, profile.speed), (mutant.aiActor.BaseMovementSpeed, mutant.aiActor.MovementSpeed));
        Assert.Equal(2, profile.traits.Count);
        // Mutants that shoot bullets keep their approach distance at 5, while the others close in
        // to 1.
        Assert.Equal(profile.shootsBullets ? 5f : 1f, mutant.behaviorSpeculator.MovementBehaviors.OfType<SimpleCompanionApproach>().Single().DesiredDistance);

        // Five more kills still leave one mutant, and the twelfth adds a second. The count
        // restarts after each spawn, and earlier mutants stay.
        Kill(gun, new Vector2(30f, 30f), 5);
        Assert.Single(Mutants());
        Kill(gun, new Vector2(30f, 30f), 1);
        Assert.Equal(2, Mutants().Length);
    }

    [Fact]
    public void TheMiracleOfBirthNeedsFourKillsAndMutantsGoOnRoomClearOrDrop()
    {
        PlayerController player = World.NewRun();
        Wombullets wombullets = World.Give<Wombullets>(player, "sgm:wombullets");
        // Holding turtle_problem alongside Wombullets is what the test name calls The Miracle of
        // Birth. With it, four kills bring a mutant instead of six.
        World.Give<PassiveItem>(player, "turtle_problem");
        Gun gun = Armed(player, out AIActor bystander);

        Kill(gun, new Vector2(30f, 30f), 4);
        Assert.Single(Mutants());
        // Killing the bystander clears the room, and after one step every mutant is gone.
        bystander.healthHaver.ApplyDamage(100f, Vector2.zero, "test", CoreDamageTypes.None, DamageCategory.Normal);
        Host.Step(Frame);
        Assert.Empty(Mutants());

        // A new bystander keeps the room uncleared, so this round tests dropping the item on its
        // own.
        World.Enemy(new Vector2(60f, 60f), 100f);
        Kill(gun, new Vector2(30f, 30f), 4);
        player.DropPassiveItem(wombullets);
        Host.Step(Frame);
        Assert.Empty(Mutants());
        // Both player events must be null after the drop, so the item's handlers come off when it
        // leaves the player.
        Assert.Null(player.OnAnyEnemyReceivedDamage);
        Assert.Null(player.OnRoomClearEvent);
    }

    [Fact]
    public void MedMateGivesADamagedEnemyOneHealthBar()
    {
        PlayerController player = World.NewRun();
        World.Give<MedMate>(player, "sgm:medmate");
        Gun gun = Armed(player, out AIActor enemy);

        // Two hits on the 100-health enemy must still produce exactly one bar, so a second hit
        // adds no second bar.
        gun.Fire().HitEnemy(enemy.specRigidbody);
        gun.Fire().HitEnemy(enemy.specRigidbody);

        SimpleHealthBarController bar = UnityEngine.Object.FindObjectsOfType<SimpleHealthBarController>().Single();
        Assert.Equal((enemy.specRigidbody, enemy.healthHaver), (bar.target, bar.healthHaver));
        Assert.True(enemy.healthHaver.HasRatchetHealthBar);
    }

    /// <summary>
    /// Each row trips one condition: the enemy is a boss, the enemy already has a health bar, or
    /// the MedMate is dropped before the hit. In every case the hit adds no bar and leaves the
    /// ratchet flag off.
    /// </summary>
    [Theory]
    [InlineData(true, false, false)]
    [InlineData(false, true, false)]
    [InlineData(false, false, true)]
    public void MedMateSkipsBossesEnemiesWithABarAndWorksOnlyWhileHeld(bool boss, bool hasBar, bool dropped)
    {
        PlayerController player = World.NewRun();
        MedMate medMate = World.Give<MedMate>(player, "sgm:medmate");
        Gun gun = Armed(player, out AIActor enemy);
        enemy.healthHaver.IsBoss = boss;
        enemy.healthHaver.HasHealthBar = hasBar;
        if (dropped)
        {
            player.DropPassiveItem(medMate);
        }

        gun.Fire().HitEnemy(enemy.specRigidbody);

        Assert.Empty(UnityEngine.Object.FindObjectsOfType<SimpleHealthBarController>());
        Assert.False(enemy.healthHaver.HasRatchetHealthBar);
    }
}
