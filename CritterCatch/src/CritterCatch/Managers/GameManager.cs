/*
 * Acts as the per-scene game controller: Awake adds the manager components that fit the loaded
 * scene index. Start counts app launches for the rating prompt, applies the saved particle quality
 * and, when a flag is set, opens the monthly leaderboard for the saved level and difficulty.
 * Level, difficulty and quality live in ObscuredPrefs and are read back by LoadLevel,
 * LevelSceneName and SetQuality, so those preference keys tie the methods together. Pausing sets
 * the global Time.timeScale, which Scene_MainMenu and LoadLevel restore before loading. LoadLevel
 * drives a progress bar from a loading coroutine while a save coroutine runs alongside it.
 */
using System;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using JetBrains.Annotations;
using Spellbook.Cloud.Library;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Application = UnityEngine.Application;
using Object = UnityEngine.Object;
using PlayerPrefs = UnityEngine.PlayerPrefs;

namespace CritterCatch.Managers
{
    public class GameManager : UnitySingleton<GameManager>
    {
        /// <summary>
        /// Static, so it outlives scene reloads and new GameManager instances; GameRunCheck counts
        /// a launch only once per app process.
        /// </summary>
        private static bool _hasRun;

        /// <summary>
        /// Set only by PauseToggle; calling Pause or UnPause directly leaves it unchanged, so the
        /// next toggle follows this flag rather than Time.timeScale.
        /// </summary>
        private ObscuredBool _isPaused;
        /// <summary>
        /// Values line up with build indices, because LoadManagers casts Application.loadedLevel to
        /// this enum: Main is 0, Level1 to Level5 are 1 to 5, Tutorial is 6.
        /// </summary>
        public enum Scene
        {
            Main,
            Level1,
            Level2,
            Level3,
            Level4,
            Level5,
            Tutorial
        }

        private enum Quality
        {
            Fastest,
            Fast,
            Simple,
            Good,
            Beautiful,
            Fantastic
        }

        public ObscuredInt CurrentSceneLevel { get; set; }

        public ObscuredInt SelectedLevel;
        /// <summary>
        /// SetDifficulty writes the same value to ObscuredPrefs, and the code here reads difficulty
        /// back from the prefs, not from this field.
        /// </summary>
        public ObscuredInt SelectedDifficulty;
        /// <summary>
        /// Assigned in the Inspector or, when empty, filled from objects tagged WorldParticle by
        /// Start or QualityParticles.
        /// </summary>
        public GameObject[] WorldParticles;

        public override void Awake()
        {
            base.Awake();
            LoadManagers();
        }

        [UsedImplicitly]
        private void Start()
        {
            GameRunCheck();

            // Only an empty array triggers the tag search and the saved-quality particle pass
            // here; an Inspector-assigned array skips both.
            if (WorldParticles.Length == 0)
            {
                WorldParticles = GameObject.FindGameObjectsWithTag("WorldParticle");
                QualityParticles(ObscuredPrefs.GetInt("QualitySetting"));
            }

            if (ObscuredPrefs.GetBool("displayLeaderboards"))
            {
                // String concatenation, not addition: saved level 2 and difficulty 1 give the
                // board name "21".
                string boardName = ObscuredPrefs.GetInt("SelectedLevel").ToString() + ObscuredPrefs.GetInt("SelectedDifficulty");
                var panel = UnitySingleton<PanelManager>.Instance.PanelsDictionary["Leaderboard"].transform;
                int? difficulty = SpellbookCloudDisplay.Instance.DifficultyConverter(ObscuredPrefs.GetInt("SelectedDifficulty"));
                panel.FindChild("Map").GetComponent<Dropdown>().value = ObscuredPrefs.GetInt("SelectedLevel");
                // DifficultyConverter can return null, in which case the Difficulty dropdown keeps
                // its current value.
                if (difficulty != null) panel.FindChild("Difficulty").GetComponent<Dropdown>().value = (int)difficulty;
                UnitySingleton<PanelManager>.Instance.PanelsDictionary["Leaderboard"].transform.FindChild("Filter").FindChild("FilterText").GetComponent<TextMeshProUGUI>().text = "Month";

                SpellbookCloudDisplay.Instance.DisplayClientScoreAndLeaderboard(boardName, 0, 20, CloudTimeFilter.Month);
                // Clearing the flag means the leaderboard opens only on the first Start after the
                // flag was set.
                ObscuredPrefs.SetBool("displayLeaderboards", false);
            }
        }

        private static void GameRunCheck()
        {
            if (_hasRun) return;
            var timesRun = PlayerPrefs.GetInt("HowManyTimesRun");
            var hasRated = PlayerPrefs.GetInt("HasRated");
            PlayerPrefs.SetInt("HowManyTimesRun", timesRun + 1);
            // The count is read before the increment, so the prompt shows when the stored count is
            // 5, 10, 15 and so on (the 6th, 11th, 16th launch) and only while HasRated is 0 or
            // less; timesRun >= 5 stops the first launch, where 0 % 5 is also 0, from prompting.
            if (hasRated <= 0 && timesRun%5 == 0 && timesRun >= 5)
            {
                UnitySingleton<UIManager>.Instance.TogglePanel("RateApp", true);
            }
            _hasRun = true;
        }

        public void NewGame()
        {
        }

        public void Continue()
        {
        }

        public void Restart()
        {
        }

        public void DeleteAllGameObjects()
        {
            // Destroys every active GameObject, this manager's own included; Destroy takes effect
            // at the end of the frame, so Scene_Level1 and Scene_Level2 still reach their
            // LoadLevel call.
            foreach (var go in Object.FindObjectsOfType<GameObject>())
            {
                Destroy(go);
            }
        }

        public void SetDifficulty(int diff)
        {
            UnitySingleton<UIManager>.Instance.SetPanel("DifficultySelect");
            SelectedDifficulty = diff;
            // Persisted so a later Start can rebuild the leaderboard board name and dropdown from
            // it.
            ObscuredPrefs.SetInt("SelectedDifficulty", diff);
            UnitySingleton<UIManager>.Instance.PopulateDifficultyStars();
            UnitySingleton<UIManager>.Instance.PopulateDifficultyText();
        }

        public void Pause()
        {
            // Time.timeScale is global and survives scene loads, which is why the scene-loading
            // methods call UnPause first.
            Time.timeScale = 0;
        }

        public void UnPause()
        {
            Time.timeScale = 1;
        }

        public void PauseToggle()
        {
            // Example: the first call sees false, so it pauses and sets true; the next call
            // unpauses.
            if (_isPaused)
            {
                UnPause();
                _isPaused = false;
            }
            else
            {
                Pause();
                _isPaused = true;
            }
        }

        public void Scene_MainMenu()
        {
            UnPause();
            StartCoroutine(LoadMainMenu());
        }

        private IEnumerator LoadMainMenu()
        {
            AsyncOperation async = Application.LoadLevelAsync("Main");

            while (!async.isDone)
            {
                var loadProgress = (int) (async.progress * 100f) + 11;

                yield return null;
            }
            // Once Main has finished loading, the level scene named by the saved SelectedLevel is
            // unloaded.
            Application.UnloadLevel(LevelSceneName());
        }

        public void Scene_Level1()
        {
            DeleteAllGameObjects();
            Application.LoadLevel(1);
        }

        public void Scene_Level2()
        {
            DeleteAllGameObjects();
            Application.LoadLevel(2);
        }

        public void LoadLevel()
        {
            UnPause();
            var selectedLevel = ObscuredPrefs.GetInt("SelectedLevel");
            // The panel is shown before the GameObject.Find calls, since Find returns only active
            // objects.
            UnitySingleton<UIManager>.Instance.TogglePanel("LoadingPanel", true);
            var percent = GameObject.Find("LoadingPercent").GetComponent<TextMeshProUGUI>();
            var progressBar = GameObject.Find("ProgressBar").transform.FindChild("Bar").gameObject;
            var loadProgress = 0;
            StartCoroutine(DisplayLoadingScreen(percent, progressBar, loadProgress));

            var quality = ObscuredPrefs.GetInt("QualitySetting");
            SetQuality(quality);
            // The save coroutine runs alongside the loading coroutine; neither waits for the
            // other.
            StartCoroutine(UnitySingleton<SaveManager>.Instance.Save(CritterCatchConstants.SaveIndex.MainSave, true));
        }

        private IEnumerator DisplayLoadingScreen(TextMeshProUGUI percent, GameObject progressBar, int loadProgress)
        {
            // The bar starts at width loadProgress, which LoadLevel passes as 0, keeping its
            // current y and z scale.
            progressBar.transform.localScale = new Vector3(loadProgress, progressBar.transform.localScale.y,
                progressBar.transform.localScale.z);
            percent.text = loadProgress + "%";

            AsyncOperation async = Application.LoadLevelAsync(LevelSceneName());

            while (!async.isDone)
            {
                // The +11 offset plus the clamp lets the display reach 100%: progress 0.5 shows
                // 61%, and at 0.9 the raw 101 is clamped to 100.
                loadProgress = (int) (async.progress * 100f) + 11;
                if (loadProgress > 100) loadProgress = 100;
                percent.text = loadProgress + "%";
                progressBar.transform.localScale = new Vector3(loadProgress / 100f, 1, 1);

                yield return null;
            }
        }

        public void SetQuality(int quality)
        {
            // Saved settings 1 to 6 map to Unity quality levels 0 to 5, and any other value uses
            // level 0. The original value still goes to QualityParticles, so 0 gives level 0 with
            // particles on, while 1 gives level 0 with particles off.
            switch (quality)
            {
                case 1:
                    QualitySettings.SetQualityLevel(0);
                    QualityParticles(quality);
                    break;
                case 2:
                    QualitySettings.SetQualityLevel(1);
                    QualityParticles(quality);
                    break;
                case 3:
                    QualitySettings.SetQualityLevel(2);
                    QualityParticles(quality);
                    break;
                case 4:
                    QualitySettings.SetQualityLevel(3);
                    QualityParticles(quality);
                    break;
                case 5:
                    QualitySettings.SetQualityLevel(4);
                    QualityParticles(quality);
                    break;
                case 6:
                    QualitySettings.SetQualityLevel(5);
                    QualityParticles(quality);
                    break;
                default:
                    QualitySettings.SetQualityLevel(0);
                    QualityParticles(quality);
                    break;
            }
        }

        public void QualityParticles(int quality)
        {
            // Refills from tagged objects when empty, so a call in a freshly loaded level still
            // finds that level's particles.
            if (WorldParticles.Length <= 0) WorldParticles = GameObject.FindGameObjectsWithTag("WorldParticle");

            foreach (var particle in WorldParticles)
            {
                // Only setting 1 hides world particles; every other value, out-of-range ones
                // included, shows them.
                if (quality == 1)
                {
                    particle.SetActive(false);
                }
                else
                {
                    particle.SetActive(true);
                }
            }
        }

        public string LevelSceneName()
        {
            // Saved SelectedLevel 0 to 4 map to scene names; any other value falls back to
            // Level_001.
            switch (ObscuredPrefs.GetInt("SelectedLevel"))
            {
                case 0:
                    return "Tutorial";
                case 1:
                    return "Level_001";
                case 2:
                    return "Level_002";
                case 3:
                    return "Level_003";
                case 4:
                    return "Level_004";
                default:
                    return "Level_001";
            }
        }

        private void LoadManagers()
        {
            // Indices 0 to 5 get managers; Tutorial (6) and any other index match no case, so no
            // components are added there.
            switch ((Scene) Application.loadedLevel)
            {
                case Scene.Main:
                    MainMenuManagers();
                    break;
                case Scene.Level1:
                case Scene.Level2:
                case Scene.Level3:
                case Scene.Level4:
                case Scene.Level5:
                    Level1Managers();
                    break;
            }
        }

        private void MainMenuManagers()
        {
            gameObject.AddComponent<UIManager>();
            gameObject.AddComponent<ButtonManager>();
            gameObject.AddComponent<PanelManager>();
            gameObject.AddComponent<ConsumableManager>();
            UnitySingleton<PurchaseManager>.Instance.UpdateCoinText();
        }

        public void Level1Managers()
        {
            gameObject.AddComponent<UIManager>();
            gameObject.AddComponent<ButtonManager>();
            gameObject.AddComponent<PanelManager>();
            gameObject.AddComponent<GameTimeManager>();
            gameObject.AddComponent<ConsumableManager>();
            gameObject.AddComponent<EndGameManager>();
            gameObject.AddComponent<Difficulty>();
            // Set right after AddComponent: GameTimeManager reads WorldStartTime in its Start,
            // which Unity runs later, before its first Update, so each level round gets 120
            // seconds.
            GetComponent<GameTimeManager>().WorldStartTime = 120;
        }
    }
}
