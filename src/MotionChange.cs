/*
 * Slows a projectile by a random factor each physics step until it nearly stops, then hands it to
 * a coroutine that either makes it drift and burst, sends it at the nearest enemy, or restores its
 * original speed. Start reads the projectile and arms the slowdown. FixedUpdate applies the
 * slowdown and clears shouldSpeedModify when it starts the coroutine, so the coroutine starts a
 * single time. If Start throws, the flag stays false and FixedUpdate does nothing.
 */
using System.Collections;
using UnityEngine;
using Alexandria.Misc;

namespace ScienceGunMad {

    public class MotionChange : MonoBehaviour {

        private Projectile m_projectile;

        private float speedMultiplierPerFrame;
        private bool shouldSpeedModify;

        public bool SporeDrift;

        /// <summary>
        /// Base speed read before any drift scaling; only the non-drift branch of FloatHandler puts
        /// it back.
        /// </summary>
        private float speed;
        void Start() {

            try {
                m_projectile = this.GetComponent<Projectile>();
                speed = m_projectile.baseData.speed;

                if (SporeDrift) {
                    // Gives 0.1 to 1.01; at 0.5, damage and size halve and speed doubles, so
                    // smaller spores hit softer but fly faster.
                    float scaleThingy = UnityEngine.Random.Range(10f, 101f) / 100f;
                    m_projectile.baseData.damage *= scaleThingy;
                    m_projectile.RuntimeUpdateScale(scaleThingy);
                    m_projectile.baseData.speed /= scaleThingy;
                }

                m_projectile.UpdateSpeed();
                // A factor from 0.86 to 0.98 per step: at 0.9, a speed of 20 takes 73 steps to
                // drop under 0.01.
                speedMultiplierPerFrame = UnityEngine.Random.Range(86f, 98f) / 100f;
                shouldSpeedModify = true;
            }
            catch (System.Exception ex) {
                ETGModConsole.Log(ex.Message);
                ETGModConsole.Log(ex.StackTrace);
            }
        }

        private void FixedUpdate() {

            if (shouldSpeedModify) {

                if (m_projectile.baseData.speed > 0.01f) {
                    m_projectile.baseData.speed *= speedMultiplierPerFrame;
                    m_projectile.UpdateSpeed();
                } else {
                    // Runs on the GameManager rather than on this component, so the coroutine
                    // outlives the projectile; that is why it checks the projectile is still
                    // alive.
                    GameManager.Instance.StartCoroutine(FloatHandler());
                    shouldSpeedModify = false;
                }
            }
        }

        IEnumerator FloatHandler() {
            if (SporeDrift) {
                var HunterChance = 0.9f;
                // With no player owner, nothing happens and the projectile stays nearly still.
                if (m_projectile && m_projectile.ProjectilePlayerOwner()) {
                    if (UnityEngine.Random.value <= HunterChance || !m_projectile.ProjectilePlayerOwner().IsInCombat) {

                        m_projectile.baseData.speed = 0.1f;
                        m_projectile.UpdateSpeed();

                        int timesToFloat = UnityEngine.Random.Range(3, 6);
                        for (int i = 0; i < timesToFloat && m_projectile; i++) {
                            m_projectile.SendInRandomDirection();
                            yield return new WaitForSeconds(1f);

                        }
                        if (m_projectile)
                            m_projectile.DieInAir(false, true, true, false);
                    } else {
                        m_projectile.baseData.speed = 5f;
                        m_projectile.UpdateSpeed();
                        var dirVec = m_projectile.GetVectorToNearestEnemy();
                        if (dirVec != Vector2.zero)
                            m_projectile.SendInDirection(dirVec, false);
                    }
                }
            } else {
                yield return new WaitForSeconds(1f);
                // Without SporeDrift, restores the speed read in Start after one second, which
                // includes no drift scaling. The projectile may have been destroyed during the wait.
                if (m_projectile) {
                    m_projectile.baseData.speed = speed;
                    m_projectile.UpdateSpeed();
                }
            }
        }
    }
}
