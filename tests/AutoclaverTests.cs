/*
 * Drives the Autoclaver gun through whole runs in the test world: a smoke shot is fired, given a
 * frame, forced to hit an enemy and given another frame. The enemy's health, status effects and
 * the cleaner sprite parented to it are then read back. A third test steps time with a passive
 * item held and checks which enemy gets irradiated and when.
 */
using System.Linq;
using ScienceGunMad;
using StandIn;
using UnityEngine;
using Xunit;

public class AutoclaverTests
{
    private const float Frame = 1f / 60f;

    private static bool Irradiated(AIActor enemy)
    {
        return enemy.m_activeEffects.Contains(StaticStatusEffects.irradiatedLeadEffect);
    }

    /// <summary>
    /// An enemy carrying the effects takes a puff of smoke from the Autoclaver.
    /// </summary>
    private static AIActor Autoclave(float health, params GameActorEffect[] effects)
    {
        PlayerController player = World.NewRun();
        Gun autoclaver = World.Give<Gun>(player, "sgm:autoclaver");
        AIActor enemy = World.Enemy(new Vector2(25f, 20f), health);
        foreach (GameActorEffect effect in effects)
        {
            enemy.ApplyEffect(effect);
        }
        // The projectile gets a frame in the world before the forced hit, and another after it,
        // before anything is read.
        Projectile smoke = autoclaver.Fire();
        Host.Step(Frame);
        smoke.HitEnemy(enemy.specRigidbody);
        Host.Step(Frame);
        // The smoke is still alive after hitting.
        Assert.True(smoke);
        return enemy;
    }

    private static bool CleanerVfxOn(AIActor enemy)
    {
        return World.SpritesNamed("Midair Death 228(Clone)").Any(sprite => sprite.transform.parent == enemy.transform);
    }

    [Fact]
    public void ASmokeHitCashesInTwoEffectsFor20DamageAndClearsThem()
    {
        AIActor enemy = Autoclave(50f, StaticStatusEffects.irradiatedLeadEffect, MutantController.hotLeadEffect);

        // 50, less 2 from the shot, less 20 for the two effects, leaves 28.
        Assert.Equal(50f - 2f - 20f, enemy.healthHaver.currentHealth);
        Assert.Empty(enemy.m_activeEffects);
        Assert.True(CleanerVfxOn(enemy));
    }

    [Theory]
    [InlineData(50f, 0)]
    [InlineData(2f, 1)]
    public void WithNoEffectsNothingExtraIsDealtAndAFatalHitChangesNothing(float health, int effectsLeft)
    {
        // Row (50, 0): no effects, so the enemy ends at 48; row (2, 1): the shot's 2 kills it, and
        // its one effect is neither cashed in nor cleared.
        AIActor enemy = Autoclave(health, effectsLeft > 0 ? new[] { MutantController.hotLeadEffect } : new GameActorEffect[0]);

        // The killed enemy has left the world; the one that lives took only the shot's 2.
        Assert.Equal(effectsLeft == 0, (bool)enemy);
        Assert.Equal(health - 2f, enemy ? enemy.healthHaver.currentHealth : 0f);
        Assert.Equal(effectsLeft, enemy.m_activeEffects.Count);
        Assert.False(CleanerVfxOn(enemy));
    }

    [Fact]
    public void ChemiclaveIrradiatesOneNearbyEnemyEveryTwoSecondsWhileTheAutoclaverIsOut()
    {
        PlayerController player = World.NewRun();
        Gun autoclaver = World.Give<Gun>(player, "sgm:autoclaver");
        Gun other = World.Give<Gun>(player, PickupObjectDatabase.GetById(56));
        World.Give<PassiveItem>(player, "plague_pistol");
        AIActor near = World.Enemy(new Vector2(23f, 20f));
        AIActor far = World.Enemy(new Vector2(24f, 20f));

        // The enemies sit at x 23 and 24 on one line: one frame irradiates only the nearer, and
        // across the test the farther never is.
        Host.Step(Frame);
        Assert.True(Irradiated(near));
        near.RemoveAllEffects();
        Host.Run(1.9f);
        Assert.False(Irradiated(near));
        Host.Run(0.2f);
        Assert.True(Irradiated(near));
        Assert.False(Irradiated(far));

        near.RemoveAllEffects();
        // With near moved to x 40 for 2.1 s it misses the tick that falls then, and 1 s back in
        // range is too short for the next.
        near.transform.position = new Vector3(40f, 20f);
        Host.Run(2.1f);
        near.transform.position = new Vector3(22f, 20f);
        Host.Run(1f);
        Assert.False(Irradiated(near));

        // While the other gun is held no tick lands in 3 s; within 1.1 s of bringing the
        // Autoclaver back one does.
        player.inventory.CurrentGun = other;
        Host.Run(3f);
        Assert.False(Irradiated(near));
        player.inventory.CurrentGun = autoclaver;
        Host.Run(1.1f);
        Assert.True(Irradiated(near));
    }
}
