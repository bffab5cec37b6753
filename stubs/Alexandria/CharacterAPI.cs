// Stand-in for Alexandria's character API (namespace Alexandria.CharacterAPI): the loader reads a
// character's data file from the plugin's folder and returns the character data.
using System;
using System.Collections.Generic;
using System.IO;
using Alexandria.Misc;
using BepInEx;
using Gungeon;
using UnityEngine;

namespace Alexandria.CharacterAPI
{
    public class CustomCharacterData
    {
        public string name;
        public string nameShort;
        public PlayableCharacters identity;
        public List<PickupObject> loadout = new List<PickupObject>();
        public CharacterSelectIdleDoer idleDoer = new CharacterSelectIdleDoer();
    }

    public static class Loader
    {
        /// <summary>
        /// The characters built so far.
        /// </summary>
        public static readonly List<CustomCharacterData> Characters = new List<CustomCharacterData>();

        /// <summary>
        /// Reads dataPath/character.txt beside the plugin: "name:", "short name:" and one "loadout:" line
        /// per starting item's console name. The character's identity is the enum value extended for
        /// (guid, short name); with preventGlobalPool its loadout leaves the loot tables.
        /// </summary>
        public static CustomCharacterData BuildCharacter(string dataPath, string guid, Vector3 selectPosition, bool alternateSkin, Vector3 alternateSelectPosition, bool removeFoyerExtras, bool visualSynergies, bool neverSkinnable, bool preventGlobalPool)
        {
            CustomCharacterData character = new CustomCharacterData();
            foreach (string line in File.ReadAllLines(Path.Combine(Paths.PluginPath, dataPath, "character.txt")))
            {
                int colon = line.IndexOf(':');
                if (colon < 0)
                {
                    continue;
                }
                string key = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1).Trim();
                if (key == "name")
                {
                    character.name = value;
                }
                else if (key == "short name")
                {
                    character.nameShort = value;
                }
                else if (key == "loadout")
                {
                    PickupObject item = Game.Items[value];
                    if (!item)
                    {
                        throw new InvalidDataException("The loadout names " + value + ", which is not registered.");
                    }
                    character.loadout.Add(item);
                }
            }
            character.identity = ETGModCompatibility.ExtendEnum<PlayableCharacters>(guid, character.nameShort);
            if (preventGlobalPool)
            {
                character.loadout.ForEach(LootUtility.RemovePickupFromLootTables);
            }
            Characters.Add(character);
            return character;
        }
    }
}
