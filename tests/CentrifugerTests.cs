/*
 * Tests the Centrifuger gun's proc: a forced hit spawns one hidden orbiter, turns the enemy
 * against its allies, rewrites its attack behaviours and marks it with a sprite. All of this is
 * undone after ten seconds or when the orbiter or the enemy goes. The helpers fire a shot, set its
 * proc chance after one frame and force the hit, then find orbiters by searching every live
 * component. Positions, timings and behaviour fields are read back from the enemy and its
 * BehaviorSpeculator.
 */
using System.Linq;
using ScienceGunMad;
using StandIn;
using UnityEngine;
using Xunit;

public class CentrifugerTests
{
    private const float Frame = 1f / 60f;

    private static ShootGunBehavior Gunner(AIActor enemy)
    {
        // Every field starts away from the values a proc writes, so both the overwrite and the
        // restore can be seen.
        ShootGunBehavior shoot = new ShootGunBehavior { Cooldown = 2f, RequiresLineOfSight = true, MinRange = 1f, Range = 10f, LineOfSight = true, EmptiesClip = true, RespectReload = true };
        enemy.behaviorSpeculator.AttackBehaviors.Add(shoot);
        return shoot;
    }

    /// <summary>
    /// A Centrifuger shot that is sure to proc, or sure not to, hits the enemy.
    /// </summary>
    private static void Hit(Gun centrifuger, AIActor enemy, float procChance = 1f)
    {
        Projectile shot = centrifuger.Fire();
        Host.Step(Frame);
        // The chance is set on the fired shot's CentrifugerBullets after its first frame and
        // before the hit.
        shot.GetComponent<CentrifugerBullets>().procChance = procChance;
        shot.HitEnemy(enemy.specRigidbody);
    }

    private static CentrifugerHiddenOrbiter[] Orbiters()
    {
        return UnityEngine.Object.FindObjectsOfType<CentrifugerHiddenOrbiter>();
    }

    private static bool Centrifuged(AIActor enemy)
    {
        return World.SpritesNamed("centrifuged(Clone)").Any(sprite => sprite.transform.parent == enemy.transform);
    }

    [Fact]
    public void AProcTurnsTheEnemyOnItsAlliesForTenSecondsThenRestoresIt()
    {
        PlayerController player = World.NewRun();
        Gun centrifuger = World.Give<Gun>(player, "sgm:centrifuger");
        AIActor enemy = World.Enemy(new Vector2(25f, 20f), 100f);
        ShootGunBehavior shoot = Gunner(enemy);
        TeleportBehavior teleport = new TeleportBehavior { Range = 8f };
        AttackBehaviorGroup group = new AttackBehaviorGroup();
        group.AttackBehaviors.Add(new AttackBehaviorGroup.AttackGroupItem { Behavior = teleport });
        enemy.behaviorSpeculator.AttackBehaviors.Add(group);

        Hit(centrifuger, enemy);
        Host.Step(Frame);
        // A velocity of 10 across reads 1 a frame later, so the enemy's own movement is cut while
        // it orbits.
        enemy.specRigidbody.Velocity = new Vector2(10f, 0f);
        Host.Step(Frame);

        CentrifugerHiddenOrbiter orbiter = Orbiters().Single();
        Assert.Equal((false, true), (enemy.CanTargetPlayers, enemy.CanTargetEnemies));
        Assert.Same(orbiter.ownBody, enemy.OverrideTarget);
        // The orbiter sits 3 units from the enemy's centre, checked to three decimals.
        Assert.Equal(3f, Vector2.Distance(orbiter.transform.position, enemy.specRigidbody.UnitCenter), 3);
        Assert.Equal(new Vector2(1f, 0f), enemy.specRigidbody.Velocity);
        Assert.Equal((0f, false, -1f, -1f, false, false, false), (shoot.Cooldown, shoot.RequiresLineOfSight, shoot.MinRange, shoot.Range, shoot.LineOfSight, shoot.EmptiesClip, shoot.RespectReload));
        // With MinRange 1000 above Range 0.1, the teleport's range window is empty while the proc
        // lasts.
        Assert.Equal((true, 1000f, 0.1f), (teleport.RequiresLineOfSight, teleport.MinRange, teleport.Range));
        Assert.True(Centrifuged(enemy));

        // About three frames have passed since the hit, so 9.8 s more leaves the orbiter in place
        // and 0.2 s more passes the ten seconds.
        Host.Run(9.8f);
        Assert.Single(Orbiters());
        Host.Run(0.2f);

        Assert.Empty(Orbiters());
        Assert.False(Centrifuged(enemy));
        Assert.Equal((2f, true, 1f, 10f, true, true, true), (shoot.Cooldown, shoot.RequiresLineOfSight, shoot.MinRange, shoot.Range, shoot.LineOfSight, shoot.EmptiesClip, shoot.RespectReload));
        Assert.Equal((false, 0f, 8f), (teleport.RequiresLineOfSight, teleport.MinRange, teleport.Range));
        Assert.True(enemy.behaviorSpeculator.IsStunned);
        Assert.Equal((true, false), (enemy.CanTargetPlayers, enemy.CanTargetEnemies));
    }

    [Theory]
    [InlineData(true, 100f, 1f)]
    [InlineData(false, 2f, 1f)]
    [InlineData(false, 100f, 0f)]
    public void BossesFatalHitsAndFailedRollsChangeNothing(bool boss, float health, float procChance)
    {
        PlayerController player = World.NewRun();
        AIActor enemy = World.Enemy(new Vector2(25f, 20f), health);
        enemy.healthHaver.IsBoss = boss;
        ShootGunBehavior shoot = Gunner(enemy);

        Hit(World.Give<Gun>(player, "sgm:centrifuger"), enemy, procChance);
        Host.Step(Frame);

        Assert.Empty(Orbiters());
        Assert.True(enemy.CanTargetPlayers);
        Assert.Equal(2f, shoot.Cooldown);
    }

    [Fact]
    public void ASecondProcOnlyRestartsTheTenSeconds()
    {
        PlayerController player = World.NewRun();
        Gun centrifuger = World.Give<Gun>(player, "sgm:centrifuger");
        AIActor enemy = World.Enemy(new Vector2(25f, 20f), 100f);
        Hit(centrifuger, enemy);
        Host.Run(6f);

        // The second proc lands about 6 s in, when the first would end near 10 s; 9.8 s later
        // there is still exactly one orbiter, so the time restarts and no second orbiter spawns.
        Hit(centrifuger, enemy);
        Host.Run(9.8f);
        Assert.Single(Orbiters());
        Host.Run(0.4f);
        Assert.Empty(Orbiters());
        Assert.True(enemy.CanTargetPlayers);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void UnderRegungitationTheEndingEnemySpitsFiveBulletsOnce(bool killedInOrbit)
    {
        PlayerController player = World.NewRun();
        Gun centrifuger = World.Give<Gun>(player, "sgm:centrifuger");
        World.Give<PassiveItem>(player, "meatbun");
        AIActor enemy = World.Enemy(new Vector2(25f, 20f), 100f);
        // Taken before the hit, since in the killed row the enemy is destroyed before the spit is
        // checked.
        SpeculativeRigidbody body = enemy.specRigidbody;
        Hit(centrifuger, enemy);

        if (killedInOrbit)
        {
            // The effect ends at the death, and the enemy leaves the world.
            enemy.healthHaver.ApplyDamage(100f, Vector2.zero, "test", CoreDamageTypes.None, DamageCategory.Normal);
            Host.Step(Frame);
            Assert.False(enemy);
            Assert.Empty(Orbiters());
        }
        else
        {
            // 10.1 s runs past the ten seconds, so the effect ends on its own.
            Host.Run(10.1f);
        }

        // The spit is picked out from all live projectiles by its sprite name; there must be five,
        // each owned by the player and with the enemy's body among its ghost collision exceptions.
        Projectile[] spit = UnityEngine.Object.FindObjectsOfType<Projectile>().Where(bullet => bullet.sprite.CurrentSpriteName == "Bullet 207").ToArray();
        Assert.Equal(5, spit.Length);
        Assert.All(spit, bullet =>
        {
            Assert.Same(player, bullet.Owner);
            Assert.Contains(body, bullet.specRigidbody.ghostCollisionExceptions);
        });
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TheEffectEndsWhenTheOrbiterOrTheEnemyIsGone(bool orbiterDestroyed)
    {
        PlayerController player = World.NewRun();
        AIActor enemy = World.Enemy(new Vector2(25f, 20f), 100f);
        ShootGunBehavior shoot = Gunner(enemy);
        Hit(World.Give<Gun>(player, "sgm:centrifuger"), enemy);
        Host.Step(Frame);
        CentrifugerHiddenOrbiter orbiter = Orbiters().Single();

        if (orbiterDestroyed)
        {
            // A continuous attack has just finished, so the cooldown is held at its maximum.
            enemy.behaviorSpeculator.ActiveContinuousAttackBehavior = shoot;
            Host.Step(Frame);
            enemy.behaviorSpeculator.ActiveContinuousAttackBehavior = null;
            Host.Step(Frame);
            orbiter.GetComponent<Projectile>().DieInAir();
        }
        else
        {
            UnityEngine.Object.Destroy(enemy.gameObject);
        }
        // Two frames pass after the orbiter or enemy is removed before anything is read.
        Host.Run(2f * Frame);

        Assert.Empty(Orbiters());
        // CentrifugerBullets.orbiters is static, so an entry left for this enemy's body would
        // outlive the test.
        Assert.DoesNotContain(CentrifugerBullets.orbiters, live => live.center == enemy.specRigidbody);
        if (orbiterDestroyed)
        {
            // The cooldown comes back at 2 and the speculator's AttackCooldown at 0, even after
            // the held continuous attack.
            Assert.Equal((2f, true, 0f), (shoot.Cooldown, enemy.CanTargetPlayers, enemy.behaviorSpeculator.AttackCooldown));
            Assert.True(enemy.behaviorSpeculator.IsStunned);
        }
    }
}
