extern alias cloudserver;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Assets.Spellbook.Cloud.Unity;
using CodeStage.AntiCheat.ObscuredTypes;
using CritterCatch.Managers;
using CritterCatchHost;
using Facebook.Unity;
using NUtility.Shared.Logging;
using Spellbook.Cloud.Library;
using UnityEngine;
using Xunit;

namespace Tests.Host
{
    /// <summary>
    /// The menu's jobs, each from its start, as a person types them.
    /// </summary>
    [Collection("Host")]
    public class MainMenuTests : IDisposable
    {
        /// <summary>
        /// The fixture is kept so a test can open a second Device on the same cloud, either as the
        /// same player or as a new one.
        /// </summary>
        private readonly CloudFixture _cloud;
        private readonly Device _device;

        public MainMenuTests(CloudFixture cloud)
        {
            _cloud = cloud;
            // Each test builds its own Device on the shared fixture, and Dispose ends it after the
            // test.
            _device = new Device(cloud);
        }

        public void Dispose()
        {
            _device.Dispose();
        }

        /// <summary>A save an earlier run left: tutorial done, a cloud name, these level stats.</summary>
        public static SaveData Save(int coins = 0, string name = "Me", params (int level, int difficulty, int stars)[] stats)
        {
            // CompletedTutorial is true, so a start with this save goes past the tutorial to the
            // level select. A null name makes the start ask for a cloud name. Each stats tuple is
            // (level, difficulty, stars); for example, (1, 5, 2) is level 1 at difficulty 5 with 2
            // stars.
            return new SaveData
            {
                CharactersUnlocked = new Dictionary<string, int>(),
                CoinData = coins,
                SbCloudUsername = name,
                FacebookInviteData = new List<string>(),
                InventoryData = new Dictionary<string, int>(),
                LevelStats = stats.Select(s => new LevelStatsObj { LevelNumber = s.level, Difficulty = s.difficulty, Stars = s.stars }).ToList(),
                CompletedTutorial = true
            };
        }

        /// <summary>Another player of the game on the cloud stand-in, with a score on a board.</summary>
        public static void PostScore(string cloudKey, string name, string board, int score)
        {
            // The client has its own cloud key, so the score belongs to a player other than the
            // device. The port must match the one the logger test expects in its output.
            var client = new SbCloudClient(new UnityGZipCompression(), "CritterCatchLive", new SpellbookNullLogger());
            Wait(client.Init(IPAddress.Parse(CloudFixture.Address), 26393, cloudKey, name, "CLOUD_SECRET_PLACEHOLDER"));
            // A failed post fails the test here rather than later as a wrong rank on the
            // leaderboard.
            Assert.Equal(SbCloudRequestStatus.Success, Wait(client.SetScore(board, score)).Status);
            client.Disconnect();
        }

        private static T Wait<T>(T request) where T : SbCloudRequest
        {
            // This polls at most 500 times at 10 ms, about 5 seconds. A request that is still
            // pending is returned as it is, so callers must check Status.
            for (int i = 0; i < 500 && request.Status == SbCloudRequestStatus.Pending; i++) Thread.Sleep(10);
            return request;
        }

        [Fact]
        public void StartUpLoadsTheSaveAndAsksForANameOnce()
        {
            // The save has a null cloud name, which is why the name panel opens. The 250 coins
            // must show as the text "250".
            _device.WriteSave(Save(250, null, (1, 1, 2)));
            _device.Start();

            Assert.Equal("250", Device.Text("Coins"));
            Assert.False(Device.Active("Loading"));
            Assert.True(Device.Active("UsernamePanel"));
            _device.Do("click UsernameCancel");
            Assert.False(Device.Active("UsernamePanel"));

            // The second start reads the same data folder, and the panel must not come back once
            // it has been cancelled.
            _device.Do("quit");
            _device.Start();
            Assert.Equal("250", Device.Text("Coins"));
            Assert.False(Device.Active("UsernamePanel"));
        }

        [Fact]
        public void SaveIsWrittenAndComesBackFromTheCloudOnAnotherDataFolder()
        {
            _device.Start();
            _device.Do("call ButtonPress.ShowUnityRewardAd");
            // A nonzero save id marks that the save reached the cloud. Quitting before this would
            // leave the other device nothing to load.
            _device.Until(() => GameDataManager.LastKnownSaveId != 0, "the save reaches the cloud slot");
            // The reward ad credits 100 coins, as in the coin test.
            Assert.Equal(100, _device.ReadSave().CoinData);
            _device.Do("quit");

            // This is the same player id with a data folder that has no save file. Since no file
            // exists there after the start, the 100 coins can only have come from the cloud.
            using (var other = new Device(_cloud, _device.Id))
            {
                other.Start();
                Assert.Equal("100", Device.Text("Coins"));
                Assert.False(File.Exists(other.SavePath));
            }
        }

        [Fact]
        public void FirstRunGoesToTheTutorialThenTheGridShowsUnlocksAndUnlockLevelsOpensAll()
        {
            _device.Start();
            string output = _device.Do("click GoToLevelSelect");
            // The loading panel shows at once, but the scene changes only after a short wait. The
            // output is therefore gathered from both calls.
            Assert.True(Device.Active("LoadingPanel"));
            output += _device.Do("wait 0.1");
            Assert.Contains("[scene] Tutorial", output);
            _device.Do("quit");

            using (var later = new Device(_cloud))
            {
                // Level 1 at difficulty 5 with 2 stars opens level 2 but leaves level 3 locked.
                later.WriteSave(Save(0, "Me", (1, 5, 2)));
                later.Start();
                later.Do("click GoToLevelSelect");
                Assert.True(Device.Interactable("Button_Level2"));
                Assert.False(Device.Active("Button_Level2/Lock"));
                Assert.False(Device.Interactable("Button_Level3"));
                Assert.True(Device.Active("Button_Level3/Lock"));

                // The grid is opened again after UnlockLevels so that it is drawn with the new
                // unlocks.
                later.Do("click UnlockLevels", "click GoToLevelSelect");
                Assert.True(Device.Interactable("Button_Level4"));
                Assert.False(Device.Active("Button_Level4/Lock"));
            }
        }

        [Fact]
        public void DifficultyPanelShowsLocksStarsAndTextAndUnlockDifficultiesOpensAll()
        {
            // Level 1 has two stat entries, with 2 stars and 1 star. The panel opens on Easy
            // showing 2 stars, and button 3 shows Hard with 1 star.
            _device.WriteSave(Save(0, "Me", (1, 5, 2), (1, 15, 1)));
            _device.Start();
            _device.Do("click GoToLevelSelect", "click Button_Level1");

            Assert.True(Device.Active("DifficultySelect"));
            Assert.Equal("Easy", Device.Text("SelectDifficultyText"));
            Assert.True(Device.Active("DifficultyStar2"));
            Assert.False(Device.Active("DifficultyStar3"));
            Assert.True(Device.Interactable("Button_DifficultySelect4"));
            Assert.False(Device.Active("Lock4"));
            Assert.False(Device.Interactable("Button_DifficultySelect5"));
            Assert.True(Device.Active("Lock5"));

            _device.Do("click Button_DifficultySelect3");
            Assert.Equal("Hard", Device.Text("SelectDifficultyText"));
            Assert.True(Device.Active("DifficultyStar1"));
            Assert.False(Device.Active("DifficultyStar2"));

            // Level 1 is opened again so the difficulty locks are redrawn after
            // UnlockDifficulties.
            _device.Do("click UnlockDifficulties", "click Button_Level1");
            Assert.True(Device.Interactable("Button_DifficultySelect6"));
            Assert.False(Device.Active("Lock6"));
        }

        [Fact]
        public void InventoryShowsCostsAndQuantitiesAndEquipsAndUnequips()
        {
            _device.Start();
            // "show" returns the object's tree as text. Stun3 costs 200 and starts with 3 in
            // stock.
            string shown = _device.Do("click GoToInventory", "show Stun3");
            Assert.Contains("ItemCost \"200\"", shown);
            Assert.Contains("Qty \"x3\"", shown);

            // Equipping takes the quantity from x3 to x2, sets slot 0's pref to 1, and makes Stun1
            // not interactable.
            _device.Do("click Stun3");
            Assert.Equal("x2", Device.Text("Stun3/Qty"));
            Assert.False(Device.Interactable("Stun1"));
            Assert.Equal(1, ObscuredPrefs.GetInt("equippedItems0"));
            Assert.Equal("Stun", GameHost.Find("UnequipConsumable0").transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite.name);

            // Unequipping reverses all of that: x3 again, Stun1 interactable, and the slot pref
            // back to 0.
            _device.Do("click UnequipConsumable0");
            Assert.Equal("x3", Device.Text("Stun3/Qty"));
            Assert.True(Device.Interactable("Stun1"));
            Assert.Equal(0, ObscuredPrefs.GetInt("equippedItems0"));
        }

        [Fact]
        public void CharacterSelectChoosesAnOwnedAnimalAndOffersAnUnownedOneUnpaid()
        {
            SaveData save = Save();
            // Only Panda and Cat are owned; every other character is stored with 0.
            foreach (string c in MainScene.Characters) save.CharactersUnlocked[c] = c == "Panda" || c == "Cat" ? 1 : 0;
            _device.WriteSave(save);
            _device.Start();
            _device.Do("click GoToInventory", "click Button_SelectCharacter");

            Assert.Equal("Panda", Device.Text("SelectedCharacterText"));
            Assert.False(Device.Active("CharacterSelectPanel/Cat/LockedCharacter"));
            Assert.True(Device.Active("CharacterSelectPanel/Bear/LockedCharacter"));

            _device.Do("click Cat");
            Assert.Equal("Cat", Device.Text("SelectedCharacterText"));
            Assert.Equal("Cat", ObscuredPrefs.GetString("Character"));
            // The slider values are Cat's: speed 7 and strength 0.6, with strength compared to 3
            // decimal places.
            Assert.Equal(7f, Device.Value("SpeedSlider"));
            Assert.Equal(0.6f, Device.Value("StrengthSlider"), 3);

            _device.Do("click Bear");
            Assert.Equal("You don't own this character", Device.Text("SelectedCharacterText"));
            int coins = int.Parse(Device.Text("Coins"));
            _device.Do("click purchaseChar_Button");
            Assert.True(Device.Active("PurchaseCharacter"));
            // The box shows coins, cost and coins minus cost. From this empty save that reads "0",
            // "1000" and "-1000".
            Assert.Equal(new[] { coins.ToString(), "1000", (coins - 1000).ToString() },
                new[] { "PlayerCoinsAmt", "ItemCostAmt", "PlayerCoinsAfterPurchaseAmt" }.Select(n => Device.Text("PurchaseCharacter/PurchaseBox/" + n)));
            // Completing the purchase unlocks nothing: Bear stays locked and the chosen character
            // stays Cat.
            _device.Do("click CompleteCharacterPurchase", "wait 2");
            Assert.True(Device.Active("CharacterSelectPanel/Bear/LockedCharacter"));
            Assert.Equal("Cat", ObscuredPrefs.GetString("Character"));
        }

        [Fact]
        public void CoinsBuyingStaysUnpaidAnAdAndInvitesCredit()
        {
            _device.Start();
            // The 1000-coin purchase adds nothing, so the coins stay at 0.
            _device.Do("click Button_GetCoins", "click Button_Buy1000");
            Assert.Equal("0", Device.Text("Coins"));

            _device.Do("click Button_WatchAd");
            Assert.Equal("100", Device.Text("Coins"));

            // The button alone credits nothing. Coins come only from the result passed to
            // InvitesSent: two friends take 100 to 300, which is 100 each.
            _device.Do("click Button_FacebookInvite");
            Assert.Equal("100", Device.Text("Coins"));
            FacebookManager.Instance.InvitesSent(new Invites("friend1", "friend2"));
            // The short wait lets the credit reach the coin label.
            _device.Do("wait 0.1");
            Assert.Equal("300", Device.Text("Coins"));
            Assert.Equal(new[] { "friend1", "friend2" }, GameDataManager.FacebookInviteData);
        }

        /// <summary>The answer of an invite dialog that sent invites (the stand-in's dialog is cancelled).</summary>
        private sealed class Invites : IAppRequestResult
        {
            public Invites(params string[] to)
            {
                To = to;
            }

            /// <summary>
            /// Cancelled is false so that the result counts as invites actually sent.
            /// </summary>
            public bool Cancelled => false;
            public IEnumerable<string> To { get; }
        }

        [Fact]
        public void LeaderboardsShowTheBoardMyScoreAllMyScoresAndAListedPlayersScores()
        {
            // The cloud keys carry the device id, so scores posted by other tests on the shared
            // cloud do not mix with these. Board "15" gets 80, 50 and 60, which puts Me at rank 2.
            string bob = "bob" + _device.Id, alice = "alice" + _device.Id;
            PostScore(bob, "Bob", "15", 80);
            PostScore(alice, "Alice", "15", 50);
            PostScore(_device.Id, "Me", "15", 60);
            _device.WriteSave(Save());
            _device.Start();
            _device.Do("click GoToLevelSelect", "click Button_Level1",
                "call SpellbookCloudButtons.DisplayClientScoreAndLeaderboard_Button 20");
            // The board fills in only after the cloud answers, so the test waits for my own score
            // row.
            _device.Until(() => Device.Text("Player_Position/PlayerRow/Score") == "60", "my score shows");

            Assert.Equal("# 2", Device.Text("Player_Position/PlayerRow/Rank"));
            string board = _device.Do("show Content");
            // Rows are ordered by score, highest first: Bob 80, Me 60, Alice 50.
            Assert.True(board.IndexOf("\"Bob\"") < board.IndexOf("\"Me\""));
            Assert.True(board.IndexOf("\"Me\"") < board.IndexOf("\"Alice\""));
            Assert.Equal("Map 1", Device.Text("MapText"));
            Assert.Equal("Easy", Device.Text("DifficultyText"));

            _device.Do("click Button_AllMyScores");
            _device.Until(() => Device.Active("GetAllScores"), "all my scores show");
            Assert.Equal("Me", Device.Text("PlayerName"));
            // The all-scores list writes the rank as "#2", while the player row above writes "#
            // 2".
            Assert.Contains("Map \"Map 1\"\n          Difficulty \"Easy\"\n          Score \"60\"\n          Rank \"#2\"", _device.Do("show GetAllScores"));

            // The third row on the board is Alice's, with a score of 50.
            _device.Do("click Button_CloseAllScores", "click leaderboard_player(Clone) 3");
            _device.Until(() => Device.Active("GetAllScores") && Device.Text("PlayerName") == "Alice", "the third row's scores show");
            Assert.Contains("Score \"50\"", _device.Do("show GetAllScores"));

            _device.Do("click Button_CloseAllScores", "pick Filter 3");
            _device.Until(() => Device.Text("FilterText") == "Day" && !Device.Active("Loading"), "the day's board shows");
            _device.Do("pick Map 4");
            // Map 4 has no scores, so the board shows a single row whose name is "No leaders
            // yet!".
            _device.Until(() => Device.Text("Content/leaderboard_player(Clone)/Username") == "No leaders yet!", "an empty board");
            Assert.Equal("Map 4", Device.Text("MapText"));
        }

        [Fact]
        public void CloudNameIsAskedChecksLettersAndDigitsAndIsSaved()
        {
            _device.Start();
            _device.Do("click Button_Options", "click Button_SetName");
            Assert.True(Device.Active("UsernamePanel"));
            // A space makes the name invalid, so Submit stays not interactable. Only letters and
            // digits pass.
            _device.Do("type UsernameInput Ab 12");
            Assert.False(Device.Interactable("UsernameSubmit"));
            _device.Do("type UsernameInput Ab12", "click UsernameSubmit");
            // The panel closes only after the save, so the test waits rather than asserting at
            // once.
            _device.Until(() => !Device.Active("UsernamePanel"), "the name panel closes after the save");
            Assert.Equal("Ab12", _device.ReadSave().SbCloudUsername);

            // A new Device has no save, so the forced prompt has a name to ask for.
            using (var other = new Device(_cloud))
            {
                other.Start();
                other.Do("call SpellbookCloudManager.ForceAskForUsername");
                other.Until(() => Device.Active("ForceUsername"), "the name is asked before posting");
                other.Do("type ForceUsernameInput Zed9", "click ForceUsernameSubmit");
                other.Until(() => !Device.Active("ForceUsername"), "the forced name is taken");
                Assert.Equal("Zed9", other.ReadSave().SbCloudUsername);
            }
        }

        [Fact]
        public void SettingsSetVolumesQualityAndTheJoystick()
        {
            _device.Start();
            string output = _device.Do("click Button_Options", "slide MusicVolumeSlider 0.8", "slide EfectsVolumeSlider 0.2",
                "toggle JoystickToggle off", "slide QualitySetting 3");

            Assert.Equal(0.8f, ObscuredPrefs.GetFloat("MusicVolume"));
            Assert.Equal(0.8f, GameHost.Find("BGM").GetComponent<AudioSource>().volume);
            Assert.Equal(0.2f, ObscuredPrefs.GetFloat("EffectsVolume"));
            Assert.False(ObscuredPrefs.GetBool("JoystickVisible"));
            Assert.Contains("[audio] Button1", output);
            // The quality slider does not apply at once. It asks for confirmation, and the level
            // stays at 2 until that confirmation stores 3.
            Assert.True(Device.Active("ConfirmQuality"));
            Assert.Equal(2, QualitySettings.GetQualityLevel());

            _device.Do("click Button_QualityConfirm");
            Assert.False(Device.Active("ConfirmQuality"));
            Assert.Equal(3, ObscuredPrefs.GetInt("QualitySetting"));
        }

        [Fact]
        public void EventsPlayTheirSounds()
        {
            _device.WriteSave(Save());
            _device.Start();
            string output = _device.Do("click GoToLevelSelect", "click Button_Level1");
            Assert.Contains("[audio] Button1", output);
            string[] notes = { "SteelDrumsC", "SteelDrumsD", "SteelDrumsE", "SteelDrumsF" };
            // Difficulty buttons 0 to 3 play the notes C, D, E and F in that order.
            for (int i = 0; i < notes.Length; i++)
                Assert.Contains("[audio] " + notes[i], _device.Do("click Button_DifficultySelect" + i));

            // In a round: the critters the drop button lets fall are animals with their own sounds.
            _device.Do("click Play");
            _device.Until(() => Application.loadedLevelName == "Level_001", "Level_001 loads");
            // The 2.1-second wait lets the drop button release critters before the test moves to
            // the cat.
            _device.Do("goto SpawnButton", "wait 2.1", "goto cat");
            Assert.Contains("[audio] Cat Pickup", _device.Do("key Space"));
        }

        [Fact]
        public void BackKeyClosesTheTopPanelAsksToQuitAndKeepsMessageAndNamePanels()
        {
            _device.Start();
            // Escape cancels the pending quality change: the slider goes back to 1 and Options
            // stays open.
            _device.Do("click Button_Options", "slide QualitySetting 2", "key Escape");
            Assert.False(Device.Active("ConfirmQuality"));
            Assert.True(Device.Active("OptionsPanel"));
            Assert.Equal(1, (int) Device.Value("QualitySetting"));

            // The first Escape closes Options and the second asks to quit, leaving the quit
            // confirmation as the only open panel.
            _device.Do("key Escape", "key Escape");
            Assert.Equal("panels: ConfirmQuitGame\n", _device.Do("panels"));
            // Escape closes neither the message nor, below, the forced name panel.
            _device.Do("click QuitNo", "call MessageManager.DisplayMessage Hello", "key Escape");
            Assert.True(Device.Active("Message"));
            Assert.Equal("Hello", Device.Text("MessageText"));

            _device.Do("click MessageOk", "call SpellbookCloudManager.ForceAskForUsername");
            _device.Until(() => Device.Active("ForceUsername"), "the name is asked");
            _device.Do("key Escape");
            Assert.True(Device.Active("ForceUsername"));
        }

        [Fact]
        public void GooglePlaySignInAndOutWithTheAccountLabel()
        {
            _device.Start();
            string output = _device.Do("click Button_Social", "click Button_GoogleLogin");
            Assert.Equal("Google: Player", Device.Text("GoogleAccountUsername"));
            // This waits out any delayed work after sign-in, so an exception it throws shows up in
            // the output.
            output += _device.Do("wait 10.1");
            Assert.Empty(GooglePlayManager.Instance.GoogleFriends);
            _device.Do("click Button_GoogleLogout");
            Assert.Equal("Google: Not signed-in", Device.Text("GoogleAccountUsername"));
            Assert.DoesNotContain("[exception]", output);
        }

        [Fact]
        public void FacebookNameLabelAndScoreShare()
        {
            _device.Start();
            string output = _device.Do("click Button_Social", "call ButtonPress.ShowFacebookUsername", "click Button_FacebookShare");
            Assert.Equal("Facebook: Player", Device.Text("FacebookAccountUsername"));
            // The message text is passed as the assertion message, so a failure shows what was
            // displayed.
            Assert.False(Device.Active("Message"), Device.Text("MessageText"));
            Assert.DoesNotContain("[exception]", output);
        }

        [Fact]
        public void DeleteTheSaveAndClearThePreferences()
        {
            _device.WriteSave(Save(50, "Me", (1, 1, 3)));
            _device.Start();
            _device.Do("click Button_Options", "click Button_DeleteSave");
            Assert.False(File.Exists(_device.SavePath));
            Assert.Empty(GameDataManager.LevelStats);

            _device.Do("click Button_ClearPrefs");
            // Clearing resets both PlayerPrefs and ObscuredPrefs. The coin label is refreshed by
            // hand before it is read.
            Assert.Equal(0, PlayerPrefs.GetInt("HowManyTimesRun"));
            Assert.Equal(0f, ObscuredPrefs.GetFloat("MusicVolume"));
            _device.Do("call ButtonPress.UpdateCoinText");
            Assert.Equal("0", Device.Text("Coins"));
        }

        [Fact]
        public void OfflineStartShowsNotConnectedAndUsesTheLocalSave()
        {
            _device.WriteSave(Save(70));
            // Offline, the start shows the message and still uses the local save. The next online
            // start shows no message.
            _device.Start(online: false);
            Assert.True(Device.Active("Message"));
            Assert.Equal("You are currently not connected to the Internet", Device.Text("MessageText"));
            Assert.Equal("70", Device.Text("Coins"));
            Assert.False(Device.Active("Loading"));

            _device.Do("quit");
            _device.Start();
            Assert.False(Device.Active("Message"));
        }

        [Fact]
        public void RatingPromptOnTheSixthStartAndStorePagesAndFrameSettings()
        {
            // Only the sixth start shows the rating prompt. Every earlier start quits, so each
            // loop pass counts as a separate start.
            for (int start = 1; start <= 6; start++)
            {
                _device.Start();
                Assert.Equal(start == 6, Device.Active("RateApp"));
                if (start < 6) _device.Do("quit");
            }
            Assert.Equal(60, Application.targetFrameRate);
            Assert.Equal(0, QualitySettings.vSyncCount);
            Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);

            Assert.Contains("[url] http://play.google.com/store/apps/details?id=com.examplegames.CritterCatch", _device.Do("click RateGame"));
            // After the rate click, HasRated is 1 and the prompt is closed.
            Assert.Equal(1, PlayerPrefs.GetInt("HasRated"));
            Assert.False(Device.Active("RateApp"));
            Assert.Contains("[url] http://www.games.example/", _device.Do("click MoreGames"));
        }

        [Fact]
        public void ExampleCloudPass()
        {
            _device.Start();
            _device.Do("call ExampleSpellbookCloudManager.Begin");
            _device.Until(() => _device.Host.Output.Contains("Get scoreboard success!"), "the example pass ends");
            string output = _device.Host.Output;
            foreach (string line in new[] { "Connection Success!", "Add key request success!", "Set my blob success!",
                         "Got blob back: 1800 bytes", "Set my score success!", "Get my score success!", "Scoreboard: Lifetime Kills" })
                Assert.Contains("[log] " + line + "\n", output);
            // Each scoreboard entry is logged as " - name - Score: n".
            Assert.Contains(" - TestGai - Score: 1\n", output);
            Assert.DoesNotContain("Weird problem", output);

            // A later start connects as the same player again.
            _device.Do("quit");
            _device.Start();
            _device.Do("call ExampleSpellbookCloudManager.Begin");
            _device.Until(() => _device.Host.Output.Contains("Get scoreboard success!"), "the second pass ends");
            Assert.Contains("[log] Connection Success!\n", _device.Host.Output);
        }

        [Fact]
        public void GooglePlaySavedGameOpenSaveLoadDelete()
        {
            _device.WriteSave(Save(10));
            _device.Start();
            // A save and then a load leaves loading unfinished. After a delete, the next load
            // finishes, which is checked below.
            string output = _device.Do("call GooglePlayManagerOLD.SaveGame", "wait 0.1", "call GooglePlayManagerOLD.LoadGame", "wait 0.1");
            Assert.False(LoadManager.Instance.DoneLoading);

            output += _device.Do("call GooglePlayManagerOLD.DeleteGame", "wait 0.1", "call GooglePlayManagerOLD.LoadGame", "wait 0.1",
                "call GooglePlayManagerOLD.GooglePlayLeaderboards");
            Assert.True(LoadManager.Instance.DoneLoading);
            Assert.DoesNotContain("[error]", output);
            Assert.DoesNotContain("[exception]", output);
        }

        [Fact]
        public void UnityCloudLoggerWritesTheClientsLogToTheConsole()
        {
            _device.Start();
            var client = new SbCloudClient(new UnityGZipCompression(), "CritterCatchLive", new SpellbookUnityCloudLogger());
            // This logger writes the client's log lines into the host output, each one prefixed
            // with "[log]".
            SbCloudRequestInit init = client.Init(IPAddress.Parse(CloudFixture.Address), 26393, _device.Id, "Logged", "CLOUD_SECRET_PLACEHOLDER");
            _device.Until(() => init.Status != SbCloudRequestStatus.Pending, "the init is answered");
            client.Disconnect();
            string output = _device.Host.Output;
            Assert.Contains("[log] SbCloudClient.Init: Server at " + CloudFixture.Address + ":26393\n", output);
            Assert.Contains("[log] SbCloudClient.Send: SbCloudRequestInit", output);
            Assert.Contains("[log] SbCloudClient.Received: Result: SbCloudResultGotPlayer", output);
        }
    }
}
