/*
 * Exercises the splitting shot of the gun_protein item in a simulated run. A fired shot flies
 * alone for at least a quarter second, then is replaced by two children; the tests sort these by
 * damage so the stronger alpha child comes first. The tests check how player stats, synergy items
 * and an enemy owner change those children, and whether holding the protein lets the crossbow's
 * Dimer Up modifier add a shadow bullet. Each test starts a run with World.NewRun, gives items,
 * fires, then advances time through Host.
 */
using System.Collections.Generic;
using System.Linq;
using Alexandria.Misc;
using ScienceGunMad;
using StandIn;
using UnityEngine;
using Xunit;

public class GunProteinTests
{
    private const float Frame = 1f / 60f;

    /// <summary>
    /// Pool that the weaker child's single status effect must come from; the alpha child carries
    /// none.
    /// </summary>
    private static readonly GameActorEffect[] SplitEffects =
    {
        StaticStatusEffects.greenFireEffect, StaticStatusEffects.hotLeadEffect, StaticStatusEffects.chaosBulletsFreeze, StaticStatusEffects.charmingRoundsEffect,
        StaticStatusEffects.instantCheese, StaticStatusEffects.SunlightBurn, StaticStatusEffects.tripleCrossbowSlowEffect, StaticStatusEffects.wolfDebuff,
    };

    /// <summary>
    /// Fires the G(un) Protein and lets the shot fly until it has split; the children come alpha first.
    /// </summary>
    private static List<Projectile> FireAndSplit(Gun protein, out Projectile shot)
    {
        shot = protein.Fire();
        // 0.35 seconds is long enough for the split, which the four-gun test shows happens between
        // 0.25 and 0.35 seconds of flight.
        Host.Run(0.35f);
        // Children are looked up by the parent's owner, so this works for player and enemy
        // shooters alike; sorting by descending damage puts the alpha child at index 0.
        return World.ProjectilesOwnedBy(shot.Owner).OrderByDescending(child => child.baseData.damage).ToList();
    }

    [Fact]
    public void WithFourGunsAShotDeals12ThenSplitsInto12And6()
    {
        PlayerController player = World.NewRun();
        Gun protein = World.Give<Gun>(player, "sgm:gun_protein");
        // These three guns plus the protein make four in hand; the 12 and 6 damages asserted below
        // depend on that count.
        foreach (int id in new[] { 56, 86, 12 })
        {
            World.Give<Gun>(player, PickupObjectDatabase.GetById(id));
        }
        player.stats.SetStatValue(PlayerStats.StatType.RangeMultiplier, 2f);
        player.stats.SetStatValue(PlayerStats.StatType.ProjectileSpeed, 1.5f);
        player.stats.SetStatValue(PlayerStats.StatType.KnockbackMultiplier, 3f);
        int postProcessed = 0;
        // Counts every projectile that the player's post-process event is raised for.
        player.PostProcessProjectile += (projectile, effect) => postProcessed++;

        Projectile shot = protein.Fire();
        Assert.Equal(12f, shot.baseData.damage, 4);
        Host.Run(0.25f);
        // Before the split, the parent is the only projectile.
        Assert.Single(World.ProjectilesOwnedBy(player));
        Host.Run(0.1f);

        // The split destroys the parent, so the Unity object compares as false.
        Assert.False(shot);
        List<Projectile> children = World.ProjectilesOwnedBy(player).OrderByDescending(child => child.baseData.damage).ToList();
        // The template children deal 10 and 5 (see the enemy-owned test), so here both are scaled
        // by the same factor of 1.2.
        Assert.Equal(new[] { 12f, 6f }, children.Select(child => (float)System.Math.Round(child.baseData.damage, 4)));
        Assert.All(children, child =>
        {
            Assert.Same(player.specRigidbody, child.Shooter);
            // Speed 30 is the baseline child speed of 20 times the 1.5 projectile speed stat.
            Assert.Equal((120f, 30f, 30f), (child.baseData.range, child.baseData.speed, child.baseData.force));
            // Adding 90 and requiring a result from 67.5 to 112.5 keeps the child's z rotation
            // within 22.5 degrees either side of zero.
            Assert.InRange(World.NormalisedAngle(child.transform.rotation.eulerAngles.z + 90f), 67.5f, 112.5f);
        });
        Assert.Contains(children[1].statusEffectsToApply.Single(), SplitEffects);
        Assert.Empty(children[0].statusEffectsToApply);
        // Three calls cover the parent and its two children.
        Assert.Equal(3, postProcessed);
    }

    [Theory]
    [InlineData(null, 10.5f, 20f, false, false, 5.25f)]
    [InlineData("alpha_bullets", 10.5f, 20f, true, false, 5.25f)]
    [InlineData("shotgun_coffee", 12.6f, 40f, false, true, 5.25f)]
    [InlineData("scattershot", 10.5f, 20f, false, false, 10.5f)]
    public void EachSynergyChangesItsOwnChild(string synergyItem, float alphaDamage, float alphaSpeed, bool explosive, bool electric, float betaDamage)
    {
        PlayerController player = World.NewRun();
        Gun protein = World.Give<Gun>(player, "sgm:gun_protein");
        if (synergyItem != null)
        {
            World.Give<PassiveItem>(player, synergyItem);
        }

        List<Projectile> children = FireAndSplit(protein, out _);

        Assert.Equal((alphaDamage, alphaSpeed), ((float)System.Math.Round(children[0].baseData.damage, 4), children[0].baseData.speed));
        Assert.Equal(explosive, children[0].GetComponent<ExplosiveModifier>() != null);
        Assert.Equal(electric, children[0].damageTypes.HasFlag(CoreDamageTypes.Electric));
        Assert.Equal(betaDamage, children[1].baseData.damage, 4);
    }

    [Fact]
    public void WithoutAPlayerOwnerTheChildrenKeepTheirTemplateValues()
    {
        World.NewRun();
        AIActor gunner = World.Enemy(new Vector2(10f, 10f));
        // Fires the gun's template projectile directly, with no gun or player involved, then hands
        // it to an enemy owner.
        Projectile shot = ProjectileUtility.InstantiateAndFireInDirection((Gungeon.Game.Items["sgm:gun_protein"] as Gun).DefaultModule.projectiles[0], new Vector2(10f, 10f), 0f, 0f).GetComponent<Projectile>();
        shot.Owner = gunner;

        Host.Run(0.35f);

        List<Projectile> children = World.ProjectilesOwnedBy(gunner).OrderByDescending(child => child.baseData.damage).ToList();
        // The template damages of 10 and 5 survive unchanged, below the 10.5 and 5.25 a player
        // holding only the protein gets.
        Assert.Equal(new[] { 10f, 5f }, children.Select(child => child.baseData.damage));
        Assert.All(children, child => Assert.Empty(child.statusEffectsToApply));
    }

    [Theory]
    [InlineData(true, true, 1)]
    [InlineData(false, true, 0)]
    [InlineData(true, false, 0)]
    public void DimerUpAddsAShadowBulletToAPlayersShotOnlyWithTheSynergy(bool synergy, bool playerOwned, int shadows)
    {
        PlayerController player = World.NewRun();
        if (synergy)
        {
            // Holding the protein alongside crossbow 381 is what grants the synergy in these rows.
            World.Give<Gun>(player, "sgm:gun_protein");
        }
        Gun crossbow = World.Give<Gun>(player, PickupObjectDatabase.GetById(381));
        AIActor gunner = World.Enemy(new Vector2(10f, 10f));

        Projectile shot = playerOwned ? crossbow.Fire() : ProjectileUtility.InstantiateAndFireInDirection(crossbow.DefaultModule.projectiles[0], new Vector2(10f, 10f), 0f, 0f).GetComponent<Projectile>();
        if (!playerOwned)
        {
            shot.Owner = gunner;
            // An enemy shot does not pass through the player's post-process, so the modifier is
            // called directly to check that it adds nothing for a non-player owner.
            crossbow.GetComponent<ExtantGunModifiers.DimerUpSynergyModifier>().PostProcessProjectile(shot);
        }
        Host.Step(Frame);
        // The shadow is absent on the first frame and appears within the following 0.1 seconds.
        Assert.Single(World.ProjectilesOwnedBy(shot.Owner));
        Host.Run(0.1f);

        List<Projectile> fired = World.ProjectilesOwnedBy(shot.Owner);
        Assert.Equal(1 + shadows, fired.Count);
        // The shadow copies the original's damage.
        Assert.All(fired, projectile => Assert.Equal(shot.baseData.damage, projectile.baseData.damage));
    }
}
