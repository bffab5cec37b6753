/*
 * Registers this mod's synergies with Alexandria's CustomSynergies, each under a display name with
 * two lists of item IDs. IDs prefixed "sgm:" use the prefix SpentDriver passes to SetupItem; the
 * rest are unprefixed item names.
 */
using Alexandria.ItemAPI;
using System.Collections.Generic;
using UnityEngine;
namespace ScienceGunMad
{
    public static class Synergies
    {
        public static void Init()
        {
            // The only entry with both items in the first list and null for the second.
            CustomSynergies.Add("Alpha Subunit", new List<string>
			{
				"sgm:gun_protein",
                "alpha_bullets",
            }, null, optional: true);
            // Every other entry puts one sgm item in the first list and several other items in the
            // second.
            CustomSynergies.Add("GTPowered!", new List<string>
            {
                "sgm:gun_protein"
            }, new List<string>
            {
                "shotgun_coffee",
                "shotga_cola",
                "magic_sweet"
            }, optional: true);
            // Dimer Up and GTPowered! both build on the same sgm:gun_protein item as Alpha
            // Subunit, so that one item takes part in three synergies.
            CustomSynergies.Add("Dimer Up", new List<string>
            {
                "sgm:gun_protein",
            }, new List<string>
            {
                "tetrominator",
                "helix_bullets",
                "scattershot",
                "triple_gun",
                "triple_crossbow",
            }, optional: true);
            CustomSynergies.Add("Chemiclave", new List<string>
            {
                "sgm:autoclaver"
            }, new List<string>
            {
                "poison_vial",
                "monster_blood",
                "plunger",
                "plague_pistol",
                "poxcannon",
            }, optional: true);
            CustomSynergies.Add("The Miracle of Birth", new List<string>
			{
				"sgm:wombullets"
			}, new List<string>
			{
				"weird_egg",
				"the_scrambler",
				"turtle_problem"
			}, optional: true);
            CustomSynergies.Add("Lab Accident", new List<string>
			{
				"sgm:eppendorfle"
			}, new List<string>
			{
				"eyepatch",
				"crutch",
				"mutation",
				"bionic_leg",
				"lichy_trigger_finger"
			}, optional: true);
            // The largest second list, with eight items.
            CustomSynergies.Add("Regungitation", new List<string>
            {
                "sgm:centrifuger"
            }, new List<string>
            {
                "orange",
                "weird_egg",
                "magic_sweet",
                "broccoli",
                "ration",
                "meatbun",
                "double_vision",
                "gungeon_pepper"
            }, optional: true);
        }
    }
}
