/*
 * Gathers a SaveData snapshot from GameDataManager and the other managers and serializes it to
 * binary. It writes the bytes to Save.critter under the persistent data path and can also upload
 * the same bytes to cloud storage. Save is a coroutine that does nothing until LoadManager reports
 * loading is done, so pre-load state is never written. SaveEndGame keeps the best star count for
 * the selected level and difficulty before saving, and quitting the app also triggers a save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using CodeStage.AntiCheat.ObscuredTypes;
using JetBrains.Annotations;
using NUtility.Shared;
using UnityEngine;

namespace CritterCatch.Managers
{
    /// <summary>
    /// Holds everything one save contains. CoinData is the billing balance as an int at save time.
    /// </summary>
    [Serializable]
    public sealed class SaveData
    {
        public Dictionary<string, int> CharactersUnlocked;
        public int CoinData;
        public string SbCloudUsername;
        public List<string> FacebookInviteData;
        public string FacebookId;
        public string GoogleUserId;
        public string GoogleUserEmail;
        public Dictionary<string, int> InventoryData;
        public int LastKnownSaveId;
        public List<LevelStatsObj> LevelStats;
        public bool CompletedTutorial;
    }

    public class SaveManager : UnitySingleton<SaveManager>
    {
        public const string SaveFile = "Save.critter";
        /// <summary>
        /// Serialize hands back a buffer plus the count of bytes it actually used.
        /// </summary>
        private readonly INSerializeProvider _serializer = new NBinarySerializer();


        [UsedImplicitly]
        private void OnApplicationQuit() => StartCoroutine(Save());

        public IEnumerator Save(CritterCatchConstants.SaveIndex index = CritterCatchConstants.SaveIndex.MainSave,
            bool saveToCloud = true)
        {
            // Skipping the save before loading finishes keeps defaults from replacing a real save.
            if (LoadManager.IsDoneLoading == false)
            {
                yield break;
            }

            var saveObj = new SaveData()
            {
                CharactersUnlocked = GameDataManager.CharactersUnlocked,
                FacebookId = FacebookManager.Instance.FacebookId,
                GoogleUserId = GooglePlayManager.Instance.GoogleId,
                GoogleUserEmail = GooglePlayManager.Instance.GoogleEmail,
                CoinData = PurchaseManager.Instance.GetCurrencyBalance("Coins"),
                SbCloudUsername = GameDataManager.SbCloudUsername,
                LevelStats = GameDataManager.LevelStats,
                InventoryData = GameDataManager.InventoryData,
                FacebookInviteData = GameDataManager.FacebookInviteData,
                LastKnownSaveId = GameDataManager.LastKnownSaveId,
                CompletedTutorial = GameDataManager.CompletedTutorial,
            };

            byte[] buffer;
            int dataLength;
            _serializer.Serialize(saveObj, out buffer, out dataLength);

            var data = new byte[dataLength];
            // Copying exactly dataLength bytes trims any unused tail of the buffer, so the file
            // and the cloud upload hold only serialized data.
            Buffer.BlockCopy(buffer, 0, data, 0, dataLength);

            var path = Path.Combine(Application.persistentDataPath, SaveFile);
            // WriteAllBytes replaces any existing save file.
            File.WriteAllBytes(path, data);

            if (saveToCloud)
            {
                // The index enum is cast to an int slot number. The yield makes Save finish only
                // after the cloud coroutine ends.
                yield return StartCoroutine(SpellbookCloudManager.Instance.SpellbookCloudSave((int) index, data));
            }
        }

        public void SaveEndGame()
        {
            // Level and difficulty ids are read from ObscuredPrefs under SelectedLevel and
            // SelectedDifficulty.
            int levelID = ObscuredPrefs.GetInt("SelectedLevel");
            int difficultyID = ObscuredPrefs.GetInt("SelectedDifficulty");
            var starsEarned = (int) EndGameManager.Instance.StarsEarned;

            LevelStatsObj levelStats = GameDataManager.Instance.GetOrCreateLevelStats(difficultyID, levelID);

            // Only an improvement is kept: stored 2 with 3 earned becomes 3, while 1 earned leaves
            // 2.
            if (levelStats.Stars < starsEarned)
            {
                levelStats.Stars = starsEarned;
            }

            StartCoroutine(Save());
        }
    }
}
