using System;
using System.Linq;
using CritterCatch.Managers;
using CritterCatchHost;
using UnityEngine;
using Xunit;

namespace Tests.Host
{
    /// <summary>The tutorial a first run goes to, and the order of its steps.</summary>
    [Collection("Host")]
    public class TutorialTests : IDisposable
    {
        private readonly Device _device;

        public TutorialTests(CloudFixture cloud)
        {
            _device = new Device(cloud);
        }

        public void Dispose()
        {
            _device.Dispose();
        }

        [Fact]
        public void TheFirstRunPlaysTheTutorialToItsEndAndBackToTheMenu()
        {
            Begin();
            string[] prompts = { "Tutorial1", "Tutorial2", "Tutorial3", "Tutorial4", "Tutorial5", "Tutorial6Panel", "WinPanel" };
            Assert.Equal(new[] { "Tutorial1" }, Shown(prompts));
            _device.Do("goto Step1Trigger", "goto rabbit", "key Space", "wait 1.2");
            Assert.Equal(new[] { "Tutorial3" }, Shown(prompts));
            _device.Do("goto Coin", "wait 1.1");
            Assert.Equal(new[] { "Tutorial4" }, Shown(prompts));
            Assert.True(Device.Active("TutorialInventory"));
            _device.Do("click Button_EquipGravity", "wait 4.1");
            Assert.Equal(new[] { "Tutorial5" }, Shown(prompts));
            _device.Do("click EquippedConsumable0", "wait 1.1");
            Assert.Equal(new[] { "Tutorial6Panel" }, Shown(prompts));
            _device.Do("goto Goal1", "key LeftShift", "wait 2");
            Assert.Equal(new[] { "WinPanel" }, Shown(prompts));
            Assert.True(GameDataManager.CompletedTutorial);
            _device.Until(() => Application.loadedLevelName == "Main", "the menu loads");
            _device.Until(() => _device.ReadSave().CompletedTutorial, "the tutorial is saved as done");
            // The menu's copy of LoadManager was destroyed in Awake, so it started no second load that would stop
            // later saves.
            Assert.True(LoadManager.IsDoneLoading);
            _device.Do("click GoToLevelSelect", "wait 0.5");
            Assert.Equal("Main", Application.loadedLevelName);
            Assert.True(Device.Active("LevelSelect"));
        }

        /// <summary>
        /// The item can be used only once it is equipped and shown (step 5); a critter already in the goal ends
        /// the tutorial only when the gravity item is used after that (step 6), and only once the step 1 flag
        /// was touched.
        /// </summary>
        [Fact]
        public void TheStepsGoInOrder()
        {
            Begin();
            _device.Do("goto rabbit", "key Space", "wait 1.2", "goto Goal1", "key LeftShift", "wait 1");
            Assert.Equal("1", Device.Text("GoalUI"));
            Assert.Contains("is not interactable", _device.Do("click EquippedConsumable0"));
            Assert.False(Tutorial.Instance._hasStep1);
            _device.Do("goto Coin", "wait 1.1", "click Button_EquipGravity", "wait 2");
            Assert.False(Device.Interactable("EquippedConsumable0"));
            _device.Do("wait 2.1");
            Assert.False(Tutorial.Instance._hasStep7);
            _device.Do("click EquippedConsumable0", "wait 1");
            Assert.False(Tutorial.Instance._hasStep7);
            _device.Do("goto Step1Trigger", "wait 0.1");
            Assert.True(Tutorial.Instance._hasStep7);
            _device.Do("wait 2");
            Assert.True(Device.Active("WinPanel"));
        }

        /// <summary>A new player's first run: the menu, then the tutorial from the level select.</summary>
        private void Begin()
        {
            _device.Start();
            _device.Do("click GoToLevelSelect");
            _device.Until(() => Application.loadedLevelName == "Tutorial", "the tutorial loads");
            _device.Do("wait 0.05");
        }

        private static string[] Shown(string[] names)
        {
            return names.Where(Device.Active).ToArray();
        }
    }
}
