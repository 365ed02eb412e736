using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CodeStage.AntiCheat.ObscuredTypes;
using CritterCatch.Managers;
using UnityEngine;
using Xunit;
using static Tests.Host.MainMenuTests;

namespace Tests.Host
{
    /// <summary>
    /// The rules the menu's jobs rest on, through the game as it runs.
    /// </summary>
    [Collection("Host")]
    public class MainMenuRuleTests : IDisposable
    {
        private readonly CloudFixture _cloud;
        private readonly Device _device;

        public MainMenuRuleTests(CloudFixture cloud)
        {
            _cloud = cloud;
            _device = new Device(cloud);
        }

        public void Dispose()
        {
            _device.Dispose();
        }

        [Fact]
        public void LevelGridShowsTheLeastStarsOverAllDifficultiesAndAStarUnlocksTheNextLevel()
        {
            int[] difficulties = { 1, 5, 10, 15, 20, 30, 40 };
            // Tuples are (level, difficulty, stars). Level 1 has 3 stars everywhere but 2 at
            // difficulty 5, so its grid shows 2. Level 2 has stars only at difficulty 1, so its
            // least is 0, yet level 3 still opens.
            var stats = difficulties.Select(d => (1, d, d == 5 ? 2 : 3)).Concat(new[] { (2, 1, 3), (3, 1, 0) }).ToArray();
            _device.WriteSave(Save(0, "Me", stats));
            _device.Start();
            _device.Do("click GoToLevelSelect");

            // Level 3 has no stars, so level 4 stays locked.
            Assert.True(Device.Active("Button_Level1/StarOn2"));
            Assert.False(Device.Active("Button_Level1/StarOn3"));
            Assert.False(Device.Active("Button_Level2/StarOn1"));
            Assert.True(Device.Interactable("Button_Level3"));
            Assert.False(Device.Interactable("Button_Level4"));
            Assert.True(Device.Active("Button_Level4/Lock"));
        }

        [Fact]
        public void DifficultyButtonOpensOnAStarOfTheOneBeforeAndTheLastIsNeverChecked()
        {
            _device.WriteSave(Save(0, "Me", (1, 30, 1), (1, 20, 0), (2, 40, 3)));
            _device.Start();
            _device.Do("click GoToLevelSelect", "click Button_Level1");
            Assert.True(Device.Interactable("Button_DifficultySelect3"));
            Assert.False(Device.Interactable("Button_DifficultySelect5"));
            Assert.True(Device.Interactable("Button_DifficultySelect6"));
            Assert.False(Device.Active("Lock6"));

            // Clicking another level while the panel is open sets the buttons again for that
            // level.
            _device.Do("click Button_Level2");
            Assert.False(Device.Interactable("Button_DifficultySelect6"));
            Assert.True(Device.Active("Lock6"));
        }

        [Fact]
        public void DifficultyTextBands()
        {
            _device.Start();
            var bands = new[]
            {
                (-1, "Novice"), (4, "Novice"), (5, "Easy"), (9, "Easy"), (10, "Normal"), (14, "Normal"), (15, "Hard"),
                (19, "Hard"), (20, "Very Hard"), (29, "Very Hard"), (30, "Master"), (39, "Master"), (40, "Insane"),
                (49, "Insane"), (50, "Normal")
            };
            // Bands are 5 wide up to 20, then 10 wide; 50 is past them all and reads "Normal".
            foreach ((int difficulty, string text) in bands)
                Assert.Equal(text, UIManager.Instance.DifficultyToText(difficulty));
        }

        [Fact]
        public void OneItemPerFamilyInThreeSlots()
        {
            _device.Start();
            _device.Do("click GoToInventory", "click Stun3", "call ButtonManager.Stun2");
            Assert.Equal(0, ObscuredPrefs.GetInt("equippedItems1"));
            Assert.Equal("x3", Device.Text("Stun2/Qty"));

            _device.Do("click Gravity1", "call ButtonManager.SpecialTime", "call ButtonManager.SpecialTime", "call ButtonManager.SpecialHeal");
            // The three slots are the keys equippedItems0 to equippedItems2.
            Assert.Equal(new[] { 1, 6, 10 }, Enumerable.Range(0, 3).Select(i => ObscuredPrefs.GetInt("equippedItems" + i)));
            Assert.Equal("x2", Device.Text("Special_Time/Qty"));
            Assert.Equal("x3", Device.Text("Special_Heal/Qty"));
            Assert.False(Device.Interactable("Special_Time"));
            Assert.True(Device.Interactable("Special_Heal"));
        }

        [Fact]
        public void AnItemOutOfStockIsBoughtWithEnoughCoinsElseCoinsAreOffered()
        {
            SaveData save = Save(250);
            foreach (string item in new[] { "Stun3", "Stun2", "Stun1", "Gravity3", "Gravity2", "Gravity1", "Speed3", "Speed2",
                         "Speed1", "Special_Time", "Special_Heal", "Special_Teleport" })
                save.InventoryData[item] = item.EndsWith("3") ? 0 : 3;
            _device.WriteSave(save);
            _device.Start();
            _device.Do("click GoToInventory", "click Stun3");
            Assert.True(Device.Active("PurchaseItem"));
            Assert.Equal("250", Device.Text("PurchaseItem/PurchaseBox/PlayerCoinsAmt"));
            // 250 coins less the cost of 200 leaves 50.
            Assert.Equal("200", Device.Text("PurchaseItem/PurchaseBox/ItemCostAmt"));
            Assert.Equal("50", Device.Text("PurchaseItem/PurchaseBox/PlayerCoinsAfterPurchaseAmt"));

            _device.Do("click CompleteItemPurchase");
            Assert.False(Device.Active("PurchaseItem"));
            Assert.Equal("50", Device.Text("InventoryCoins"));
            // A bought item is also equipped, and its stock goes from 0 to 1.
            Assert.Equal(1, ObscuredPrefs.GetInt("equippedItems0"));
            Assert.Equal(1, _device.ReadSave().InventoryData["Stun3"]);

            _device.Do("click Gravity3");
            // 50 coins is short of the price, so coins are offered instead.
            Assert.True(Device.Active("GetFunds"));
            Assert.Equal("50", Device.Text("Coins"));
        }

        [Fact]
        public void LeaderboardKeyIsLevelThenDifficultyAndTheDropdownsConvert()
        {
            // The key 320 is level 3 at difficulty 20; the device id keeps the player id apart
            // from other runs.
            PostScore("carol" + _device.Id, "Carol", "320", 42);
            _device.WriteSave(Save());
            _device.Start();
            _device.Do("call SpellbookCloudButtons.DisplayClientScoreAndLeaderboard_Button 20");
            _device.Until(() => Device.Active("Leaderboard") && !Device.Active("Loading"), "the leaderboard opens");
            _device.Do("pick Map 3");
            _device.Until(() => Device.Text("Content/leaderboard_player(Clone)/Username") == "No leaders yet!", "board 30 shows");
            // No scores behind the empty board's row or my own: the loading panel closes, no time-out is shown.
            _device.Do("click leaderboard_player(Clone)");
            _device.Until(() => !Device.Active("Loading"), "the row's scores are looked up");
            _device.Do("click Button_AllMyScores");
            _device.Until(() => !Device.Active("Loading"), "my scores are looked up");
            Assert.False(Device.Active("Message"));
            // Dropdown value 5 converts back to difficulty 20, so board 320 shows.
            _device.Do("pick Difficulty 5");
            _device.Until(() => Device.Text("Content/leaderboard_player(Clone)/Username") == "Carol", "board 320 shows");
            Assert.Equal("Map 3", Device.Text("MapText"));
            Assert.Equal("Very Hard", Device.Text("DifficultyText"));

            SpellbookCloudDisplay display = SpellbookCloudDisplay.Instance;
            int[] difficulties = { 1, 5, 10, 15, 20, 30, 40 };
            for (int i = 0; i < difficulties.Length; i++)
            {
                // Converter and ReConvert map the seven difficulties to 1 to 7 and back; values
                // off that list give null.
                Assert.Equal(i + 1, display.DifficultyConverter(difficulties[i]));
                Assert.Equal(difficulties[i], display.DifficultyReConvert(i + 1));
            }
            Assert.Null(display.DifficultyConverter(2));
            Assert.Null(display.DifficultyReConvert(0));
            Assert.Null(display.DifficultyReConvert(8));
            Assert.Equal(new[] { "Map 2", "Hard" }, display.LeaderboardConverter(215));
            Assert.Equal(new[] { "Map 4", "Insane" }, display.LeaderboardConverter(440));
            Assert.Equal(new string[] { null, null }, display.LeaderboardConverter(99));
        }

        [Fact]
        public void NameIsLettersAndDigitsNotEmptyAndCancelKeepsTheOldOne()
        {
            _device.WriteSave(Save());
            _device.Start();
            _device.Do("click Button_Options", "click Button_SetName");
            Assert.Equal("Me", CritterCatchHost.GameHost.Find("UsernameInput").GetComponent<UnityEngine.UI.InputField>().text);
            Assert.False(Device.Interactable("UsernameSubmit"));
            // "é9" is turned down, so only ASCII letters and digits pass, not every Unicode
            // letter.
            foreach ((string name, bool allowed) in new[] { ("Ab1", true), ("", false), ("Ab_1", false), ("Ab 1", false), ("ab", true), ("é9", false) })
            {
                _device.Do("type UsernameInput " + name);
                Assert.Equal(allowed, Device.Interactable("UsernameSubmit"));
            }
            _device.Do("click UsernameCancel");
            Assert.False(Device.Active("UsernamePanel"));
            Assert.Equal("Me", GameDataManager.SbCloudUsername);
        }

        /// <summary>
        /// A pause while the start-up load waits for the cloud's answer drops the connection (OnApplicationPause
        /// calls Disconnect): the load ends on the local save, and a later save connects again.
        /// </summary>
        [Fact]
        public void ADisconnectWhileConnectingEndsTheLoadAndALaterSaveConnectsAgain()
        {
            TcpListener silent = null;
            for (int last = 50; silent == null; last++)
            {
                silent = new TcpListener(IPAddress.Parse("127.0.0." + last), 26393);
                try
                {
                    silent.Start();
                }
                catch (SocketException) when (last < 70)
                {
                    silent = null;
                }
            }
            try
            {
                _device.Start(true, "Main");
                // A cloud that takes the connection and does not answer.
                Environment.SetEnvironmentVariable("HOST_MAP", _cloud.HostMap.Replace("cloud.spellbook.com=" + CloudFixture.Address,
                    "cloud.spellbook.com=" + ((IPEndPoint) silent.LocalEndpoint).Address));
                // Pending turns true once the game's connection sits in the listener's backlog.
                _device.Until(() => silent.Pending(), "the init is sent");
                _device.Do("call SpellbookCloudManager.Disconnect");
                // Restored before the load ends, so the later save reaches the fixture's cloud and
                // not the silent listener.
                Environment.SetEnvironmentVariable("HOST_MAP", _cloud.HostMap);
                _device.Until(() => LoadManager.IsDoneLoading, "the start-up load ends");
                // A paid ad adds coins and saves, so this call is what sends a save to the cloud.
                _device.Do("call ButtonPress.ShowUnityRewardAd");
                _device.Until(() => GameDataManager.LastKnownSaveId != 0, "the save reaches the cloud slot");
            }
            finally
            {
                // Stopped in finally so the address and port are freed even when a wait above
                // fails.
                silent.Stop();
            }
        }

        [Fact]
        public void FourAdsInSixHoursThenTheLimitMessage()
        {
            _device.Start();
            // On a device whose dates read day first, the stamp written in the invariant format still reads back.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                // Four ads pay 100 each; the fifth shows the limit.
                for (int i = 0; i < 5; i++) _device.Do("call ButtonPress.ShowUnityRewardAd");
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal("400", Device.Text("Coins"));
            Assert.Equal("You have reached the limit of 4 ads every 6 hours, please use our other ways to buy/earn coins - 6 hours remaining.",
                Device.Text("MessageText"));

            // The stamp is written in the invariant format, the one the game reads back.
            PlayerPrefs.SetString("UnityAdsTimer", DateTime.UtcNow.AddHours(-5.5).ToString(CultureInfo.InvariantCulture));
            _device.Do("call ButtonPress.ShowUnityRewardAd");
            // Half an hour of the 6 left shows as 1 hour.
            Assert.EndsWith(" - 1 hours remaining.", Device.Text("MessageText"));
            Assert.Equal("400", Device.Text("Coins"));

            // Past 6 hours the window starts again: the ad pays and the count restarts at 1.
            PlayerPrefs.SetString("UnityAdsTimer", DateTime.UtcNow.AddHours(-7).ToString(CultureInfo.InvariantCulture));
            _device.Do("call ButtonPress.ShowUnityRewardAd");
            Assert.Equal("500", Device.Text("Coins"));
            Assert.Equal(1, PlayerPrefs.GetInt("UnityAdsLimit"));
        }

        [Fact]
        public void QualityCountsDownAndCancelOrTimeOutRestoresTheSavedOne()
        {
            _device.Start();
            // Slider value 4 is quality level 3; after 3.5 of the 10 seconds the text shows 6.
            _device.Do("click Button_Options", "slide QualitySetting 4", "wait 3.5");
            Assert.Equal("canceling in \n6 Seconds", Device.Text("qualitySeconds"));
            Assert.Equal(3, QualitySettings.GetQualityLevel());
            _device.Do("click Button_QualityCancel");
            Assert.False(Device.Active("ConfirmQuality"));
            Assert.Equal(1, (int) Device.Value("QualitySetting"));
            Assert.Equal(0, QualitySettings.GetQualityLevel());

            // At 9.8 seconds the prompt is still up; at 10.2 it has timed out and the saved level
            // is back.
            _device.Do("slide QualitySetting 5", "wait 9.8");
            Assert.True(Device.Active("ConfirmQuality"));
            _device.Do("wait 0.4");
            Assert.False(Device.Active("ConfirmQuality"));
            Assert.Equal(1, (int) Device.Value("QualitySetting"));
            Assert.Equal(1, ObscuredPrefs.GetInt("QualitySetting"));
            Assert.Equal(0, QualitySettings.GetQualityLevel());
        }

        [Fact]
        public void RatingPromptOnEveryFifthEarlierStartUntilRated()
        {
            _device.Start();
            _device.Do("quit");
            // 10 earlier starts is a multiple of 5 and asks; 11 does not; 15 does not once rated.
            foreach ((int runs, int rated, bool asked) in new[] { (10, 0, true), (11, 0, false), (15, 1, false) })
            {
                PlayerPrefs.SetInt("HowManyTimesRun", runs);
                PlayerPrefs.SetInt("HasRated", rated);
                _device.Start();
                Assert.Equal(asked, Device.Active("RateApp"));
                _device.Do("quit");
            }
        }

        [Fact]
        public void CloudSaveWinsOverAnOlderLocalSaveAndTheLocalOneStaysWhenTheCloudHasNothingNewer()
        {
            _device.Start();
            _device.Do("call ButtonPress.ShowUnityRewardAd");
            _device.Until(() => GameDataManager.LastKnownSaveId != 0, "the save reaches the cloud slot");
            _device.Do("quit");

            // Same id, so both devices share the first one's cloud slot.
            using (var other = new Device(_cloud, _device.Id))
            {
                other.WriteSave(Save(5));
                other.Start();
                // The local save has no cloud id, so the cloud's 100 coins replace its 5.
                Assert.Equal("100", Device.Text("Coins"));
                int cloudId = GameDataManager.LastKnownSaveId;
                other.Do("quit");

                SaveData local = Save(7);
                // Carrying the cloud's latest id marks the local save as not older, so its 7 coins
                // stay.
                local.LastKnownSaveId = cloudId;
                other.WriteSave(local);
                other.Start();
                Assert.Equal("7", Device.Text("Coins"));
            }
        }
    }
}
