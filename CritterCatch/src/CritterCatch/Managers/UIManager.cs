/*
 * Runs the game's menu and in-game UI as a singleton. When a scene loads, it either caches the
 * main menu's character lists or looks up the level HUD by tag and name. After that, its public
 * methods fill panels from saved preferences and game data. Most methods first point the shared
 * CurrentPanel field at a panel through SetPanel, then walk that panel's children by fixed names,
 * so the scene layout must match those names. Unlocks for levels, difficulties and characters come
 * from recorded level stats, purchase counts and the CharactersUnlocked table, while the
 * levelUnlock and difficultyUnlock flags force their buttons open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CritterCatch.Player;
using JetBrains.Annotations;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CritterCatch.Managers
{
    /// <summary>
    /// Reached through UnitySingleton&lt;UIManager&gt;.Instance; many of its reference fields are
    /// overwritten at runtime by the lookup methods below.
    /// </summary>
    public class UIManager : UnitySingleton<UIManager>
    {
        //Public UI Elements
        public TextMeshProUGUI DisplayGoalCount;
        /// <summary>
        /// Set by ReferenceUIObjs from tagged scene objects when a level loads; Start does not set
        /// them in the main menu.
        /// </summary>
        public TextMeshProUGUI DisplayObjectCarried;
        public TextMeshProUGUI DisplayGameTime;
        public TextMeshProUGUI DisplayCoins;   
        /// <summary>
        /// Each child of DisplayHealth is one heart slot, and each slot's child at index 1 is the
        /// face switched by HealthUI.
        /// </summary>
        public GameObject DisplayHealth;
        /// <summary>
        /// CurrentPanel is shared state: SetPanel overwrites it and most methods read it right
        /// after, so any panel change also changes what the next method works on, including the
        /// exit check of the character animation loop.
        /// </summary>
        public GameObject CurrentPanel;
        public GameObject PreviousPanel;
        /// <summary>
        /// Both joystick objects are found by name in ReferenceUIObjs and shown or hidden together
        /// by SetJoystick.
        /// </summary>
        public GameObject DisplayUltimateJoystick;
        public GameObject DisplayUltimateJoystickBase;
        /// <summary>
        /// Filled lazily by DifficultyReferences and switched on in order by
        /// PopulateDifficultyStars: star 1 for one star, up to star 3 for three.
        /// </summary>
        public GameObject DifficultyStar1;
        public GameObject DifficultyStar2;
        public GameObject DifficultyStar3;

        /// <summary>
        /// Only IsMainSocialExpanded has an explicit initializer; the two button flags start at the
        /// type's default. DropBtnDown is cleared on every Update.
        /// </summary>
        public ObscuredBool
            DropBtnDown,
            PickupBtnDown,
            IsMainSocialExpanded = false;


        /// <summary>
        /// Obscured types from the anti-cheat library keep their values encoded in memory and
        /// convert implicitly to and from int and bool. Stars holds the star count last read by
        /// PopulateDifficultyStars, from 0 to 3.
        /// </summary>
        public ObscuredInt DifficultyProgress = 6;
        public ObscuredInt Stars = 0;
        /// <summary>
        /// levelUnlock opens every level button in PopulateLevels, and difficultyUnlock opens
        /// difficulty buttons 1 to 6 in PopulateDifficulty, whatever the recorded stats say.
        /// </summary>
        public ObscuredBool
            IsPaused = false,
            levelUnlock = false,
            difficultyUnlock = false;

        // MenuPanels UI elements

        public GameObject[] inventoryCharacters;
        /// <summary>
        /// Filled by DifficultyReferences from objects tagged Lock; SelectLock searches it for the
        /// name Lock plus a difficulty index.
        /// </summary>
        public GameObject[] Locks;
        public Animation LogoSlideIn;
        public GameObject[] LvlStars;
        public Animator MainMenuSocalMediaSlideIn;
        /// <summary>
        /// Children of the inventory and character select panels, in hierarchy order, cached by
        /// Start in the main menu; a character's name is its object name.
        /// </summary>
        public GameObject[] selectionCharacters;

        #region start and update

        /// <summary>
        /// Caches the character lists in the main menu, or the
        /// in-game UI references when a level is loaded.
        /// </summary>
        [UsedImplicitly]
        void Start()
        {
            // Application.loadedLevel is the build index, cast straight to GameManager.Scene, so
            // the enum values must follow the build order. The tutorial scene sets up nothing
            // here.
            switch ((GameManager.Scene) Application.loadedLevel)
            {
                case GameManager.Scene.Main:
                    // Each panel is activated while its children are collected and then
                    // deactivated again, so both panels end up hidden after Start.
                    SetPanel("Inventory");
                    CurrentPanel.SetActive(true);
                    GameObject invList = CurrentPanel.transform.FindChild("Characters").gameObject;

                    // The array is sized to the child count and filled by child index, which keeps
                    // hierarchy order.
                    inventoryCharacters = new GameObject[invList.transform.childCount];
                    for (int i = 0; i < invList.transform.childCount; i++)
                    {
                        inventoryCharacters[i] = invList.transform.GetChild(i).gameObject;
                    }
                    CurrentPanel.SetActive(false);

                    SetPanel("CharacterSelect");
                    CurrentPanel.SetActive(true);
                    GameObject charList = CurrentPanel.transform.FindChild("Panel").transform
                        .FindChild("CharacterSelectPanel").gameObject;

                    selectionCharacters = new GameObject[charList.transform.childCount];
                    for (int i = 0; i < charList.transform.childCount; i++)
                    {
                        selectionCharacters[i] = charList.transform.GetChild(i).gameObject;
                    }
                    CurrentPanel.SetActive(false);
                    break;
                case GameManager.Scene.Level1:
                case GameManager.Scene.Level2:
                case GameManager.Scene.Level3:
                case GameManager.Scene.Level4:
                case GameManager.Scene.Level5:
                    // Order matters here: ReferenceUIObjs must find the joystick objects before
                    // SetJoystick uses them.
                    ReferenceUIObjs();
                    SetJoystick();
                    ConsumableManager.Instance.OnLoadConsumables();
                    break;
                case GameManager.Scene.Tutorial:
                    break;
            }
        }

        [UsedImplicitly]
        void Update()
        {
            // Reset on every Update, so a drop press stored in this flag is seen only by code that
            // reads it before the next Update of this component.
            DropBtnDown = false;
        }

        #endregion

        #region dynamic reference management

        /// <summary>
        /// Hide the close text during a game.
        /// </summary>
        public void HideCloseGameInGameText()
        {
            // GameObject.Find only returns active objects, so the text must still be visible when
            // this is called.
            var closeTxt = GameObject.Find("CloseGameInGameText");
            closeTxt.SetActive(false);
        }

        /// <summary>
        /// Get references to the star gameobjects on the
        /// difficulty panel.
        /// </summary>
        public void DifficultyReferences()
        {
            // Each star is looked up only while its field is null, so references assigned earlier
            // are kept. Locks, by contrast, is rebuilt from the Lock tag on every call.
            if (DifficultyStar1 ==
                null) DifficultyStar1 = GameObject.Find("DifficultyStar1").gameObject;
            if (DifficultyStar2 ==
                null) DifficultyStar2 = GameObject.Find("DifficultyStar2").gameObject;
            if (DifficultyStar3 ==
                null) DifficultyStar3 = GameObject.Find("DifficultyStar3").gameObject;
            Locks = GameObject.FindGameObjectsWithTag("Lock");
        }

        /// <summary>
        /// Reference all main in-game UI objects.
        /// </summary>
        private void ReferenceUIObjs()
        {
            // Each lookup depends on a tagged or named object existing in the loaded level scene.
            DisplayGoalCount = GameObject.FindWithTag("GoalUI").GetComponent<TextMeshProUGUI>();
            DisplayObjectCarried = GameObject.FindWithTag("ObjCarriedUI").GetComponent<TextMeshProUGUI>();
            DisplayGameTime = GameObject.FindWithTag("GameTimeUI").GetComponent<TextMeshProUGUI>();
            DisplayCoins = GameObject.FindWithTag("CoinUI").GetComponent<TextMeshProUGUI>();
            DisplayHealth = GameObject.FindGameObjectWithTag("HealthUI");
            DisplayUltimateJoystickBase = GameObject.Find("Joy_Base").gameObject;
            DisplayUltimateJoystick = GameObject.Find("Joy_Joystick").gameObject;
        }

        #endregion

        #region Panel Populaters

        #region play

        /// <summary>
        /// Load difficulty panel and populate with info
        /// </summary>
        public void LoadDifficultyPanel()
        {
            // PopulateDifficulty uses Locks through SelectLock and the star fields through
            // PopulateDifficultyStars, so DifficultyReferences must have run before this.
            PopulateDifficulty();
            // Selecting the first difficulty button gives it focus in the UI event system, so
            // keyboard or controller navigation starts there.
            GameObject.Find("Button_DifficultySelect1").GetComponent<Button>().Select();
            

            // Difficulty 5 is the value that DifficultyToText maps to Easy.
            GameManager.Instance.SetDifficulty(5); //Assign the default difficulty

            SetPanel("Inventory"); //Disable the current inventory
            CurrentPanel.SetActive(false);

            //Assign default consumables for the player.
            ObscuredPrefs.SetInt("equippedItems0", 0);
            // Together with the line above, this resets every equip slot, 0 to 2, to item id 0
            // each time this panel loads.
            ObscuredPrefs.SetInt("equippedItems1", 0);
            ObscuredPrefs.SetInt("equippedItems2", 0);
        }

        /// <summary>
        /// Builds the level select grid in three passes. It locks every button but the first, opens
        /// the buttons that recorded stars point to, and opens everything when levelUnlock is set.
        /// After the first pass, buttons are only ever turned on.
        /// </summary>
        public void PopulateLevels()
        {
            // The seven difficulty values that stats are recorded under. The same list appears in
            // PopulateDifficulty, and each value maps to its own label in DifficultyToText.
            int[] difficulty = {1, 5, 10, 15, 20, 30, 40};
            var levelGrid = GameObject.Find("LevelSelectGrid");
            int levelCount = levelGrid.transform.childCount;
            for (int i = 0; i <= levelCount - 1; i++)
            {
                var child = levelGrid.transform.GetChild(i).gameObject;
                var levButton =
                    child.transform.GetComponent<Button>();
                levButton.interactable = false;
            }

            // Child 0 ends every call playable and unlocked, whatever the saved stats.
            var tutorialLevelButton =
                    levelGrid.transform
                        .GetChild(0)
                        .transform
                        .GetComponent<Button>();
            tutorialLevelButton.interactable = true;
            levelGrid.transform.GetChild(0).transform.FindChild("Lock")
                .gameObject.SetActive(false);

            // Stars are shown before any unlocking. SetLevelStars reads stats for level i + 1 for
            // child i, while the loop below queries level i.
            SetLevelStars(levelGrid, difficulty);

            for (int i = 0; i <= levelCount - 1; i++)
            {
                LevelStatsObj levelData;
                for (int j = 0; j < difficulty.Length; j++)
                {
                    var diff = difficulty[j];
                    // A button opens only if a record exists for this difficulty and level and has
                    // at least one star. The button chosen is the child at the record's
                    // LevelNumber, not at i. Example: a one-star record on difficulty 10 whose
                    // LevelNumber is 3 unlocks child 3.
                    if (GameDataManager.Instance.TryGetLevelStats(diff, i, out levelData)
                        && levelData.Stars >= 1)
                    {
                        Button levButton =
                            levelGrid.transform
                                .GetChild(levelData.LevelNumber)
                                .transform
                                .GetComponent<Button>();
                        levButton.interactable = true;
                        levelGrid.transform.GetChild(levelData.LevelNumber).transform.FindChild("Lock")
                            .gameObject.SetActive(false);
                    }
                }
            }

            if (levelUnlock)
            {
                // The loop runs from 1 to levelCount and subtracts one, so it covers children 0 to
                // levelCount - 1.
                for (var i = 1; i <= levelCount; i++)
                {
                    Button levButton =
                        levelGrid.transform
                            .GetChild(i - 1)
                            .transform
                            .GetComponent<Button>();
                    levButton.interactable = true;
                    levelGrid.transform.GetChild(i-1).transform.FindChild("Lock")
                        .gameObject.SetActive(false);
                }
            }
        }


    

        /// <summary>
        /// For each grid child, shows the lowest star count earned across all the given
        /// difficulties. A level therefore shows N stars only when every difficulty has at least N,
        /// and any difficulty without a record drops the count to 0.
        /// </summary>
        public void SetLevelStars(GameObject levelGrid, int[] availableDifficulty)
        {
            int gridLength = levelGrid.transform.childCount, availableDifLength = availableDifficulty.Length;
            for (int i = 0; i <= gridLength - 1; i++)
            {
                for (int j = 1; j <= 3; j++)
                {
                    // All three StarOn children are hidden first, so a level that now shows fewer
                    // stars keeps none from an earlier call.
                    levelGrid.transform.GetChild(i).transform.FindChild("StarOn" + j).gameObject.SetActive(false);
                }
                // Starts at the maximum of 3 and drops to the smallest count found. Example: stars
                // 3, 2, 3, 3, 1, 2, 3 across the seven difficulties give 1; if difficulty 40 had
                // no record at all, the result would be 0.
                int leastAmtStars = 3;
                for (int j = 0; j <= availableDifLength - 1; j++)
                {
                    LevelStatsObj levelData;
                    // Child i is matched to level number i + 1.
                    if (GameDataManager.Instance.TryGetLevelStats
                        (availableDifficulty[j], i + 1, out levelData))
                    {
                        if (levelData.Stars < leastAmtStars) leastAmtStars = levelData.Stars;
                    }
                    else
                    {
                        leastAmtStars = 0;
                        //No data has resulted yet.
                    }
                }

                // StarOn1 up to StarOn plus the count are switched on, so a count of 2 lights
                // StarOn1 and StarOn2.
                if (leastAmtStars > 0)
                {
                    for (int j = 1; j <= leastAmtStars; j++)
                    {
                        levelGrid.transform.GetChild(i).transform.FindChild("StarOn" + j).gameObject.SetActive(true);
                    }
                }
            }
        }

        

        /// <summary>
        /// Populates difficulty panel based on how
        /// far the player has progressed. Set with
        /// reference to selected level in the level
        /// select panel.
        /// </summary>
        public void PopulateDifficulty()
        {
            // The level comes from the SelectedLevel pref rather than from a parameter.
            int selectedLevel = ObscuredPrefs.GetInt("SelectedLevel");
            int[] availableDifficulty = {1, 5, 10, 15, 20, 30, 40};

            // Every button from 0 to 6 is locked first, then 0 to 3 are opened, so the first four
            // difficulty buttons are available after every call.
            for (int i = 0; i <= 6; i++)
            {
                Button diffButton =
                    GameObject.Find("Button_DifficultySelect" + i)
                        .GetComponent<Button>();

                diffButton.interactable = false;
                SelectLock(i).SetActive(true);
            }
            for (int i = 0; i <= 3; i++)
            {
                Button diffButton =
                    GameObject.Find("Button_DifficultySelect" + i)
                        .GetComponent<Button>();

                diffButton.interactable = true;
                SelectLock(i).SetActive(false);
            }
            // Each of the first six difficulties with at least one star on the selected level
            // unlocks the next button. Example: a star on difficulty 15, at index 3, opens button
            // 4 and hides Lock4. Difficulty 40, at index 6, has no button after it and is not
            // checked.
            for (int i = 0; i < 6; i++)
            {
                LevelStatsObj currentLevel;

                if (GameDataManager.Instance.TryGetLevelStats
                    (availableDifficulty[i], selectedLevel, out currentLevel)
                    && currentLevel.Stars >= 1)
                {


                    Button diffButton =
                        GameObject.Find("Button_DifficultySelect" + (i + 1))
                            .GetComponent<Button>();
                    diffButton.interactable = true;
                    SelectLock(i + 1).SetActive(false);
                }
            }
            // The override opens buttons 1 to 6; button 0 was already opened above.
            if (difficultyUnlock)
            {
                for (int i = 1; i <= 6; i++)
                {
                    Button diffButton =
                        GameObject.Find("Button_DifficultySelect" + i)
                            .GetComponent<Button>();

                    diffButton.interactable = true;
                    SelectLock(i).SetActive(false);
                }
            }

            // The label and stars follow the saved SelectedDifficulty, not the buttons just
            // unlocked.
            PopulateDifficultyText();
            PopulateDifficultyStars();
        }

        /// <summary>
        /// Sets the populate difficulty text to the current difficulty.
        /// </summary>
        public void PopulateDifficultyText()
        {
            // The label is derived from the stored difficulty value; for example, 20 gives Very
            // Hard.
            var difSelectText = GameObject.Find("SelectDifficultyText").GetComponent<TextMeshProUGUI>();
            difSelectText.text = DifficultyToText(ObscuredPrefs.GetInt("SelectedDifficulty"));
        }

        /// <summary>
        /// Sets the populate star to the current stars gotten on the difficulty.
        /// </summary>
        public void PopulateDifficultyStars()
        {
            int selectedLevel = ObscuredPrefs.GetInt("SelectedLevel");
            int selectedDif = ObscuredPrefs.GetInt("SelectedDifficulty");
            LevelStatsObj lvlStats;
            // With no record for this level and difficulty, the count is 0 and all three stars are
            // hidden.
            if (GameDataManager.Instance.TryGetLevelStats(selectedDif, selectedLevel, out lvlStats))
            {
                Stars = (ObscuredInt) lvlStats.Stars;
            }
            else
            {
                Stars = 0;
            }
            // Only 0 to 3 are valid. Any other star count throws ArgumentOutOfRangeException and
            // leaves the star objects as they were.
            switch (Stars)
            {
                case 0:
                    DifficultyStar1.SetActive(false);
                    DifficultyStar2.SetActive(false);
                    DifficultyStar3.SetActive(false);
                    break;
                case 1:
                    DifficultyStar1.SetActive(true);
                    DifficultyStar2.SetActive(false);
                    DifficultyStar3.SetActive(false);
                    break;
                case 2:
                    DifficultyStar1.SetActive(true);
                    DifficultyStar2.SetActive(true);
                    DifficultyStar3.SetActive(false);
                    break;
                case 3:
                    DifficultyStar1.SetActive(true);
                    DifficultyStar2.SetActive(true);
                    DifficultyStar3.SetActive(true);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Selects the lock belonging to the selected difficulty.
        /// </summary>
        public GameObject SelectLock(int dif)
        {
            // Locks is filled by DifficultyReferences, so that must run first. Returns the first
            // object named Lock plus the index; for example, 4 finds Lock4. With no match, the
            // result is null.
            return Locks.Where(t => t.name == "Lock" + dif).Select(t => t.gameObject).FirstOrDefault();
        }
        #endregion

        #region option

        /// <summary>
        /// Updates the settings panel based on the players current
        /// settings.
        /// </summary>
        public void UpdateSettingsPanel()
        {
            // The options panel is shown before its controls are looked up, because
            // GameObject.Find only returns active objects.
            SetPanel("OptionsPanel");
            CurrentPanel.SetActive(true);

            // The run counter is read from plain PlayerPrefs, unlike the settings themselves.
            // While it is at most 1, the defaults overwrite the saved settings every time this
            // panel opens.
            if (PlayerPrefs.GetInt("HowManyTimesRun") <= 1)
            {
                ObscuredPrefs.SetFloat("MusicVolume", 0.4f);
                ObscuredPrefs.SetFloat("EffectsVolume", 0.4f);
                ObscuredPrefs.SetInt("QualitySetting", 1);
                ObscuredPrefs.SetBool("JoystickVisible", true);
            }

            // The object names must match the scene exactly, including the spelling
            // EfectsVolumeSlider. The quality slider takes an int pref as its value.
            GameObject.Find("MusicVolumeSlider").GetComponent<Slider>().value = ObscuredPrefs.GetFloat("MusicVolume");
            GameObject.Find("EfectsVolumeSlider").GetComponent<Slider>().value =
                ObscuredPrefs.GetFloat("EffectsVolume");
            GameObject.Find("QualitySetting").GetComponent<Slider>().value =
                ObscuredPrefs.GetInt("QualitySetting");
            GameObject.Find("JoystickToggle").GetComponent<Toggle>().isOn =
                ObscuredPrefs.GetBool("JoystickVisible");
        }

        /// <summary>
        /// Sets joystick active based on ObscuredPref data.
        /// </summary>
        public void SetJoystick()
        {
            // Both halves read the same pref, so they are shown or hidden together.
            // ReferenceUIObjs must have set both fields first.
            DisplayUltimateJoystickBase.gameObject.SetActive(ObscuredPrefs.GetBool("JoystickVisible"));
            DisplayUltimateJoystick.gameObject.SetActive(ObscuredPrefs.GetBool("JoystickVisible"));
        }
        #endregion
        
        #endregion

        #region panel and element management

        /// <summary>
        /// Sets the current panel via panel manager's loaded panels.
        /// </summary>
        /// <param name="panelName">Search for a panel of this name.</param>
        public void SetPanel(string panelName)
        {
            // Starts from null and keeps the last panel whose name matches. With duplicate names,
            // the last one in PanelManager's list wins; with no match, CurrentPanel stays null.
            CurrentPanel = null;
            foreach (var panel in UnitySingleton<PanelManager>.Instance.Panels
                .Where(t => t.name == panelName))
            {
                CurrentPanel = panel.gameObject;
            }
        }

        /// <summary>
        /// togle panel display
        /// </summary>
        public void TogglePanel(string panelName, bool activate)
        {
            // panelName must match a loaded panel, because CurrentPanel is used right after the
            // lookup.
            SetPanel(panelName);
            CurrentPanel.SetActive(activate);
        }

        /// <summary>
        /// Shows or hides a whole heart slot.
        /// </summary>
        /// <param name="slot">Slot for this health.</param>
        /// <param name="active">Active or Inactive</param>
        public void ActivateHealthUI(int slot, bool active)
        {
            // slot is a child index of DisplayHealth, starting at 0.
            DisplayHealth.transform.GetChild(slot)
                .gameObject.SetActive(active);
        }

        /// <summary>
        /// Toggles Heart UI faces.
        /// </summary>
        /// <param name="slot">Slot for this health.</param>
        /// <param name="active">Active or Inactive</param>
        public void HealthUI(int slot, bool active)
        {
            // Switches only the child at index 1 of the slot, leaving the slot itself as
            // ActivateHealthUI set it.
            DisplayHealth.transform.GetChild(slot)
                .gameObject.transform.GetChild(1)
                .gameObject.SetActive(active);
        }

        /// <summary>
        /// Radially fill an image method
        /// </summary>
        /// <param name="iSlot">Equip slot of the item used</param>
        /// <param name="itemPercent">percentage of item time left</param>
        public void RadialFill(int iSlot, float itemPercent)
        {
            // The slot is found by the tag EquippedConsumable plus the slot index, and its child 1
            // holds the fill image. Image.fillAmount is clamped to 0 to 1, so the value acts as a
            // fraction: 0.25 fills a quarter, and anything from 1 up shows full.
            var slot = GameObject.FindGameObjectWithTag("EquippedConsumable" + iSlot);
            slot.transform.GetChild(1).transform.GetComponent<Image>().fillAmount = itemPercent;
        }

        /// <summary>
        /// Equips or unequips consumables into the inventory and
        /// also displays them in the current panel UI.
        /// </summary>
        /// <param name="activePanel">the panel to look under</param>
        public void EquippedConsumablesUI(string activePanel)
        {
            // If no loaded panel has the given name, the scene object InGamePanel is used instead.
            // It is found with GameObject.Find, so it must be active.
            CurrentPanel = null;
            //Load the current level panel
            SetPanel(activePanel);
            if (CurrentPanel == null)
            {
                CurrentPanel = GameObject.Find("InGamePanel");
            }

            //Loop through each equip slot and update images.

            //Each item in the list has its own slot, manage these nonetheless
            for (var i = 0; i <= 2; i++)
            {
                //Grab the name of the item based on the slot
                string itemName = ConsumableManager.Instance.GetEquippedItemEffect(i);

                //load the icon of the item via name for sprite set
                var itemSprite = Resources.Load<Sprite>("Sprites/" + itemName);

                // Only the names InGamePanel and Inventory change icons; any other name loads the
                // three sprites and updates nothing. In game the icon goes to EquippedConsumable
                // i, in the inventory to UnequipConsumable i, at child 0 in both cases.
                if (activePanel == "InGamePanel")
                {
                    //Manage icons of consumables for in game
                    GameObject itemSlot = CurrentPanel.transform.FindChild("ConsumablesUI")
                        .transform.FindChild("EquippedConsumable" + i).gameObject;
                    // Resources.Load returns null when no sprite exists at Sprites plus the effect
                    // name, which leaves the slot image empty.
                    itemSlot.transform.GetChild(0).GetComponent<Image>().sprite = itemSprite;
                }
                if (activePanel == "Inventory")
                {
                    //Manage icons of consumables for inventory panel
                    GameObject itemSlot = CurrentPanel.transform.FindChild("ConsumablesUI")
                        .transform.FindChild("UnequipConsumable" + i).gameObject;
                    itemSlot.transform.GetChild(0).GetComponent<Image>().sprite = itemSprite;
                }
            }
        }

        #endregion

        #region display text

        /// <summary>
        /// Displays the information of the item purchased on the
        /// appropriate UI screen
        /// </summary>
        /// <param name="itemId">id of type of item to be purchased.</param>
        public void PopulatePurchasePanel(int itemId)
        {
            // The cost is property 1 of the item, stored as text and parsed here. A non-numeric
            // value makes int.Parse throw before any text is written.
            SetPanel("PurchaseItem");

            var purchBox = CurrentPanel.transform.FindChild("PurchaseBox").gameObject;
            int coinCount = PurchaseManager.Instance.GetCurrencyBalance("Coins");
            var itemCost = int.Parse(ConsumableManager.Instance.GetItemProperty(itemId, 1));


            purchBox.transform.FindChild("PlayerCoinsAmt").GetComponent<TextMeshProUGUI>().text =
                coinCount.ToString();

            purchBox.transform.FindChild("ItemCostAmt").GetComponent<TextMeshProUGUI>().text = itemCost.ToString();

            // The remaining balance is not clamped: 50 coins and a cost of 80 show -30.
            purchBox.transform.FindChild("PlayerCoinsAfterPurchaseAmt").GetComponent<TextMeshProUGUI>().text =
                (coinCount - itemCost).ToString();
        }

        /// <summary>
        /// Displays the information of the item purchased on the
        /// appropriate UI screen
        /// </summary>
        public void PopulateCharacterPurchasePanel(string characterName, int cost)
        {
            // Same layout as PopulatePurchasePanel but on the PurchaseCharacter panel, with the
            // cost passed in rather than parsed.
            SetPanel("PurchaseCharacter");

            var purchBox = CurrentPanel.transform.FindChild("PurchaseBox").gameObject;
            int coinCount = PurchaseManager.Instance.GetCurrencyBalance("Coins");

            purchBox.transform.FindChild("PlayerCoinsAmt").GetComponent<TextMeshProUGUI>().text =
                coinCount.ToString();

            purchBox.transform.FindChild("ItemCostAmt").GetComponent<TextMeshProUGUI>().text = cost.ToString();

            purchBox.transform.FindChild("PlayerCoinsAfterPurchaseAmt").GetComponent<TextMeshProUGUI>().text =
                (coinCount - cost).ToString();
        }

        /// <summary>
        /// Assign a text string to the Texttype seleceted on the difficulty panel.
        /// </summary>
        /// <param name="difficulty"></param>
        /// <returns>A text version of translate </returns>
        public string DifficultyToText(int difficulty)
        {
            // Each band includes its lower bound and excludes its upper bound, so 14 is Normal and
            // 15 is Hard. Values below 5, including 1, 0 and negatives, are Novice; 50 and above
            // fall through to Normal.
            if (difficulty < 5)
            {
                return "Novice";
            }
            if (difficulty >= 5 && difficulty < 10)
            {
                return "Easy";
            }
            if (difficulty >= 10 && difficulty < 15)
            {
                return "Normal";
            }
            if (difficulty >= 15 && difficulty < 20)
            {
                return "Hard";
            }
            if (difficulty >= 20 && difficulty < 30)
            {
                return "Very Hard";
            }
            if (difficulty >= 30 && difficulty < 40)
            {
                return "Master";
            }
            if (difficulty >= 40 && difficulty < 50)
            {
                return "Insane";
            }

            return "Normal";
        }

        #endregion

        #region Character Controls

        /// <summary>
        /// Update the character select panel based on the
        /// character the player has purchased.
        /// </summary>
        public void UpdateCharacterSelect()
        {

            #region loading and creating inventory
            
            // When the table has no Panda entry it is seeded: every inventory character starts at
            // 0, then Panda is set to 1 and saved as the chosen character.
            var charInv = GameDataManager.CharactersUnlocked;
            if (!charInv.ContainsKey("Panda"))
            {
                foreach (GameObject t in inventoryCharacters)
                {
                    var name = t.name;
                    charInv.Add(name, 0);
                }
                charInv["Panda"] = 1;
                ObscuredPrefs.SetString("Character", "Panda");
            }
            // A table seeded before a character was added lacks it; it starts locked.
            foreach (GameObject t in selectionCharacters.Where(t => !charInv.ContainsKey(t.name)))
                charInv.Add(t.name, 0);

            #endregion
            
            // The panel is activated before the header and character list are found by name,
            // because GameObject.Find skips inactive objects.
            SetPanel("CharacterSelect");
            CurrentPanel.SetActive(true);
            //Update the header text to whatever the current character the player has equipped
            GameObject.Find("SelectedCharacterText").GetComponent<TextMeshProUGUI>().text =
                ObscuredPrefs.GetString("Character");

            GameObject charList = GameObject.Find("CharacterSelectPanel").gameObject;
            int children = charList.transform.childCount;

            #region purchase check

            // Each selection child is matched by name to a store product id; Panda has none. A
            // name outside the seven cases logs an error and returns, so later children are not
            // updated and the animation loop never starts.
            foreach (GameObject child in selectionCharacters)
            {
                string sku;
                switch (child.name)
                {
                    case "Bear":
                        sku = "crittercatch.character.bear";
                        break;
                    case "Cat":
                        sku = "crittercatch.character.cat";
                        break;
                    case "Fox":
                        sku = "crittercatch.character.fox";
                        break;
                    case "Panda":
                        sku = string.Empty;
                        break;
                    case "Penguin":
                        sku = "crittercatch.character.penguin";
                        break;
                    case "Rabbit":
                        sku = "crittercatch.character.rabbit";
                        break;
                    case "Dog":
                        sku = "crittercatch.character.dog";
                        break;
                    default:
                        Debug.LogError("Character Doesn't exist");
                        return;
                }
                // Panda's entry is forced to 1 on every pass. A character counts as owned if it
                // has at least one store purchase, is Panda, or is already marked unlocked.
                // characterName is assigned for each owned character, so after the loop it holds
                // the last owned one in hierarchy order.
                charInv["Panda"] = 1;
                //Check if the user has the item.
                if (Unibiller.GetPurchaseCount(sku) >= 1 || child.name == "Panda" ||
                    GameDataManager.CharactersUnlocked[child.name] >= 1)
                {
                    //assign name to the inventory
                    Character.Instance.characterName = child.name;

                    //Add into the inventory if it isn't.
                    var chars = GameDataManager.CharactersUnlocked;
                    if (charInv == null)
                    {
                        Debug.LogError("Inventory data AddCharacterToInventory is null!");
                        return;
                    }
                    // Marking ownership with 1 lets later calls open the button without needing a
                    // purchase.
                    chars[child.name] = 1;
                }
                // Unlocking is the only change made here: owned characters lose their lock overlay
                // and become clickable, while others keep whatever state the scene gave them.
                if (charInv[child.name] >= 1)
                {
                    //Update the inventory panel for unlocked characters
                    child.transform.FindChild("LockedCharacter").gameObject.SetActive(false);
                    child.GetComponent<Button>().interactable = true;
                }
            }

            #region Animations

            // The string must match the coroutine's method name. Each call of
            // UpdateCharacterSelect that gets this far starts one more loop.
            StartCoroutine("CharacterSelectionAnimations");

            #endregion
            #endregion
        }

        /// <summary>
        /// Plays a random animation on a random character while
        /// the character select panel is open.
        /// </summary>
        private IEnumerator CharacterSelectionAnimations()
        {
            GameObject characterOptions = GameObject.Find("CharacterSelectPanel").gameObject;
            int totalAvailableCharacters = selectionCharacters.Length;
            // Runs while the shared CurrentPanel is still the active CharacterSelect panel. Once
            // SetPanel points elsewhere or the panel is hidden, the loop ends at the next check
            // after its wait.
            while ((CurrentPanel.name == "CharacterSelect") && CurrentPanel.activeSelf)
            {
                // Random.Range with ints excludes the maximum, so waits are 3, 4 or 5 seconds, the
                // character index runs from 0 to Length - 1, and ani is 0 or 1.
                yield return new WaitForSeconds(UnityEngine.Random.Range(3, 6));
                int childnum = UnityEngine.Random.Range(0, totalAvailableCharacters);
                int ani = UnityEngine.Random.Range(0, 2);
                switch (ani)
                {
                    case 0:
                        // The Animator sits on child 0 of each character and must have states
                        // named A_goodbye and A_idle_talk.
                        selectionCharacters[childnum].transform.GetChild(0).GetComponent<Animator>().Play("A_goodbye");
                        break;
                    case 1:
                        selectionCharacters[childnum].transform.GetChild(0).GetComponent<Animator>()
                            .Play("A_idle_talk");
                        break;
                }
            }
        }

        #endregion

        #region Menu Panels

        /// <summary>
        /// Player inventory UI management. This collects
        /// data from inventory data and populates it with information.
        /// </summary>
        public void PopulateInventory()
        {
            // Nothing is populated in the Tutorial scene.
            if (Application.loadedLevelName == "Tutorial") return;
            SetPanel("Inventory");
            CurrentPanel.SetActive(true);


            PurchaseManager.Instance.UpdateCoinText();
            //Populate current level / difficulty text
            var inventory = CurrentPanel;

            // The header reads, for example, "Level: 2 - Hard" for SelectedLevel 2 and
            // SelectedDifficulty 15.
            inventory.transform.FindChild("CurrentLevel").GetComponent<TextMeshProUGUI>().text =
                "Level: " +
                ObscuredPrefs.GetInt("SelectedLevel") + " - " +
                DifficultyToText(ObscuredPrefs.GetInt("SelectedDifficulty"));

            // itemId is incremented before each panel, so ids run from 1 to 12 in this order:
            // Stun3 is 1, Stun2 is 2, Stun1 is 3, Gravity3 to Gravity1 are 4 to 6, Speed3 to
            // Speed1 are 7 to 9, then Special_Time 10, Special_Heal 11 and Special_Teleport 12.
            // Reordering these blocks changes which item each panel shows.
            int itemId = 0;

            #region Icon Panels

            for (int i = 3; i >= 1; i--)
            {
                itemId++; //Stun
                GameObject currentPanel =
                    inventory.transform
                        .FindChild("EquipBox")
                        .transform.FindChild("Stun")
                        .transform.FindChild("Stun" + i).gameObject;

                UpdateInventoryPanel(currentPanel, itemId);
            }
            for (int i = 3; i >= 1; i--)
            {
                itemId++; //Gravity
                GameObject currentPanel =
                    inventory.transform
                        .FindChild("EquipBox")
                        .transform.FindChild("Gravity")
                        .transform.FindChild("Gravity" + i).gameObject;

                UpdateInventoryPanel(currentPanel, itemId);
            }
            for (int i = 3; i >= 1; i--)
            {
                itemId++; //Speed
                GameObject currentPanel =
                    inventory.transform
                        .FindChild("EquipBox")
                        .transform.FindChild("Speed")
                        .transform.FindChild("Speed" + i).gameObject;

                UpdateInventoryPanel(currentPanel, itemId);
            }
            {
                itemId++; //Special
                GameObject currentPanel =
                    inventory.transform
                        .FindChild("EquipBox")
                        .transform.FindChild("Special")
                        .transform.FindChild("Special_Time").gameObject;

                UpdateInventoryPanel(currentPanel, itemId);

                itemId++;
                currentPanel =
                    inventory.transform
                        .FindChild("EquipBox")
                        .transform.FindChild("Special")
                        .transform.FindChild("Special_Heal").gameObject;

                UpdateInventoryPanel(currentPanel, itemId);
                itemId++;
                currentPanel =
                    inventory.transform
                        .FindChild("EquipBox")
                        .transform.FindChild("Special")
                        .transform.FindChild("Special_Teleport").gameObject;

                UpdateInventoryPanel(currentPanel, itemId);
            }

            #endregion

            // The character preview is refreshed only in build index 0.
            if (Application.loadedLevel == 0)
            {
                UpdateInventoryCharacter(inventory);
            }
        }

        /// <summary>
        /// Update the stats of the selected item.
        /// </summary>
        /// <param name="panel">Panel to modify</param>
        /// <param name="itemId">item panel to modify</param>
        public void UpdateInventoryPanel(GameObject panel, int itemId)
        {
            // The cost string is shown as is, without parsing.
            string cost = ConsumableManager.Instance.GetItemProperty(itemId, 1);

            panel.transform.FindChild("ItemCost").GetComponent<TextMeshProUGUI>().text =
                cost;

            //Update the qauntity
            int qty = ConsumableManager.Instance.InventoryQtybyId(itemId);
            // The shown quantity excludes copies already equipped: each of the three slots holding
            // this id subtracts one. Example: 4 owned with the item in two slots shows x2.
            for (int i = 0; i <= 2; i++)
            {
                int selItem = ConsumableManager.Instance.equippedArray[i];
                if (selItem == itemId)
                {
                    qty--;
                }
            }

            string itemQty = qty.ToString();
            panel.transform.FindChild("Qty").GetComponent<TextMeshProUGUI>().text = "x" +
                                                                                    itemQty;
        }

        /// <summary>
        /// Display the current player character via 
        /// player prefs.
        /// </summary>
        public void UpdateInventoryCharacter(GameObject panel)
        {
            // A null saved name is replaced by Panda and saved.
            var character = ObscuredPrefs.GetString("Character");
            if (character == null)
            {
                ObscuredPrefs.SetString("Character", "Panda");
                character = "Panda";
            }
            var charInv = GameDataManager.CharactersUnlocked;
            if (charInv == null)
            {
                foreach (GameObject t in inventoryCharacters)
                {
                    var name = t.name;
                    charInv.Add(name, 0);
                }
                charInv["Panda"]++;
            }
            bool savedCharacterFound = false;
            // Only the object named after the saved character stays active; all the others are
            // hidden.
            foreach (GameObject obj in inventoryCharacters)
            {
                if (obj.name != character)
                {
                    obj.SetActive(false);
                }
                else
                {

                    obj.SetActive(true);
                    savedCharacterFound = true;
                }

            }
            // If no inventory object matches the saved name, Panda is shown, and both the pref and
            // Character.Instance are reset to it.
            if (!savedCharacterFound)
            {
                foreach (GameObject charToShowAsDefault in inventoryCharacters)
                {
                    if (charToShowAsDefault.name == "Panda")
                    {
                        ObscuredPrefs.SetString("Character", "Panda");
                        Character.Instance.characterName = "Panda";
                        charToShowAsDefault.SetActive(true);
                    }
                }
            }
        }

        #endregion

    }
}
