/*
 * Runs the tutorial as a chain of steps, each recorded by one _hasStep flag and shown through its
 * own UI object. Update polls game counters every frame, such as pickups held, coins and goals
 * reached and whether the gravity consumable is active, and advances a step only once earlier
 * flags are set. The trigger handler, EquipGravity and delayed coroutines set the other flags. The
 * last step marks the tutorial complete, saves, and returns to the Main scene.
 */
#region

using CritterCatch.Managers;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class Tutorial : UnitySingleton<Tutorial>
{
    public bool _hasStep1;
    public bool _hasStep2;
    public bool _hasStep3;
    public bool _hasStep4;
    public bool _hasStep5;
    public bool _hasStep6;
    public bool _hasStep7;


	public GameObject Tutorial1;
	public GameObject Tutorial2;
	public GameObject Tutorial3;
	public GameObject TutorialInventory;
	public GameObject Tutorial4;
	public GameObject Tutorial5;
	public GameObject Tutorial6Panel;
	public GameObject WinPanel;
	public GameObject EquippedConsumable0;

    [UsedImplicitly]
    private void Start()
    {
        Tutorial1.SetActive(true);

        // Setup the ConsumableManager for the tutorial
        ConsumableManager.Instance.equippedArray = new int[3];

        // Setup the ConsumableGravity UI elements
        UIManager.Instance.EquippedConsumablesUI("InGamePanel");

        // Extend the end time so the tutorial does not run out
        GameTimeManager.Instance.EndTime += 500000;
    }

    [UsedImplicitly]
    private void Update()
    {
        // Player touches coin with net step 1 
        if (!_hasStep2 && CritterCatch.Player.PlayerPickup.Instance.PickupCount >= 1)
        {
            Tutorial2.SetActive(false);
            Tutorial3.SetActive(true);

            // Needs an object named Wall1 with an Animator in the scene.
            GameObject.Find("Wall1").GetComponent<Animator>().SetBool("Wall1", true);

            _hasStep2 = true;
        }

        // Player picks up a coin step 2
        if (!_hasStep3 && CritterCatch.Map.Goal.Instance.CoinCount >= 1)
        {
            StartCoroutine(EquipScreen());
        }

		// Waits for the gravity equip (step 4) and the delayed prompt (step 5), then for the
		// player to activate the consumable.
		if (!_hasStep6 && _hasStep5 && _hasStep4 && ConsumableManager.Instance.consumableGravityActive)
        {
			StartCoroutine(Tutorial6());
			// Setting the flag in the same frame keeps this branch from starting Tutorial6 again
			// next frame.
			_hasStep6 = true;
        }

        // Player carries coin to end step 4
		if (!_hasStep7 && _hasStep6 && _hasStep5 && _hasStep4 && _hasStep3 && _hasStep2 && _hasStep1 && CritterCatch.Map.Goal.Instance.GoalCount >= 1)
        {
            // Set before the save and end coroutines start, so this branch runs only once.
            _hasStep7 = true;
            GameDataManager.CompletedTutorial = true;
            // Save Data To Server
			StartCoroutine(SaveManager.Instance.Save(CritterCatchConstants.SaveIndex.MainSave, true));
            
            StartCoroutine(EndTutorial());
        }
    }

    [UsedImplicitly]
    private void OnTriggerEnter(Component other)
    {
        // if the player tags the step 1 trigger, move on to step 2
        if (other.gameObject.tag == "Step1Trigger" && !_hasStep1)
        {
			// The flag stops repeats if this collider enters the step 1 trigger again.
			Tutorial1.SetActive(false);
            Tutorial2.SetActive(true);

            _hasStep1 = true;
        }
    }

    public void EquipGravity()
    {
        // Puts id 4 in the first of three slots and stores the same id under equippedItems0.
        ConsumableManager.Instance.equippedArray = new[] { 4, 0, 0 };
        ObscuredPrefs.SetInt("equippedItems0", 4);
        // Setup the ConsumableGravity UI elements
        UIManager.Instance.EquippedConsumablesUI("InGamePanel");

        // UI for Gravity being equipped
        StartCoroutine(GravityEquipped());

        _hasStep4 = true;
    }

    private IEnumerator EquipScreen()
    {
        yield return new WaitForSeconds(1f);

        Tutorial3.SetActive(false);
        TutorialInventory.SetActive(true);
        Tutorial4.SetActive(true);

        _hasStep3 = true;
    }

    private IEnumerator GravityEquipped()
    {
        yield return new WaitForSeconds(2f);

        TutorialInventory.SetActive(false);
        Tutorial4.SetActive(false);

        yield return new WaitForSeconds(2f);

        Tutorial5.SetActive(true);
        // The slot button becomes clickable four seconds after equipping, once its prompt is
        // shown.
        EquippedConsumable0.GetComponent<Button>().interactable = true;

        _hasStep5 = true;
    }

	private IEnumerator Tutorial6()
    {
		Tutorial5.SetActive(false);

        yield return new WaitForSeconds(1f);

		Tutorial6Panel.SetActive(true);
		GameObject.Find("Wall2").GetComponent<Animator>().SetBool("Wall2IsUp", true);
    }

    private IEnumerator EndTutorial()
    {
		Tutorial6Panel.SetActive(false);
        _hasStep7 = true;

        yield return new WaitForSeconds(1.75f);

        WinPanel.SetActive(true);
        yield return new WaitForSeconds(5);

        // Main loads 1.75 + 5 = 6.75 seconds after the goal.
        Application.LoadLevel("Main");
    }
}
