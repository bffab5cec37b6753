/*
 * Each field looks up a pickup by its ID and casts it with as to an item or gun type, then reads
 * one effect from it. A missing ID or a pickup of another type leaves null, which throws while the
 * static fields are set up. The first use of the class then fails.
 */
namespace ScienceGunMad
{
    /// <summary>
    /// Status effects taken from the game's items when the class is first used, so the item database
    /// must be loaded by then.
    /// </summary>
    public static class StaticStatusEffects
    {
        public static GameActorHealthEffect irradiatedLeadEffect = (PickupObjectDatabase.GetById(204) as BulletStatusEffectItem).HealthModifierEffect;
        public static GameActorFireEffect hotLeadEffect = (PickupObjectDatabase.GetById(295) as BulletStatusEffectItem).FireModifierEffect;
        public static GameActorFreezeEffect chaosBulletsFreeze = (PickupObjectDatabase.GetById(569) as BulletStatusEffectItem).FreezeModifierEffect;
        /// <summary>
        /// The gun fields take the first effect in statusEffectsToApply of the first projectile in
        /// the default module, so an empty list there also throws on first use.
        /// </summary>
        public static GameActorEffect greenFireEffect = (PickupObjectDatabase.GetById(722) as Gun).DefaultModule.projectiles[0].statusEffectsToApply[0];
        public static GameActorEffect charmingRoundsEffect = (PickupObjectDatabase.GetById(200) as Gun).DefaultModule.projectiles[0].statusEffectsToApply[0];
        public static GameActorEffect instantCheese = (PickupObjectDatabase.GetById(626) as Gun).DefaultModule.projectiles[0].statusEffectsToApply[0];
        public static GameActorEffect SunlightBurn = (PickupObjectDatabase.GetById(748) as Gun).DefaultModule.projectiles[0].statusEffectsToApply[0];
        public static GameActorSpeedEffect tripleCrossbowSlowEffect = (PickupObjectDatabase.GetById(381) as Gun).DefaultModule.projectiles[0].speedEffect;
        public static GameActorEffect wolfDebuff = (PickupObjectDatabase.GetById(572) as Gun).DefaultModule.projectiles[0].statusEffectsToApply[0];
    }
}
