using CritterCatch.Billing;
using CritterCatch.Managers;
using CritterCatch.Player;
using UnityEngine;
using UnityEngine.UI;
using static CritterCatchHost.SceneKit;

namespace CritterCatchHost
{
    /// <summary>
    /// The Main scene (build index 0): the menu, its panels and managers, in the plainest form the scripts
    /// work with. Names, tags and child orders are the ones the scripts look up. Creation order is the
    /// order of Awake: everything that finds UI objects in Awake (Character, ButtonManager through
    /// GameManager) wakes before PanelManager hides the panels, and GameManager comes last, since its
    /// Awake adds the menu managers (PanelManager among them) and asks PurchaseManager for the coin text.
    /// </summary>
    public static class MainScene
    {
        /// <summary>
        /// Both the inventory models and the character-select buttons are built from this list, so
        /// the two sets of children keep the same names and order.
        /// </summary>
        public static readonly string[] Characters = { "Bear", "Cat", "Dog", "Fox", "Panda", "Penguin", "Rabbit" };

        public static void Build()
        {
            Obj("Main Camera", null, "MainCamera");
            Obj("BGM", null, null, typeof(AudioSource));

            Transform canvas = Ui("Canvas", null).transform;
            Transform menu = Ui("MainMenu", canvas).transform;
            // Tagged CoinsAmount, as InventoryCoins is, so a lookup by that tag finds both coin
            // labels.
            Label("Coins", menu, "0", "CoinsAmount");

            // Panels are siblings, so their sibling index is their draw order (the back key closes the top one).
            GameObject levelSelect = LevelSelect(canvas);
            // DifficultySelect follows LevelSelect, so a level button opens it on top of the grid.
            GameObject difficulty = DifficultySelect(canvas);
            Inventory(canvas);
            GameObject characterSelect = CharacterSelect(canvas);
            SpellbookCloudButtons cloudButtons = Leaderboard(canvas);
            GetAllScores(canvas);
            GameObject options = OptionsPanel(canvas);
            GameObject social = SocialLogin(canvas);
            // The purchase and funds panels come after Inventory and CharacterSelect, so they draw
            // over the panels they are opened from.
            PurchaseItem(canvas);
            PurchaseCharacter(canvas);
            GameObject funds = GetFunds(canvas);
            ConfirmQuality(canvas);
            RateApp(canvas);
            ConfirmQuitGame(canvas);
            UsernamePanel(canvas);
            ForceUsername(canvas);
            LoadingPanel(canvas);
            // Loading follows LoadingPanel, so it draws above it.
            GameObject loading = Panel("Loading", canvas);
            Label("LoadingText", loading.transform, "Loading...");
            // Message is the last sibling, so it draws over every other panel and the back key
            // closes it first.
            Message(canvas);

            // The grid's children are exactly the four level buttons, so each of them opens the
            // difficulty panel.
            foreach (Transform level in levelSelect.transform.Find("LevelSelectGrid"))
                level.GetComponent<Button>().onClick.AddListener(Show(difficulty));
            Button("GoToLevelSelect", menu, Show(levelSelect));
            Button("GoToInventory", menu);
            Button("GoToCharacterSelect", menu);
            Button("Button_Leaderboard", menu, () => cloudButtons.DisplayClientScoreAndLeaderboard_Button(20));
            Button("Button_Options", menu, Show(options));
            Button("Button_Social", menu, Show(social));
            Button("Button_GetCoins", menu, Show(funds));
            Button("MoreGames", menu);

            // Managers, each on its own object; GameDataManager, LoadManager and QualityController are kept
            // across scene loads, and a copy in a reloaded Main destroys its own object.
            Own<GameDataManager>();
            Own<LoadManager>();
            Own<QualityController>();
            // InitializeBilling is added ahead of PurchaseManager, so on this shared object it
            // wakes first.
            Obj("PurchaseManager", null, null, typeof(InitializeBilling), typeof(PurchaseManager));
            Own<SaveManager>();
            Obj("SpellbookCloud", null, null, typeof(SpellbookCloudManager), typeof(SpellbookCloudDisplay));
            Own<NetworkConnectivityManager>();
            Own<MessageManager>();
            Own<LoadingDisplay>();
            Own<DeleteManager>();
            Own<CrashManager>();
            Own<UnityAdsManager>();
            Own<FacebookManager>();
            Own<AndroidBackButton>();
            Own<ExampleSpellbookCloudManager>();
            Own<ButtonPress>();
            // GooglePlayManagerOLD is a UnitySingleton<GooglePlayManager>: waking first, it finds no
            // GooglePlayManager on its object and leaves Instance to the real one, which wakes next.
            Own<GooglePlayManagerOLD>();
            Own<GooglePlayManager>();
            // The AudioSource goes on before AudioManager, so it is already on the object when
            // AudioManager wakes.
            Obj("AudioManager", null, null, typeof(AudioSource), typeof(AudioManager));
            // Character wakes after the character-select buttons exist and before GameManager.
            Own<Character>();
            Own<GameManager>();
        }

        static GameObject LevelSelect(Transform canvas)
        {
            GameObject panel = Panel("LevelSelect", canvas);
            Transform grid = Ui("LevelSelectGrid", panel.transform).transform;
            // Button_Level1 to Button_Level4, each holding a Lock image and StarOn1 to StarOn3.
            for (int i = 1; i <= 4; i++)
            {
                Transform level = Button("Button_Level" + i, grid).transform;
                Image("Lock", level);
                for (int s = 1; s <= 3; s++) Image("StarOn" + s, level);
            }
            Button("UnlockLevels", panel.transform);
            Button("Button_CloseLevelSelect", panel.transform, Show(panel, false));
            return panel;
        }

        static GameObject DifficultySelect(Transform canvas)
        {
            GameObject panel = Panel("DifficultySelect", canvas);
            // Seven buttons, 0 to 6, one for each of the seven difficulties in the leaderboard
            // dropdown; every lock is named Lock0 to Lock6 but tagged "Lock".
            for (int i = 0; i <= 6; i++)
            {
                Transform button = Button("Button_DifficultySelect" + i, panel.transform).transform;
                Ui("Lock" + i, button, "Lock", typeof(Image));
            }
            for (int s = 1; s <= 3; s++) Image("DifficultyStar" + s, panel.transform);
            Label("SelectDifficultyText", panel.transform);
            Button("Play", panel.transform);
            Button("UnlockDifficulties", panel.transform);
            Button("Button_CloseDifficulty", panel.transform, Show(panel, false));
            return panel;
        }

        static void Inventory(Transform canvas)
        {
            GameObject panel = Panel("Inventory", canvas);
            Transform p = panel.transform;
            Label("InventoryCoins", p, "0", "CoinsAmount");
            Label("CurrentLevel", p);
            Transform models = Ui("Characters", p).transform;
            foreach (string c in Characters) Ui(c, models);
            Transform box = Ui("EquipBox", p).transform;
            // The first entry of each row names the group object and the rest are its item buttons
            // in child order, the numbered ones running 3, 2, 1.
            string[][] families =
            {
                new[] { "Stun", "Stun3", "Stun2", "Stun1" },
                new[] { "Gravity", "Gravity3", "Gravity2", "Gravity1" },
                new[] { "Speed", "Speed3", "Speed2", "Speed1" },
                new[] { "Special", "Special_Time", "Special_Heal", "Special_Teleport" }
            };
            foreach (string[] family in families)
            {
                Transform f = Ui(family[0], box).transform;
                // The loop starts at 1 because index 0 is the group's own name.
                for (int i = 1; i < family.Length; i++)
                {
                    Transform item = Button(family[i], f).transform;
                    Label("ItemCost", item);
                    Label("Qty", item);
                }
            }
            Transform slots = Ui("ConsumablesUI", p).transform;
            // Three slots, UnequipConsumable0 to 2, each with an Icon child.
            for (int i = 0; i <= 2; i++) Image("Icon", Button("UnequipConsumable" + i, slots).transform);
            // No listener is added here; the button carries the GoToSelectCharacter tag.
            Button("Button_SelectCharacter", p, null, "GoToSelectCharacter");
            Button("Button_CloseInventory", p, Show(panel, false));
        }

        static GameObject CharacterSelect(Transform canvas)
        {
            GameObject panel = Panel("CharacterSelect", canvas);
            // The character buttons sit two levels down, under Panel/CharacterSelectPanel.
            Transform list = Ui("CharacterSelectPanel", Ui("Panel", panel.transform).transform).transform;
            foreach (string name in Characters)
            {
                // C# gives each foreach pass its own `name`, so every button passes its own
                // character's name rather than the last one in the list.
                Transform button = Button(name, list, () => Character.Instance.TryToSetCharacter(name)).transform;
                Ui("Model", button, null, typeof(Animator));
                Image("LockedCharacter", button);
            }
            Label("SelectedCharacterText", panel.transform);
            Button("purchaseChar_Button", panel.transform, () => Character.Instance.PurchaseThisCharacter());
            Slider("SpeedSlider", panel.transform);
            Slider("StrengthSlider", panel.transform);
            Button("Button_CloseCharacterSelect", panel.transform, Show(panel, false));
            return panel;
        }

        /// <summary>The leaderboard's handlers sit on the panel itself, so they refresh only while it is open.</summary>
        static SpellbookCloudButtons Leaderboard(Transform canvas)
        {
            GameObject panel = Panel("Leaderboard", canvas);
            // The component goes on the panel before its children exist; the buttons and dropdowns
            // below call into it.
            var buttons = panel.AddComponent<SpellbookCloudButtons>();
            Transform p = panel.transform;
            Transform box = Ui("LeaderBox", p).transform;
            // Columns are made in this order, so Rank is child 0, Username child 1 and Score child
            // 2.
            Row(Ui("PlayerRow", Ui("Player_Position", box).transform).transform, "Rank", "Username", "Score");
            Ui("Content", Ui("ScrollView", box).transform);
            Text("TotalCount", p);
            BoardDropdowns(p, buttons);
            Button("Button_AllMyScores", p, buttons.DisplayAllMyScores);
            Button("Button_CloseLeaderboard", p, Show(panel, false));
            return buttons;
        }

        /// <summary>A leaderboard's filter, map and difficulty dropdowns, each calling its handler when it changes.</summary>
        internal static void BoardDropdowns(Transform p, SpellbookCloudButtons buttons)
        {
            Dropdown filter = Dropdown("Filter", p, "Filter", "Month", "Week", "Day", "All");
            Label("FilterText", filter.transform, "Month");
            // The handler is given the dropdown itself; the new index passed by the event is
            // ignored.
            filter.onValueChanged.AddListener(_ => buttons.Leaderboard_Filter_Dropdown(filter));
            Dropdown map = Dropdown("Map", p, "Map", "Map 1", "Map 2", "Map 3", "Map 4");
            Label("MapText", map.transform, "Map");
            map.onValueChanged.AddListener(_ => buttons.Leaderboard_Map_Dropdown(map));
            Dropdown difficulty = Dropdown("Difficulty", p, "Difficulty", "Novice", "Easy", "Normal", "Hard",
                "Very Hard", "Master", "Insane");
            Label("DifficultyText", difficulty.transform, "Difficulty");
            difficulty.onValueChanged.AddListener(_ => buttons.Leaderboard_Difficulty_Dropdown(difficulty));
        }

        /// <summary>
        /// The leaderboard rows that SpellbookCloudDisplay loads from Resources; a tapped player row shows that
        /// player's scores.
        /// </summary>
        public static void RegisterResources()
        {
            GameObject player = EngineHost.Prefab("leaderboard_player");
            Row(player.transform, "Rank", "Username", "Score");
            // Each player row carries its own SpellbookCloudButtons, so a tap is handled on the
            // row itself.
            var rowButtons = player.AddComponent<SpellbookCloudButtons>();
            Button row = player.AddComponent<Button>();
            // The row hands over its own Button, so the handler knows which row was tapped.
            row.onClick.AddListener(() => rowButtons.DisplayAllScores(row));
            EngineHost.RegisterResource("Prefab/leaderboard_player", player);
            GameObject individual = EngineHost.Prefab("leaderboard_individual");
            // Individual rows get no Button, so tapping one does nothing.
            Row(individual.transform, "Map", "Difficulty", "Score", "Rank");
            EngineHost.RegisterResource("Prefab/leaderboard_individual", individual);
        }

        static void Row(Transform row, params string[] columns)
        {
            // Each column becomes a Text child, in the order given.
            foreach (string c in columns) Text(c, row);
        }

        static void GetAllScores(Transform canvas)
        {
            GameObject panel = Panel("GetAllScores", canvas);
            Transform box = Ui("LeaderBox", panel.transform).transform;
            Transform view = Ui("ScrollView", box).transform;
            Ui("Content", view);
            Ui("Scrollbar", view, null, typeof(Scrollbar));
            Label("PlayerName", Ui("playername", box).transform);
            Button("Button_CloseAllScores", panel.transform, Show(panel, false));
        }

        static GameObject OptionsPanel(Transform canvas)
        {
            GameObject panel = Panel("OptionsPanel", canvas);
            Transform p = panel.transform;
            Slider("MusicVolumeSlider", p);
            Slider("EfectsVolumeSlider", p);
            Slider("QualitySetting", p);
            // The joystick toggle starts switched on.
            Toggle("JoystickToggle", p).isOn = true;
            Button("ClearTransactions", p);
            // ButtonPress is looked up at click time, not while building, because its object is
            // created after the panels; FindObjectOfType returns null when no active ButtonPress
            // exists.
            Button("Button_SetName", p, () => ButtonPress().SetNewPlayerName());
            // DeleteManager.Instance is read on click, after Own<DeleteManager> in Build has
            // created it.
            Button("Button_DeleteSave", p, () => DeleteManager.Instance.Delete());
            Button("Button_ClearPrefs", p, () => DeleteManager.Instance.ClearPlayerPrefs());
            Button("Button_CloseOptions", p, Show(panel, false));
            return panel;
        }

        static GameObject SocialLogin(Transform canvas)
        {
            GameObject panel = Panel("SocialLogin", canvas);
            Transform p = panel.transform;
            Label("GoogleAccountUsername", p, "Google: Not signed-in");
            Label("FacebookAccountUsername", p, "Facebook: Not signed-in");
            // GooglePlayManager.Instance is read on click, so it is the instance that
            // GooglePlayManagerOLD left in place at wake-up.
            Button("Button_GoogleLogin", p, () => GooglePlayManager.Instance.GooglePlayLogin());
            Button("Button_GoogleLogout", p, () => GooglePlayManager.Instance.GooglePlayLogout());
            Button("Button_FacebookShare", p, () => ButtonPress().Facebook_PostScore());
            Button("Button_CloseSocial", p, Show(panel, false));
            return panel;
        }

        static void PurchaseItem(Transform canvas)
        {
            GameObject panel = Panel("PurchaseItem", canvas);
            PurchaseBox(panel.transform);
            Button("CompleteItemPurchase", panel.transform);
            Button("BackToInventory", panel.transform, Show(panel, false));
        }

        static void PurchaseCharacter(Transform canvas)
        {
            GameObject panel = Panel("PurchaseCharacter", canvas);
            PurchaseBox(panel.transform);
            Button("CompleteCharacterPurchase", panel.transform);
            Button("Button_CancelCharacterPurchase", panel.transform, Show(panel, false));
        }

        static void PurchaseBox(Transform panel)
        {
            Transform box = Ui("PurchaseBox", panel).transform;
            Label("PlayerCoinsAmt", box);
            Label("ItemCostAmt", box);
            Label("PlayerCoinsAfterPurchaseAmt", box);
        }

        static GameObject GetFunds(Transform canvas)
        {
            GameObject panel = Panel("GetFunds", canvas);
            Transform p = panel.transform;
            Label("GetFundsText", p, "Not enough coins");
            Button("Button_WatchAd", p, () => ButtonPress().ShowUnityRewardAd());
            Button("Button_Buy1000", p, () => ButtonPress().PurchaseCoins1000());
            Button("Button_FacebookInvite", p, () => ButtonPress().FacebookInvite());
            Button("Button_CloseFunds", p, Show(panel, false));
            return panel;
        }

        static void ConfirmQuality(Transform canvas)
        {
            GameObject panel = Panel("ConfirmQuality", canvas);
            Label("qualitySeconds", panel.transform);
            Button("Button_QualityConfirm", panel.transform);
            Button("Button_QualityCancel", panel.transform);
        }

        static void RateApp(Transform canvas)
        {
            GameObject panel = Panel("RateApp", canvas);
            Label("RateText", panel.transform, "Enjoying the game? Rate it!");
            Button("RateGame", panel.transform);
            Button("Button_RateLater", panel.transform, Show(panel, false));
        }

        static void ConfirmQuitGame(Transform canvas)
        {
            GameObject panel = Panel("ConfirmQuitGame", canvas);
            Label("CloseGameText", panel.transform, "Quit the game?");
            Label("CloseGameInGameText", panel.transform, "Quit to the menu?");
            // QuitYes gets no listener and is tagged Button_CloseGame.
            Button("QuitYes", panel.transform, null, "Button_CloseGame");
            Button("QuitNo", panel.transform, Show(panel, false));
        }

        /// <summary>Child 0 the box holding the input field at its child 2; then submit (and cancel).</summary>
        static void UsernamePanel(Transform canvas)
        {
            GameObject panel = Panel("UsernamePanel", canvas);
            NameBox("UsernameBox", "UsernameInput", panel.transform);
            Label("UsernameRule", panel.transform, "Letters and digits only");
            Button("UsernameSubmit", panel.transform);
            Button("UsernameCancel", panel.transform);
        }

        /// <summary>
        /// Unlike UsernamePanel, this one has no cancel button, only submit.
        /// </summary>
        static void ForceUsername(Transform canvas)
        {
            GameObject panel = Panel("ForceUsername", canvas);
            NameBox("ForceUsernameBox", "ForceUsernameInput", panel.transform);
            Button("ForceUsernameSubmit", panel.transform);
        }

        static void NameBox(string name, string input, Transform panel)
        {
            Transform box = Ui(name, panel).transform;
            // Title and Hint fill children 0 and 1, which puts the input at child 2.
            Label("Title", box, "Enter a player name");
            Label("Hint", box, "Letters and digits");
            Input(input, box);
        }

        static void LoadingPanel(Transform canvas)
        {
            GameObject panel = Panel("LoadingPanel", canvas);
            Label("LoadingPercent", panel.transform, "0%");
            Image("Bar", Ui("ProgressBar", panel.transform).transform);
        }

        static void Message(Transform canvas)
        {
            GameObject panel = Panel("Message", canvas);
            Label("MessageText", Ui("MessageBox", panel.transform).transform);
            Button("MessageOk", panel.transform, Show(panel, false));
        }

        /// <summary>
        /// Shares its name with the type and searches the scene again on every call.
        /// </summary>
        static ButtonPress ButtonPress()
        {
            return Object.FindObjectOfType<ButtonPress>();
        }
    }
}
