/*
 * Exercises the Gene Driver active item and what it produces: each use either extracts a nearby
 * weak enemy into a stored genetic profile or, with five stored, merges them into a GeneticCode
 * passive that spawns a companion. Tests read the profile list, the label, rising trait text and
 * sprites, follow the companion across a new floor and a drop, and check the spent driver's tether
 * retargeting the companions. The last tests seed UnityEngine.Random forty times to bound what a
 * merge may keep.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alexandria.ItemAPI;
using ScienceGunMad;
using StandIn;
using UnityEngine;
using Xunit;
using TraitType = ScienceGunMad.GeneDriver.TraitType;

public class GeneDriverTests
{
    private const float Frame = 1f / 60f;
    private const string BlueShotgunKin = "2752019b770f473193b08b4005dc781f";

    /// <summary>
    /// A weak enemy beside the player is extracted with the driver.
    /// </summary>
    private static AIActor Extract(PlayerController player, GeneDriver driver, string guid = "test_enemy", float maximumHealth = 12f)
    {
        // Health 5 is under the 8 at which CanBeUsed turns an enemy down, and maximumHealth is
        // what the stored profile records as maxHP.
        AIActor enemy = World.Enemy(new Vector2(23f, 20f), 5f, guid);
        enemy.healthHaver.maximumHealth = maximumHealth;
        Assert.True(driver.Use(player));
        Host.Step(Frame);
        return enemy;
    }

    private static List<string> RisingText()
    {
        return UnityEngine.Object.FindObjectsOfType<tk2dTextMesh>().Select(text => text.text).ToList();
    }

    [Fact]
    public void FiveExtractionsThenAUseMergeTheSamplesIntoACompanion()
    {
        PlayerController player = World.NewRun();
        GeneDriver driver = World.Give<GeneDriver>(player, "sgm:gene_driver");
        AIActor first = World.Enemy(new Vector2(23f, 20f), 5f, BlueShotgunKin);
        first.healthHaver.maximumHealth = 30f;
        first.BaseMovementSpeed = 3f;
        first.SetIsFlying(true, "test", false, false);
        first.behaviorSpeculator.AttackBehaviors.Add(new ShootGunBehavior { Cooldown = 1f, AttackCooldown = 0.5f });
        first.behaviorSpeculator.AttackBehaviors.Add(new ShootBehavior { Cooldown = 3f, AttackCooldown = 1.5f });

        Assert.True(driver.Use(player));

        GeneDriver.GeneticProfile sample = driver.CurrentStoredGeneticProfiles.Single();
        Assert.Equal(new[] { TraitType.TRIPLE_SHOT, TraitType.LEAD }, sample.traits);
        // The sample keeps the enemy's 30 maximum health, its flying flag and speed 3, and a
        // fireRate of 3, equal to the ShootBehavior's cooldown.
        Assert.Equal((30f, true, 3f, true, 3f), (sample.maxHP, sample.flying, sample.speed, sample.shootsBullets, sample.fireRate));
        Assert.Equal("1", driver.GetLabel());
        Host.Step(Frame);
        Assert.False(first);
        tk2dSprite dissolving = World.SpritesNamed("suck image").Single();
        // Trait names rise one at a time: only TRIPLE_SHOT at 0.5 s, LEAD by 1.1 s, and the
        // dissolving sprite is gone by 2.6 s.
        Host.Run(0.5f);
        Assert.Equal(new[] { "TRIPLE_SHOT" }, RisingText());
        Host.Run(0.6f);
        Assert.Contains("LEAD", RisingText());
        Host.Run(1.5f);
        Assert.False(dissolving);

        for (int i = 0; i < 4; i++)
        {
            Extract(player, driver);
        }
        Assert.Equal("5", driver.GetLabel());
        Assert.True(driver.Use(player));

        GeneticCode code = player.passiveItems.OfType<GeneticCode>().Single();
        // Mean maximum health (30 + 4 × 12) / 5 = 15.6, then / 3, gives 5.2 damage per attack.
        Assert.Equal((30f + 4 * 12f) / 5f / 3f, code.profile.damagePerAttack, 3);
        // The companion's guid is drawn from the flying list if the merged profile flies, else
        // from the walking one.
        Assert.Contains(code.chosenMutantGuid, code.profile.flying ? InitialiseMutants.flyingMutantGUIDS : InitialiseMutants.walkingMutantGUIDS);
        Assert.Contains(code.chosenMutantColour, GeneDriver.colours);
        AIActor companion = code.ExtantCompanion.GetComponent<AIActor>();
        Assert.Equal(code.chosenMutantGuid, companion.EnemyGuid);
        Assert.Same(player, companion.CompanionOwner);
        Assert.Same(code.profile, companion.GetComponent<MutantController>().profile);
        Assert.Empty(driver.CurrentStoredGeneticProfiles);
    }

    [Fact]
    public void TheArrowMarksOnlyTheNearestValidEnemy()
    {
        PlayerController player = World.NewRun();
        World.Give<GeneDriver>(player, "sgm:gene_driver");
        Func<List<GameObject>> arrows = () => UnityEngine.Object.FindObjectsOfType<tk2dSpriteAnimator>().Select(animator => animator.gameObject).Where(arrow => arrow.name == "spinning arrow(Clone)").ToList();
        AIActor near = World.Enemy(new Vector2(22f, 20f), 5f);

        Host.Step(Frame);
        Assert.Same(near.transform, arrows().Single().transform.parent);

        near.transform.position = new Vector3(40f, 20f);
        AIActor farther = World.Enemy(new Vector2(24f, 20f), 5f);
        // With near moved to x 40 and a new enemy at x 24, the arrow is on the new one after two
        // frames.
        Host.Step(Frame);
        Host.Step(Frame);
        Assert.Same(farther.transform, arrows().Single().transform.parent);

        // CanBeUsed turns down health 8, so at 9 no enemy is valid and no arrow remains.
        farther.healthHaver.currentHealth = 9f;
        Host.Step(Frame);
        Host.Step(Frame);
        Assert.Empty(arrows());
    }

    [Fact]
    public void TheCompanionIsRebuiltOnANewFloorAndGoesWhenTheCodeIsDropped()
    {
        PlayerController player = World.NewRun();
        GeneDriver.GeneticProfile profile = new GeneDriver.GeneticProfile { speed = 4f };
        profile.inherentStatMods.Add(new GeneDriver.InherentStatMod { stat = GeneDriver.MutantStatType.SPEED, amount = 2f });
        GeneticCode code = World.GiveGeneticCode(player, profile);
        GameObject first = code.ExtantCompanion;

        // Speed 4, times 2 from the SPEED mod, times 1.3 gives 10.4.
        Assert.Equal(4f * 2f * 1.3f, first.GetComponent<AIActor>().MovementSpeed, 3);
        // The spawned companion approaches to 1 while the loaded prefab for the same guid keeps 5,
        // so the change is made on the instance.
        Assert.Equal(1f, first.GetComponent<BehaviorSpeculator>().MovementBehaviors.OfType<SimpleCompanionApproach>().Single().DesiredDistance);
        Assert.Equal(5f, EnemyDatabase.GetOrLoadByGuid(code.chosenMutantGuid).behaviorSpeculator.MovementBehaviors.OfType<SimpleCompanionApproach>().Single().DesiredDistance);
        Assert.Equal(Color.green, first.GetComponent<MutantController>().tint);

        // Raising the new-floor event destroys the old companion within a frame and builds
        // another.
        player.OnNewFloorLoaded(player);
        Host.Step(Frame);
        Assert.False(first);
        GameObject second = code.ExtantCompanion;
        Assert.True(second);

        player.DropPassiveItem(code);
        Host.Step(Frame);
        Assert.False(second);
        // Dropping the code leaves OnNewFloorLoaded null, so its handler has been removed and no
        // other was attached.
        Assert.Null(player.OnNewFloorLoaded);
    }

    [Fact]
    public void TheFifthCodeSpendsTheDriverAndTheTetherRedirectsTheCompanions()
    {
        PlayerController player = World.NewRun();
        GeneDriver driver = World.Give<GeneDriver>(player, "sgm:gene_driver");
        // Four codes already held make the merged one the fifth.
        for (int i = 0; i < 4; i++)
        {
            World.GiveGeneticCode(player, new GeneDriver.GeneticProfile());
        }
        for (int i = 0; i < 5; i++)
        {
            Extract(player, driver);
        }
        // Every stored sample gets FLAK and BOUNCY, and exactly these two names rise over the next
        // 1.2 s.
        driver.CurrentStoredGeneticProfiles.ForEach(profile => profile.traits.AddRange(new[] { TraitType.FLAK, TraitType.BOUNCY }));

        Assert.True(driver.Use(player));
        Host.Step(Frame);
        List<string> names = RisingText();
        Host.Run(1.2f);
        names.AddRange(RisingText());

        Assert.Equal(new[] { "BOUNCY", "FLAK" }, names.OrderBy(name => name));
        // The driver is destroyed and a SpentDriver takes its place among the active items.
        Assert.False(driver);
        SpentDriver spent = player.activeItems.OfType<SpentDriver>().Single();
        Assert.NotEmpty(World.SpritesNamed("Implosion Ring(Clone)"));
        AIActor enemy = World.Enemy(new Vector2(30f, 20f), 50f);
        Assert.True(spent.Use(player));
        Projectile tether = World.ProjectilesOwnedBy(player).Single();
        // The tether does 10 damage and, a frame after firing, carries no bounce or pierce
        // modifier and heads along +x toward the enemy at x 30.
        Assert.Equal(10f, tether.baseData.damage);
        Host.Step(Frame);
        Assert.Null(tether.GetComponent<BounceProjModifier>());
        Assert.Null(tether.GetComponent<PierceProjModifier>());
        Assert.Equal(new Vector2(1f, 0f), tether.Direction);

        tether.HitEnemy(enemy.specRigidbody);

        List<GeneticCode> codes = player.passiveItems.OfType<GeneticCode>().ToList();
        Assert.Equal(5, codes.Count);
        Assert.All(codes, code => Assert.Same(enemy.specRigidbody, code.ExtantCompanion.GetComponent<AIActor>().OverrideTarget));

        // A second tether hit, on a 5-health enemy, leaves every companion on the first target.
        AIActor weak = World.Enemy(new Vector2(30f, 25f), 5f);
        spent.Use(player);
        Host.Step(Frame);
        World.ProjectilesOwnedBy(player).Single().HitEnemy(weak.specRigidbody);
        Assert.All(codes, code => Assert.Same(enemy.specRigidbody, code.ExtantCompanion.GetComponent<AIActor>().OverrideTarget));
    }

    [Theory]
    [InlineData(false, 3f, false, 5f, 0, false)]
    [InlineData(true, 5.5f, false, 5f, 0, false)]
    [InlineData(true, 3f, true, 5f, 0, false)]
    [InlineData(true, 3f, false, 8f, 0, false)]
    [InlineData(true, 5f, false, 7.9f, 0, true)]
    [InlineData(false, 3f, false, 5f, 5, true)]
    public void CanBeUsedNeedsANearWeakNonBossOrFiveSamples(bool enemy, float distance, bool boss, float health, int samples, bool usable)
    {
        PlayerController player = World.NewRun();
        GeneDriver driver = World.Give<GeneDriver>(player, "sgm:gene_driver");
        if (enemy)
        {
            World.Enemy(new Vector2(20f + distance, 20f), health).healthHaver.IsBoss = boss;
        }
        for (int i = 0; i < samples; i++)
        {
            driver.CurrentStoredGeneticProfiles.Add(new GeneDriver.GeneticProfile());
        }

        Assert.Equal(usable, driver.CanBeUsed(player));
    }

    [Theory]
    [InlineData(4, 1)]
    [InlineData(5, 2)]
    [InlineData(10, 2)]
    [InlineData(11, 3)]
    public void MergeGuaranteesPicksByHowManyTraitsThereAre(int traitCount, int guaranteed)
    {
        PlayerController player = World.NewRun();
        GeneDriver driver = World.Give<GeneDriver>(player, "sgm:gene_driver");
        GeneDriver.GeneticProfile profile = new GeneDriver.GeneticProfile();
        // Traits are taken in enum order with RADIAL_ATTACK and TRIPLE_SHOT left out; the fewest
        // kept over 40 seeds is the guaranteed count: 1 for 4 traits, 2 for 5 to 10, 3 for 11.
        profile.traits.AddRange(Enum.GetValues<TraitType>().Except(new[] { TraitType.RADIAL_ATTACK, TraitType.TRIPLE_SHOT }).Take(traitCount));
        driver.CurrentStoredGeneticProfiles.Add(profile);

        int fewest = Enumerable.Range(0, 40).Min(seed =>
        {
            UnityEngine.Random.InitState(seed);
            return driver.MergeGeneticProfiles().traits.Count;
        });

        Assert.Equal(guaranteed, fewest);
    }

    [Fact]
    public void MergeWeighsTraitsByDominanceAndAveragesTheStats()
    {
        PlayerController player = World.NewRun();
        GeneDriver driver = World.Give<GeneDriver>(player, "sgm:gene_driver");
        float[] hps = { 15f, 20f, 25f, 30f, 40f };
        for (int i = 0; i < 5; i++)
        {
            // Max HP 15, 20, 25, 30 and 40 average 26, and speeds and fire rates 1 to 5 average 3.
            GeneDriver.GeneticProfile profile = new GeneDriver.GeneticProfile { maxHP = hps[i], speed = i + 1, fireRate = i + 1, flying = true };
            profile.traits.AddRange(new[] { TraitType.TRIPLE_SHOT, TraitType.RADIAL_ATTACK });
            // LEAD is in four of five samples and TRIPLE_SHOT in all; both are kept under every
            // seed.
            if (i < 4)
            {
                profile.traits.Add(TraitType.LEAD);
            }
            driver.CurrentStoredGeneticProfiles.Add(profile);
        }
        driver.CurrentStoredGeneticProfiles[0].inherentStatMods.Add(new GeneDriver.InherentStatMod { stat = GeneDriver.MutantStatType.DAMAGE, amount = 2f });

        List<GeneDriver.GeneticProfile> merges = Enumerable.Range(0, 40).Select(seed =>
        {
            UnityEngine.Random.InitState(seed);
            return driver.MergeGeneticProfiles();
        }).ToList();

        Assert.All(merges, merged =>
        {
            Assert.Contains(TraitType.TRIPLE_SHOT, merged.traits);
            Assert.Contains(TraitType.LEAD, merged.traits);
            Assert.True(merged.flying);
            // (15 + 20 + 25 + 30 + 40) / 5 = 26, then / 3 for damage per attack.
            Assert.Equal((26f / 3f, 3f, 3f), (merged.damagePerAttack, merged.speed, merged.fireRate));
            // Only the first sample has a mod, its DAMAGE one, and it is carried over once.
            Assert.Single(merged.inherentStatMods);
        });
        // RADIAL_ATTACK is in all five samples, yet at least one seed drops it, so being in every
        // sample guarantees nothing.
        Assert.Contains(merges, merged => !merged.traits.Contains(TraitType.RADIAL_ATTACK));
    }
}
