/*
 * Sets up a BepInEx plugin for the mod once ETGMod reports that the GameManager has started. Start
 * only schedules GMStart, and GMStart does all the work in a fixed order: save setup, four shared
 * VFX prefabs, item and modifier registration, the Geneticist character, the unlock handler, and a
 * console command that reports unlock progress. The four static VFX fields stay null until GMStart
 * has assigned them.
 */
using Alexandria.CharacterAPI;
using BepInEx;
using SaveAPI;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ScienceGunMad
{
    /// <summary>
    /// Both dependencies are marked HardDependency, so BepInEx will not load this plugin unless
    /// Alexandria and ETGMod are both present.
    /// </summary>
    [BepInDependency("alexandria.etgmod.alexandria", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(ETGModMainBehaviour.GUID, BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin(GUID, NAME, VERSION)]
    public class Module : BaseUnityPlugin
    {
        public const string GUID = "modmakers.etg.sciencegunmad";
        public const string NAME = "Science Gun Mad";
        public const string VERSION = "1.0.0";
        public const string TEXT_COLOR = "#2aa0f5";
        /// <summary>
        /// Defers setup to GMStart, which receives the GameManager instance but does not use it.
        /// </summary>
        public void Start() {
            ETGModMainBehaviour.WaitForGameManagerStart(GMStart);
        }

        public void GMStart(GameManager g) {
            // SaveAPI is set up under the "sgm" prefix before any item, character or unlock setup
            // later in this method, and before the console command reads its custom flags.
            SaveAPI.SaveAPIManager.Setup("sgm");

            // Builds a single-frame effect at 0 fps, anchored middle-left at an offset of (10, 4).
            hippocraticOathSticky = VFXToolbox.CreateVFX("Hippocratic Oath Sticky", new List<string>() {
                "ScienceGunMad/Resources/VFX/hippocraticoath_sticky"
            }, 0, new IntVector2(10, 4), tk2dBaseSprite.Anchor.MiddleLeft, false, 0);

            // Adds a BuffVFXAnimator to the sticky prefab with the Random style and no extra
            // pierce depth.
            BuffVFXAnimator hippocraticOathAnim = hippocraticOathSticky.AddComponent<BuffVFXAnimator>();
            hippocraticOathAnim.animationStyle = BuffVFXAnimator.BuffAnimationStyle.Random;
            hippocraticOathAnim.AdditionalPierceDepth = 0;

            // Five frames at 12 fps with WrapMode.Once, so this effect plays through once instead
            // of looping.
            lilGoopy = VFXToolbox.CreateVFX("Lil Goopy", new List<string>() {
                "ScienceGunMad/Resources/VFX/lilgoopy_001",
                "ScienceGunMad/Resources/VFX/lilgoopy_002",
                "ScienceGunMad/Resources/VFX/lilgoopy_003",
                "ScienceGunMad/Resources/VFX/lilgoopy_004",
                "ScienceGunMad/Resources/VFX/lilgoopy_005"
            }, 12, new IntVector2(22, 20), tk2dBaseSprite.Anchor.MiddleCenter, true, 0.2f, -1f, null, tk2dSpriteAnimationClip.WrapMode.Once, false);

            // Six frames at 12 fps that loop, passed through the named loops argument.
            spinningArrow = VFXToolbox.CreateVFX("spinning arrow", new List<string>() {
                "ScienceGunMad/Resources/VFX/spinningarrow_001",
                "ScienceGunMad/Resources/VFX/spinningarrow_002",
                "ScienceGunMad/Resources/VFX/spinningarrow_003",
                "ScienceGunMad/Resources/VFX/spinningarrow_004",
                "ScienceGunMad/Resources/VFX/spinningarrow_005",
                "ScienceGunMad/Resources/VFX/spinningarrow_006"
            }, 12, new IntVector2(12, 18), tk2dBaseSprite.Anchor.MiddleCenter, true, 0.2f, loops: true);

            // Four frames at 12 fps, also looping, with an offset of (20, 8).
            centrifuged = VFXToolbox.CreateVFX("centrifuged", new List<string>() {
                "ScienceGunMad/Resources/VFX/centrifuged_vfx_001",
                "ScienceGunMad/Resources/VFX/centrifuged_vfx_002",
                "ScienceGunMad/Resources/VFX/centrifuged_vfx_003",
                "ScienceGunMad/Resources/VFX/centrifuged_vfx_004"
            }, 12, new IntVector2(20,8), tk2dBaseSprite.Anchor.MiddleCenter, true, 0.2f, loops: true);

            // Registers the mod's items one after another, with Synergies and ExtantGunModifiers
            // initialised only after all the item calls in this list.
            InitialiseMutants.Init();
            GeneDriver.Init();
            GeneticCode.Init();
            HippocraticOath.Add();
            MedMate.Init();
            SpentDriver.Init();
            GunProtein.Add();
            Eppendorfle.Add();
            Wombullets.Init();
            Autoclaver.Add();
            LRInjector.Add();
            Centrifuger.Add();
            Synergies.Init();
            ExtantGunModifiers.Init();

            // Builds the character from the "ScienceGunMad/Geneticist" folder under this plugin's
            // GUID, with preventGlobalPool set to true.
            CustomCharacterData character = Loader.BuildCharacter("ScienceGunMad/Geneticist", GUID, new Vector3(15.18f, 26.93f), false,
                new Vector3(13.1f, 19.1f), true, visualSynergies: false, neverSkinnable: false, preventGlobalPool: true);

            CharacterSelectIdleDoer idleDoer = character.idleDoer;
            // Replaces the select-screen idle phases with three entries whose out animations run
            // in the order crouch, pose, thumbs_up.
            idleDoer.phases = new CharacterSelectIdlePhase[] { new CharacterSelectIdlePhase { outAnimation = "crouch" }, new CharacterSelectIdlePhase() { outAnimation = "pose" }, new CharacterSelectIdlePhase() { outAnimation = "thumbs_up" } };


            // The unlock handler is initialised only after the character has been built.
            UnlockHandler.Init();


            // Adds a "geneticistinfo" console group that ignores its arguments. It checks six save
            // flags one at a time and prints each item as unlocked or as locked with its
            // condition, so any mix of states is listed.
            ETGModConsole.Commands.AddGroup("geneticistinfo", delegate (string[] args) {
                ETGModConsole.Log("Thank you for playing!");

                ETGModConsole.Log("<color=#00d6e6>- Item Unlocks -</color>");

                if (SaveAPIManager.GetFlag(CustomDungeonFlags.GENEKILLED_DRAGUN)) {
                    ETGModConsole.Log("Autoclaver <color=#04eb00>[Unlocked]</color>!");
                }
                else {
                    ETGModConsole.Log("Autoclaver  <color=#ff0000ff>[Locked]</color> Kill The High Dragun as The Geneticist.");
                }
                if (SaveAPIManager.GetFlag(CustomDungeonFlags.GENEKILLED_ABBEY)) {
                    ETGModConsole.Log("G(un) Protein <color=#04eb00>[Unlocked]</color>!");
                }
                else {
                    ETGModConsole.Log("G(un) Protein  <color=#ff0000ff>[Locked]</color> Kill The Old King as The Geneticist.");
                }
                if (SaveAPIManager.GetFlag(CustomDungeonFlags.GENEKILLED_BOSSRUSH)) {
                    ETGModConsole.Log("Eppendorfle <color=#04eb00>[Unlocked]</color>!");
                }
                else {
                    ETGModConsole.Log("Eppendorfle  <color=#ff0000ff>[Locked]</color> Beat Bossrush as The Geneticist.");
                }
                if (SaveAPIManager.GetFlag(CustomDungeonFlags.GENEKILLED_RAT)) {
                    ETGModConsole.Log("LR Injector <color=#04eb00>[Unlocked]</color>!");
                }
                else {
                    ETGModConsole.Log("LR Injector  <color=#ff0000ff>[Locked]</color> Kill The Resourceful Rat as The Geneticist.");
                }
                if (SaveAPIManager.GetFlag(CustomDungeonFlags.GENEKILLED_LICH)) {
                    ETGModConsole.Log("Wombullets <color=#04eb00>[Unlocked]</color>!");
                }
                else {
                    ETGModConsole.Log("Wombullets  <color=#ff0000ff>[Locked]</color> Kill The Lich as The Geneticist.");
                }
                if (SaveAPIManager.GetFlag(CustomDungeonFlags.GENEKILLED_ADVDRAGUN)) {
                    ETGModConsole.Log("Centrifuger <color=#04eb00>[Unlocked]</color>!");
                }
                else {
                    ETGModConsole.Log("Centrifuger  <color=#ff0000ff>[Locked]</color> Kill The Advanced Dragun as The Geneticist.");
                }

            });

            // Logged as the final step, so it appears only if every setup call above returned
            // without throwing.
            ETGModConsole.Log("'Science Gun Mad' initialised, what have we done?!");
        }


        /// <summary>
        /// The shared VFX prefabs built in GMStart. They are public static and are null before
        /// GMStart runs.
        /// </summary>
        public static GameObject hippocraticOathSticky;
        public static GameObject lilGoopy;
        public static GameObject spinningArrow;
        public static GameObject centrifuged;
    }
}
