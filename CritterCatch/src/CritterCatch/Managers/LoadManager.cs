/*
 * Loads the player's save once at startup: it reads the local Save.critter, then asks the
 * Spellbook cloud manager for the cloud save at the given index, and uses the cloud bytes instead
 * when they are present and deserialize. The chosen SaveData is copied into GameDataManager
 * statics, and the Unibiller coin balance is set to the saved amount. The static IsDoneLoading
 * flag brackets the whole run along with the loading panel, and the object persists across scene
 * loads.
 */
using JetBrains.Annotations;
using NUtility.Shared;
using Spellbook.Cloud.Library;
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace CritterCatch.Managers
{
    /// <summary> This class handles Loading and gets called from the main menu/start </summary>
    public class LoadManager : UnitySingleton<LoadManager>
    {
        /// <summary>
        /// The same serializer reads local and cloud bytes, so both must use the NBinarySerializer
        /// format.
        /// </summary>
        private readonly INSerializeProvider serializer = new NBinarySerializer();

        /// <summary>
        /// Static, so it survives a new instance being created when scene 0 is loaded again. It is
        /// set only after a save has been applied, so a run that finds no save leads to another
        /// load the next time scene 0 starts.
        /// </summary>
        private static bool hasLoaded;
        /// <summary>
        /// DoneLoading is set from outside, by the Google Play read callback for an empty slot.
        /// IsDoneLoading is static and is set only by Load.
        /// </summary>
        public bool DoneLoading;
        public static bool IsDoneLoading;

        public override void Awake()
        {
            base.Awake();

            DontDestroyOnLoad(this);
        }

        //Loads and sets up values
        [UsedImplicitly]
        void Start()
        {
            // Loading starts automatically only in the first scene (index 0) and only if no
            // earlier load applied a save.
            if (Application.loadedLevel == 0 && !hasLoaded)
            {
                StartCoroutine(Load(CritterCatchConstants.SaveIndex.MainSave));
            }
        }

        /// <summary>
        /// This method decides where we are going to load from - cloud data is used if there is any, otherwise local data.
        /// </summary>
        public IEnumerator Load(CritterCatchConstants.SaveIndex index)
        {
            IsDoneLoading = false;
            StartCoroutine(LoadingDisplay.Instance.ShowLoadingPanel());
            SaveData save = TryLoadLocal();

            // The save id always comes from the local file, even when the cloud save is applied
            // below. For example, a local id of 5 stays 5 after cloud data replaces the rest.
            GameDataManager.LastKnownSaveId = save != null ? save.LastKnownSaveId : 0;
            byte[] saveBinary = null;

            //check to see if they have cloud save - if they do, use it
            yield return StartCoroutine(UnitySingleton<SpellbookCloudManager>.Instance.SpellbookCloudSaveFetch((int)index, status => { }, binaryData => saveBinary = binaryData));

            try
            {
                // If cloud bytes fail to deserialize, the exception is logged and the local save,
                // if any, is used instead.
                if (saveBinary != null && saveBinary.Length > 0)
                {
                    try
                    {
                        //Get data from cloud save
                        save = (SaveData)serializer.Deserialize(saveBinary);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }

                //use data after getting data
                if (save != null)
                {
                    GameDataManager.CharactersUnlocked = save.CharactersUnlocked;
                    GameDataManager.FacebookUserId = save.FacebookId;
                    GameDataManager.GoogleId = save.GoogleUserId;

                    GameDataManager.SbCloudUsername = save.SbCloudUsername;
                    GameDataManager.LevelStats = save.LevelStats;

                    GameDataManager.InventoryData = save.InventoryData;
                    GameDataManager.FacebookInviteData = save.FacebookInviteData;
                    GameDataManager.CompletedTutorial = save.CompletedTutorial;

                    // Debiting the whole current balance and then crediting the saved amount sets
                    // the balance to exactly save.CoinData. For example, a balance of 120 and a
                    // saved 80 become 0 and then 80.
                    decimal coins = Unibiller.GetCurrencyBalance("Coins");
                    Unibiller.DebitBalance("Coins", coins);
                    Unibiller.CreditBalance("Coins", save.CoinData);
                    UnitySingleton<PurchaseManager>.Instance.UpdateCoinText();


                    // A stored cloud username leads to a disconnect. Without one, the username
                    // prompt appears once per device, because the PlayerPrefs flag is set before
                    // the prompt starts.
                    if (!string.IsNullOrEmpty(save.SbCloudUsername))
                    {
                        UnitySingleton<SpellbookCloudManager>.Instance.Disconnect();
                    }
                    else
                    {
                        //ask for username
                        if (PlayerPrefs.GetInt("AskedToEnterUsername") == 0)
                        {
                            PlayerPrefs.SetInt("AskedToEnterUsername", 1);
                            StartCoroutine(UnitySingleton<SpellbookCloudManager>.Instance.AskForUsername());
                        }
                    }

                    hasLoaded = true;
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            finally
            {
                // Runs on every path, including when no save was found or applying it threw, so
                // the panel always closes and IsDoneLoading always becomes true.
                LoadingDisplay.Instance.StopLoadingPanel();
                IsDoneLoading = true;
            }
        }

        /// <summary>
        /// This attempts to load from a local file
        /// </summary>
        /// <returns>Deserialized file from local machine. Returns null if no file or not readable</returns>
        private SaveData TryLoadLocal()
        {
            try
            {
                // This is the same file the Google Play manager uploads to the cloud.
                string path = System.IO.Path.Combine(Application.persistentDataPath, "Save.critter");
                if (File.Exists(path))
                {
                    byte[] localSave = File.ReadAllBytes(path);
                    // An empty file counts as no save. Any exception from reading, deserializing
                    // or casting is logged, and the method returns null.
                    if (localSave.Length > 0)
                    {
                        SaveData save = (SaveData) serializer.Deserialize(localSave);
                        return save;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            return null;
        }
    }
}
