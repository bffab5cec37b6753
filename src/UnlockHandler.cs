/*
 * Records one-time unlock flags when enemies die while the custom Geneticist character is the
 * primary player. Init must run first: it subscribes AnyHealthHaverKilled to the global death
 * event and registers the extended PlayableCharacters value stored in geneID. Each qualifying
 * death starts the SaveDeaths coroutine, which compares the run's character with geneID and sets
 * save flags from the enemy's boss status, the current tileset, the game mode and the enemy GUID.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using UnityEngine;
using Gungeon;
using Dungeonator;
using System.Collections;
using Alexandria.ItemAPI;
using Random = UnityEngine.Random;
using Alexandria.Misc;
using SaveAPI;

namespace ScienceGunMad
{
    //Handler that allows you to track and unlock certain flags
    public class UnlockHandler
    {
        /// <summary>
        /// Set by Init; until Init runs it holds the enum's default value, so the character
        /// comparison in SaveDeaths relies on Init having been called.
        /// </summary>
        public static PlayableCharacters geneID;
        public static void Init()
        {
            
            // Calling Init more than once would subscribe the handler again, but each flag write
            // below is guarded by a GetFlag check.
            CustomActions.OnAnyHealthHaverDie += AnyHealthHaverKilled;
            geneID = ETGModCompatibility.ExtendEnum<PlayableCharacters>(Module.GUID, "Geneticist");
        }
        public static void AnyHealthHaverKilled(HealthHaver target)
        {
            if (target && target.aiActor && GameManager.Instance.PrimaryPlayer)
            {
                // Values are read from the actor at the moment of death and passed to the
                // coroutine; charmed here means the actor can target enemies but not players.
                ETGMod.StartGlobalCoroutine.Invoke(SaveDeaths(target.aiActor.EnemyGuid, target.aiActor.IsBlackPhantom, target.aiActor.CanTargetEnemies && !target.aiActor.CanTargetPlayers, GameManager.Instance.PrimaryPlayer.characterIdentity));
            }
        }
        public static IEnumerator SaveDeaths(string guid, bool jammed, bool charmed, PlayableCharacters primaryplayerid)
        {
            AIActor prefabForGUID = EnemyDatabase.GetOrLoadByGuid(guid);
            GlobalDungeonData.ValidTilesets currentTileset = GameManager.Instance.Dungeon.tileIndices.tilesetId;
            //FLAGS
            //gene
            if (primaryplayerid == geneID)
            {

                
                // Only main bosses count, and sub-bosses are skipped. The flag is picked by floor
                // rather than by enemy: a main boss killed on FORGEGEON in boss rush sets
                // GENEKILLED_BOSSRUSH, and in any other mode sets GENEKILLED_DRAGUN.
                if (prefabForGUID != null && prefabForGUID.healthHaver && prefabForGUID.healthHaver.IsBoss && !prefabForGUID.healthHaver.IsSubboss)
                { 
                   
                    
                    if (currentTileset == GlobalDungeonData.ValidTilesets.FORGEGEON)
                    {
                        if (GameManager.Instance.CurrentGameMode == GameManager.GameMode.BOSSRUSH)
                        {
                            if (!SaveAPIManager.GetFlag(CustomDungeonFlags.GENEKILLED_BOSSRUSH))
                            {
                                SaveAPIManager.SetFlag(CustomDungeonFlags.GENEKILLED_BOSSRUSH, true);
                            }
                        }
                        else
                        {
                            if (!SaveAPIManager.GetFlag(CustomDungeonFlags.GENEKILLED_DRAGUN))
                            {
                                SaveAPIManager.SetFlag(CustomDungeonFlags.GENEKILLED_DRAGUN, true);
                            }
                        }
                    }
                    else if(currentTileset == GlobalDungeonData.ValidTilesets.CATHEDRALGEON)
                    {
                        if (!SaveAPIManager.GetFlag(CustomDungeonFlags.GENEKILLED_ABBEY))
                        {
                            SaveAPIManager.SetFlag(CustomDungeonFlags.GENEKILLED_ABBEY, true);
                        }
                    }
                }
                // These GUID checks run apart from the boss branch above, so one kill can set both
                // a tileset flag and a GUID flag.
                if (guid == "4d164ba3f62648809a4a82c90fc22cae")//rat
                {
                    if (!SaveAPIManager.GetFlag(CustomDungeonFlags.GENEKILLED_RAT))
                    {
                        SaveAPIManager.SetFlag(CustomDungeonFlags.GENEKILLED_RAT, true);
                    }
                }
                else if (guid == "05b8afe0b6cc4fffa9dc6036fa24c8ec")
                {
                    if (!SaveAPIManager.GetFlag(CustomDungeonFlags.GENEKILLED_ADVDRAGUN))
                    {
                        SaveAPIManager.SetFlag(CustomDungeonFlags.GENEKILLED_ADVDRAGUN, true);
                    }
                }
                else if (guid == "7c5d5f09911e49b78ae644d2b50ff3bf")//lich
                {
                    if (!SaveAPIManager.GetFlag(CustomDungeonFlags.GENEKILLED_LICH))
                    {
                        SaveAPIManager.SetFlag(CustomDungeonFlags.GENEKILLED_LICH, true);
                    }
                }
            }
            // The coroutine never waits, so all of its work finishes in its first step.
            yield break;
        }
    }
}
