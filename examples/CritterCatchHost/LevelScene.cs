using CritterCatch.AI;
using CritterCatch.Billing;
using CritterCatch.Goal;
using CritterCatch.Managers;
using CritterCatch.Map;
using CritterCatch.Player;
using CritterCatch.Utilties;
using UnityEngine;
using UnityEngine.UI;
using static CritterCatchHost.SceneKit;

namespace CritterCatchHost
{
    /// <summary>
    /// The level layout that Level_001 to Level_005 share (build indexes 1 to 5), in the plainest form the
    /// scripts work with. Creation order is the order of Awake and Start: the player wakes before Character
    /// spawns the animal under it and before GameManager adds the level managers (ConsumableManager reads
    /// the player's speed); the pooler starts before the spawners (TreeSpawn, CageSpawn, SpawnManager,
    /// Difficulty) take from it. Collider radii make the trigger test do what the round needs: the player's
    /// capsule is its reach, a goal's sphere takes a critter dropped at its centre, the animal's triggers
    /// meet an enemy's capsule. The random spawn box (SpawnManager's bounds, x -74..0) lies apart from the
    /// play area (x 8 and beyond): critter spots, goals, the tree, the cage and the drop button.
    /// </summary>
    public static class LevelScene
    {
        static readonly Vector3 PlayerStart = new Vector3(10, 0, 0);
        static readonly string[] Critters = { "cat", "cow", "dog", "duck", "frog", "pig", "rabbit", "sheep" };

        public static void Build()
        {
            Stage();
            Transform canvas = Ui("Canvas", null).transform;
            Hud(canvas, true);
            Options(canvas);
            EndPanels(canvas);
            Inventory(canvas);
            Loading(canvas);
            Message(canvas);
            ForceUsername(canvas);
            Leaderboard(canvas);
            BackKey(canvas);

            Player(PlayerStart);
            Own<Goal>();
            Goal("Goal1", new Vector3(20, 0, 8));
            Goal("Goal2", new Vector3(35, 0, 8));
            Obj("WorldPickups");
            for (int i = 0; i < 12; i++)
                Obj("CritterSpot" + (i + 1), null, "CustomSpawnPoint").transform.position = new Vector3(8 + 3 * i, 0, -8);
            for (int i = 0; i < 3; i++)
                Obj("ChaserSpawn" + (i + 1), null, "AIChaserSpawnPoint").transform.position = new Vector3(70, 0, -40 + 40 * i);
            for (int i = 0; i < 16; i++)
                Obj("GuardPost" + (i + 1), null, "AIGuardSpawnPoint").transform.position = new Vector3(50 + 6 * (i % 4), 0, 30 + 6 * (i / 4));
            Managers();
            GameController();
            Tree(new Vector3(45, 0, 0));
            Cage(new Vector3(25, 0, -20));
            DropButton(new Vector3(40, 0, -20));
        }

        // ---- shared with the tutorial ----

        /// <summary>The camera AudioManager plays at, the music source, the player's effects.</summary>
        internal static void Stage()
        {
            Obj("Main Camera", null, "MainCamera");
            Obj("BGM", null, null, typeof(AudioSource));
            Obj("FX_PlayerSmoke", null, "FX_PlayerSmoke", typeof(ParticleSystem));
            Obj("FX_PlayerTeleport", null, "FX_PlayerTeleport", typeof(ParticleSystem));
        }

        /// <summary>
        /// The in-game panel (not a Panel: it stays open): the counters found by tag, hearts (child 1 of each
        /// is its face), the three item slots (child 0 the icon, child 1 the radial fill), the buttons
        /// ButtonManager hooks by tag, and the joystick.
        /// </summary>
        internal static Transform Hud(Transform canvas, bool slotsOn)
        {
            Transform hud = Ui("InGamePanel", canvas).transform;
            Label("GoalUI", hud, "0", "GoalUI");
            Label("ObjCarriedUI", hud, "0", "ObjCarriedUI");
            Label("GameTimeUI", hud, "00:00", "GameTimeUI").gameObject.AddComponent<Animation>();
            Label("CoinUI", hud, "0", "CoinUI");
            Transform hearts = Ui("HealthUI", hud, "HealthUI").transform;
            for (int i = 0; i < 3; i++)
            {
                Transform heart = Ui("Heart" + i, hearts).transform;
                Image("Frame", heart);
                Image("Face", heart);
            }
            Transform slots = Ui("ConsumablesUI", hud).transform;
            for (int i = 0; i < 3; i++)
            {
                Button slot = Button("EquippedConsumable" + i, slots, null, "EquippedConsumable" + i);
                slot.interactable = slotsOn;
                Image("Icon", slot.transform);
                Image("Fill", slot.transform);
            }
            Button("Button_Pickup", hud, null, "Button_Pickup");
            Button("Button_Drop", hud, null, "Button_Drop");
            Button("Button_Pause", hud, null, "Button_Pause");
            Button("Button_InGameSettings", hud, null, "Button_InGameSettings");
            GameObject stick = Ui("Joystick", hud, "Joystick");
            stick.AddComponent<JoystickUltimate>().JoystickLeft = stick.AddComponent<UltimateJoystick>();
            Image("Joy_Base", stick.transform);
            Image("Joy_Joystick", stick.transform);
            return hud;
        }

        /// <summary>The settings ButtonManager wires by name and tag, and the quality confirmation.</summary>
        internal static void Options(Transform canvas)
        {
            GameObject panel = Panel("OptionsPanel", canvas);
            Transform p = panel.transform;
            Slider("MusicVolumeSlider", p);
            Slider("EfectsVolumeSlider", p);
            Slider("QualitySetting", p);
            Toggle("JoystickToggle", p).isOn = true;
            Button("Button_Quit", p, null, "Button_Quit");
            Button("Button_Close", p, Show(panel, false));
            Button("Button_CloseSettings", p, null, "Button_CloseSettings");
            GameObject confirm = Panel("ConfirmQuality", canvas);
            Label("qualitySeconds", confirm.transform);
            Button("Button_QualityConfirm", confirm.transform);
            Button("Button_QualityCancel", confirm.transform);
        }

        /// <summary>The back key's handler and the quit question it asks over a round (Main asks ConfirmQuitGame).</summary>
        internal static void BackKey(Transform canvas)
        {
            GameObject panel = Panel("ConfirmQuit", canvas);
            Label("QuitText", panel.transform, "Quit to the menu?");
            Button("QuitYes", panel.transform, () => ButtonManager.Instance.Quit());
            Button("QuitNo", panel.transform, Show(panel, false)).onClick.AddListener(() => ButtonManager.Instance.Close());
            Own<AndroidBackButton>();
        }

        /// <summary>Child 0 the message box with its text at child 0.</summary>
        internal static void Message(Transform canvas)
        {
            GameObject panel = Panel("Message", canvas);
            Label("MessageText", Ui("MessageBox", panel.transform).transform);
            Button("MessageOk", panel.transform, Show(panel, false));
        }

        /// <summary>
        /// The player: PlayerPanda with its agent, rigidbody and capsule (radius 1.2: its reach, down to a
        /// critter dropped at its feet), pickup, drop, hearts and the gravity field it places. It has no
        /// children: Character spawns the animal under it.
        /// </summary>
        internal static GameObject Player(Vector3 position)
        {
            GameObject player = Obj("Player", null, "Player", typeof(NavMeshAgent), typeof(Rigidbody), typeof(CapsuleCollider),
                typeof(PlayerPanda), typeof(PlayerPickup), typeof(PlayerDrop), typeof(PlayerHealth), typeof(PlayerGravity));
            player.transform.position = position;
            player.GetComponent<CapsuleCollider>().radius = 1.2f;
            GameObject field = Obj("GravityField", null, null, typeof(SphereCollider), typeof(ParticleSystem));
            Obj("GravityInner", field.transform, null, typeof(ParticleSystem));
            Obj("GravityOuter", field.transform, null, typeof(ParticleSystem));
            field.SetActive(false);
            player.GetComponent<PlayerGravity>().GravityObj = field;

            var character = Own<Character>();
            character.bear = Animal("Bear");
            character.cat = Animal("Cat");
            character.dog = Animal("Dog");
            character.fox = Animal("Fox");
            character.panda = Animal("Panda");
            character.penguin = Animal("Penguin");
            character.rabbit = Animal("Rabbit");
            var hat = Own<HatTest>();
            hat.AllowDropHat = true;
            hat.newHat = EngineHost.Prefab("TopHat");
            return player;
        }

        /// <summary>
        /// An animal (a prefab): its mesh, head and hat, and the triggers the enemies look for: run (5),
        /// attack (2), caught (0.5); the PlayerTrigger the buttons look for.
        /// </summary>
        static GameObject Animal(string name)
        {
            GameObject animal = EngineHost.Prefab(name);
            animal.tag = "Character";
            animal.AddComponent<Animator>();
            Child("PlayerMesh", animal, "PlayerMesh");
            Child("Hat", Child("Head", animal, "Head"), "Hat");
            Child("AIRunTrigger", animal, "AIRunTrigger").AddComponent<SphereCollider>().radius = 5;
            Child("AIAttackTrigger", animal, "AIAttackTrigger").AddComponent<SphereCollider>().radius = 2;
            Child("AIPlayerCaughtTrigger", animal, "AIPlayerCaughtTrigger").AddComponent<CapsuleCollider>().radius = 0.5f;
            Child("PlayerTrigger", animal, "PlayerTrigger").AddComponent<SphereCollider>().radius = 0.5f;
            return animal;
        }

        /// <summary>A child of a prefab: parented before its components are added.</summary>
        static GameObject Child(string name, GameObject parent, string tag = null)
        {
            return Obj(name, parent.transform, tag);
        }

        /// <summary>A goal: radius 3 takes a critter dropped at its centre (1.5 above the ground).</summary>
        internal static GameObject Goal(string name, Vector3 position)
        {
            GameObject goal = Obj(name, null, "Goal", typeof(SphereCollider), typeof(CountPickups), typeof(GoalGravity), typeof(EatTheBalls));
            goal.transform.position = position;
            goal.GetComponent<SphereCollider>().radius = 3;
            return goal;
        }

        /// <summary>A critter: picked up when tagged Pickup; walks, settles, is tossed.</summary>
        internal static GameObject Critter(GameObject go)
        {
            go.tag = "Pickup";
            go.AddComponent<SphereCollider>();
            go.AddComponent<Rigidbody>();
            go.AddComponent<Animator>();
            go.AddComponent<CritterMovement>();
            go.AddComponent<PickupItemProperties>();
            return go;
        }

        /// <summary>The managers the round calls that GameManager does not add, each on its own object.</summary>
        internal static void Managers()
        {
            Obj("AudioManager", null, null, typeof(AudioSource), typeof(AudioManager));
            Own<SaveManager>();
            Obj("SpellbookCloud", null, null, typeof(SpellbookCloudManager), typeof(SpellbookCloudDisplay));
            Own<NetworkConnectivityManager>();
            Own<MessageManager>();
            Own<LoadingDisplay>();
            Obj("PurchaseManager", null, null, typeof(InitializeBilling), typeof(PurchaseManager));
            Own<FacebookManager>();
            Own<GooglePlayManager>();
        }

        // ---- the level ----

        /// <summary>The win and lose panels: stats (child 0 of the tagged object), stars, post score, replay, menu.</summary>
        static void EndPanels(Transform canvas)
        {
            GameObject win = Panel("WinPanel", canvas);
            Transform w = win.transform;
            var cloud = win.AddComponent<SpellbookCloudButtons>();
            Label("WinStatsText", Ui("WinStats", w, "WinStatsPanel").transform);
            for (int s = 1; s <= 3; s++) Image("StarOn" + s, w);
            Label("HighScore", w).gameObject.SetActive(false);
            Button("Button_PostScore", w, cloud.SetClientScore_Button);
            Button("Button_PlayAgain", w, () => GameManager.Instance.LoadLevel());
            Button("Button_MainMenu", w, () => GameManager.Instance.Scene_MainMenu());
            GameObject lose = Panel("LosePanel", canvas);
            Transform l = lose.transform;
            Label("LoseStatsText", Ui("LoseStats", l, "LoseStatsPanel").transform);
            Button("ReplayButton", l);
            Button("Button_MainMenu", l, () => GameManager.Instance.Scene_MainMenu());
        }

        /// <summary>The inventory a replay opens (items, equipped slots, Replay), and its purchase panels.</summary>
        static void Inventory(Transform canvas)
        {
            GameObject panel = Panel("Inventory", canvas);
            Transform p = panel.transform;
            Label("InventoryCoins", p, "0", "CoinsAmount");
            Label("CurrentLevel", p);
            Transform box = Ui("EquipBox", p).transform;
            foreach (string family in new[] { "Stun", "Gravity", "Speed" })
            {
                Transform f = Ui(family, box).transform;
                for (int i = 3; i >= 1; i--) Item(family + i, f);
            }
            Transform special = Ui("Special", box).transform;
            foreach (string item in new[] { "Special_Time", "Special_Heal", "Special_Teleport" }) Item(item, special);
            Transform slots = Ui("ConsumablesUI", p).transform;
            for (int i = 0; i < 3; i++) Image("Icon", Button("UnequipConsumable" + i, slots).transform);
            Button("Replay", p);
            Button("Button_CloseInventory", p, Show(panel, false));

            GameObject purchase = Panel("PurchaseItem", canvas);
            Transform purchaseBox = Ui("PurchaseBox", purchase.transform).transform;
            Label("PlayerCoinsAmt", purchaseBox);
            Label("ItemCostAmt", purchaseBox);
            Label("PlayerCoinsAfterPurchaseAmt", purchaseBox);
            Button("CompleteItemPurchase", purchase.transform);
            Button("BackToInventory", purchase.transform, Show(purchase, false));
            GameObject funds = Panel("GetFunds", canvas);
            Label("GetFundsText", funds.transform, "Not enough coins");
            Button("Button_CloseFunds", funds.transform, Show(funds, false));
        }

        static void Item(string name, Transform family)
        {
            Transform item = Button(name, family).transform;
            Label("ItemCost", item);
            Label("Qty", item);
        }

        static void Loading(Transform canvas)
        {
            GameObject panel = Panel("LoadingPanel", canvas);
            Label("LoadingPercent", panel.transform, "0%");
            Image("Bar", Ui("ProgressBar", panel.transform).transform);
        }

        /// <summary>The name asked before a first score is posted: child 0 holds the input at child 2, child 1 submits.</summary>
        static void ForceUsername(Transform canvas)
        {
            GameObject panel = Panel("ForceUsername", canvas);
            Transform box = Ui("ForceUsernameBox", panel.transform).transform;
            Label("Title", box, "Enter a player name");
            Label("Hint", box, "Letters and digits");
            Input("ForceUsernameInput", box);
            Button("ForceUsernameSubmit", panel.transform);
        }

        /// <summary>
        /// The results board GameManager fills (and opens) when a round ended and the level is played again, its
        /// dropdowns wired as the menu's, and the loading panel the board's fetch shows.
        /// </summary>
        static void Leaderboard(Transform canvas)
        {
            GameObject panel = Panel("Leaderboard", canvas);
            Transform p = panel.transform;
            Transform box = Ui("LeaderBox", p).transform;
            Transform row = Ui("PlayerRow", Ui("Player_Position", box).transform).transform;
            foreach (string column in new[] { "Rank", "Username", "Score" }) Text(column, row);
            Ui("Content", Ui("ScrollView", box).transform);
            Text("TotalCount", p);
            MainScene.BoardDropdowns(p, panel.AddComponent<SpellbookCloudButtons>());
            Button("Button_CloseLeaderboard", p, Show(panel, false));
            Label("LoadingText", Panel("Loading", canvas).transform, "Loading...");
        }

        /// <summary>
        /// The pools and their prefabs (critters, coin, candy, chaser, guard), the spawner with its
        /// materials, and GameManager, which adds the level managers (Difficulty among them) to this object.
        /// </summary>
        static void GameController()
        {
            GameObject controller = Obj("GameController");
            var pooler = controller.AddComponent<ObjectPooler>();
            pooler.PooledObject = new GameObject[Critters.Length];
            for (int i = 0; i < Critters.Length; i++) pooler.PooledObject[i] = Critter(EngineHost.Prefab(Critters[i]));
            pooler.PooledCoin = EngineHost.Prefab("Coin");
            pooler.PooledCoin.tag = "Coin";
            pooler.PooledCoin.AddComponent<SphereCollider>();
            pooler.PooledCandy = EngineHost.Prefab("Candy");
            pooler.PooledCandy.tag = "Coin";
            pooler.PooledCandy.AddComponent<SphereCollider>();
            pooler.PooledCandy.AddComponent<Rigidbody>();
            pooler.PooledCandy.AddComponent<Renderer>();
            pooler.PooledAIChaser = Enemy("AIChaser", "AI", typeof(AIChaser));
            pooler.PooledAIGuard = Enemy("AIGuard", "AIGuard", typeof(AIGuard));
            controller.AddComponent<SpawnManager>().DropItemMaterial = new[] { new Material { name = "CandyRed" }, new Material { name = "CandyBlue" } };
            controller.AddComponent<GameManager>();
        }

        /// <summary>An enemy prefab: its agent, body and animator; the effects the catch and the stun play.</summary>
        static GameObject Enemy(string name, string tag, System.Type script)
        {
            GameObject enemy = EngineHost.Prefab(name);
            enemy.tag = tag;
            Transform effect = Child("effect", enemy).transform;
            Obj("FX_Pow", effect, null, typeof(ParticleSystem));
            Obj("FX_AIZap", effect, null, typeof(ParticleSystem));
            enemy.AddComponent<NavMeshAgent>();
            enemy.AddComponent<Rigidbody>();
            enemy.AddComponent<CapsuleCollider>();
            enemy.AddComponent<Animator>();
            enemy.AddComponent(script);
            return enemy;
        }

        /// <summary>A tree whose spawn points get candy (held up: no gravity).</summary>
        static void Tree(Vector3 position)
        {
            GameObject tree = Obj("Tree");
            tree.transform.position = position;
            for (int i = 0; i < 3; i++)
                Obj("TreeSpawnPoint" + (i + 1), tree.transform, "TreeSpawnPoint").transform.localPosition = new Vector3(3 * i - 3, 1, 2);
            tree.AddComponent<TreeSpawn>();
        }

        /// <summary>A cage: its spawn points get critters (tagged Caged) in CageCritters; its button frees them.</summary>
        static void Cage(Vector3 position)
        {
            GameObject cage = Obj("Cage");
            cage.transform.position = position;
            GameObject critters = Obj("CageCritters");
            for (int i = 0; i < 4; i++)
                Obj("CageSpawn" + (i + 1), cage.transform, "CageSpawn").transform.localPosition = new Vector3(i % 2 * 2 - 1, 0, i / 2 * 2 - 1);
            cage.AddComponent<CageSpawn>().Critters = critters;
            var walls = new GameObject[4];
            for (int i = 0; i < 4; i++)
            {
                walls[i] = Obj("CageWall" + (i + 1), cage.transform, null, typeof(BoxCollider), typeof(Rigidbody), typeof(Renderer));
                walls[i].GetComponent<Rigidbody>().isKinematic = true;
            }
            GameObject bottom = Obj("CageBottom", cage.transform, null, typeof(NavMeshObstacle));
            bottom.GetComponent<NavMeshObstacle>().carving = true;
            GameObject button = Obj("CageButton", null, null, typeof(SphereCollider));
            button.transform.position = position + new Vector3(0, 0, 5);
            var cageButton = button.AddComponent<CageButton>();
            cageButton.cageWalls = walls;
            cageButton._cageBottom = bottom;
            cageButton.CritterFolder = critters;
        }

        /// <summary>A button whose sibling critters (animals of the level's list), held up, fall when the player stands on it.</summary>
        static void DropButton(Vector3 position)
        {
            GameObject group = Obj("CritterDrop");
            group.transform.position = position;
            for (int i = 0; i < 3; i++)
            {
                GameObject critter = Critter(Obj(Critters[i], group.transform));
                critter.transform.localPosition = new Vector3(3 * i - 3, 0, 5);
                critter.GetComponent<Rigidbody>().useGravity = false;
            }
            Obj("SpawnButton", group.transform, null, typeof(SphereCollider), typeof(SpawnButton));
        }
    }
}
