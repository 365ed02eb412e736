/*
 * Wipes saved progress. Delete empties the shared GameDataManager collections and removes the save
 * file, while ClearPlayerPrefs erases both plain and obscured preferences; the two are separate
 * calls.
 */
using System.IO;
using CodeStage.AntiCheat.ObscuredTypes;
using Spellbook.Cloud.Library;
using UnityEngine;

namespace CritterCatch.Managers
{
	public class DeleteManager : UnitySingleton<DeleteManager>
	{
		public void Delete()
		{
			// Collections are cleared in place rather than replaced, so any code holding these
			// same instances sees them empty.
			var gameDataLevelStatsList = GameDataManager.LevelStats;

            var gameDataFacebookInviteList = GameDataManager.FacebookInviteData;
            var gameDataInventoryList = GameDataManager.InventoryData;
            

            if (gameDataLevelStatsList != null)
            {
                gameDataLevelStatsList.Clear();
            }

            if (gameDataFacebookInviteList != null)
            {
                gameDataFacebookInviteList.Clear();
            }

            if (gameDataInventoryList != null)
            {
                gameDataInventoryList.Clear();
            }

			// File.Delete does not throw when the file is already absent.
			File.Delete(Path.Combine(Application.persistentDataPath, SaveManager.SaveFile));
        }

        public void ClearPlayerPrefs()
        {
            PlayerPrefs.DeleteAll();
            ObscuredPrefs.DeleteAll();
        }

    }
}
