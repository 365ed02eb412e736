using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using CritterCatch.AI;
using CritterCatch.Managers;
using CritterCatch.Map;
using CritterCatch.Player;
using CritterCatchHost;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Host
{
    /// <summary>
    /// A round's jobs, each from the menu as a person types them, then
    /// the rules they rest on. A round lasts 120 s; where a test needs its end, it moves the end closer
    /// (<see cref="SkipTo"/>), as the Time item moves it further.
    /// </summary>
    [Collection("Host")]
    public class LevelTests : IDisposable
    {
        private readonly Device _device;

        public LevelTests(CloudFixture cloud)
        {
            // A new device for each test, so each test starts as a new player with an empty data
            // folder.
            _device = new Device(cloud);
        }

        public void Dispose()
        {
            _device.Dispose();
        }

        // ---- the jobs ----

        [Fact]
        public void PlayLoadsTheLevelWithItsManagers()
        {
            Start();
            // A stored setting of 4 gives quality level 3 once Play is clicked.
            ObscuredPrefs.SetInt("QualitySetting", 4);
            _device.Do("click GoToLevelSelect", "click Button_Level1", "click Play");
            Assert.True(Device.Active("LoadingPanel"));
            Assert.EndsWith("%", Device.Text("LoadingPercent"));
            Assert.Equal(3, QualitySettings.GetQualityLevel());
            _device.Until(() => Application.loadedLevelName == "Level_001", "Level_001 loads");
            // The short wait lets the level's managers run their start-up code before they are
            // looked up.
            _device.Do("wait 0.1");
            GameObject controller = GameHost.Find("GameController");
            foreach (Type manager in new[] { typeof(UIManager), typeof(ButtonManager), typeof(PanelManager), typeof(GameTimeManager),
                         typeof(ConsumableManager), typeof(EndGameManager), typeof(Difficulty) })
                Assert.NotNull(controller.GetComponent(manager));
            // The 120 s round already shows 01:59 once a fraction of a second has passed.
            Assert.Equal("01:59", Device.Text("GameTimeUI"));
        }

        [Fact]
        public void TheRoundSpawnsCrittersCandyCoinsAndCagedCrittersTheButtonsFree()
        {
            Enter();
            // 35 in the spawn box, 12 on the critter spots, 3 held up by the drop button.
            Assert.Equal(50, Tagged("Pickup").Length);
            // A z of -8 under WorldPickups marks the critters placed on the spots.
            Assert.Equal(12, Tagged("Pickup").Count(c => c.transform.position.z == -8 && c.transform.parent.name == "WorldPickups"));
            Assert.Equal(200, Tagged("Coin").Count(c => c.name == "Coin(Clone)"));
            Assert.Equal(3, Tagged("Coin").Count(c => c.name == "Candy(Clone)" && c.transform.parent.name == "Tree"));
            GameObject[] caged = Tagged("Caged");
            Assert.Equal(4, caged.Length);
            Assert.All(caged, c => Assert.Equal("CageCritters", c.transform.parent.name));

            // Standing on the cage's button frees them; on the drop button, the critters held up fall.
            _device.Do("goto CageButton", "wait 1.6");
            Assert.All(caged, c => Assert.Equal(("Pickup", "WorldPickups"), (c.tag, c.transform.parent.name)));
            _device.Do("wait 2.1");
            Assert.False(Device.Active("CageWall1"));
            _device.Do("goto SpawnButton", "wait 2.1");
            GameObject held = GameHost.Find("cat");
            // A critter that was held up is unparented and falls under gravity.
            Assert.Equal((null, true), (held.transform.parent, held.GetComponent<Rigidbody>().useGravity));
            // Stepped off, the button rises back over the next frames.
            SpawnButton button = GameHost.Find("SpawnButton").GetComponent<SpawnButton>();
            _device.Do("goto CritterSpot1");
            // Just after the player steps off, the button is still below its rest position; 0.1 s
            // later it is back there exactly.
            Assert.True(button.transform.position.y < button._position.y);
            _device.Do("wait 0.1");
            Assert.Equal(button._position, button.transform.position);
        }

        [Fact]
        public void TheJoystickWalksAndTurnsThePlayer()
        {
            Enter();
            Vector3 start = PlayerAt;
            // The drag points along (0.6, 0.8); at the base speed of 6 a second takes about 3.6 in
            // x and 4.8 in z, hence the ranges.
            _device.Do("drag 3 4", "wait 1");
            Vector3 moved = PlayerAt - start;
            Assert.InRange(moved.x, 3.4f, 3.8f);
            Assert.InRange(moved.z, 4.6f, 5f);
            Assert.True(Animal.GetBool("Walking"));
            // The player turns to face the drag, so forward.x is about 0.6.
            Assert.InRange(PlayerBase.Instance.transform.forward.x, 0.55f, 0.65f);
            _device.Do("release", "wait 0.5");
            Assert.False(Animal.GetBool("Walking"));
            // The last axis is kept after release, so the facing stays.
            Assert.Equal(0.6f, PlayerBase.Instance.LastMovementAxisX, 3);
            // After release the player stands still: x no longer changes.
            Assert.Equal(moved.x, (PlayerAt - start).x, 3);
        }

        [Fact]
        public void PickUpAndDropWithKeysAndButtonsSlowsAndGivesSpeedBack()
        {
            Enter();
            // One pickup each by Space, by the button and by Space again.
            Collect(3, "key Space", "click Button_Pickup", "key Space");
            Assert.Equal("3", Device.Text("ObjCarriedUI"));
            // Each carried critter takes 0.2 off the speed: 6 - 3 × 0.2 = 5.4.
            Assert.Equal(5.4f, PlayerBase.Instance.Speed, 3);
            _device.Do("click Button_Drop", "wait 0.3");
            Assert.Equal("2", Device.Text("ObjCarriedUI"));
            // Holding the drop lets one go at once; holding on for 0.5 s lets the rest go by the
            // release.
            _device.Do("call PlayerDrop.HoldDrop", "wait 0.1");
            Assert.Equal("1", Device.Text("ObjCarriedUI"));
            _device.Do("wait 0.5", "call PlayerDrop.ReleaseDrop");
            Assert.Equal("0", Device.Text("ObjCarriedUI"));
            Assert.Equal(6f, PlayerBase.Instance.Speed, 3);
        }

        [Fact]
        public void ACritterInAGoalCountsAndTakenOutDoesNot_CoinsCount()
        {
            Enter();
            Collect(2);
            // Two drops 0.3 s apart put both critters into the goal.
            string dropped = _device.Do("goto Goal1", "key LeftShift", "wait 0.3", "key LeftShift", "wait 0.3");
            Assert.Contains("[audio] PlayerScoredAudio", dropped);
            Assert.Equal("2", Device.Text("GoalUI"));
            Assert.Equal(2, Goal.Instance.GoalCount);
            // Space at the goal takes one back out, and it no longer counts.
            _device.Do("key Space", "wait 1.1");
            Assert.Equal("1", Device.Text("GoalUI"));
            int lying = Tagged("Coin").Length;
            Assert.Contains("[audio] Coin", _device.Do("goto Coin(Clone)", "goto Coin(Clone)"));
            // The two and any that lie close enough to be touched with them (coins spawn at random): each once.
            Assert.Equal(lying - Tagged("Coin").Length, Goal.Instance.CoinCount);
            Assert.True(Goal.Instance.CoinCount >= 2);
            Assert.Equal(Goal.Instance.CoinCount.ToString(), Device.Text("CoinUI"));
        }

        [Fact]
        public void ChasersChaseGuardsKeepTheirPostsACatchCostsAHeartAndStopsThem()
        {
            Enter(3);
            GameObject[] chasers = Tagged("AI"), guards = Tagged("AIGuard");
            Vector3[] posts = guards.Select(g => g.transform.position).ToArray();
            // Each chaser's distance to the player is taken first, so how far it closes in one
            // second can be checked.
            float[] before = chasers.Select(c => Vector3.Distance(c.transform.position, PlayerAt)).ToArray();
            _device.Do("wait 1");
            for (int i = 0; i < chasers.Length; i++)
                Assert.InRange(before[i] - Vector3.Distance(chasers[i].transform.position, PlayerAt), 3.5f, 5f);
            // Guards do not move while the player is away from their posts.
            Assert.Equal(posts, guards.Select(g => g.transform.position));

            string caught = _device.Do("goto " + chasers[0].name, "wait 0.1");
            Assert.Contains("[audio] PlayerHitAudio", caught);
            Assert.True(chasers[0].GetComponent<Animator>().GetBool("Attacking"));
            // A catch takes a heart, 3 to 2, and Heart2's face is hidden.
            Assert.Equal(2, PlayerHealth.Instance.playerHealth);
            Assert.False(HeartShown(2));
            Assert.True(GameObject.FindWithTag("FX_PlayerSmoke").GetComponent<ParticleSystem>().isPlaying);
            Assert.True(Animal.GetBool("Caught"));
            var blinks = new HashSet<bool>();
            Vector3 other = chasers[1].transform.position;
            // Over 2 s the player's mesh is both seen and missing, which shows it blinks.
            for (int i = 0; i < 20; i++)
            {
                _device.Do("wait 0.1");
                blinks.Add(GameObject.FindWithTag("PlayerMesh") != null);
            }
            Assert.Equal(2, blinks.Count);
            // The other chaser stays put while the player is caught and moves again once Caught
            // ends.
            Assert.Equal(other, chasers[1].transform.position);
            _device.Do("wait 1.5");
            Assert.False(Animal.GetBool("Caught"));
            Assert.NotEqual(other, chasers[1].transform.position);
        }

        [Fact]
        public void TheTimerCountsDownWarnsUnder20AndEndsTheRoundAt1()
        {
            Enter();
            _device.Do("wait 1");
            Assert.Equal("01:58", Device.Text("GameTimeUI"));
            // With 20.5 s left the pitch is still 1 after 0.3 s (20.2 s left) and 1.15 after 0.4 s
            // more (19.8 s left).
            SkipTo(20.5f);
            _device.Do("wait 0.3");
            Assert.Equal(1f, Bgm.pitch);
            _device.Do("wait 0.4");
            Assert.Equal(1.15f, Bgm.pitch);
            // With 1.2 s left the round is still on 0.1 s later (1.1 s left) and over 0.2 s after
            // that (0.9 s left): it ends once less than a second is left.
            SkipTo(1.2f);
            _device.Do("wait 0.1");
            Assert.False(EndGameManager.Instance.RoundOver);
            _device.Do("wait 0.2");
            Assert.True(EndGameManager.Instance.RoundOver);
            // The end stops time and brings the pitch back to 1.
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(1f, Bgm.pitch);
            Assert.True(Device.Active("LosePanel"));
        }

        [Fact]
        public void AWinShowsStatsAndStarsCreditsCoinsClearsItemsSavesStarsAndTheMenuShowsThem()
        {
            Enter(1, "Speed1");
            Assert.Equal(9, ObscuredPrefs.GetInt("equippedItems0"));
            decimal coins = Unibiller.GetCurrencyBalance("Coins");
            WinRound(false);
            int collected = Goal.Instance.CoinCount;
            // Ten of the 50 critters in goals leaves 40 missed.
            Assert.Contains("Critters in goal: 10\nMissed Critters: 40\nCoins Collected: " + collected + "\nScore: ", Device.Text("WinStatsText"));
            Assert.Equal(coins + collected, Unibiller.GetCurrencyBalance("Coins"));
            // The win clears the equipped slot back to 0.
            Assert.Equal(0, ObscuredPrefs.GetInt("equippedItems0"));

            // Left at once, while the stars still show: the round is saved all the same.
            _device.Do("click Button_MainMenu");
            // Main menu is clicked while the stars still show, and the save still records 2 stars
            // at level 1, difficulty 5 (button 1).
            _device.Until(() => File.Exists(_device.SavePath) && Stars(_device.ReadSave(), 1, 5) == 2, "the stars are saved");
            _device.Until(() => Device.Active("Leaderboard") && Rows().Length > 0, "the level's leaderboard shows");
            Assert.StartsWith("Total ", Device.Text("TotalCount"));
            _device.Do("click Button_CloseLeaderboard", "click GoToLevelSelect");
            // The win unlocks level 2.
            Assert.True(Device.Interactable("Button_Level2"));
            _device.Do("click Button_Level1");
            Assert.True(Device.Active("DifficultyStar2"));
            Assert.False(Device.Active("DifficultyStar3"));
        }

        [Fact]
        public void PostingTheScoreAsksForANameFirstAndTheBoardShowsIt()
        {
            // Start(null) leaves the save with no name, so posting has to ask for one.
            Start(null);
            Enter();
            WinRound();
            Assert.True(Device.Active("StarOn2"));
            Assert.False(Device.Active("StarOn3"));
            int score = EndGameManager.Instance.Score;
            _device.Do("click Button_PostScore");
            _device.Until(() => Device.Active("ForceUsername"), "a name is asked");
            _device.Do("type ForceUsernameInput Poster1", "click ForceUsernameSubmit");
            _device.Until(() => Device.Active("HighScore") && Device.Text("HighScore") == "High score submitted!", "the score is posted");
            // On a board where lower is better, a first score is posted too.
            Device.At("HighScore").GetComponent<TMPro.TextMeshProUGUI>().text = "";
            SpellbookCloudManager.Instance.StartCoroutine(SpellbookCloudManager.Instance.SetScore("lower", score, 0, 1000, false));
            _device.Until(() => Device.Text("HighScore") == "High score submitted!", "a first lower-is-better score is posted");
            // Played again, the level shows the round's board; its dropdowns relabel it and load another board.
            _device.Do("click Button_PlayAgain");
            _device.Until(() => Device.Active("Leaderboard") && Rows().Any(r => r[1] == "Poster1" && r[2] == score.ToString()),
                "the board shows the score");
            Assert.Equal(("Map 1", "Easy"), (Device.Text("MapText"), Device.Text("DifficultyText")));
            _device.Do("pick Map 2");
            // A board with no scores shows a single placeholder row.
            _device.Until(() => Device.Text("MapText") == "Map 2" && Rows().Single()[1] == "No leaders yet!", "map 2's board shows");
        }

        [Fact]
        public void ItemsEquippedInTheMenuAreUsedInTheRoundAndLeaveTheSave()
        {
            Enter(3, "Speed3", "Special_Time", "Stun3");
            float end = GameTimeManager.Instance.EndTime;
            string used = _device.Do("click EquippedConsumable0", "click EquippedConsumable1", "click EquippedConsumable2");
            // Once, though the menu's ConsumableManager listened before this scene's.
            Assert.Single(used.Split('\n'), line => line == "[audio] ConsumableSpeedAudio");
            Assert.Contains("[audio] ConsumableTimeAudio", used);
            Assert.Contains("[audio] ConsumableStunAudio", used);
            // Speed3 adds 3 to the base of 6.
            Assert.Equal(9f, PlayerBase.Instance.Speed, 3);
            Assert.Equal(end + 30, GameTimeManager.Instance.EndTime, 3);
            // Stun brings every enemy below 3.
            Assert.All(Tagged("AI").Concat(Tagged("AIGuard")), e => Assert.True(e.GetComponent<NavMeshAgent>().speed < 3));
            Assert.All(new[] { 0, 1, 2 }, i => Assert.False(Device.Interactable("EquippedConsumable" + i)));
            _device.Until(() =>
            {
                Dictionary<string, int> saved = _device.ReadSave().InventoryData;
                // The three items used go from 3 to 2, while the unequipped Gravity3 keeps its 3.
                return saved["Speed3"] == 2 && saved["Special_Time"] == 2 && saved["Stun3"] == 2 && saved["Gravity3"] == 3;
            }, "the used items leave the save");
        }

        [Fact]
        public void TheChosenAnimalSpawnsWithItsSpeedAndWeight()
        {
            Start("Me", "Cat");
            _device.Do("click GoToCharacterSelect", "click Cat");
            Assert.Equal("Cat", Device.Text("SelectedCharacterText"));
            Enter();
            Assert.Equal("Cat(Clone)", PlayerBase.Instance.transform.GetChild(0).name);
            // The cat's own values replace Panda's speed of 6.
            Assert.Equal(7f, PlayerBase.Instance.Speed, 3);
            Assert.Equal(0.4f, PlayerBase.Instance.ObjectWeight, 3);
        }

        [Fact]
        public void PauseResumeReplayAndQuitToTheMenu()
        {
            Enter();
            _device.Do("click Button_Pause", "wait 1");
            // Pause sets the time scale to 0, so the clock stays at 01:59.
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal("01:59", Device.Text("GameTimeUI"));
            _device.Do("click Button_Pause", "wait 1");
            Assert.Equal("01:58", Device.Text("GameTimeUI"));

            SkipTo(0.5f);
            // With 0.5 s left, 0.1 s later the round is over and the replay button shows.
            _device.Do("wait 0.1", "click ReplayButton");
            Assert.True(Device.Active("Inventory"));
            Assert.Equal("Level: 1 - Easy", Device.Text("CurrentLevel"));
            _device.Do("click Replay");
            // More than 100 s left means a fresh 120 s round rather than the old one.
            _device.Until(() => GameTimeManager.Instance && GameTimeManager.Instance.WorldRoundTime > 100, "the level starts again");
            Assert.Equal(1f, Time.timeScale);
            // The round's end asked for the results board; the next scene with a GameManager shows it.
            _device.Until(() => Device.Active("Leaderboard") && Rows().Length > 0, "the last round's board shows");
            Assert.DoesNotContain("[exception]", _device.Do("click Button_CloseLeaderboard"));

            _device.Do("click Button_InGameSettings");
            Assert.True(Device.Active("OptionsPanel"));
            _device.Do("click Button_Quit");
            _device.Until(() => Application.loadedLevelName == "Main", "the menu loads");
            _device.Do("wait 0.5");
            Assert.False(Device.Active("Leaderboard"));
        }

        [Fact]
        public void LoadingProgressAndTheBundleLoadLevel001()
        {
            _device.Start(true, "LevelLoader");
            var progress = UnityEngine.Object.FindObjectOfType<LoadingProgress>();
            _device.Do("wait 0.01");
            // The progress stands at 90 after one short wait.
            Assert.Equal(90f, progress.asyncP, 3);
            _device.Until(() => Application.loadedLevelName == "Level_001", "LoadingProgress loads Level_001");

            // The bundle's address is a Windows path, which here names a file in the working folder.
            string bundle = "C:\\Users\\DevUser\\Documents\\Development\\Studio\\CritterCatch\\Assets\\AssetBundles\\level1";
            _device.Start(true, "BundleLoader");
            _device.Until(() => _device.Host.Output.Contains("WWW download had an error"), "a missing bundle fails");
            Assert.Equal("BundleLoader", Application.loadedLevelName);
            File.WriteAllBytes(bundle, new byte[] { 1 });
            try
            {
                _device.Start(true, "BundleLoader");
                _device.Until(() => Application.loadedLevelName == "Level_001", "the bundle loads the level");
            }
            finally
            {
                // Deleting the bundle in finally keeps the next run seeing it missing.
                File.Delete(bundle);
            }

            // A bundle address set in the scene is the one loaded.
            string own = Path.Combine(_device.DataPath, "level1");
            File.WriteAllBytes(own, new byte[] { 1 });
            EngineHost.RegisterScene(8, "BundleLoader",
                () => SceneKit.Obj("BundleLoader", null, null, typeof(LoadAssetBundles)).GetComponent<LoadAssetBundles>().BundleUrl = "file://" + own);
            Application.LoadLevel("BundleLoader");
            _device.Until(() => Application.loadedLevelName == "BundleLoader", "the loader scene loads");
            _device.Until(() => Application.loadedLevelName == "Level_001", "the scene's bundle loads the level");
        }

        [Fact]
        public void TheHatDropsWithCWhenAllowedAndSwapsWithV()
        {
            Enter();
            // While dropping is not allowed, C leaves the hat on the head.
            HatTest.Instance.AllowDropHat = false;
            _device.Do("key C");
            GameObject hat = GameObject.FindWithTag("Hat");
            Assert.Equal("Head", hat.transform.parent.name);
            HatTest.Instance.AllowDropHat = true;
            _device.Do("key C");
            Assert.Null(hat.transform.parent);
            Assert.Equal(0.15f, hat.GetComponent<SphereCollider>().radius);
            Assert.NotNull(hat.GetComponent<Rigidbody>());
            _device.Do("key V");
            // A destroyed GameObject compares as false in Unity, so this asserts that the old hat
            // is gone.
            Assert.False(hat);
            GameObject newHat = GameObject.FindWithTag("Hat");
            Assert.Equal("TopHat(Clone)", newHat.name);
            Assert.Equal("Head", newHat.transform.parent.name);
            _device.Do("key V", "key C");
            Assert.False(newHat);
            Assert.Null(GameObject.FindWithTag("Hat").transform.parent);

            // At Unity's physics step of 0.02 s every sixth frame has none; a press on any frame is taken.
            Time.fixedDeltaTime = 0.02f;
            // Every press has to swap the worn hat, including one that lands on a frame with no
            // physics step.
            for (int i = 0; i < 6; i++)
            {
                GameObject worn = GameObject.FindWithTag("Hat");
                _device.Do("key V", "wait 0.066");
                Assert.False(worn);
            }
        }

        // ---- the rules ----

        /// <summary>
        /// The back key in a round: with no panel open it asks to quit to the menu and stops the clock; back
        /// again or no closes the question and resumes; yes goes to the menu.
        /// </summary>
        [Fact]
        public void BackKeyInARound_AsksToQuitAndStopsTheClock_BackOrNoResumes_YesGoesToTheMenu()
        {
            Enter();
            _device.Do("key Escape");
            // The open panels and the time scale are checked together.
            Assert.Equal(("panels: ConfirmQuit\n", 0f), (_device.Do("panels"), Time.timeScale));
            _device.Do("key Escape");
            Assert.Equal(("panels: none\n", 1f), (_device.Do("panels"), Time.timeScale));
            _device.Do("key Escape", "click QuitNo");
            Assert.Equal(("panels: none\n", 1f), (_device.Do("panels"), Time.timeScale));
            _device.Do("key Escape", "click QuitYes");
            _device.Until(() => Application.loadedLevelName == "Main", "the menu loads");
        }

        /// <summary>
        /// Score = 10 per heart + 2 per critter in a goal + coins. Stars: above difficulty 10, three need
        /// (more than half in goals, 20 goals or a score over 60) and no hit; else two need 15 goals or a score
        /// over 50, one more than 10 goals, and below those three thresholds a hit takes the two away; nothing in
        /// goals or left is 0 %. At most 10, three need more than half, 15 goals or a
        /// score over 60; two 10 goals or a score over 50; one more than 7 goals; being hit does not count.
        /// </summary>
        [Fact]
        public void CalcStats_ScoreAndEveryStarBranch()
        {
            // Score worked through a row: (5, false, 5 goals, 3 hearts, 21 coins) gives 30 + 10 +
            // 21 = 61, over 60, so 3 stars; (15, false, 11 goals of 16) gives 22 and more than
            // half in goals with no hit, so 3.
            Enter();
            (int difficulty, bool hit, int goals, int missed, int health, int coins, int score, int stars)[] rows =
            {
                (15, false, 11, 5, 0, 0, 22, 3),
                (15, false, 20, 40, 0, 0, 40, 3),
                (15, false, 5, 40, 3, 31, 71, 3),
                (15, true, 20, 40, 0, 0, 40, 2),
                (15, true, 5, 40, 3, 21, 61, 2),
                (15, true, 11, 5, 0, 0, 22, 1),
                (15, true, 6, 2, 1, 0, 22, 0),
                (15, true, 16, 40, 0, 0, 32, 1),
                (15, true, 5, 40, 2, 21, 51, 0),
                (15, true, 11, 40, 0, 0, 22, 1),
                (15, true, 10, 40, 0, 0, 20, 0),
                (15, false, 16, 40, 0, 0, 32, 2),
                (15, false, 11, 40, 3, 0, 52, 2),
                (15, false, 11, 40, 0, 0, 22, 1),
                (15, false, 10, 40, 3, 0, 50, 0),
                (15, true, 0, 0, 0, 0, 0, 0),
                (10, true, 15, 40, 0, 0, 30, 3),
                (10, true, 3, 2, 0, 0, 6, 3),
                (5, false, 5, 40, 3, 21, 61, 3),
                (5, false, 10, 40, 0, 0, 20, 2),
                (5, true, 5, 40, 2, 21, 51, 2),
                (1, false, 8, 40, 0, 0, 16, 1),
                (1, false, 7, 40, 0, 0, 14, 0)
            };
            foreach (var row in rows)
            {
                ObscuredPrefs.SetInt("SelectedDifficulty", row.difficulty);
                PlayerHealth.Instance.playerHasBeenHit = row.hit;
                PlayerHealth.Instance.playerHealth = row.health;
                Goal.Instance.GoalCount = row.goals;
                Goal.Instance.CoinCount = row.coins;
                // Only the first "missed" critters stay active, so the missed count comes from the
                // active ones.
                Missed(row.missed);
                // Every row sets all the inputs, so no row leans on the one before.
                EndGameManager.Instance.CalcStats();
                Assert.Equal((row.score, row.stars), ((int) EndGameManager.Instance.Score, (int) EndGameManager.Instance.StarsEarned));
                Assert.Equal(row.score, ObscuredPrefs.GetInt("PlayerCurrentScore"));
            }
        }

        [Fact]
        public void ASaveWithNoInventoryGetsThreeOfEachItem()
        {
            SaveData save = MainMenuTests.Save();
            // A save whose inventory is null, as a save from before items existed would have.
            save.InventoryData = null;
            _device.WriteSave(save);
            _device.Start();
            Enter();
            // The null inventory must not throw at start.
            Assert.DoesNotContain("[exception]", _device.Host.TakeOutput());
            Assert.Equal(3, GameDataManager.InventoryData["Special_Teleport"]);
        }

        [Theory]
        [InlineData(10, 0, "WinPanel", "Level: 1 - Easy\nCritters in goal: 10")]
        [InlineData(9, 1, "LosePanel", "You didn't collect enough critters!\nLevel: 1 - Easy\nCritters in goal: 9")]
        [InlineData(9, 0, "LosePanel", "You ran out of lives!\nLevel: 1 - Easy\nCritters in goal: 9")]
        public void TheRoundEnds_WonAtTenGoals_LostForTooFewOrNoLives(int goals, int health, string panel, string stats)
        {
            Enter();
            // The values are set just before the end: a win needs 10 goals, and with 9 goals a
            // health of 0 gives the lives reason.
            Goal.Instance.GoalCount = goals;
            PlayerHealth.Instance.playerHealth = health;
            SkipTo(0.5f);
            _device.Do("wait 0.1");
            Assert.Equal(new[] { panel }, Open());
            Assert.StartsWith(stats, Device.Text(panel == "WinPanel" ? "WinStatsText" : "LoseStatsText"));
        }

        [Fact]
        public void PickupAndDrop_OnlyWhenTheyMay_AndTheSpeedComesBack()
        {
            Enter();
            // With nothing nearby, Space picks up nothing and Shift drops nothing.
            _device.Do("key Space", "key LeftShift");
            Assert.Equal("0", Device.Text("ObjCarriedUI"));
            // The second Space at spot 2 comes too soon after the first pickup and is not taken.
            _device.Do("goto CritterSpot1", "key Space", "goto CritterSpot2", "key Space", "key LeftShift");
            Assert.Equal(1, PlayerPickup.Instance.PickupItemsInStack.Count);
            // The slowdown comes only after a delay: still 6 right after the pickup, 5.8 after 1.1
            // s.
            Assert.Equal(6f, PlayerBase.Instance.Speed, 3);
            _device.Do("wait 1.1");
            Assert.Equal(5.8f, PlayerBase.Instance.Speed, 3);
            // Two quick presses take one critter.
            _device.Do("key Space", "key Space");
            Assert.Equal(2, PlayerPickup.Instance.PickupItemsInStack.Count);
            // Two quick drops let only one go, and the speed stays at 5.8.
            _device.Do("wait 1.1", "key LeftShift", "key LeftShift");
            Assert.Equal("1", Device.Text("ObjCarriedUI"));
            Assert.Equal(5.8f, PlayerBase.Instance.Speed, 3);
            PlayerDrop.Instance.DroppingDisabled = true;
            _device.Do("wait 0.3", "key LeftShift");
            Assert.Equal("1", Device.Text("ObjCarriedUI"));
            PlayerDrop.Instance.DroppingDisabled = false;
            PlayerPickup.Instance.PickingUpDisabled = true;
            _device.Do("goto CritterSpot3", "key Space");
            Assert.Equal("1", Device.Text("ObjCarriedUI"));
            _device.Do("key LeftShift", "wait 0.3", "key LeftShift");
            Assert.Equal("0", Device.Text("ObjCarriedUI"));
            Assert.Equal(6f, PlayerBase.Instance.Speed, 3);
        }

        /// <summary>
        /// Speed adds 3 for its time; Time adds 30 s to the round and moves the running items' ends as far;
        /// Stun takes 2 off every enemy's speed and gives each its own speed back at its end.
        /// </summary>
        [Fact]
        public void SpeedTimeAndStun_TheirEffectsAndEnds()
        {
            Enter(3, "Speed1", "Special_Time", "Stun3");
            GameObject[] enemies = Tagged("AI").Concat(Tagged("AIGuard")).ToArray();
            // Each enemy's own speed is kept, so Stun's end can be checked against it.
            float[] own = enemies.Select(e => e.GetComponent<NavMeshAgent>().speed).ToArray();
            _device.Do("click EquippedConsumable0", "click EquippedConsumable2");
            Assert.Equal(9f, PlayerBase.Instance.Speed, 3);
            // Stun takes 2 off each enemy's speed.
            Assert.Equal(own.Select(s => s - 2), enemies.Select(e => e.GetComponent<NavMeshAgent>().speed));
            _device.Do("wait 5");
            float speedEnd = ConsumableManager.Instance.consumableSpeedEndTime, stunEnd = ConsumableManager.Instance.consumableStunEndTime;
            _device.Do("click EquippedConsumable1");
            // Time moves the running items' ends by the same 30 s as the round's.
            Assert.Equal(speedEnd + 30, ConsumableManager.Instance.consumableSpeedEndTime, 3);
            Assert.Equal(stunEnd + 30, ConsumableManager.Instance.consumableStunEndTime, 3);
            _device.Do("wait 4.5");
            Assert.Equal(9f, PlayerBase.Instance.Speed, 3);
            // The slot's fill shows how much of the item's time is left, nearly none here.
            Assert.InRange(Fill(0), 0.01f, 0.1f);
            _device.Do("wait 0.6");
            Assert.Equal(6f, PlayerBase.Instance.Speed, 3);
            Assert.False(GameObject.FindWithTag("FX_PlayerSmoke").GetComponent<ParticleSystem>().isPlaying);
            Assert.True(ConsumableManager.Instance.consumableStunActive);
            // Stun is still on after Speed has ended.
            Assert.Equal(own.Select(s => s - 2), enemies.Select(e => e.GetComponent<NavMeshAgent>().speed));
            _device.Do("wait 5");
            Assert.Equal(own, enemies.Select(e => e.GetComponent<NavMeshAgent>().speed));
            Assert.False(ConsumableManager.Instance.consumableStunActive);
        }

        /// <summary>
        /// Gravity puts the field at the player, sized by the item, for 30 s; Heal adds a heart, never past 3
        /// (at 3 it is not used); Teleport takes the player to a goal after a second, the caught trigger off
        /// meanwhile.
        /// </summary>
        [Fact]
        public void GravityHealAndTeleport_TheirEffectsAndEnds()
        {
            Enter(1, "Gravity2", "Special_Heal", "Special_Teleport");
            GameObject field = PlayerGravity.Instance.GravityObj;
            _device.Do("click EquippedConsumable0");
            Assert.True(field.activeSelf);
            Assert.Equal(PlayerAt, field.transform.position);
            // Gravity2 sizes the collider and both particle systems.
            Assert.Equal(11f, field.GetComponent<SphereCollider>().radius);
            Assert.Equal(3.1f, field.transform.GetChild(0).GetComponent<ParticleSystem>().startSize, 3);
            Assert.Equal(5.1f, field.transform.GetChild(1).GetComponent<ParticleSystem>().startSize, 3);

            _device.Do("click EquippedConsumable1");
            // Heal at full health is not used: health stays 3 and the slot stays usable.
            Assert.Equal(3, PlayerHealth.Instance.playerHealth);
            Assert.True(Device.Interactable("EquippedConsumable1"));
            _device.Do("goto " + Tagged("AI")[0].name, "wait 0.1");
            Assert.Equal(2, PlayerHealth.Instance.playerHealth);
            _device.Do("click EquippedConsumable1");
            Assert.Equal(3, PlayerHealth.Instance.playerHealth);
            Assert.True(HeartShown(2));
            // A used Heal leaves its slot no longer usable.
            Assert.False(Device.Interactable("EquippedConsumable1"));

            _device.Do("wait 5", "goto CritterSpot1", "click EquippedConsumable2");
            Collider caughtTrigger = Animal.transform.Find("AIPlayerCaughtTrigger").GetComponent<Collider>();
            Assert.False(caughtTrigger.enabled);
            _device.Do("wait 0.9");
            // 0.9 s after the teleport the player is still at the spot (z of -8); by 1.1 s it
            // stands on a goal's x and z.
            Assert.Equal(-8f, PlayerAt.z);
            _device.Do("wait 0.2");
            Assert.Contains(Tagged("Goal"), g => g.transform.position.x == PlayerAt.x && g.transform.position.z == PlayerAt.z);
            Assert.True(caughtTrigger.enabled);

            // 30 s after its use the field is off.
            _device.Do("wait 25");
            Assert.False(field.activeSelf);
        }

        [Theory]
        [InlineData(0, 1, 1, 1)]
        [InlineData(1, 5, 1, 1)]
        [InlineData(2, 10, 1, 2)]
        [InlineData(3, 15, 2, 3)]
        [InlineData(4, 20, 2, 5)]
        [InlineData(5, 30, 2, 7)]
        [InlineData(6, 40, 2, 10)]
        public void EnemiesPerDifficulty_CountsAndSpeeds(int button, int difficulty, int chasers, int guards)
        {
            Enter(button);
            Assert.Equal(difficulty, ObscuredPrefs.GetInt("SelectedDifficulty"));
            GameObject[] ai = Tagged("AI"), guarding = Tagged("AIGuard");
            Assert.Equal((chasers, guards), (ai.Length, guarding.Length));
            float[] speeds = ai.Select(c => (float) c.GetComponent<AIChaser>().ChaserSpeed)
                .Concat(guarding.Select(g => (float) g.GetComponent<AIGuard>().GuardSpeed)).ToArray();
            Assert.Equal(speeds, ai.Concat(guarding).Select(e => e.GetComponent<NavMeshAgent>().speed));
            // Worked numbers: difficulty 15 gives speeds from 3 + 0.75 = 3.75 to 4 + 0.75 = 4.75;
            // difficulty 10 and below gives a single speed.
            float low = difficulty <= 1 ? 2 : difficulty <= 10 ? 2.75f : 3 + difficulty * 0.05f;
            float high = difficulty <= 10 ? low : 4 + difficulty * 0.05f;
            Assert.All(speeds, s => Assert.InRange(s, low, high));
            Assert.Equal(difficulty <= 1 ? 2 : difficulty <= 10 ? 2.75f : 3.5f, (float) AIBase.Speed);
        }

        [Fact]
        public void AGuardChasesWithinItsRadiusAndGoesHomeOutsideIt()
        {
            Enter();
            GameObject guard = Tagged("AIGuard")[0];
            Vector3 post = guard.transform.position;
            // The guard's post index is found by matching its position.
            int index = Enumerable.Range(1, 16).First(i => GameHost.Find("GuardPost" + i).transform.position == post);
            // The posts are paired four apart, 1 with 5 and 5 with 1, so the player stands near
            // the paired post and inside the guard's radius.
            _device.Do("goto GuardPost" + (index > 4 ? index - 4 : index + 4), "wait 1");
            // In one second the guard leaves its post by 2.5 to 3 units toward the player.
            Assert.InRange(Vector3.Distance(guard.transform.position, post), 2.5f, 3f);
            _device.Do("goto CritterSpot1", "wait 1.5");
            // Out of its radius, the guard is back at its post within 1.5 s.
            Assert.InRange(Vector3.Distance(guard.transform.position, post), 0, 0.01f);
        }

        // ---- helpers ----

        /// <summary>
        /// Starts the device with a save of an earlier run: tutorial done, the name, the items it was given (3
        /// of each), Panda and the animals given owned.
        /// </summary>
        private void Start(string name = "Me", params string[] animals)
        {
            string[] items = { "Stun3", "Stun2", "Stun1", "Gravity3", "Gravity2", "Gravity1", "Speed3", "Speed2", "Speed1",
                "Special_Time", "Special_Heal", "Special_Teleport" };
            _device.WriteSave(new SaveData
            {
                CharactersUnlocked = MainScene.Characters.ToDictionary(a => a, a => a == "Panda" || animals.Contains(a) ? 1 : 0),
                SbCloudUsername = name,
                FacebookInviteData = new List<string>(),
                InventoryData = items.ToDictionary(i => i, i => 3),
                LevelStats = new List<LevelStatsObj>(),
                CompletedTutorial = true
            });
            _device.Start();
            // What the first run (the tutorial) set.
            ObscuredPrefs.SetString("Character", "Panda");
        }

        /// <summary>
        /// From the menu into Level_001: level select, level 1, the difficulty button (0 to 6, the ones past 3
        /// unlocked first), the items equipped in the inventory, Play.
        /// </summary>
        private void Enter(int difficultyButton = 1, params string[] items)
        {
            if (_device.Host == null) Start();
            var commands = new List<string> { "click GoToLevelSelect", "click Button_Level1" };
            // Buttons past 3 need the unlock first, and level 1 is clicked again to show them
            // unlocked.
            if (difficultyButton > 3) commands.AddRange(new[] { "click UnlockDifficulties", "click Button_Level1" });
            commands.Add("click Button_DifficultySelect" + difficultyButton);
            if (items.Length > 0) commands.Add("click GoToInventory");
            commands.AddRange(items.Select(i => "click " + i));
            commands.Add("click Play");
            _device.Do(commands.ToArray());
            _device.Until(() => Application.loadedLevelName == "Level_001", "Level_001 loads");
            _device.Do("wait 0.05");
        }

        /// <summary>Picks up the critters of the first spots, each with the given command (Space by default).</summary>
        private void Collect(int count, params string[] pickups)
        {
            for (int i = 0; i < count; i++)
                _device.Do("goto CritterSpot" + (i + 1), i < pickups.Length ? pickups[i] : "key Space", "wait 1.1");
        }

        /// <summary>Ten critters into Goal1 and two coins (or more, lying close), then the round's end: the win panel, and unless
        /// starsShown is false the stars to their end and the round's save.</summary>
        private void WinRound(bool starsShown = true)
        {
            Collect(10);
            _device.Do("goto Goal1");
            // Ten drops 0.25 s apart.
            for (int i = 0; i < 10; i++) _device.Do("key LeftShift", "wait 0.25");
            _device.Do("goto Coin(Clone)", "goto Coin(Clone)");
            Assert.Equal("10", Device.Text("GoalUI"));
            // The save id before the end, so the round's upload can be seen to change it.
            int saved = GameDataManager.LastKnownSaveId;
            SkipTo(0.5f);
            _device.Until(() => Device.Active("WinPanel"), "the round is won");
            if (!starsShown) return;
            _device.Until(() => Bgm.volume > 0, "the stars are shown");
            _device.Until(() => GameDataManager.LastKnownSaveId != saved, "the round's save is uploaded");
        }

        /// <summary>The round's end so many seconds away.</summary>
        private static void SkipTo(float secondsLeft)
        {
            // EndTime is measured on the Time.time clock, so with 0.5 the round ends half a second
            // of game time from now.
            GameTimeManager.Instance.EndTime = Time.time + secondsLeft;
        }

        /// <summary>Leaves that many critters out of the goals (the others put away).</summary>
        private static void Missed(int count)
        {
            List<GameObject> all = EngineHost.Objects.Where(go => go.tag == "Pickup").ToList();
            // The first "count" pickups stay active and the rest are set inactive.
            for (int i = 0; i < all.Count; i++) all[i].SetActive(i < count);
        }

        private static int Stars(SaveData save, int level, int difficulty)
        {
            // -1 when the save has no entry for that level and difficulty.
            return save.LevelStats.FirstOrDefault(s => s.LevelNumber == level && s.Difficulty == difficulty)?.Stars ?? -1;
        }

        private static bool HeartShown(int heart)
        {
            return GameHost.Find("Heart" + heart).transform.Find("Face").gameObject.activeSelf;
        }

        /// <summary>The leaderboard's rows: rank, name, score.</summary>
        private static string[][] Rows()
        {
            Transform content = PanelManager.Instance.PanelsDictionary["Leaderboard"].transform.Find("LeaderBox/ScrollView/Content");
            // Rows that are destroyed but still listed compare as false in Unity and are skipped.
            return content.Cast<Transform>().Where(row => row.gameObject)
                .Select(row => row.Cast<Transform>().Select(cell => cell.GetComponent<Text>().text).ToArray()).ToArray();
        }

        private static float Fill(int slot)
        {
            // Child 1's image shows the item's remaining time as its fill.
            return GameHost.Find("EquippedConsumable" + slot).transform.GetChild(1).GetComponent<Image>().fillAmount;
        }

        private static string[] Open()
        {
            return EngineHost.Objects.Where(go => go.tag == "Panel" && go.activeInHierarchy).Select(go => go.name).ToArray();
        }

        private static GameObject[] Tagged(string tag)
        {
            return GameObject.FindGameObjectsWithTag(tag);
        }

        private static Vector3 PlayerAt => PlayerBase.Instance.transform.position;

        private static Animator Animal => PlayerBase.Instance.PlayerAnimator;

        private static AudioSource Bgm => GameObject.Find("BGM").GetComponent<AudioSource>();
    }
}
