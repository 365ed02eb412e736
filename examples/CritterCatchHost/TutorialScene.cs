using CritterCatch.Managers;
using CritterCatch.Map;
using UnityEngine;
using static CritterCatchHost.SceneKit;

namespace CritterCatchHost
{
    /// <summary>
    /// The Tutorial scene (build index 6). GameManager adds no managers here, so the scene holds them: the
    /// UI references UIManager takes from the inspector, the timer (started before Tutorial pushes its end
    /// away), the items, the end of round flags. Along a line from the player: the step 1 trigger, a critter,
    /// a coin, the goal; the walls the steps raise. Tutorial sits on the player, whose capsule meets the
    /// step 1 trigger.
    /// </summary>
    public static class TutorialScene
    {
        public static void Build()
        {
            LevelScene.Stage();
            Transform canvas = Ui("Canvas", null).transform;
            Transform hud = LevelScene.Hud(canvas, false);
            GameObject[] steps =
            {
                Step("Tutorial1", canvas, "Walk to the flag"),
                Step("Tutorial2", canvas, "Pick up the critter"),
                Step("Tutorial3", canvas, "Collect the coin"),
                Step("TutorialInventory", canvas, "Inventory"),
                Step("Tutorial4", canvas, "Equip the gravity item"),
                Step("Tutorial5", canvas, "Use the gravity item"),
                Step("Tutorial6Panel", canvas, "Drop the critter in the goal")
            };
            GameObject win = Panel("WinPanel", canvas);
            Label("WinText", win.transform, "Tutorial complete!");
            LevelScene.Options(canvas);
            LevelScene.Message(canvas);
            // The panels the back key looks up besides its own: the loading cover, the inventory and lose panels.
            Label("LoadingText", Panel("Loading", canvas).transform, "Loading...");
            Panel("Inventory", canvas);
            Panel("LosePanel", canvas);
            LevelScene.BackKey(canvas);

            GameObject controller = Obj("GameController", null, null, typeof(GameManager));
            var ui = controller.AddComponent<UIManager>();
            ui.DisplayGoalCount = hud.Find("GoalUI").GetComponent<TMPro.TextMeshProUGUI>();
            ui.DisplayObjectCarried = hud.Find("ObjCarriedUI").GetComponent<TMPro.TextMeshProUGUI>();
            ui.DisplayGameTime = hud.Find("GameTimeUI").GetComponent<TMPro.TextMeshProUGUI>();
            ui.DisplayCoins = hud.Find("CoinUI").GetComponent<TMPro.TextMeshProUGUI>();
            ui.DisplayHealth = hud.Find("HealthUI").gameObject;
            ui.DisplayUltimateJoystickBase = hud.Find("Joystick/Joy_Base").gameObject;
            ui.DisplayUltimateJoystick = hud.Find("Joystick/Joy_Joystick").gameObject;
            controller.AddComponent<ButtonManager>();
            controller.AddComponent<PanelManager>();
            controller.AddComponent<GameTimeManager>().WorldStartTime = 120;
            controller.AddComponent<ConsumableManager>();
            controller.AddComponent<EndGameManager>();
            LevelScene.Managers();

            var tutorial = LevelScene.Player(Vector3.zero).AddComponent<Tutorial>();
            tutorial.Tutorial1 = steps[0];
            tutorial.Tutorial2 = steps[1];
            tutorial.Tutorial3 = steps[2];
            tutorial.TutorialInventory = steps[3];
            tutorial.Tutorial4 = steps[4];
            tutorial.Tutorial5 = steps[5];
            tutorial.Tutorial6Panel = steps[6];
            tutorial.WinPanel = win;
            tutorial.EquippedConsumable0 = hud.Find("ConsumablesUI/EquippedConsumable0").gameObject;
            Button("Button_EquipGravity", steps[3].transform, tutorial.EquipGravity);

            Own<Goal>();
            LevelScene.Goal("Goal1", new Vector3(25, 0, 0));
            Obj("Step1Trigger", null, "Step1Trigger", typeof(SphereCollider)).transform.position = new Vector3(5, 0, 0);
            LevelScene.Critter(Obj("rabbit")).transform.position = new Vector3(10, 0, 0);
            Obj("Coin", null, "Coin", typeof(SphereCollider)).transform.position = new Vector3(15, 0, 0);
            Obj("Wall1", null, null, typeof(Animator)).transform.position = new Vector3(12, 0, 5);
            Obj("Wall2", null, null, typeof(Animator)).transform.position = new Vector3(20, 0, 5);
        }

        /// <summary>A prompt, hidden until its step shows it.</summary>
        static GameObject Step(string name, Transform canvas, string text)
        {
            GameObject step = Ui(name, canvas);
            Label(name + "Text", step.transform, text);
            step.SetActive(false);
            return step;
        }
    }
}
