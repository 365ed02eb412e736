/*
 * Connects the loaded scene's UI buttons, sliders and toggle to handler methods, choosing which
 * groups to connect by scene in Awake. Buttons are found by tag or by object name, and each click
 * invokes a handler looked up by name on this class through reflection. Handlers mostly forward to
 * other singletons (GameManager, UIManager, ConsumableManager, AudioManager, PurchaseManager,
 * PlayerBase) and store choices in ObscuredPrefs. Changing the quality slider applies that quality
 * at once, opens a confirmation panel and starts a 10-second countdown. Confirming saves the new
 * value, while cancelling or letting the countdown run out restores the saved one; WaitCounter and
 * QualitySeconds carry the state between these methods.
 */
using System.Collections;
using System.Reflection;
using CodeStage.AntiCheat.ObscuredTypes;
using CritterCatch.Managers;
using CritterCatch.Player;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CritterCatch.Managers
{
    public class ButtonManager : UnitySingleton<ButtonManager>
    {
        #region [Singleton]

        /// <summary>
        /// Chooses which wiring methods run from the loaded scene's index: the main scene gets
        /// level select, inventory, settings and main menu, and the five levels and the tutorial
        /// get player UI, in-game settings, inventory and settings. Any other scene only logs a
        /// warning. GameObject.Find and FindGameObjectWithTag return only active objects, so every
        /// control must be active in the hierarchy when Awake runs.
        /// </summary>
        public override void Awake()
        {
            // The base singleton setup runs before any wiring.
            base.Awake();

            // The build index is cast straight to the Scene enum, so the enum values must match
            // the scene order in the build.
            switch ((GameManager.Scene)Application.loadedLevel)
            {
                case GameManager.Scene.Main:
                    SelectLevel();
                    Inventory();
                    PlayerOptions();
                    MainMenu();
                    break;

                case GameManager.Scene.Level1:
                case GameManager.Scene.Level2:
                case GameManager.Scene.Level3:
                case GameManager.Scene.Level4:
                case GameManager.Scene.Level5:
                case GameManager.Scene.Tutorial:
                    PlayerUI();
                    InGameSlider();
                    Inventory();
                    PlayerOptions();
                    break;

                default:
                    Debug.LogWarning("Scene doesn't exist! Buttons will NOT work!");
                    break;
            }
        }

        #endregion

        #region[Delegates]

        // update the settings panel
        [UsedImplicitly]
        private void Start()
        {
            // Unsubscribing first keeps exactly one subscription on the event even if Start runs
            // again.
            SoundEvents.ButtonAudio -= CCAudioListener;
            SoundEvents.ButtonAudio += CCAudioListener;

            // The options panel is shown briefly so GameObject.Find can reach QualitySetting,
            // which it cannot find while inactive, and is hidden again at the end of Start.
            UnitySingleton<UIManager>.Instance.SetPanel("OptionsPanel");
            UnitySingleton<UIManager>.Instance.CurrentPanel.SetActive(true);

            // QualitySet is detached while UpdateSettingsPanel runs, so any slider value it sets
            // does not open the confirmation panel or start the countdown.
            GameObject.Find("QualitySetting").GetComponent<Slider>().onValueChanged.RemoveListener(QualitySet);
            UnitySingleton<UIManager>.Instance.UpdateSettingsPanel();
            GameObject.Find("QualitySetting").GetComponent<Slider>().onValueChanged.AddListener(QualitySet);

            UnitySingleton<UIManager>.Instance.CurrentPanel.SetActive(false);
        }

        /// <summary>
        /// Receives a sound name from SoundEvents.ButtonAudio and plays it through AudioManager.
        /// </summary>
        private static void CCAudioListener(string msg)
        {
            UnitySingleton<AudioManager>.Instance.PlayAudio(msg);
        }

        #endregion

        #region[Main Menu]

        /// <summary>
        /// Button_CloseGame is found by tag; every other main-menu button is found by object name.
        /// </summary>
        public void MainMenu()
        {
            HookupButton("Button_CloseGame", "CloseGame");
            HookupButton("MoreGames", "MoreGames", true);
            HookupButton("UnlockLevels", "UnlockLevels", true);
            HookupButton("UnlockDifficulties", "UnlockDifficulty", true);
            HookupButton("ClearTransactions", "ClearTransactions", true);
            HookupButton("BackToInventory", "BackToInventory", true);
            HookupButton("RateGame", "RateGame", true);
        }

        public void CloseGame()
        {
            Application.Quit();
        }

        public void MoreGames()
        {
            Application.OpenURL("http://www.games.example/");
        }

        /// <summary>
        /// Only raises a flag on UIManager; whatever it unlocks is acted on there.
        /// </summary>
        public void UnlockLevels()
        {
            UnitySingleton<UIManager>.Instance.levelUnlock = true;
        }

        public void UnlockDifficulty()
        {
            UnitySingleton<UIManager>.Instance.difficultyUnlock = true;
        }

        public void ClearTransactions()
        {
            Unibiller.clearTransactions();
        }

        public void RateGame()
        {
            Application.OpenURL("http://play.google.com/store/apps/details?id=com.examplegames.CritterCatch");
            // HasRated goes to plain PlayerPrefs, not ObscuredPrefs like the other settings here,
            // so it must be read back with PlayerPrefs.
            PlayerPrefs.SetInt("HasRated", 1);
            UnitySingleton<UIManager>.Instance.TogglePanel("RateApp", false);
        }

        #endregion

        #region[Settings]

        /// <summary>
        /// Lookups match object names exactly as spelled in the hierarchy, including
        /// EfectsVolumeSlider. Volume values go to AudioManager unchanged.
        /// </summary>
        public void PlayerOptions()
        {
            GameObject.Find("MusicVolumeSlider").GetComponent<Slider>().onValueChanged.AddListener(MusicVol);
            GameObject.Find("EfectsVolumeSlider").GetComponent<Slider>().onValueChanged.AddListener(EffectsVol);
            GameObject.Find("QualitySetting").GetComponent<Slider>().onValueChanged.AddListener(QualitySet);

            HookupButton("Button_QualityConfirm", "QualityConfirm", true);
            // The cancel button reuses ResetQualitySlider, the same path the countdown takes when
            // it runs out.
            HookupButton("Button_QualityCancel", "ResetQualitySlider", true);

            GameObject.Find("JoystickToggle").GetComponent<Toggle>().onValueChanged.AddListener(JoystickToggle);
        }

        /// <summary>
        /// Does the same refresh as Start but leaves the options panel open.
        /// </summary>
        public void OpenSettingsPanel()
        {
            UnitySingleton<UIManager>.Instance.SetPanel("OptionsPanel");
            UnitySingleton<UIManager>.Instance.CurrentPanel.SetActive(true);

            GameObject.Find("QualitySetting").GetComponent<Slider>().onValueChanged.RemoveListener(QualitySet);
            UnitySingleton<UIManager>.Instance.UpdateSettingsPanel();
            GameObject.Find("QualitySetting").GetComponent<Slider>().onValueChanged.AddListener(QualitySet);
        }

        public void MusicVol(float value)
        {
            UnitySingleton<AudioManager>.Instance.SetMusicVolume(value);
        }

        public void EffectsVol(float value)
        {
            UnitySingleton<AudioManager>.Instance.SetEffectsVolume(value);
        }

        /// <summary>
        /// Label on the confirmation panel showing the countdown; QualitySet fetches it again each
        /// time because the panel must be active for Find to see it.
        /// </summary>
        public TextMeshProUGUI QualitySeconds;
        /// <summary>
        /// Seconds elapsed in the current countdown, shared by QualityTimer, ResetQualitySlider and
        /// QualityConfirm, each of which resets it to 0.
        /// </summary>
        public float WaitCounter;

        /// <summary>
        /// The value parameter is ignored; the quality is read back from the slider and applied at
        /// once as a preview, but is not saved until QualityConfirm.
        /// </summary>
        public void QualitySet(float value)
        {
            UnitySingleton<UIManager>.Instance.SetPanel("ConfirmQuality");
            UnitySingleton<UIManager>.Instance.CurrentPanel.SetActive(true);
            // The ConfirmQuality panel is activated on the lines above so this Find can locate its
            // label.
            QualitySeconds = GameObject.Find("qualitySeconds").GetComponent<TextMeshProUGUI>();

            // The float slider value is truncated, e.g. 2.0 gives quality 2.
            int quality = (int)GameObject.Find("QualitySetting").GetComponent<Slider>().value;
            UnitySingleton<GameManager>.Instance.SetQuality(quality);

            WaitCounter = 0.0f;
            // Stopping by name before starting makes repeated slider moves restart one countdown
            // instead of running several. The string form of StopCoroutine only stops coroutines
            // started with the string form, which is why both calls use the name.
            StopCoroutine("QualityTimer");
            StartCoroutine("QualityTimer");
        }

        [UsedImplicitly]
        private IEnumerator QualityTimer()
        {
            // The countdown length in seconds; unscaledDeltaTime keeps it running while
            // Time.timeScale is 0, such as when the game is paused.
            float _time = (10.0f);

            while (WaitCounter <= _time)
            {
                WaitCounter += Time.unscaledDeltaTime;
                // The cast truncates toward zero: after 3.4 s, 10 − 3.4 = 6.6 shows "6 Seconds",
                // and once WaitCounter passes 10 on the last frame the small negative remainder
                // shows 0.
                QualitySeconds.text = "canceling in \n" + (int)(_time - WaitCounter) + " Seconds";
                yield return null;
            }
            // Reached only when the countdown runs out without a confirm or cancel, so the
            // unconfirmed quality is reverted.
            ResetQualitySlider();
        }

        /// <summary>
        /// Hides whichever panel UIManager currently holds, which is ConfirmQuality as long as
        /// nothing has called SetPanel since QualitySet.
        /// </summary>
        public void ResetQualitySlider()
        {
            UnitySingleton<UIManager>.Instance.CurrentPanel.SetActive(false);
            StopCoroutine("QualityTimer");
            WaitCounter = 0.0f;

            // Re-applies the last confirmed quality stored under QualitySetting.
            int quality = ObscuredPrefs.GetInt("QualitySetting");
            UnitySingleton<GameManager>.Instance.SetQuality(quality);

            // Setting Slider.value raises onValueChanged when the value changes, so QualitySet is
            // detached around the assignment; otherwise the revert would reopen the confirmation
            // panel and restart the countdown.
            GameObject.Find("QualitySetting").GetComponent<Slider>().onValueChanged.RemoveListener(QualitySet);
            GameObject.Find("QualitySetting").GetComponent<Slider>().value = ObscuredPrefs.GetInt("QualitySetting");
            GameObject.Find("QualitySetting").GetComponent<Slider>().onValueChanged.AddListener(QualitySet);
        }

        /// <summary>
        /// The quality is already applied by QualitySet, so confirming only stops the countdown,
        /// stores the slider value and hides the panel.
        /// </summary>
        public void QualityConfirm()
        {
            StopCoroutine("QualityTimer");
            WaitCounter = 0.0f;

            int quality = (int)GameObject.Find("QualitySetting").GetComponent<Slider>().value;
            ObscuredPrefs.SetInt("QualitySetting", quality);
            UnitySingleton<UIManager>.Instance.CurrentPanel.SetActive(false);
        }

        /// <summary>
        /// Plays the button sound and stores the choice; the joystick's visibility itself is set
        /// elsewhere.
        /// </summary>
        public void JoystickToggle(bool value)
        {
            SoundEvents.OnButtonAudio("Button1");
            ObscuredPrefs.SetBool("JoystickVisible", value);
        }

        /// <summary>
        /// By default buttonName is a tag; with useGameObjectName it is an object name. A missing
        /// object only logs a warning and leaves the button without a handler.
        /// </summary>
        public void HookupButton(string buttonName, string method, bool useGameObjectName = false)
        {

            GameObject buttonObject = useGameObjectName ? GameObject.Find(buttonName) : GameObject.FindGameObjectWithTag(buttonName);

            if (buttonObject == null)
            {
                Debug.LogWarning("Button is null: Make sure button has correct tag and/or exists in the hierarchy: " + buttonName);
                return;
            }

            Button button = buttonObject.GetComponent<Button>();
            AddButtonListener(button, method);
        }

        /// <summary>
        /// The method is looked up once at hookup and invoked on each click with no arguments, so
        /// methodName must exactly match a public, parameterless, non-overloaded method of
        /// ButtonManager. Each call adds another listener, so wiring the same button twice runs its
        /// handler twice per click.
        /// </summary>
        public void AddButtonListener(Button button, string methodName)
        {
            MethodInfo mi = typeof(ButtonManager).GetMethod(methodName);
            button.onClick.AddListener(() => { mi.Invoke(this, null); });
        }

        #endregion

        #region[Save/Load]

        public void SaveLoad()
        {
            HookupButton("LoadTest", "LoadTest", true);
            HookupButton("SaveTest", "SaveTest", true);
            HookupButton("UITest", "UITest", true);
            HookupButton("DeleteTest", "DeleteTest", true);
            HookupButton("InternetConnection", "InternetConnection", true);
        }

        #endregion

        #region[Level]

        /// <summary>
        /// The pickup, drop and equipped-slot buttons are found by tag; the two replay buttons by
        /// object name. Equipped slots 0 to 2 map to the UseConsumable handlers of the same number.
        /// </summary>
        public void PlayerUI()
        {
            HookupButton("Button_Pickup", "Pickup");
            HookupButton("Button_Drop", "Drop");
            HookupButton("EquippedConsumable0", "UseConsumable0");
            HookupButton("EquippedConsumable1", "UseConsumable1");
            HookupButton("EquippedConsumable2", "UseConsumable2");
            HookupButton("ReplayButton", "ReplayButton", true);
            HookupButton("Replay", "ReplayLevel", true);
        }

        public void Pickup()
        {
            UnitySingleton<PlayerBase>.Instance.PickupObject();
        }

        public void Drop()
        {
            UnitySingleton<PlayerBase>.Instance.DropObject();
        }

        public void UseConsumable0()
        {
            UnitySingleton<ConsumableManager>.Instance.UseConsumable(0);
        }

        public void UseConsumable1()
        {
            UnitySingleton<ConsumableManager>.Instance.UseConsumable(1);
        }

        public void UseConsumable2()
        {
            UnitySingleton<ConsumableManager>.Instance.UseConsumable(2);
        }

        /// <summary>
        /// Clears all three equipped slots, indexes 0 to 2, to Consumables.None and then refreshes
        /// the inventory display.
        /// </summary>
        public void ReplayButton()
        {
            SoundEvents.OnButtonAudio("Button1");

            for (int i = 0; i < 3; i++)
            {
                UnitySingleton<ConsumableManager>.Instance.equippedArray[i] = ((int)Consumables.None);
            }

            UnitySingleton<UIManager>.Instance.PopulateInventory();
        }

        /// <summary>
        /// Clears the pause first, then reloads through the argument-free LoadLevel.
        /// </summary>
        public void ReplayLevel()
        {
            SoundEvents.OnButtonAudio("Button1");
            UnitySingleton<GameManager>.Instance.UnPause();
            UnitySingleton<GameManager>.Instance.LoadLevel();
        }

        #endregion

        #region[Select Level Panel]

        /// <summary>
        /// The seven difficulty buttons, numbered 0 to 6, map to difficulty values 1, 5, 10, 15,
        /// 20, 30 and 40. Two character buttons, one found by name and one by tag, both open
        /// GoToSelectCharacter.
        /// </summary>
        public void SelectLevel()
        {
            HookupButton("GoToLevelSelect", "GoToLevelSelect", true);
            HookupButton("Button_Level1", "LevelButton1", true);
            HookupButton("Button_Level2", "LevelButton2", true);
            HookupButton("Button_Level3", "LevelButton3", true);
            HookupButton("Button_Level4", "LevelButton4", true);

            HookupButton("Play", "Play", true);

            HookupButton("Button_DifficultySelect0", "SetDifficulty1", true);
            HookupButton("Button_DifficultySelect1", "SetDifficulty5", true);
            HookupButton("Button_DifficultySelect2", "SetDifficulty10", true);
            HookupButton("Button_DifficultySelect3", "SetDifficulty15", true);
            HookupButton("Button_DifficultySelect4", "SetDifficulty20", true);
            HookupButton("Button_DifficultySelect5", "SetDifficulty30", true);
            HookupButton("Button_DifficultySelect6", "SetDifficulty40", true);

            HookupButton("GoToInventory", "GoToInventory", true);
            HookupButton("GoToCharacterSelect", "GoToSelectCharacter", true);
            HookupButton("GoToSelectCharacter", "GoToSelectCharacter");
        }

        /// <summary>
        /// Until the tutorial is completed, this stores defaults (joystick visible, the Panda
        /// character, SelectedLevel 0) and loads a level instead of showing the select panel.
        /// Execution still continues to PopulateLevels after LoadLevel returns.
        /// </summary>
        public void GoToLevelSelect()
        {
            //first load will launch into the tutorial automatically
            if (!GameDataManager.CompletedTutorial)
            {
                ObscuredPrefs.SetBool("JoystickVisible", true);
                ObscuredPrefs.SetString("Character", "Panda");
                ObscuredPrefs.SetString("Character", "Panda");
                ObscuredPrefs.SetInt("SelectedLevel", 0);
                UnitySingleton<GameManager>.Instance.LoadLevel();
            }

            //refresh levels available
            UnitySingleton<UIManager>.Instance.PopulateLevels();
        }

        /// <summary>
        /// Stores the chosen level and opens the difficulty panel; a difficulty button and then
        /// Play complete the choice.
        /// </summary>
        public void LevelButton1()
        {
            SoundEvents.OnButtonAudio("Button1");
            ObscuredPrefs.SetInt("SelectedLevel", 1);
            UnitySingleton<UIManager>.Instance.LoadDifficultyPanel();
        }

        public void LevelButton2()
        {
            SoundEvents.OnButtonAudio("Button1");
            ObscuredPrefs.SetInt("SelectedLevel", 2);
            UnitySingleton<UIManager>.Instance.LoadDifficultyPanel();
        }

        public void LevelButton3()
        {
            SoundEvents.OnButtonAudio("Button1");
            ObscuredPrefs.SetInt("SelectedLevel", 3);
            UnitySingleton<UIManager>.Instance.LoadDifficultyPanel();
        }

        public void LevelButton4()
        {
            SoundEvents.OnButtonAudio("Button1");
            ObscuredPrefs.SetInt("SelectedLevel", 4);
            UnitySingleton<UIManager>.Instance.LoadDifficultyPanel();
        }

        public void LevelButton5()
        {
            SoundEvents.OnButtonAudio("Button1");
            ObscuredPrefs.SetInt("SelectedLevel", 5);
            UnitySingleton<UIManager>.Instance.LoadDifficultyPanel();
        }

        public void LevelButton6()
        {
            SoundEvents.OnButtonAudio("Button1");
            ObscuredPrefs.SetInt("SelectedLevel", 6);
            UnitySingleton<UIManager>.Instance.LoadDifficultyPanel();
        }

        /// <summary>
        /// Loads through GameManager with no argument, after level and difficulty have been chosen.
        /// </summary>
        public void Play()
        {
            UnitySingleton<GameManager>.Instance.LoadLevel();
        }

        /// <summary>
        /// Each difficulty plays its own steel-drum note, rising from C at difficulty 1 to B at
        /// difficulty 40.
        /// </summary>
        public void SetDifficulty1()
        {
            SoundEvents.OnButtonAudio("SteelDrumC");
            UnitySingleton<GameManager>.Instance.SetDifficulty(1);
        }

        public void SetDifficulty5()
        {
            SoundEvents.OnButtonAudio("SteelDrumD");
            UnitySingleton<GameManager>.Instance.SetDifficulty(5);
        }

        public void SetDifficulty10()
        {
            SoundEvents.OnButtonAudio("SteelDrumE");
            UnitySingleton<GameManager>.Instance.SetDifficulty(10);
        }

        public void SetDifficulty15()
        {
            SoundEvents.OnButtonAudio("SteelDrumF");
            UnitySingleton<GameManager>.Instance.SetDifficulty(15);
        }

        public void SetDifficulty20()
        {
            SoundEvents.OnButtonAudio("SteelDrumG");
            UnitySingleton<GameManager>.Instance.SetDifficulty(20);
        }

        public void SetDifficulty30()
        {
            SoundEvents.OnButtonAudio("SteelDrumA");
            UnitySingleton<GameManager>.Instance.SetDifficulty(30);
        }

        public void SetDifficulty40()
        {
            SoundEvents.OnButtonAudio("SteelDrumB");
            UnitySingleton<GameManager>.Instance.SetDifficulty(40);
        }

        public void GoToInventory()
        {
            UnitySingleton<UIManager>.Instance.PopulateInventory();
        }

        /// <summary>
        /// Refreshes the character select view, then fills the stats panel for the character stored
        /// under Character.
        /// </summary>
        public void GoToSelectCharacter()
        {
            UnitySingleton<UIManager>.Instance.UpdateCharacterSelect();
            UnitySingleton<Character>.Instance.UpdateCharacterStatsPanel(ObscuredPrefs.GetString("Character"));
        }

        #endregion

        #region[Inventory]

        /// <summary>
        /// All inventory controls are found by object name: nine tiered consumables, three
        /// specials, three unequip slots and two purchase confirms.
        /// </summary>
        public void Inventory()
        {
            HookupButton("Stun3", "Stun3", true);
            HookupButton("Stun2", "Stun2", true);
            HookupButton("Stun1", "Stun1", true);

            HookupButton("Gravity3", "Gravity3", true);
            HookupButton("Gravity2", "Gravity2", true);
            HookupButton("Gravity1", "Gravity1", true);

            HookupButton("Speed3", "Speed3", true);
            HookupButton("Speed2", "Speed2", true);
            HookupButton("Speed1", "Speed1", true);

            HookupButton("Special_Time", "SpecialTime", true);
            HookupButton("Special_Heal", "SpecialHeal", true);
            HookupButton("Special_Teleport", "SpecialTeleport", true);

            HookupButton("UnequipConsumable0", "UnEquipConsumable0", true);
            HookupButton("UnequipConsumable1", "UnEquipConsumable1", true);
            HookupButton("UnequipConsumable2", "UnEquipConsumable2", true);

            HookupButton("CompleteItemPurchase", "CompleteItemPurchase", true);
            HookupButton("CompleteCharacterPurchase", "CompleteCharacterPurchase", true);
        }

        /// <summary>
        /// Each equip handler passes its Consumables value as an int to TryEquip and plays the
        /// button sound afterwards, whatever TryEquip does.
        /// </summary>
        public void Stun3() { UnitySingleton<ConsumableManager>.Instance.TryEquip((int)Consumables.Stun3); SoundEvents.OnButtonAudio("Button1"); }
        public void Stun2() { UnitySingleton<ConsumableManager>.Instance.TryEquip((int)Consumables.Stun2); SoundEvents.OnButtonAudio("Button1"); }
        public void Stun1() { UnitySingleton<ConsumableManager>.Instance.TryEquip((int)Consumables.Stun1); SoundEvents.OnButtonAudio("Button1"); }

        public void Gravity3() { UnitySingleton<ConsumableManager>.Instance.TryEquip((int)Consumables.Gravity3); SoundEvents.OnButtonAudio("Button1"); }
        public void Gravity2() { UnitySingleton<ConsumableManager>.Instance.TryEquip((int)Consumables.Gravity2); SoundEvents.OnButtonAudio("Button1"); }
        public void Gravity1() { UnitySingleton<ConsumableManager>.Instance.TryEquip((int)Consumables.Gravity1); SoundEvents.OnButtonAudio("Button1"); }

        public void Speed3() { UnitySingleton<ConsumableManager>.Instance.TryEquip((int)Consumables.Speed3); SoundEvents.OnButtonAudio("Button1"); }
        public void Speed2() { UnitySingleton<ConsumableManager>.Instance.TryEquip((int)Consumables.Speed2); SoundEvents.OnButtonAudio("Button1"); }
        public void Speed1() { UnitySingleton<ConsumableManager>.Instance.TryEquip((int)Consumables.Speed1); SoundEvents.OnButtonAudio("Button1"); }

        public void SpecialTime() { UnitySingleton<ConsumableManager>.Instance.TryEquip((int)Consumables.Time); SoundEvents.OnButtonAudio("Button1"); }
        public void SpecialHeal() { UnitySingleton<ConsumableManager>.Instance.TryEquip((int)Consumables.Heal); SoundEvents.OnButtonAudio("Button1"); }
        public void SpecialTeleport() { UnitySingleton<ConsumableManager>.Instance.TryEquip((int)Consumables.Teleport); SoundEvents.OnButtonAudio("Button1"); }

        /// <summary>
        /// The slot index 0 to 2 matches the equipped slots cleared by ReplayButton.
        /// </summary>
        public void UnEquipConsumable0() { UnitySingleton<ConsumableManager>.Instance.UnEquip(0); SoundEvents.OnButtonAudio("Button1"); }
        public void UnEquipConsumable1() { UnitySingleton<ConsumableManager>.Instance.UnEquip(1); SoundEvents.OnButtonAudio("Button1"); }
        public void UnEquipConsumable2() { UnitySingleton<ConsumableManager>.Instance.UnEquip(2); SoundEvents.OnButtonAudio("Button1"); }

        public void CompleteItemPurchase() { UnitySingleton<PurchaseManager>.Instance.PurchaseConsumable(); SoundEvents.OnButtonAudio("Button1"); }
        public void CompleteCharacterPurchase() { UnitySingleton<PurchaseManager>.Instance.PurchaseCharacter(); SoundEvents.OnButtonAudio("Button1"); }

        #endregion

        #region [InGame Settings Panel]

        /// <summary>
        /// Button_Close is found by object name; the other in-game buttons are found by tag.
        /// </summary>
        public void InGameSlider()
        {
            HookupButton("Button_InGameSettings", "InGameSettingsSlideIn");
            HookupButton("Button_Pause", "Pause");
            HookupButton("Button_Quit", "Quit");
            HookupButton("Button_Close", "Close", true);
            HookupButton("Button_CloseSettings", "CloseSettings");
        }

        public void Pause()
        {
            UnitySingleton<GameManager>.Instance.PauseToggle();
        }

        /// <summary>
        /// Clears the displayLeaderboards flag before returning to the main menu scene.
        /// </summary>
        public void Quit()
        {
            ObscuredPrefs.SetBool("displayLeaderboards", false);
            UnitySingleton<GameManager>.Instance.Scene_MainMenu();
        }

        /// <summary>
        /// Unpauses the game and lets UIManager reapply the joystick state.
        /// </summary>
        public void Close()
        {
            UnitySingleton<GameManager>.Instance.UnPause();
            UnitySingleton<UIManager>.Instance.SetJoystick();
        }

        /// <summary>
        /// SetPanel runs first so CurrentPanel refers to the options panel before it is hidden.
        /// </summary>
        public void CloseSettings()
        {
            UnitySingleton<UIManager>.Instance.SetPanel("OptionsPanel");
            UnitySingleton<UIManager>.Instance.CurrentPanel.SetActive(false);
            UnitySingleton<GameManager>.Instance.UnPause();
        }

        /// <summary>
        /// Opens the options panel during play, detaching QualitySet in the same way while
        /// UpdateSettingsPanel refreshes the controls.
        /// </summary>
        public void InGameSettingsSlideIn()
        {
            UnitySingleton<UIManager>.Instance.SetPanel("OptionsPanel");
            UnitySingleton<UIManager>.Instance.CurrentPanel.SetActive(true);
            GameObject.Find("QualitySetting").GetComponent<Slider>().onValueChanged.RemoveListener(QualitySet);
            UnitySingleton<UIManager>.Instance.UpdateSettingsPanel();
            GameObject.Find("QualitySetting").GetComponent<Slider>().onValueChanged.AddListener(QualitySet);

        }

        #endregion

    }
}
