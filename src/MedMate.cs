/*
 * Defines a passive item that attaches a health bar object to enemies as they take damage while
 * the item is held. Init builds the item object with its sprite and descriptions, sets its quality
 * to EXCLUDED, and stores its pickup ID. Pickup subscribes AnyDamageDealt to the player's
 * enemy-damage event, and DisableEffect removes that subscription.
 */
using System;
using UnityEngine;

namespace ScienceGunMad
{
    public class MedMate : PassiveItem
    {
        public static int ID;
        public static void Init()
        {
            string itemName = "MedMate";
            string sprite = "ScienceGunMad/Resources/medmate";

            GameObject gameObject = new GameObject(itemName);
            var item = gameObject.AddComponent<MedMate>();
            Alexandria.ItemAPI.ItemBuilder.AddSpriteToObject(itemName, sprite, gameObject);

            string shortDesc = "()~()";
            string longDesc = "A patent-pending military grade scanner to remotely monitor and diagnose medical malpractice.";
            Alexandria.ItemAPI.ItemBuilder.SetupItem(item, shortDesc, longDesc, "sgm");

            item.quality = PickupObject.ItemQuality.EXCLUDED;
            ID = item.PickupObjectId;
        }
        private void AnyDamageDealt(float damageAmount, bool fatal, HealthHaver target)
        {
            // The health bar prefab is read from the pickup registered under 821 on every hit;
            // that pickup must carry a RatchetScouterItem.
            GameObject VFXHealthBar = PickupObjectDatabase.GetById(821).gameObject.GetComponent<RatchetScouterItem>().VFXHealthBar;
            Vector3 position = target.transform.position;
            float height = 1f;
            SpeculativeRigidbody rigidbody = target.GetComponent<SpeculativeRigidbody>();
            if (rigidbody)
            {
                position = rigidbody.UnitCenter.ToVector3ZisY(0f);
                height = position.y - rigidbody.UnitBottomCenter.y;
                // Only non-boss enemies with neither kind of health bar get one.
                // HasRatchetHealthBar is set before the bar is created, so later hits on the same
                // enemy skip this block, and this handler gives each enemy at most one bar.
                if (rigidbody.healthHaver && !rigidbody.healthHaver.HasHealthBar && !rigidbody.healthHaver.HasRatchetHealthBar && !rigidbody.healthHaver.IsBoss)
                {
                    rigidbody.healthHaver.HasRatchetHealthBar = true;
                    GameObject healthBarObject = UnityEngine.Object.Instantiate<GameObject>(VFXHealthBar);
                    SimpleHealthBarController healthBar = healthBarObject.GetComponent<SimpleHealthBarController>();
                    healthBar.Initialize(rigidbody, rigidbody.healthHaver);
                }
            }
            else
            {
                AIActor actor = target.GetComponent<AIActor>();
                if (actor)
                {
                    position = actor.CenterPosition.ToVector3ZisY(0f);
                    if (actor.sprite)
                    {
                        height = position.y - actor.sprite.WorldBottomCenter.y;
                    }
                }
            }
        }

        public override void Pickup(PlayerController player)
        {
            base.Pickup(player);
            // Every damaged enemy reported for this player now runs AnyDamageDealt until
            // DisableEffect unsubscribes it.
            player.OnAnyEnemyReceivedDamage += AnyDamageDealt;
        }

        public override void DisableEffect(PlayerController player)
        {
            // The null check only guards the unsubscribe; the base DisableEffect is called in
            // either case.
            if (player)
            {
                player.OnAnyEnemyReceivedDamage -= AnyDamageDealt;
            }
            base.DisableEffect(player);
        }

    }
}
