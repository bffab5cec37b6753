/*
 * Runs a gene-driven companion that fights beside its owner. Start turns the profile's traits into
 * the walking goop trail and the projectile goop. Update lays that trail, counts down attackTimer
 * and starts Attack, which picks a ranged volley, a melee hit or a self-shunt.
 * HandleProjectileVolley builds a list of angles and FireBullet turns each one into a beam or a
 * projectile carrying trait modifiers. isAttacking keeps attacks from overlapping. isPunting and
 * hitEnemies live from an Attack or AdditionalEffects call until Unpunt runs 0.5 seconds later
 * through Invoke. Stat values come from ModifyByStats applied to the profile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dungeonator;
using Alexandria.Misc;
using Alexandria.ItemAPI;

namespace ScienceGunMad
{
    /// <summary>
    /// Companion behaviour whose attacks, trails and stat values all come from the GeneticProfile
    /// in profile.
    /// </summary>
    public class MutantController : CompanionController
    {
        /// <summary>
        /// Copied from m_owner in Start; Update does nothing while it is null.
        /// </summary>
        public PlayerController Owner;
        /// <summary>
        /// Enemies already smacked during the current punt, so each is damaged once per punt;
        /// emptied by Unpunt.
        /// </summary>
        private List<AIActor> hitEnemies = new List<AIActor>();
        /// <summary>
        /// Goop laid each frame under the mutant while in combat; null means no trail. Set in Start
        /// from the trail traits.
        /// </summary>
        public GoopDefinition goopTrail = null;
        /// <summary>
        /// Goop put down by projectiles and beams, at melee hit points and at smack points; null
        /// disables all of these.
        /// </summary>
        public GoopDefinition projectileGoopTrail = null;

        /// <summary>
        /// These static fields are filled once, when the class is first used, by reading status
        /// effects from pickups in the PickupObjectDatabase. Melee hits, smacks and fired
        /// projectiles reuse the same effect instances.
        /// </summary>
        public static GameActorFireEffect hotLeadEffect = (PickupObjectDatabase.GetById(295) as BulletStatusEffectItem).FireModifierEffect;
        public static GameActorHealthEffect irradiatedLeadEffect = (PickupObjectDatabase.GetById(204) as BulletStatusEffectItem).HealthModifierEffect;
        public static GameActorFreezeEffect frostBulletsEffect = (PickupObjectDatabase.GetById(278) as BulletStatusEffectItem).FreezeModifierEffect;
        /// <summary>
        /// The hit VFX prefab is the first effect of the first horizontal tile-map hit effect on a
        /// gun's burst projectile. It is spawned at the contact point on melee hits and smacks.
        /// </summary>
        public static GameObject hitVFX = (PickupObjectDatabase.GetById(178) as Gun).GetComponent<FireOnReloadSynergyProcessor>().DirectedBurstSettings.ProjectileInterface.SpecifiedProjectile.hitEffects.tileMapHorizontal.effects[0].effects[0].effect;
        public static Projectile basicProjectile = (PickupObjectDatabase.GetById(86) as Gun).DefaultModule.projectiles[0];

        /// <summary>
        /// Added to the sprite's world center to give ShootPoint, where projectiles and explosions
        /// start.
        /// </summary>
        public Vector2 shootPointOffset = new Vector2(0f, 0f);
        /// <summary>
        /// Extra wind-up after the attack animation starts, read at 9 frames per second; for
        /// example 3 frames waits 3 / 9 ≈ 0.33 seconds before the hit or volley.
        /// </summary>
        public int additionalFramesBeforeAttack = 0;
        /// <summary>
        /// Seconds until the next attack may start. Start sets it to 2, Update lowers it only while
        /// the combat gate holds, and Attack resets it to FireDelay when it ends.
        /// </summary>
        private float attackTimer;
        /// <summary>
        /// Countdown between the pairs of exhaust bullets fired while punting; reset to 0.05 after
        /// each pair.
        /// </summary>
        private float shuntExhaustTimer = 0f;
        /// <summary>
        /// Angle in degrees of the last punt direction; exhaust bullets are aimed backwards from
        /// it.
        /// </summary>
        private float currentPuntAngle = 0f;
        /// <summary>
        /// True while an Attack coroutine is running, so Update does not start a second one.
        /// </summary>
        private bool isAttacking;
        /// <summary>
        /// True during the 0.5 seconds of a punt. While it is set, Update checks for enemy contact
        /// and fires exhaust bullets.
        /// </summary>
        private bool isPunting;
        /// <summary>
        /// Tint given to every fired projectile and beam.
        /// </summary>
        public Color tint;
        /// <summary>
        /// Holds the traits and stat mods. HasTrait returns false when it or its trait list is
        /// null.
        /// </summary>
        public GeneDriver.GeneticProfile profile;

        /// <summary>
        /// Traits are resolved in priority order. Poison plus fire gives green fire, poison alone
        /// gives poison, fire alone gives fire, and BLOBULON_TRAIL is the fallback. For example,
        /// FIRE_TRAIL with BLOBULON_TRAIL gives fire.
        /// </summary>
        private void Start()
        {
            Owner = m_owner;
            attackTimer = 2f;
            if (HasTrait(GeneDriver.TraitType.FIRE_TRAIL) || HasTrait(GeneDriver.TraitType.POISON_TRAIL) || HasTrait(GeneDriver.TraitType.BLOBULON_TRAIL))
            {
                // This default stays in place only when BLOBULON_TRAIL is the only trail trait
                // present.
                this.goopTrail = GoopUtility.BlobulonGoopDef;
                if (HasTrait(GeneDriver.TraitType.POISON_TRAIL))
                {
                    if (HasTrait(GeneDriver.TraitType.FIRE_TRAIL))
                    {
                        this.goopTrail = GoopUtility.GreenFireDef;
                    }
                    else
                    {
                        this.goopTrail = GoopUtility.PoisonDef;
                    }
                }
                else if (HasTrait(GeneDriver.TraitType.FIRE_TRAIL))
                {
                    this.goopTrail = GoopUtility.FireDef;
                }
            }
            // Same priority as the walking trail. The web branch runs only when
            // WEB_PROJECTILE_TRAIL is present without poison or fire.
            if (HasTrait(GeneDriver.TraitType.WEB_PROJECTILE_TRAIL) || HasTrait(GeneDriver.TraitType.FIRE_PROJECTILE_TRAIL) || HasTrait(GeneDriver.TraitType.POISON_PROJECTILE_TRAIL))
            {
                if (HasTrait(GeneDriver.TraitType.POISON_PROJECTILE_TRAIL))
                {
                    if (HasTrait(GeneDriver.TraitType.FIRE_PROJECTILE_TRAIL))
                    {
                        this.projectileGoopTrail = GoopUtility.GreenFireDef;
                    }
                    else
                    {
                        this.projectileGoopTrail = GoopUtility.PoisonDef;
                    }
                }
                else if (HasTrait(GeneDriver.TraitType.FIRE_PROJECTILE_TRAIL))
                {
                    this.projectileGoopTrail = GoopUtility.FireDef;
                }
                else
                {
                    // The web definition is cloned, so replacing its speed effect leaves the
                    // shared WebDef unchanged.
                    GoopDefinition def = GoopUtility.WebDef.Clone();
                    // Only the tint colors are borrowed from this gun's projectile speed effect;
                    // the other values are set below.
                    GameActorSpeedEffect existingEffect = (PickupObjectDatabase.GetById(381) as Gun).DefaultModule.projectiles[0].speedEffect;
                    // Enemies in the web are slowed to 40% speed for 1 second. Players are not
                    // affected, and no tint, outline or VFX is applied.
                    def.SpeedModifierEffect = new GameActorSpeedEffect
                    {
                        duration = 1f,
                        TintColor = existingEffect.TintColor,
                        DeathTintColor = existingEffect.DeathTintColor,
                        effectIdentifier = "FriendlyWebSlow",
                        AppliesTint = false,
                        AppliesDeathTint = false,
                        resistanceType = EffectResistanceType.None,
                        SpeedMultiplier = 0.4f,
                        OverheadVFX = null,
                        AffectsEnemies = true,
                        AffectsPlayers = false,
                        AppliesOutlineTint = false,
                        OutlineTintColor = existingEffect.OutlineTintColor,
                        PlaysVFXOnActor = false
                    };
                    // Player steps do not change how long this web goop lasts.
                    def.playerStepsChangeLifetime = false;
                    this.projectileGoopTrail = def;
                }
            }
        }

        /// <summary>
        /// All work happens only while the owner exists, no dungeon is generating, the owner is in
        /// combat and the mutant stands in the owner's current room.
        /// </summary>
        public override void Update()
        {
            if (this.Owner && !Dungeon.IsGenerating && this.Owner.IsInCombat && base.transform.position.GetAbsoluteRoom() == this.Owner.CurrentRoom)
            {
                if(this.goopTrail != null){
                    // Lays a 1.5-unit circle of the trail goop at the mutant's feet every frame
                    // the gate holds, with 0.5 passed as the timing argument.
                    DeadlyDeadlyGoopManager.GetGoopManagerForGoopType(this.goopTrail).TimedAddGoopCircle(this.specRigidbody.UnitBottomCenter, 1.5f, 0.5f, false);
                }
                if (attackTimer > 0f)
                {
                    // The countdown pauses whenever the combat gate fails, so leaving combat does
                    // not use up the delay.
                    attackTimer -= BraveTime.DeltaTime;
                }
                else
                {
                    // With no OverrideTarget nothing happens and the timer stays at or below zero,
                    // so an attack starts on the first frame a target appears.
                    if (this.aiActor.OverrideTarget)
                    {
                        // Targeting related stuff
                        Vector2 pointOnTarget = this.aiActor.OverrideTarget.ClosestPointOnRigidBody(this.sprite.WorldCenter);
                        // A zero vector is treated as no usable point on the target.
                        if (pointOnTarget != Vector2.zero)
                        {
                            // The timer stays expired for the whole attack until Attack resets it,
                            // so this flag is what stops a new coroutine from starting every
                            // frame.
                            if (!isAttacking)
                            {
                                StartCoroutine(Attack(pointOnTarget));
                            }
                        }
                    }
                }

                if (isPunting && (this.Owner.CurrentRoom != null))
                {
                    // Each active enemy in the owner's room is checked against the sprite center,
                    // using its hitbox rectangle rather than its center.
                    List < AIActor > enemies = this.Owner.CurrentRoom.GetActiveEnemies(RoomHandler.ActiveEnemyType.All);
                    if (enemies != null){
                        for (int i = 0; i < enemies.Count; i++)
                        {
                            AIActor aiactor = enemies[i];
                            if (aiactor.healthHaver && aiactor.specRigidbody)
                            {
                                PixelCollider hitboxPixelCollider = aiactor.specRigidbody.GetPixelCollider(ColliderType.HitBox);
                                if (hitboxPixelCollider != null)
                                {
                                    Vector2 closestPoint = BraveMathCollege.ClosestPointOnRectangle(this.sprite.WorldCenter, hitboxPixelCollider.UnitBottomLeft, hitboxPixelCollider.UnitDimensions);
                                    // Contact means the closest point of the hitbox lies within 1
                                    // unit of the mutant's sprite center.
                                    if(Vector2.Distance(this.sprite.WorldCenter , closestPoint) < 1f)
                                    {
                                        // SmackIntoEnemy adds the enemy to hitEnemies first, so an
                                        // enemy already in the list is not smacked again until Unpunt empties it.
                                        if(!hitEnemies.Contains(aiactor)){
                                            SmackIntoEnemy(aiactor);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Exhaust shunting fires two bullets backwards each time shuntExhaustTimer
                    // drops below zero. With the 0.05 reset, that is roughly ten pairs over a 0.5
                    // second punt.
                    if (HasTrait(GeneDriver.TraitType.BULLET_EXHAUST_SHUNT))
                    {
                        if (this.shuntExhaustTimer >= 0)
                        {
                            this.shuntExhaustTimer -= BraveTime.DeltaTime;
                        }
                        else
                        {
                            SpeculativeRigidbody target = this.aiActor.OverrideTarget;
                            Vector2 pointOnTarget = this.aiActor.OverrideTarget.ClosestPointOnRigidBody(this.sprite.WorldCenter);
                            // The two angles are the punt angle plus 180, give or take 40 to 50
                            // degrees. For a punt at 0° they are about 220–230° and 130–140°.
                            // Passing special keeps the override projectile's own speed, and the
                            // non-null override skips the laser branch.
                            FireBullet(target, this.currentPuntAngle + 180f + UnityEngine.Random.Range(40f, 50f), pointOnTarget, true, GeneticCode.NonSporeDrift);
                            FireBullet(target, this.currentPuntAngle + (180f - UnityEngine.Random.Range(40f, 50f)), pointOnTarget, true, GeneticCode.NonSporeDrift);
                            this.shuntExhaustTimer = 0.05f;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Damages, inflicts effects on and knocks back the enemy that was touched. The damage
        /// direction, the VFX point and the goop point are all taken toward the current
        /// OverrideTarget, not toward the touched enemy.
        /// </summary>
        private void SmackIntoEnemy(AIActor enemy){
            // The enemy is recorded before anything else, so the check in Update skips it for the
            // rest of the punt.
            this.hitEnemies.Add(enemy);
            SpeculativeRigidbody target = this.aiActor.OverrideTarget;
            Vector2 directionTo = MathsAndLogicHelper.CalculateVectorBetween(this.specRigidbody.UnitCenter, target.UnitCenter);
            Vector2 pointOnTarget = this.aiActor.OverrideTarget.ClosestPointOnRigidBody(this.sprite.WorldCenter);
            //Fire off cool stuff
            UnityEngine.Object.Instantiate<GameObject>(hitVFX, pointOnTarget, Quaternion.identity);
            // Base values come from the stat properties; boss damage is scaled by the owner's
            // DamageToBosses stat.
            float damage = DamagePerAttack;
            float knockback = Knockback;
            if(this.aiActor.CompanionOwner){
                if(enemy.healthHaver){
                    if(enemy.healthHaver.IsBoss){
                        damage *= this.aiActor.CompanionOwner.stats.GetStatValue(PlayerStats.StatType.DamageToBosses);
                    }
                }
            }
            if(enemy.healthHaver){
                // The damage source is named "Shunt".
                enemy.healthHaver.ApplyDamage(damage, directionTo, "Shunt", CoreDamageTypes.None, DamageCategory.Normal, false, null, false);
            }       
            //put any traps on
            if (HasTrait(GeneDriver.TraitType.FIRE_INFLICT))
            {
                enemy.gameActor.ApplyEffect(hotLeadEffect, 1f, null);
            }
            if (HasTrait(GeneDriver.TraitType.POISON_INFLICT))
            {
                enemy.gameActor.ApplyEffect(irradiatedLeadEffect, 1f, null);
            }
            if (HasTrait(GeneDriver.TraitType.FREEZE_INFLICT))
            {
                enemy.gameActor.ApplyEffect(frostBulletsEffect, 1f, null);
            }
            // Knockback is applied only to enemies that have a knockbackDoer, in the same
            // direction as the damage.
            if (enemy.knockbackDoer)
            {
                enemy.knockbackDoer.ApplyKnockback(directionTo, knockback, false);
            }
            // Uses the Unity object truth test instead of the null comparison used elsewhere.
            if(projectileGoopTrail)
            {
                DeadlyDeadlyGoopManager.GetGoopManagerForGoopType(this.projectileGoopTrail).TimedAddGoopCircle(pointOnTarget, 2f, 0.5f, false);
            }
        }
        /// <summary>
        /// Stops the mutant, runs one of three attack branches, then restores speed and resets
        /// attackTimer to FireDelay. When no branch matches (no bullets, out of melee range, no
        /// teleport or self-shunt), nothing is fired but the timer is still reset.
        /// </summary>
        private IEnumerator Attack(Vector2 pointOnTarget)
        {
            this.aiActor.MovementSpeed = 0f;
            isAttacking = true;
            // Just local shorthand function representations
            SpeculativeRigidbody target = this.aiActor.OverrideTarget;
            // The direction and closest point are taken once, before any wind-up wait, so the
            // attack aims where the target was when it started. pointOnTarget is used only for the
            // melee range check.
            Vector2 directionTo = MathsAndLogicHelper.CalculateVectorBetween(ShootPoint, target.UnitCenter);
            Vector2 closestPointOnTarget = this.aiActor.OverrideTarget.ClosestPointOnRigidBody(ShootPoint);

            // Handle attacks
            if (profile.shootsBullets)
            {
                // The animation starts first; the wait below lines the hit up with a later
                // animation frame.
                this.aiAnimator.PlayUntilFinished("attack", false, null, -1, false);
                if (additionalFramesBeforeAttack > 0)
                {
                    yield return new WaitForSeconds(additionalFramesBeforeAttack / 9f);
                }
                // AdditionalEffects yields nothing before its final break, so StartCoroutine runs
                // all of its effects at once, right after the volley.
                HandleProjectileVolley(target, directionTo, closestPointOnTarget);
                StartCoroutine(AdditionalEffects(target, directionTo, closestPointOnTarget));
                // The 0.33 second recovery keeps movement at zero and isAttacking set until it
                // ends.
                yield return new WaitForSeconds(0.33f);
            }
            else if (!profile.shootsBullets && Vector2.Distance(this.aiActor.Position, pointOnTarget) < 1.5 || HasTrait(new List<GeneDriver.TraitType>(){
                GeneDriver.TraitType.TELEPORTATION
            }))
            {
                this.aiAnimator.PlayUntilFinished("attack", false, null, -1, false);
                if (additionalFramesBeforeAttack > 0)
                {
                    yield return new WaitForSeconds(additionalFramesBeforeAttack / 9f);
                }
                HandleMeleeAttack(target, directionTo, closestPointOnTarget);
                StartCoroutine(AdditionalEffects(target, directionTo, closestPointOnTarget));
                yield return new WaitForSeconds(0.33f);
            }
            else if(HasTrait(GeneDriver.TraitType.SELF_SHUNT))
            {
                this.aiAnimator.PlayUntilFinished("attack", false, null, -1, false);
                if (additionalFramesBeforeAttack > 0)
                {
                    yield return new WaitForSeconds(additionalFramesBeforeAttack / 9f);
                }
                // turn on block physics
                isPunting = true;
                if(this.aiActor.knockbackDoer){
                    // Launches the mutant toward the target with force 20 and stuns its behaviour
                    // for 1 second, so the AI does not steer during the flight. Unpunt ends the
                    // contact window after 0.5 seconds.
                    this.aiActor.knockbackDoer.ApplyKnockback(directionTo, 20f, false);
                }
                if (this.aiActor.behaviorSpeculator) this.aiActor.behaviorSpeculator.Stun(1f);
                currentPuntAngle = directionTo.ToAngle();
                Invoke("Unpunt", 0.5f);
                yield return new WaitForSeconds(0.33f);
            }
            

            // Runs after every branch, and after no branch at all, so the mutant never stays
            // frozen or blocked from attacking.
            this.aiActor.MovementSpeed = this.aiActor.BaseMovementSpeed;
            isAttacking = false;
            attackTimer = FireDelay;

            yield break;
        }
        // Only used by melee handling. If they're within distance.
        private void HandleMeleeAttack(SpeculativeRigidbody target, Vector2 directionTo, Vector2 closestPointOnTarget)
        {
            // Damage, VFX and status effects need a living target with a healthHaver. Knockback
            // and goop only need a non-null target, so they also reach dead or health-less
            // targets.
            if (target != null)
            {
                if (target.healthHaver && target.healthHaver.IsAlive)
                {
                    UnityEngine.Object.Instantiate<GameObject>(MutantController.hitVFX, closestPointOnTarget, Quaternion.identity);
                    // The damage source is named "Mutant Melee"; DamagePerAttack already includes
                    // the owner's damage stats.
                    target.healthHaver.ApplyDamage(DamagePerAttack, directionTo, "Mutant Melee", CoreDamageTypes.None, DamageCategory.Normal, false, null, false);
                    if (HasTrait(GeneDriver.TraitType.FIRE_INFLICT))
                    {
                        target.gameActor.ApplyEffect(hotLeadEffect, 1f, null);
                    }
                    if (HasTrait(GeneDriver.TraitType.POISON_INFLICT))
                    {
                        target.gameActor.ApplyEffect(irradiatedLeadEffect, 1f, null);
                    }
                    if (HasTrait(GeneDriver.TraitType.FREEZE_INFLICT))
                    {
                        target.gameActor.ApplyEffect(frostBulletsEffect, 1f, null);
                    }
                }
                if (target.knockbackDoer)
                {
                    target.knockbackDoer.ApplyKnockback(directionTo, Knockback, false);
                }
                if (this.projectileGoopTrail != null)
                {
                    DeadlyDeadlyGoopManager.GetGoopManagerForGoopType(this.projectileGoopTrail).TimedAddGoopCircle(closestPointOnTarget, 2f, 0.5f, false);
                }
            }
        }

        // Handles what projectiles are fired
        private void HandleProjectileVolley(SpeculativeRigidbody target, Vector2 directionTo, Vector2 closestPointOnTarget)
        {
            // mutant gives the angle of the bullet
            float angle = directionTo.ToAngle();
            // lead implementation.
            if (HasTrait(GeneDriver.TraitType.LEAD))
            {
                // A lead factor of 1 moves the aim point all the way to the predicted position,
                // computed from the target's velocity and ShotSpeed.
                Vector2 lead = closestPointOnTarget;
                Vector2 idealPosition = BraveMathCollege.GetPredictedPosition(closestPointOnTarget, target.Velocity, ShootPoint, this.ShotSpeed);
                lead = new Vector2(lead.x + (idealPosition.x - lead.x) * 1f, lead.y + (idealPosition.y - lead.y) * 1f);
                // The led angle is measured from ShootPoint, the same origin the bullets are fired
                // from.
                angle = (lead - ShootPoint).ToAngle();
            }
            // Put angles in a list
            List<float> baseAngleList = new List<float>(){angle};

            if(HasTrait(GeneDriver.TraitType.SPLIT_SHOT))
            {
                // Every existing angle is rotated by 45 degrees and then copied at +90. A single
                // aim angle a becomes a+45 and a+135.
                for (int i = baseAngleList.Count - 1; i >= 0; i--) baseAngleList[i] += 45f;
                List<float> localPerendicular = new List<float>();
                foreach (float degree in baseAngleList){
                    localPerendicular.Add(degree + 90f);
                }
                baseAngleList.AddRange(localPerendicular);
            }
            if(HasTrait(GeneDriver.TraitType.RADIAL_ATTACK))
            {
                List<float> localRadially = new List<float>();
                // add localRadially elements to baseAngleList
                foreach (float degree in baseAngleList){
                    // Adds seven copies 45 degrees apart, so each angle becomes eight directions
                    // evenly spaced around the circle.
                    localRadially.AddRange(new List<float>(){
                        degree + 45f,
                        degree + 90f,
                        degree + 135f,
                        degree + 180f,
                        degree + 225f,
                        degree + 270f,
                        degree + 315f
                    });
                }
                baseAngleList.AddRange(localRadially);
            }
            if(HasTrait(GeneDriver.TraitType.TRIPLE_SHOT))
            {
                List<float> localDirect = new List<float>();
                // add localDirect elements to baseAngleList
                foreach (float degree in baseAngleList){
                    // Each angle gains neighbours at ±30 degrees, so every angle becomes a
                    // three-way fan.
                    localDirect.AddRange(new List<float>(){
                        degree + 30f,
                        degree - 30f
                    });
                }
                baseAngleList.AddRange(localDirect);
            }
            if(HasTrait(GeneDriver.TraitType.SEXTUPLE_SHOT))
            {
                // The +5 shift followed by offsets of +10, +20, −10, −20 and −30 gives a+5, a+15,
                // a+25, a−5, a−15 and a−25. That is six bullets 10 degrees apart, symmetric about
                // the aim.
                for (int i = baseAngleList.Count - 1; i >= 0; i--) baseAngleList[i] += 5f;
                List<float> localDirect = new List<float>();
                // add localDirect elements to baseAngleList
                foreach (float degree in baseAngleList){
                    localDirect.AddRange(new List<float>(){
                        degree + 10f,
                        degree + 20f,
                        degree - 10f,
                        degree - 20f,
                        degree - 30f
                    });
                }
                baseAngleList.AddRange(localDirect);
            }
            if(HasTrait(GeneDriver.TraitType.PLUS_SHOT))
            {
                // Adds the side and back directions, so each angle becomes four directions at
                // right angles.
                List<float> localPerendicular = new List<float>();
                foreach (float degree in baseAngleList){
                    localPerendicular.AddRange(new List<float>(){
                        degree + 90f,
                        degree - 90f,
                        degree + 180f
                    });
                }
                baseAngleList.AddRange(localPerendicular);
            }
            if(HasTrait(GeneDriver.TraitType.X_SHOT))
            {
                // Same as PLUS_SHOT but rotated 45 degrees first, so the four directions lie on
                // the diagonals of the original aim.
                for (int i = baseAngleList.Count - 1; i >= 0; i--) baseAngleList[i] += 45f;
                List<float> localPerendicular = new List<float>();
                foreach (float degree in baseAngleList){
                    localPerendicular.AddRange(new List<float>(){
                        degree + 90f,
                        degree - 90f,
                        degree + 180f
                    });
                }
                baseAngleList.AddRange(localPerendicular);
            }

            // FireBullet is called once per angle; duplicate angles fire duplicate bullets.
            foreach(float eachAngle in baseAngleList){
                FireBullet(target, eachAngle, closestPointOnTarget);
            }
        }
        // Instantiate and fire a bullet, then modify it if needbe
        private void FireBullet(SpeculativeRigidbody target, float angle, Vector2 closestPointOnTarget, bool special = false, Projectile overrideProj = null)
        {
            //if laser beam
            if (HasTrait(GeneDriver.TraitType.LASER_PROJECTILES) && overrideProj == null)
            {
                // The beam is fired from this game object at the given angle and owned by m_owner.
                // Damage and knockback are then overwritten with the mutant's values.
                BeamController fired = BeamAPI.FreeFireBeamFromAnywhere(InitialiseMutants.mutantLaser, m_owner, base.gameObject, Vector2.zero, angle, 1f, true, false, 0);
                fired.projectile.baseData.damage = DamagePerAttack;
                fired.projectile.baseData.force = Knockback;
                BasicBeamController bb = fired.GetComponent<BasicBeamController>();
                // tracking
                if(HasTrait(GeneDriver.TraitType.HOMING)&&bb){
                    // Homing beams bend toward enemies within 5 units at up to 360 degrees per
                    // second.
                    bb.homingRadius = 5f;
                    bb.homingAngularVelocity = 360f;
                }
                if(HasTrait(GeneDriver.TraitType.WIGGLE)){
                    fired.projectile.OverrideMotionModule = new HelixProjectileMotionModule();
                }
                if(HasTrait(GeneDriver.TraitType.BOUNCY) || HasTrait(GeneDriver.TraitType.BOUNCE_RETURN) || HasTrait(GeneDriver.TraitType.HOMING_BOUNCE)){
                    // Each bounce trait adds one reflection to the beam.
                    bb.reflections++;
                }
                // make the bullet go boom
                if(HasTrait(GeneDriver.TraitType.EXPLOSIVE_SHOT)){
                    BeamExplosiveModifier bem = fired.gameObject.AddComponent<BeamExplosiveModifier>();
                    // A chance of 1 means the beam explodes on every allowed tick. The explosion
                    // data is borrowed from a pickup's ComplexProjectileModifier.
                    bem.chancePerTick = 1f;
                    //this has to be a tick delay
                    bem.tickDelay = 0.9f;
                    bem.explosionData = PickupObjectDatabase.GetById(304).GetComponent<ComplexProjectileModifier>().ExplosionData;
                }
                // and its electric
                if(HasTrait(GeneDriver.TraitType.ELECTRIC_SHOT)){
                    // Electric is ORed into the damage types, so types already on the beam
                    // projectile are kept.
                    fired.projectile.damageTypes |= CoreDamageTypes.Electric;
                }
                //and put crap on thingy
                if(HasTrait(GeneDriver.TraitType.FIRE_INFLICT)){
                    fired.projectile.statusEffectsToApply.Add(hotLeadEffect);
                }
                if(HasTrait(GeneDriver.TraitType.POISON_INFLICT)){
                    fired.projectile.statusEffectsToApply.Add(irradiatedLeadEffect);
                }
                if(HasTrait(GeneDriver.TraitType.FREEZE_INFLICT)){
                    fired.projectile.statusEffectsToApply.Add(frostBulletsEffect);
                }
                // get goop on it
                if (this.projectileGoopTrail != null && bb)
                {
                    GoopModifier gm = fired.projectile.gameObject.AddComponent<GoopModifier>();
                    gm.CollisionSpawnRadius = 1f;
                    gm.goopDefinition = projectileGoopTrail;
                    gm.InFlightSpawnFrequency = 0.01f;
                    gm.InFlightSpawnRadius = 0.5f;
                    gm.SpawnGoopInFlight = true;
                    gm.SpawnGoopOnCollision = true;
                    // Beam special stuff
                    gm.BeamEndRadius = 1f;
                    gm.SpawnAtBeamEnd = true;
                    // add to beam
                    bb.m_beamGoopModifier = gm;
                }
                // The tint is applied a frame later by PostProcessBeamDelayed.
                StartCoroutine(PostProcessBeamDelayed(fired, target, angle, closestPointOnTarget, special, overrideProj));
            }
            //if normale
            else
            {
                // Projectiles start from GeneticCode.BaseBullet unless an override such as a spore
                // or exhaust bullet is passed.
                Projectile proj = GeneticCode.BaseBullet;
                if(overrideProj){
                    proj = overrideProj;
                }
                
                // Fired from ShootPoint with the Spread stat as the angle variance; the instance's
                // stats are then overwritten below.
                Projectile fired = ProjectileUtility.InstantiateAndFireInDirection(proj, ShootPoint, angle, this.Spread, m_owner).GetComponent<Projectile>();
                fired.Owner = m_owner;
                fired.Shooter = this.specRigidbody;
                // Tints the projectile with the mutant's tint, using 3 and 0 as the remaining
                // arguments.
                fired.AdjustPlayerProjectileTint(tint, 3, 0f);
                fired.baseData.damage = DamagePerAttack;
                if(!special) fired.baseData.speed = this.ShotSpeed;
                fired.baseData.force = Knockback;

                // track
                if(HasTrait(GeneDriver.TraitType.HOMING)){
                    HomingModifier hm = fired.gameObject.AddComponent<HomingModifier>();
                    // Homes on enemies within 5 units, turning at up to 360 degrees per second.
                    hm.HomingRadius = 5f;
                    hm.AngularVelocity = 360f;
                }
                // flak blobulon
                if (HasTrait(GeneDriver.TraitType.FLAK)){
                    // On collision or when it dies in the air, the projectile bursts into three
                    // half-scale copies of the flak bullet's collision projectile. The copies
                    // inherit this projectile's look and data.
                    SpawnProjModifier spawnModifier = fired.gameObject.AddComponent<SpawnProjModifier>();
                    spawnModifier.SpawnedProjectilesInheritAppearance = true;
                    spawnModifier.SpawnedProjectileScaleModifier = 0.5f;
                    spawnModifier.SpawnedProjectilesInheritData = true;
                    spawnModifier.spawnProjectilesOnCollision = true;
                    spawnModifier.spawnProjecitlesOnDieInAir = true;
                    spawnModifier.doOverrideObjectCollisionSpawnStyle = true;
                    // The integer overload of Random.Range excludes its upper bound, so the burst
                    // start angle is 0 to 179.
                    spawnModifier.startAngle = UnityEngine.Random.Range(0, 180);
                    spawnModifier.numberToSpawnOnCollison = 3;
                    spawnModifier.projectileToSpawnOnCollision = (Gungeon.Game.Items["flak_bullets"]).GetComponent<ComplexProjectileModifier>().CollisionSpawnProjectile;
                    spawnModifier.collisionSpawnStyle = SpawnProjModifier.CollisionSpawnStyle.FLAK_BURST;
                }
                // twerk
                if(HasTrait(GeneDriver.TraitType.WIGGLE)){
                    fired.OverrideMotionModule = new HelixProjectileMotionModule();
                }
                if(HasTrait(GeneDriver.TraitType.BOUNCY) || HasTrait(GeneDriver.TraitType.BOUNCE_RETURN) || HasTrait(GeneDriver.TraitType.HOMING_BOUNCE)){
                    BounceProjModifier bb = fired.gameObject.AddComponent<BounceProjModifier>();
                    // Every bounce trait gives one bounce. HOMING_BOUNCE takes precedence over
                    // BOUNCE_RETURN, and BOUNCY alone only bounces.
                    bb.numberOfBounces = 1;

                    if(HasTrait(GeneDriver.TraitType.HOMING_BOUNCE)){
                        bb.bouncesTrackEnemies = true;
                        bb.bounceTrackRadius = 100f;
                    }
                    else if(HasTrait(GeneDriver.TraitType.BOUNCE_RETURN)){
                        // After the bounce, OnBounceContext sends the projectile back toward the
                        // mutant.
                        bb.OnBounceContext += OnBounceContext;
                    }
                }
                // boooooooom
                if(HasTrait(GeneDriver.TraitType.EXPLOSIVE_SHOT)){
                    ExplosiveModifier em = fired.gameObject.AddComponent<ExplosiveModifier>();
                    em.doExplosion = true;
                    em.explosionData = PickupObjectDatabase.GetById(304).GetComponent<ComplexProjectileModifier>().ExplosionData;
                }
                // zap
                if(HasTrait(GeneDriver.TraitType.ELECTRIC_SHOT)){
                    fired.damageTypes |= CoreDamageTypes.Electric;
                }
                //inflict
                if(HasTrait(GeneDriver.TraitType.FIRE_INFLICT)){
                    fired.statusEffectsToApply.Add(hotLeadEffect);
                }
                // inflict
                if(HasTrait(GeneDriver.TraitType.POISON_INFLICT)){
                    fired.statusEffectsToApply.Add(irradiatedLeadEffect);
                }
                if(HasTrait(GeneDriver.TraitType.FREEZE_INFLICT)){
                    fired.statusEffectsToApply.Add(frostBulletsEffect);
                }
                // goop
                if(this.projectileGoopTrail != null){
                    GoopModifier gm = fired.gameObject.AddComponent<GoopModifier>();
                    gm.CollisionSpawnRadius = 1f;
                    gm.goopDefinition = projectileGoopTrail;
                    gm.InFlightSpawnFrequency = 0.01f;
                    gm.InFlightSpawnRadius = 0.5f;
                    gm.SpawnGoopInFlight = true;
                    gm.SpawnGoopOnCollision = true;
                }
                if(HasTrait(GeneDriver.TraitType.TELEPORTING_BULLETS)){
                    // Teleport settings are copied from the "rogue" bullet of an enemy loaded from
                    // the database. Nothing is added when that bullet or its TeleportProjModifier
                    // is missing.
                    GameObject rogueBullet = EnemyDatabase.GetOrLoadByGuid("56fb939a434140308b8f257f0f447829").bulletBank.GetBullet("rogue").BulletObject;
                    Projectile bullet = rogueBullet.GetComponent<Projectile>();
                    if (bullet != null)
                    {
                        TeleportProjModifier teleyBullet = bullet.GetComponent<TeleportProjModifier>();
                        if (teleyBullet != null)
                        {
                            PlayerProjectileTeleportModifier tele = fired.gameObject.AddComponent<PlayerProjectileTeleportModifier>();
                            tele.teleportVfx = teleyBullet.teleportVfx;
                            tele.teleportCooldown = teleyBullet.teleportCooldown;
                            tele.teleportPauseTime = teleyBullet.teleportPauseTime;
                            tele.trigger = PlayerProjectileTeleportModifier.TeleportTrigger.DistanceFromTarget;
                            // Compared with the source bullet, it triggers at twice the distance
                            // from the target, lands at 0.9 of the behind-target distance, and
                            // allows two teleports.
                            tele.distToTeleport = teleyBullet.distToTeleport * 2;
                            tele.behindTargetDistance = teleyBullet.behindTargetDistance * 0.9f;
                            tele.leadAmount = teleyBullet.leadAmount;
                            tele.minAngleToTeleport = teleyBullet.minAngleToTeleport;
                            tele.numTeleports = 2;
                            tele.type = PlayerProjectileTeleportModifier.TeleportType.BehindTarget;
                        }
                    }
                }
                // catch for delayed bullets
                if(fired.gameObject.GetComponent<MotionChange>() == null && (HasTrait(GeneDriver.TraitType.DELAYED_MOTION))){
                    fired.gameObject.AddComponent<MotionChange>();
                }
                // Chain processing is postponed by a frame in PostProcessDelayed.
                StartCoroutine(PostProcessDelayed(fired, target, angle, closestPointOnTarget, special, overrideProj));
            }
        }
        /// <summary>
        /// Waits one frame after firing. With PROJECTILE_CHAIN it halves the projectile's damage,
        /// then spawns chained shadow bullets with arguments 3 and 0.05.
        /// </summary>
        private IEnumerator PostProcessDelayed(Projectile fired, SpeculativeRigidbody target, float angle, Vector2 closestPointOnTarget, bool special = false, Projectile overrideProj = null){
            yield return null;
            if (HasTrait(GeneDriver.TraitType.PROJECTILE_CHAIN)){
                fired.baseData.damage *= 0.5f;
                ShadowBulletDoer.SpawnChainedShadowBullets(fired, 3, 0.05f);
            }
        }
        //Delayed beams because it kinda gotta
        private IEnumerator PostProcessBeamDelayed(BeamController fired, SpeculativeRigidbody target, float angle, Vector2 closestPointOnTarget, bool special = false, Projectile overrideProj = null){
            // The beam tint is applied a frame after the beam is fired.
            yield return null;
            fired.AdjustPlayerBeamTint(tint, 3, 0f);
        }
        /// <summary>
        /// Used for BOUNCE_RETURN: after a bounce, sends the projectile from its last position
        /// toward the mutant's rigidbody center.
        /// </summary>
        private void OnBounceContext(BounceProjModifier bouncer, SpeculativeRigidbody hitRigidbody){
            if(bouncer && bouncer.projectile){
                bouncer.projectile.SendInDirection(Alexandria.Misc.MathsAndLogicHelper.CalculateVectorBetween(
                    bouncer.projectile.LastPosition, this.specRigidbody.UnitCenter), false, true);
            }
        }
        /// <summary>
        /// Trait effects that run after a volley or a melee hit. With no yield before the end, all
        /// of them happen in the same frame the coroutine starts.
        /// </summary>
        private IEnumerator AdditionalEffects(SpeculativeRigidbody target, Vector2 directionTo, Vector2 closestPointOnTarget)
        {
            //Dump that acid out
            if (HasTrait(GeneDriver.TraitType.VOMIT))
            {
                DeadlyDeadlyGoopManager goopManagerForGoopType = DeadlyDeadlyGoopManager.GetGoopManagerForGoopType(GoopUtility.PoisonDef);
                // Sprays a poison goop arc 5 units long and 45 degrees wide from the mutant toward
                // the target.
                goopManagerForGoopType.TimedAddGoopArc(base.specRigidbody.UnitCenter, 5f, 45f, directionTo, 0.5f);
            }
            if (HasTrait(GeneDriver.TraitType.TELEPORTATION))
            {
                // The poof is placed at the old position, raised 0.5 units, and only then is the
                // mutant moved onto the target's closest point.
                GameObject poof = (GameObject)UnityEngine.Object.Instantiate(ResourceCache.Acquire("Global VFX/VFX_Item_Spawn_Poof"));
                tk2dBaseSprite poofSprite = poof.GetComponent<tk2dBaseSprite>();
                poofSprite.PlaceAtPositionByAnchor(base.sprite.WorldCenter.ToVector3ZUp(0f) + new Vector3(0f, 0.5f, 0f), tk2dBaseSprite.Anchor.MiddleCenter);
                poofSprite.HeightOffGround = 5f;
                poofSprite.UpdateZDepth();
                base.transform.position = closestPointOnTarget.ToVector3ZisY(0);
                SpeculativeRigidbody rigidbody = base.GetComponent<SpeculativeRigidbody>();
                if (rigidbody)
                {
                    // The rigidbody is reinitialized after the transform moves, so its position
                    // matches the new spot.
                    rigidbody.Reinitialize();
                }
            }
            if (HasTrait(GeneDriver.TraitType.BULLET_REFLECTION))
            {
                // Reflects every live projectile not owned by a player that lies within 3 units of
                // the mutant. Reflected bullets use the mutant's shot speed, damage and spread.
                foreach (Projectile bullet in StaticReferenceManager.AllProjectiles)
                {
                    if (bullet)
                    {
                        if (bullet.Owner == null || !(bullet.Owner is PlayerController))
                        {
                            if (Vector2.Distance(base.specRigidbody.UnitCenter, bullet.LastPosition) < 3f)
                            {
                                ProjectileUtility.ReflectBullet(bullet, true, Owner, ShotSpeed, false, 1f, DamagePerAttack, Spread);
                            }
                        }
                    }
                }
            }
            //punt time
            if (HasTrait(GeneDriver.TraitType.SELF_SHUNT) || HasTrait(GeneDriver.TraitType.BULLET_EXHAUST_SHUNT))
            {
                // turn on block physics
                isPunting = true;
                if(this.aiActor.knockbackDoer){
                    this.aiActor.knockbackDoer.ApplyKnockback(directionTo, 20f, false);
                }
                if (this.aiActor.behaviorSpeculator) this.aiActor.behaviorSpeculator.Stun(1f);
                currentPuntAngle = directionTo.ToAngle();
                Invoke("Unpunt", 0.5f);
            }
            if(HasTrait(GeneDriver.TraitType.SPORE_CLOUD))
            {
                // Fires ten spore bullets in random directions. Passing special keeps their speed,
                // and the override keeps them from becoming lasers.
                for(int i = 0; i < 10; i++){
                    FireBullet(target, UnityEngine.Random.Range(0f, 360f), closestPointOnTarget, true, GeneticCode.SporeBullet);
                }
            }
            if(HasTrait(GeneDriver.TraitType.BLANK)){
                // Triggers a mini blank at the shoot point on behalf of the owner.
                PlayerUtility.DoEasyBlank(m_owner, ShootPoint, EasyBlankType.MINI);
            }
            if(HasTrait(GeneDriver.TraitType.SELF_DETONATE)){
                // The default explosion data is copied, so adding players to its ignore list
                // leaves the shared settings unchanged.
                ExplosionData explosionData = VFXToolbox.CopyExplosionData(GameManager.Instance.Dungeon.sharedSettingsPrefab.DefaultExplosionData);
                for (int j = 0; j < GameManager.Instance.AllPlayers.Length; j++)
                {
                    PlayerController playerController = GameManager.Instance.AllPlayers[j];
                    if (playerController && playerController.specRigidbody)
                    {
                        explosionData.ignoreList.Add(playerController.specRigidbody);
                    }
                }
                // Every player with a rigidbody is on the ignore list, so this explosion damages
                // only non-players.
                Exploder.Explode(ShootPoint, explosionData, Vector2.zero);
            }
            yield break;
        }
        /// <summary>
        /// Called by name through Invoke 0.5 seconds after a punt starts, so renaming it would
        /// silently stop punts from ending.
        /// </summary>
        private void Unpunt(){
            isPunting = false;
            // Each punt smacks an enemy once.
            hitEnemies.Clear();
        }
        //stat math time
        private float DamagePerAttack
        {
            // Starts from the profile's base damage with DAMAGE mods applied, then multiplies by
            // the battle standard bonus, by 2 for an active lute buff, and by the owner's Damage
            // stat. For example, base 5 with a 1.2 Damage stat and no items gives 6.
            get
            {
                var d = ModifyByStats(this.profile.damagePerAttack, GeneDriver.MutantStatType.DAMAGE, this.profile);
                if(PassiveItem.IsFlagSetForCharacter(this.aiActor.CompanionOwner, typeof(BattleStandardItem))) d *= BattleStandardItem.BattleStandardCompanionDamageMultiplier;
                if(this.aiActor.CompanionOwner.CurrentGun && this.aiActor.CompanionOwner.CurrentGun.LuteCompanionBuffActive) d *= 2f;
                d *= this.aiActor.CompanionOwner.stats.GetStatValue(PlayerStats.StatType.Damage);
                return d;
            }
        }
        private float Knockback
        {
            get
            {
                // Base knockback of 12, adjusted by KNOCKBACK mods.
                return ModifyByStats(12f, GeneDriver.MutantStatType.KNOCKBACK, this.profile);
            }
        }
        private float ShotSpeed
        {
            get
            {
                // Base speed of 16, adjusted by SHOTSPEED mods. It is also used to predict lead.
                return ModifyByStats(16f, GeneDriver.MutantStatType.SHOTSPEED, this.profile);
            }
        }
        private float FireDelay
        {
            get
            {
                // Seconds between attacks, written into attackTimer at the end of each Attack; the
                // base comes from the profile.
                return ModifyByStats(this.profile.fireRate, GeneDriver.MutantStatType.FIRERATE, this.profile);
            }
        }
        private float Spread
        {
            get
            {
                // Base spread of 5, adjusted by ACCURACY mods and passed as the angle variance
                // when firing.
                return ModifyByStats(5f, GeneDriver.MutantStatType.ACCURACY, this.profile);
            }
        }
        private Vector2 ShootPoint
        {
            get
            {
                // The origin for projectiles, beams aimed by direction, blanks and
                // self-detonation.
                return this.sprite.WorldCenter + this.shootPointOffset;
            }
        }
        /// <summary>
        /// Applies every mod for the given stat in list order, so order matters. A base of 10 with
        /// +2 then ×1.5 gives 18, but ×1.5 then +2 gives 17. With no matching mods the original
        /// value is returned.
        /// </summary>
        public static float ModifyByStats(float original, GeneDriver.MutantStatType stat, GeneDriver.GeneticProfile profile){
            float result = original;
            foreach(GeneDriver.InherentStatMod statMod in profile.inherentStatMods){
                if(statMod.stat == stat){
                    if(statMod.multiplicative){
                        result *= statMod.amount;
                    }
                    else{
                        result += statMod.amount;
                    }
                }
            }
            return result;
        }
        //Soft traits
        public bool HasTrait(GeneDriver.TraitType trait){
            // Returns false when the profile or its trait list is null.
            if(this.profile != null && this.profile.traits != null && this.profile.traits.Contains(trait)) return true;
            return false;
        }
        /// <summary>
        /// True if any listed trait is present; an empty list, or a null profile or trait list,
        /// gives false.
        /// </summary>
        public bool HasTrait(List<GeneDriver.TraitType> traits){
            if(this.profile != null && this.profile.traits != null){
                foreach(GeneDriver.TraitType eachTrait in traits){
                    if (this.profile.traits.Contains(eachTrait)) return true;
                }
            }
            return false;
        }
    }
}
