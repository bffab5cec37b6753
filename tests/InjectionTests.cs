/*
 * Checks the injection mechanic shared by the hippocratic_oath, eppendorfle and lr_injector guns.
 * A hit leaves an InjectedComponent on the enemy, tied to the gun and the player, plus a sticking
 * buff visual. Pressing reload or changing guns bursts it for extra damage and knockback and
 * spawns a brief sprite. The tests also cover the poison pool laid when a synergised burst kills,
 * the single-burst rule, the cases that inject nothing, and that each gun's projectile is its own
 * modified copy rather than gun 56's template.
 */
using System.Linq;
using Alexandria.Misc;
using Gungeon;
using ScienceGunMad;
using StandIn;
using UnityEngine;
using Xunit;

public class InjectionTests
{
    private const float Frame = 1f / 60f;

    /// <summary>
    /// The gun fires, its shot flies for a frame and then hits the enemy.
    /// </summary>
    private static Projectile Shoot(Gun gun, AIActor enemy)
    {
        Projectile shot = gun.Fire();
        // The shot gets one frame of flight, then its enemy hit is forced directly instead of
        // waiting for a collision.
        Host.Step(Frame);
        shot.HitEnemy(enemy.specRigidbody);
        return shot;
    }

    private static bool HasStickyVfx(AIActor enemy)
    {
        // Scans every live BuffVFXAnimator, so the sticky visual is found by its target rather
        // than by a component on the enemy.
        return UnityEngine.Object.FindObjectsOfType<BuffVFXAnimator>().Any(buff => buff.target == enemy);
    }

    [Fact]
    public void AnOathShotSticksThenBurstsForTheDamageStatWhenTheGunReloads()
    {
        PlayerController player = World.NewRun();
        // A damage stat of 1.5 scales only the burst: the 2.5 hit leaves 17.5 health, and the
        // burst removes 2.5 × 1.5 = 3.75.
        player.stats.SetStatValue(PlayerStats.StatType.Damage, 1.5f);
        Gun oath = World.Give<Gun>(player, "sgm:hippocratic_oath");
        AIActor enemy = World.Enemy(new Vector2(25f, 20f), 20f);

        Shoot(oath, enemy);

        InjectedComponent injection = enemy.GetComponent<InjectedComponent>();
        Assert.Equal((oath, player), (injection.m_attachedGun, injection.m_player));
        Assert.True(HasStickyVfx(enemy));
        Assert.Equal(17.5f, enemy.healthHaver.currentHealth);

        oath.OnReloadPressed(player, oath, false);
        Host.Step(Frame);

        Assert.Equal(17.5f - 3.75f, enemy.healthHaver.currentHealth, 4);
        Assert.Equal(new Vector2(5f, 0f), enemy.knockbackDoer.LastKnockback);
        // After the burst, both the component and the buff visual are gone, so a burst consumes
        // the injection.
        Assert.Null(enemy.GetComponent<InjectedComponent>());
        Assert.False(HasStickyVfx(enemy));
        // The Lil Goopy clone is short-lived: it is present right after the burst and gone within
        // 0.4 seconds.
        Assert.NotEmpty(World.SpritesNamed("Lil Goopy(Clone)"));
        Host.Run(0.4f);
        Assert.Empty(World.SpritesNamed("Lil Goopy(Clone)"));
    }

    [Fact]
    public void ALabAccidentBurstThatKillsLeavesAPoisonPool()
    {
        PlayerController player = World.NewRun();
        World.Give<Gun>(player, "sgm:eppendorfle");
        // Eppendorfle plus eyepatch is the synergy that sets doPoisonPool on the injector's shot.
        World.Give<PassiveItem>(player, "eyepatch");
        Gun injector = World.Give<Gun>(player, "sgm:lr_injector");
        player.inventory.CurrentGun = injector;
        AIActor enemy = World.Enemy(new Vector2(25f, 20f), 20f);

        Projectile shot = Shoot(injector, enemy);
        Assert.True(shot.GetComponent<InjectionEffect>().doPoisonPool);
        // The injector's 15-damage hit leaves 5 of 20 health, so the 15-damage burst on reload
        // kills.
        Assert.Equal(5f, enemy.healthHaver.currentHealth);
        injector.OnReloadPressed(player, injector, false);

        Assert.True(enemy.healthHaver.IsDead);
        // The pool is a single poison blob of radius 2.5 at the dead enemy's center.
        Assert.Equal((enemy.specRigidbody.UnitCenter, 2.5f), DeadlyDeadlyGoopManager.GetGoopManagerForGoopType(GoopUtility.PoisonDef).laidGoop.Single());
    }

    [Theory]
    [InlineData(false, 50f)]
    [InlineData(true, 100f)]
    public void WithoutTheSynergyOrWithoutAKillThereIsNoPool(bool synergy, float health)
    {
        PlayerController player = World.NewRun();
        World.Give<Gun>(player, "sgm:eppendorfle");
        if (synergy)
        {
            World.Give<PassiveItem>(player, "crutch");
        }
        Gun injector = World.Give<Gun>(player, "sgm:lr_injector");
        AIActor enemy = World.Enemy(new Vector2(25f, 20f), health);

        Assert.Equal(synergy, Shoot(injector, enemy).GetComponent<InjectionEffect>().doPoisonPool);
        injector.OnReloadPressed(player, injector, false);

        // 15 from the hit plus 15 from the burst.
        Assert.Equal(health - 30f, enemy.healthHaver.currentHealth);
        Assert.Empty(DeadlyDeadlyGoopManager.GetGoopManagerForGoopType(GoopUtility.PoisonDef).laidGoop);
    }

    [Fact]
    public void AGunChangeAlsoBurstsTheInjectionAndItNeverFiresTwice()
    {
        PlayerController player = World.NewRun();
        Gun oath = World.Give<Gun>(player, "sgm:hippocratic_oath");
        Gun other = World.Give<Gun>(player, PickupObjectDatabase.GetById(56));
        AIActor enemy = World.Enemy(new Vector2(25f, 20f), 20f);
        Shoot(oath, enemy);

        // Switching away bursts the injection; the later reload and the switch back must not burst
        // it again.
        player.GunChanged(oath, other, false);
        oath.OnReloadPressed?.Invoke(player, oath, false);
        player.GunChanged?.Invoke(other, oath, false);

        // 20 − 2.5 for the hit − 2.5 for the burst = 15, which shows there was exactly one burst.
        Assert.Equal(15f, enemy.healthHaver.currentHealth);
    }

    [Fact]
    public void NoBurstComesFromAShotWithoutVelocityNorStickToATargetWithoutHealth()
    {
        PlayerController player = World.NewRun();
        Gun oath = World.Give<Gun>(player, "sgm:hippocratic_oath");
        AIActor enemy = World.Enemy(new Vector2(25f, 20f), 20f);
        Projectile still = oath.Fire();
        // A zero-speed shot still deals its hit damage but must leave no injection.
        still.baseData.speed = 0f;
        Host.Step(Frame);
        still.HitEnemy(enemy.specRigidbody);
        // A rigidbody with no health component must not receive an injection.
        GameObject crate = new GameObject("Crate");
        crate.AddComponent<SpeculativeRigidbody>();
        oath.Fire().HitEnemy(crate.GetComponent<SpeculativeRigidbody>());

        oath.OnReloadPressed(player, oath, false);
        Host.Step(Frame);

        // Only the still shot's 2.5 hit registered, and reloading brought no burst.
        Assert.Equal(17.5f, enemy.healthHaver.currentHealth);
        Assert.Null(enemy.GetComponent<InjectedComponent>());
        Assert.Null(crate.GetComponent<InjectedComponent>());
    }

    [Fact]
    public void EachGunKeepsItsOwnCopyOfTheProjectile()
    {
        World.Load();
        // Gun 56's projectile keeps its 5 damage and 20 speed and gains no InjectionEffect, so the
        // injection guns changed their own copies.
        Projectile source = (PickupObjectDatabase.GetById(56) as Gun).DefaultModule.projectiles[0];
        Projectile oath = (Game.Items["sgm:hippocratic_oath"] as Gun).DefaultModule.projectiles[0];
        Projectile eppendorfle = (Game.Items["sgm:eppendorfle"] as Gun).DefaultModule.projectiles[0];
        Projectile injector = (Game.Items["sgm:lr_injector"] as Gun).DefaultModule.projectiles[0];

        Assert.Equal((5f, 20f), (source.baseData.damage, source.baseData.speed));
        Assert.Null(source.GetComponent<InjectionEffect>());
        Assert.Equal((2.5f, 24f, 2.5f), (oath.baseData.damage, oath.baseData.speed, oath.GetComponent<InjectionEffect>().baseDamage));
        Assert.Equal((2.5f, 24f, 2.5f), (eppendorfle.baseData.damage, eppendorfle.baseData.speed, eppendorfle.GetComponent<InjectionEffect>().baseDamage));
        // Oath and eppendorfle have equal values but distinct projectile objects.
        Assert.NotSame(oath, eppendorfle);
        Assert.Equal((15f, 200f, 15f), (injector.baseData.damage, injector.baseData.speed, injector.GetComponent<InjectionEffect>().baseDamage));
        Assert.Equal("Eppendorfle Bullets", (Game.Items["sgm:lr_injector"] as Gun).DefaultModule.customAmmoType);
        Assert.NotNull(Game.Items["sgm:lr_injector"].GetComponent<Eppendorfle>());
    }
}
