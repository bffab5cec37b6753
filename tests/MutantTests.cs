/*
 * Drives Genetic Code companions (MutantController) through a simulated run: the two-second combat
 * wait before the first attack, shooting versus melee, spread traits, laser beams, self-shunting,
 * trail goop priority and extra effects. A companion is built from a GeneticProfile through
 * World.GiveGeneticCode, pinned to an enemy by OverrideTarget and switched into combat by the
 * owner's IsInCombat flag; the assertions place the mutant at (20, 20). ModifyByStats is tested on
 * its own for the order in which stat mods apply. Two tests check GeneticCode's helper
 * projectiles, whose speed decays frame by frame and is later restored or ends in death.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alexandria.Misc;
using Dungeonator;
using ScienceGunMad;
using StandIn;
using UnityEngine;
using Xunit;
using TraitType = ScienceGunMad.GeneDriver.TraitType;

public class MutantTests
{
    private const float Frame = 1f / 60f;

    /// <summary>
    /// A companion at the player's side, built from a Genetic Code with damage 10 and fire rate 1, aimed
    /// at a target with 100 health; the owner is in combat.
    /// </summary>
    private static MutantController Companion(PlayerController player, bool shoots, Vector2 targetPosition, out AIActor target, params TraitType[] traits)
    {
        GeneDriver.GeneticProfile profile = new GeneDriver.GeneticProfile { shootsBullets = shoots, damagePerAttack = 10f, fireRate = 1f, speed = 4f };
        profile.traits.AddRange(traits);
        MutantController mutant = World.GiveGeneticCode(player, profile).ExtantCompanion.GetComponent<MutantController>();
        target = World.Enemy(targetPosition, 100f);
        // Pins the attack to this enemy.
        mutant.aiActor.OverrideTarget = target.specRigidbody;
        player.IsInCombat = true;
        return mutant;
    }

    private static float Angle(Projectile shot)
    {
        // Angles are normalised so that volleys wrapping past 0 or 360 degrees compare by value.
        return World.NormalisedAngle(shot.transform.rotation.eulerAngles.z);
    }

    [Fact]
    public void AShooterFiresItsVolleyAtTheTargetAfterTwoSecondsOfCombat()
    {
        PlayerController player = World.NewRun();
        // A damage stat of 1.5 turns the profile's 10 into 15 per bullet.
        player.stats.SetStatValue(PlayerStats.StatType.Damage, 1.5f);
        MutantController mutant = Companion(player, true, new Vector2(20f, 25f), out AIActor target, TraitType.TRIPLE_SHOT);

        // There is no volley before 1.9 seconds; by 2.1 seconds the first one has fired.
        Host.Run(1.9f);
        Assert.Empty(World.ProjectilesOwnedBy(player));
        Host.Run(0.2f);

        List<Projectile> shots = World.ProjectilesOwnedBy(player).OrderBy(Angle).ToList();
        Assert.Equal("attack", mutant.aiAnimator.PlayingAnimation);
        Assert.Equal(3, shots.Count);
        // The target sits straight above the mutant at 90 degrees; TRIPLE_SHOT adds shots 30
        // degrees either side, each allowed 2.5 degrees of error.
        Assert.All(shots.Zip(new[] { 60f, 90f, 120f }), shot => Assert.InRange(Angle(shot.First), shot.Second - 2.5f, shot.Second + 2.5f));
        Assert.All(shots, shot =>
        {
            Assert.Equal((15f, 16f, 12f), (shot.baseData.damage, shot.baseData.speed, shot.baseData.force));
            Assert.Same(mutant.specRigidbody, shot.Shooter);
            Assert.Equal(GeneticCode.BaseBullet.sprite.CurrentSpriteName, shot.sprite.CurrentSpriteName);
        });
        // The bullets are still in flight, so the target is untouched.
        Assert.Equal(100f, target.healthHaver.currentHealth);
    }

    [Fact]
    public void ANonShooterBesideItsTargetHitsItWithItsInflictedEffectsAndGoop()
    {
        PlayerController player = World.NewRun();
        // The target is one unit to the right, inside melee reach.
        Companion(player, false, new Vector2(21f, 20f), out AIActor target, TraitType.FIRE_INFLICT, TraitType.FIRE_PROJECTILE_TRAIL);

        Host.Run(2.1f);

        // The melee hit deals the profile's 10 damage with no projectiles.
        Assert.Equal(90f, target.healthHaver.currentHealth);
        Assert.Contains(MutantController.hotLeadEffect, target.m_activeEffects);
        Assert.Equal(new Vector2(12f, 0f), target.knockbackDoer.LastKnockback);
        // The fire blob of radius 2 lands at (20.5, 20), midway between the mutant and the target.
        Assert.Equal((new Vector2(20.5f, 20f), 2f), DeadlyDeadlyGoopManager.GetGoopManagerForGoopType(GoopUtility.FireDef).laidGoop.Single());
        Assert.Empty(World.ProjectilesOwnedBy(player));
    }

    [Theory]
    [InlineData(new[] { TraitType.SPLIT_SHOT }, 2, new[] { 55f, 145f })]
    [InlineData(new[] { TraitType.RADIAL_ATTACK }, 8, new[] { 10f, 55f, 100f, 145f, 190f, 235f, 280f, 325f })]
    [InlineData(new[] { TraitType.SEXTUPLE_SHOT }, 6, new[] { 15f, 25f, 35f, 5f, -5f, -15f })]
    [InlineData(new[] { TraitType.PLUS_SHOT }, 4, new[] { 10f, 100f, -80f, 190f })]
    [InlineData(new[] { TraitType.X_SHOT }, 4, new[] { 55f, 145f, -35f, 235f })]
    [InlineData(new[] { TraitType.TRIPLE_SHOT, TraitType.RADIAL_ATTACK, TraitType.SPLIT_SHOT }, 48, null)]
    public void SpreadTraitsWidenTheAimAndMultiplyTheShots(TraitType[] traits, int count, float[] angles)
    {
        PlayerController player = World.NewRun();
        double aim = 10.0 * Math.PI / 180.0;
        Companion(player, true, new Vector2(20f + 5f * (float)Math.Cos(aim), 20f + 5f * (float)Math.Sin(aim)), out _, traits);

        Host.Run(2.05f);

        List<float> fired = World.ProjectilesOwnedBy(player).Select(Angle).OrderBy(angle => angle).ToList();
        Assert.Equal(count, fired.Count);
        if (angles != null)
        {
            // Both lists are normalised and sorted before pairing, so the expected angles may be
            // given in any order or sign.
            Assert.All(fired.Zip(angles.Select(World.NormalisedAngle).OrderBy(angle => angle)), pair => Assert.InRange(pair.First, pair.Second - 2.5f, pair.Second + 2.5f));
        }
    }

    [Theory]
    [InlineData(new[] { TraitType.POISON_TRAIL, TraitType.FIRE_TRAIL, TraitType.BLOBULON_TRAIL }, "green fire goop", null)]
    [InlineData(new[] { TraitType.POISON_TRAIL, TraitType.BLOBULON_TRAIL }, "poison goop", null)]
    [InlineData(new[] { TraitType.FIRE_TRAIL, TraitType.BLOBULON_TRAIL }, "fire goop", null)]
    [InlineData(new[] { TraitType.BLOBULON_TRAIL }, "blobulon goop", null)]
    [InlineData(new[] { TraitType.POISON_PROJECTILE_TRAIL, TraitType.FIRE_PROJECTILE_TRAIL, TraitType.WEB_PROJECTILE_TRAIL }, null, "green fire goop")]
    [InlineData(new[] { TraitType.POISON_PROJECTILE_TRAIL, TraitType.WEB_PROJECTILE_TRAIL }, null, "poison goop")]
    [InlineData(new[] { TraitType.FIRE_PROJECTILE_TRAIL, TraitType.WEB_PROJECTILE_TRAIL }, null, "fire goop")]
    [InlineData(new[] { TraitType.WEB_PROJECTILE_TRAIL }, null, "web goop")]
    public void TrailsArePickedByPriority(TraitType[] traits, string bodyTrail, string projectileTrail)
    {
        PlayerController player = World.NewRun();
        MutantController mutant = Companion(player, true, new Vector2(20f, 25f), out _, traits);
        // Trail choice is checked out of combat after one frame, so no attack is involved.
        player.IsInCombat = false;

        Host.Step(Frame);

        Assert.Equal(bodyTrail, mutant.goopTrail?.name);
        Assert.Equal(projectileTrail, mutant.projectileGoopTrail?.name);
        // Only the lone web row reaches here.
        if (traits.Length == 1 && projectileTrail != null)
        {
            GameActorSpeedEffect slow = mutant.projectileGoopTrail.SpeedModifierEffect;
            // The mutant's web goop slows enemies to 0.4 speed for 1 second and spares players,
            // while the shared WebDef has no slow, so the trail uses a separate definition.
            Assert.Equal((1f, 0.4f, true, false), (slow.duration, slow.SpeedMultiplier, slow.AffectsEnemies, slow.AffectsPlayers));
            Assert.False(mutant.projectileGoopTrail.playerStepsChangeLifetime);
            Assert.Null(GoopUtility.WebDef.SpeedModifierEffect);
        }
    }

    [Fact]
    public void TheBodyTrailIsLaidEachFrameOnlyInCombatInTheOwnersRoom()
    {
        PlayerController player = World.NewRun();
        MutantController mutant = Companion(player, true, new Vector2(20f, 25f), out _, TraitType.FIRE_TRAIL);
        List<(Vector2 center, float radius)> goop = DeadlyDeadlyGoopManager.GetGoopManagerForGoopType(GoopUtility.FireDef).laidGoop;
        player.IsInCombat = false;
        Host.Run(0.5f);
        Assert.Empty(goop);

        player.IsInCombat = true;
        // One fire blob of radius 1.5 is laid per frame at the mutant's bottom center.
        Host.Run(10 * Frame);
        Assert.Equal(10, goop.Count);
        Assert.All(goop, laid => Assert.Equal((mutant.specRigidbody.UnitBottomCenter, 1.5f), laid));

        // Adds a second room spanning x 100 to 200; moving the mutant into it, away from the
        // owner's room, stops the trail.
        GameManager.Instance.Dungeon.rooms.Add(new RoomHandler(new Vector2(100f, 0f), new Vector2(100f, 100f)));
        mutant.transform.position = new Vector3(150f, 20f);
        Host.Run(10 * Frame);
        Assert.Equal(10, goop.Count);
    }

    [Fact]
    public void StatModsApplyInListOrder()
    {
        GeneDriver.GeneticProfile profile = new GeneDriver.GeneticProfile();
        profile.inherentStatMods.Add(new GeneDriver.InherentStatMod { stat = GeneDriver.MutantStatType.DAMAGE, amount = 2f, multiplicative = false });
        profile.inherentStatMods.Add(new GeneDriver.InherentStatMod { stat = GeneDriver.MutantStatType.DAMAGE, amount = 1.5f });
        profile.inherentStatMods.Add(new GeneDriver.InherentStatMod { stat = GeneDriver.MutantStatType.SPEED, amount = 3f });

        // Additive 2 then ×1.5 gives (10 + 2) × 1.5 = 18; in reverse order it gives 10 × 1.5 + 2 =
        // 17.
        Assert.Equal(18f, MutantController.ModifyByStats(10f, GeneDriver.MutantStatType.DAMAGE, profile));
        profile.inherentStatMods.Reverse();
        Assert.Equal(17f, MutantController.ModifyByStats(10f, GeneDriver.MutantStatType.DAMAGE, profile));
        // The SPEED mod never touches other stats, and KNOCKBACK with no mods stays at 10.
        Assert.Equal(10f, MutantController.ModifyByStats(10f, GeneDriver.MutantStatType.KNOCKBACK, profile));
    }

    [Theory]
    [InlineData(true, 5f, false, 1, 100f)]
    [InlineData(false, 1f, false, 0, 90f)]
    [InlineData(false, 5f, true, 0, 90f)]
    public void TheAttackBranchFollowsShootingReachAndTeleportation(bool shoots, float distance, bool teleports, int shots, float targetHealth)
    {
        PlayerController player = World.NewRun();
        MutantController mutant = Companion(player, shoots, new Vector2(20f + distance, 20f), out AIActor target, teleports ? new[] { TraitType.TELEPORTATION } : new TraitType[0]);

        Host.Run(2.05f);

        Assert.Equal(shots, World.ProjectilesOwnedBy(player).Count);
        Assert.Equal(targetHealth, target.healthHaver.currentHealth);
        Assert.Equal(teleports ? new Vector2(19.5f + distance, 20f) : new Vector2(20f, 20f), (Vector2)mutant.transform.position);
    }

    [Fact]
    public void AnAttackOutOfReachDoesNothingButStillRestartsTheCooldown()
    {
        PlayerController player = World.NewRun();
        Companion(player, false, new Vector2(25f, 20f), out AIActor target);

        // The first attack, near the two-second mark, is out of reach at 5 units.
        Host.Run(2.1f);
        Assert.Equal(100f, target.healthHaver.currentHealth);
        target.transform.position = new Vector3(21f, 20f);
        // Moving the target into reach brings no immediate hit: the next attack lands between 2.9
        // and 3.1 seconds, about a second after the miss, so the miss restarted the cooldown.
        Host.Run(0.8f);
        Assert.Equal(100f, target.healthHaver.currentHealth);
        Host.Run(0.2f);
        Assert.Equal(90f, target.healthHaver.currentHealth);
    }

    [Fact]
    public void LaserMutantsFireABeamWithTheBeamVersionsOfTheirModifiers()
    {
        PlayerController player = World.NewRun();
        Companion(player, true, new Vector2(25f, 20f), out _, TraitType.LASER_PROJECTILES, TraitType.HOMING, TraitType.BOUNCY, TraitType.FIRE_PROJECTILE_TRAIL);

        Host.Run(2.05f);

        BasicBeamController beam = UnityEngine.Object.FindObjectsOfType<BasicBeamController>().Single();
        // The beam carries the profile's damage of 10 and the bullets' force of 12. HOMING, BOUNCY
        // and the fire trail become a homing radius of 5 turning at 360 degrees per second, one
        // reflection and a fire goop modifier.
        Assert.Equal((10f, 12f), (beam.projectile.baseData.damage, beam.projectile.baseData.force));
        Assert.Same(player, beam.projectile.Owner);
        Assert.Equal((5f, 360f, 1), (beam.homingRadius, beam.homingAngularVelocity, beam.reflections));
        Assert.Same(GoopUtility.FireDef, beam.m_beamGoopModifier.goopDefinition);
        Assert.Empty(World.ProjectilesOwnedBy(player));
    }

    [Fact]
    public void SelfShuntingPuntsAtTheTargetSmacksEachTouchedEnemyOncePerPuntAndFiresExhaustBackwards()
    {
        PlayerController player = World.NewRun();
        MutantController mutant = Companion(player, false, new Vector2(20f, 25f), out AIActor target, TraitType.SELF_SHUNT, TraitType.BULLET_EXHAUST_SHUNT, TraitType.FIRE_INFLICT);
        // A bystander half a unit from the mutant when the punt starts.
        AIActor bystander = World.Enemy(new Vector2(20.5f, 20f), 100f);

        Host.Run(2.1f);
        // The punt is a (0, 20) knockback toward the target above, and it leaves the mutant
        // stunned.
        Assert.Equal(new Vector2(0f, 20f), mutant.knockbackDoer.LastKnockback);
        Assert.True(mutant.behaviorSpeculator.IsStunned);
        // Only touched enemies take the 10 damage and the inflicted burn; the target above is not
        // reached.
        Assert.Equal(90f, bystander.healthHaver.currentHealth);
        Assert.Contains(MutantController.hotLeadEffect, bystander.m_activeEffects);
        Assert.Empty(target.m_activeEffects);
        Host.Run(0.3f);
        // 0.3 seconds later, the bystander has not been hit again during the same punt.
        Assert.Equal(90f, bystander.healthHaver.currentHealth);

        Host.Run(0.2f);
        AIActor latecomer = World.Enemy(new Vector2(20f, 20.5f), 100f);
        Host.Run(0.4f);
        // An enemy that appears at 2.6 seconds is not touched by the first punt either.
        Assert.Equal(100f, latecomer.healthHaver.currentHealth);
        Assert.Equal(100f, target.healthHaver.currentHealth);
        List<Projectile> exhaust = World.ProjectilesOwnedBy(player);
        // Exhaust comes in pairs, at least two pairs, split evenly either side of straight down.
        Assert.True(exhaust.Count >= 4 && exhaust.Count % 2 == 0);
        Assert.Equal(exhaust.Count / 2, exhaust.Count(shot => Angle(shot) > 270f));
        Assert.All(exhaust, shot =>
        {
            // Each exhaust shot is 37.5 to 52.5 degrees off 270, so roughly 45 degrees either side
            // of backwards, and none drifts like a spore.
            Assert.InRange(Math.Abs(Angle(shot) - 270f), 37.5f, 52.5f);
            Assert.False(shot.GetComponent<MotionChange>().SporeDrift);
        });

        Host.Run(0.5f);
        // By 3.5 seconds, a second punt has hit each enemy once: the bystander takes its second 10
        // and the latecomer its first.
        Assert.Equal((80f, 90f), (bystander.healthHaver.currentHealth, latecomer.healthHaver.currentHealth));
    }

    [Fact]
    public void ExtraEffectsRunBesideTheAttack()
    {
        PlayerController player = World.NewRun();
        // These traits all act during the same first attack, beside the normal shooting.
        Companion(player, true, new Vector2(25f, 20f), out AIActor target, TraitType.VOMIT, TraitType.BULLET_REFLECTION, TraitType.SPORE_CLOUD, TraitType.BLANK, TraitType.SELF_DETONATE);
        AIActor bystander = World.Enemy(new Vector2(22f, 20f), 100f);
        // Two stationary enemy bullets: one ends up owned by the player and the other is
        // destroyed.
        Projectile[] enemyBullets = new[] { new Vector2(22f, 21f), new Vector2(24f, 20f) }.Select(position =>
        {
            Projectile bullet = ProjectileUtility.InstantiateAndFireInDirection(GeneticCode.BaseBullet, position, 90f, 0f).GetComponent<Projectile>();
            bullet.baseData.speed = 0f;
            return bullet;
        }).ToArray();

        Host.Run(2.05f);

        // Vomit leaves one poison blob of radius 5 centred on the mutant.
        Assert.Equal((new Vector2(20f, 20f), 5f), DeadlyDeadlyGoopManager.GetGoopManagerForGoopType(GoopUtility.PoisonDef).laidGoop.Single());
        Assert.Same(player, enemyBullets[0].Owner);
        Assert.False(enemyBullets[1]);
        Assert.Equal(10, World.ProjectilesOwnedBy(player).Count(shot => shot.sprite.CurrentSpriteName == GeneticCode.SporeBullet.sprite.CurrentSpriteName));
        Assert.True(bystander.healthHaver.currentHealth < 100f);
        // The player is left at full health.
        Assert.Equal(player.healthHaver.maximumHealth, player.healthHaver.currentHealth);
    }

    [Fact]
    public void MotionChangeSlowsAShotToAStopThenRestoresIt()
    {
        World.NewRun();
        Projectile delayed = ProjectileUtility.InstantiateAndFireInDirection(GeneticCode.NonSporeDrift, new Vector2(20f, 20f), 0f, 0f).GetComponent<Projectile>();
        float startSpeed = delayed.baseData.speed;

        Host.Step(Frame);
        // The per-frame factor lies between 0.86 and 0.98, and the second frame applies it again,
        // so the decay is geometric; for example, a factor of 0.9 leaves 0.81 of the start speed
        // after two frames.
        float factor = delayed.baseData.speed / startSpeed;
        Assert.InRange(factor, 0.86f, 0.98f);
        Host.Step(Frame);
        Assert.Equal(startSpeed * factor * factor, delayed.baseData.speed, 4);
        while (delayed.baseData.speed >= 0.01f)
        {
            Host.Step(Frame);
        }
        // Once below 0.01, the shot stays stopped for at least 0.95 seconds; by 1.05 seconds both
        // its base and live speed are back at the start value.
        Host.Run(0.95f);
        Assert.True(delayed.Speed < 0.01f);
        Host.Run(0.1f);
        Assert.Equal((startSpeed, startSpeed), (delayed.baseData.speed, delayed.Speed));
    }

    [Fact]
    public void ASporeIsScaledByOneRollThenDriftsAndDies()
    {
        PlayerController player = World.NewRun();
        Projectile spore = ProjectileUtility.InstantiateAndFireInDirection(GeneticCode.SporeBullet, new Vector2(20f, 20f), 0f, 0f).GetComponent<Projectile>();
        spore.Owner = player;

        Host.Step(Frame);
        // One random roll scales the spore's size, damage and speed together.
        float roll = spore.AdditionalScaleMultiplier;
        Assert.InRange(roll, 0.1f, 1.01f);
        Assert.Equal(GeneticCode.SporeBullet.baseData.damage * roll, spore.baseData.damage, 3);
        // Speed times roll stays within one frame of decay of the template, so live speed is the
        // template speed divided by the roll: a roll of 0.5 with decay 0.9 gives 1.8 times the
        // template speed, so smaller spores fly faster.
        Assert.InRange(spore.Speed * roll, GeneticCode.SporeBullet.baseData.speed * 0.86f, GeneticCode.SporeBullet.baseData.speed * 0.98f);
        // Speed settles at exactly 0.1 rather than zero, and the loop waits for that floor.
        while (spore.baseData.speed != 0.1f)
        {
            Host.Step(Frame);
        }
        // The spore survives 2.9 seconds of drift and is gone by 5.1 seconds.
        Host.Run(2.9f);
        Assert.True(spore);
        Host.Run(2.2f);
        Assert.False(spore);
    }
}
