/*
 * Adds a behaviour to three existing guns, looked up by ID, so that each projectile they fire for
 * a player with the "Dimer Up" synergy active also spawns chained shadow bullets one frame later.
 */
using Alexandria.ItemAPI;

namespace ScienceGunMad
{
    public class ExtantGunModifiers
    {
        public static void Init()
        {
            (PickupObjectDatabase.GetById(483) as Gun).gameObject.AddComponent<DimerUpSynergyModifier>();
            (PickupObjectDatabase.GetById(516) as Gun).gameObject.AddComponent<DimerUpSynergyModifier>();
            (PickupObjectDatabase.GetById(381) as Gun).gameObject.AddComponent<DimerUpSynergyModifier>();
        }
        
        public class DimerUpSynergyModifier : GunBehaviour
        {
            public override void PostProcessProjectile(Projectile projectile)
            {
                // Projectiles with no owner or a non-player owner stop here, since the synergy
                // lookup needs a PlayerController.
                if (projectile.Owner && projectile.Owner is PlayerController 
                    && Alexandria.ItemAPI.CustomSynergies.PlayerHasActiveSynergy(projectile.Owner as PlayerController, "Dimer Up"))
                {
                    // The coroutine runs on the projectile itself, so it ends if that projectile
                    // is destroyed.
                    projectile.StartCoroutine(DoShadowDelayed(projectile));
                }
            }
            private System.Collections.IEnumerator DoShadowDelayed(Projectile projectile)
            {
                // Spawning waits one frame instead of running inside post-processing.
                yield return null;
                Alexandria.Misc.ShadowBulletDoer.SpawnChainedShadowBullets(projectile, 1, 0.05f, 1f, null, false);
                yield break;
            }
        }
    }
}
