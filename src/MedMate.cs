using System;
using UnityEngine;

namespace ScienceGunMad
{
    /// <summary>
    /// Passive item that gives damaged enemies the same floating health bar the item with ID 821
    /// uses, while held.
    /// </summary>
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

            // Excluded quality keeps the item out of the normal loot pools; it must be granted
            // directly.
            item.quality = PickupObject.ItemQuality.EXCLUDED;
            ID = item.PickupObjectId;
        }
        /// <summary>
        /// Runs for every enemy damage event, so the bar is spawned at most once per enemy via the
        /// HasRatchetHealthBar flag.
        /// </summary>
        private void AnyDamageDealt(float damageAmount, bool fatal, HealthHaver target)
        {
            // The bar prefab is borrowed from the RatchetScouterItem on pickup 821 rather than
            // built here.
            GameObject VFXHealthBar = PickupObjectDatabase.GetById(821).gameObject.GetComponent<RatchetScouterItem>().VFXHealthBar;
            int num = Mathf.RoundToInt(damageAmount);
            Vector3 vector = target.transform.position;
            float num2 = 1f;
            SpeculativeRigidbody component = target.GetComponent<SpeculativeRigidbody>();
            if (component)
            {
                vector = component.UnitCenter.ToVector3ZisY(0f);
                num2 = vector.y - component.UnitBottomCenter.y;
                // Enemies that already show a bar, already got one from this hook, or are bosses
                // are skipped so no second bar stacks on them.
                if (component.healthHaver && !component.healthHaver.HasHealthBar && !component.healthHaver.HasRatchetHealthBar && !component.healthHaver.IsBoss)
                {
                    // The flag is set before spawning so a second hit in the same frame cannot
                    // spawn a duplicate.
                    component.healthHaver.HasRatchetHealthBar = true;
                    GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(VFXHealthBar);
                    SimpleHealthBarController component2 = gameObject.GetComponent<SimpleHealthBarController>();
                    component2.Initialize(component, component.healthHaver);
                }
            }
            else
            {
                // Without a rigidbody no bar is made; only the position and height are worked out.
                AIActor component3 = target.GetComponent<AIActor>();
                if (component3)
                {
                    vector = component3.CenterPosition.ToVector3ZisY(0f);
                    if (component3.sprite)
                    {
                        num2 = vector.y - component3.sprite.WorldBottomCenter.y;
                    }
                }
            }
        }

        public override void Pickup(PlayerController player)
        {
            base.Pickup(player);
            // Subscribed on pickup and removed in DisableEffect so the handler never outlives
            // ownership.
            player.OnAnyEnemyReceivedDamage += AnyDamageDealt;
        }

        public override void DisableEffect(PlayerController player)
        {
            // The player may already be destroyed when the effect is disabled, so the unsubscribe
            // is guarded.
            if (player)
            {
                player.OnAnyEnemyReceivedDamage -= AnyDamageDealt;
            }
            base.DisableEffect(player);
        }

    }
}
