// Stand-in for SaveAPI, the save library that mods compile into themselves (src/ScienceGunMad.csproj
// builds this file; the flags enum is the plugin's own). Custom flags are kept in a save file named
// after the prefix, so an unlock outlives the run, and a pickup can be locked behind a flag.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SaveAPI
{
    public static class SaveAPIManager
    {
        private static readonly HashSet<CustomDungeonFlags> s_flags = new HashSet<CustomDungeonFlags>();
        private static string s_savePath;

        /// <summary>
        /// Loads the flags from "prefix.save" in the game's save folder.
        /// </summary>
        public static void Setup(string prefix)
        {
            s_savePath = Path.Combine(SaveManager.SavePath, prefix + ".save");
            s_flags.Clear();
            if (File.Exists(s_savePath))
            {
                foreach (string line in File.ReadAllLines(s_savePath))
                {
                    if (Enum.TryParse(line, out CustomDungeonFlags flag))
                    {
                        s_flags.Add(flag);
                    }
                }
            }
        }

        public static bool GetFlag(CustomDungeonFlags flag)
        {
            return s_flags.Contains(flag);
        }

        public static void SetFlag(CustomDungeonFlags flag, bool value)
        {
            if (value)
            {
                s_flags.Add(flag);
            }
            else
            {
                s_flags.Remove(flag);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(s_savePath));
            File.WriteAllLines(s_savePath, s_flags.Select(set => set.ToString()));
        }
    }

    public static class SaveTools
    {
        /// <summary>
        /// The pickup counts as unlocked only while the flag has the required value.
        /// </summary>
        public static void SetupUnlockOnCustomFlag(PickupObject self, CustomDungeonFlags flag, bool requiredFlagValue = true)
        {
            self.GetComponent<EncounterTrackable>().prerequisites.Add(new CustomDungeonPrerequisite { customFlagToCheck = flag, requireCustomFlag = requiredFlagValue });
        }
    }

    public class CustomDungeonPrerequisite : DungeonPrerequisite
    {
        public CustomDungeonFlags customFlagToCheck;
        public bool requireCustomFlag;

        public override bool CheckConditionsFulfilled()
        {
            return SaveAPIManager.GetFlag(customFlagToCheck) == requireCustomFlag;
        }
    }
}
