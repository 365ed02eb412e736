/*
 * Keeps the catalogue of twelve consumable items, the player's item counts and three equip slots,
 * and runs item effects during a level. Awake builds the catalogue and seeds inventory counts. It
 * then either starts with empty slots in the menu scene or reloads the three equipped ids from
 * ObscuredPrefs in a level scene. In the menu, TryEquip, EquipItem and UnEquip move item ids in
 * and out of equippedArray, write them back to prefs and refresh the shop buttons. In a level,
 * UseConsumable starts an effect for a slot and records an end time on the round clock; Update
 * calls RunActiveConsumables each frame to drive that slot's radial fill and to undo or finish the
 * effect once the end time is reached.
 */
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using CritterCatch.AI;
using CritterCatch.Player;
using UnityEngine;
using UnityEngine.UI;

namespace CritterCatch.Managers
{
    /// <summary>
    /// Reached through the Instance property inherited from UnitySingleton, as OnLoadConsumables
    /// itself does.
    /// </summary>
    public class ConsumableManager : UnitySingleton<ConsumableManager>
    {
        #region Private Variables

        /// <summary>
        /// Builds the string arrays stored in consumableList; it is created in Awake before Setup
        /// needs it.
        /// </summary>
        private Consumable consumable;
        /// <summary>
        /// Catalogue keyed by element 0 of each entry, while every lookup uses the item id's
        /// decimal string. Values are read by position: element 1 is parsed as the coin price, 2 is
        /// the item name used as the inventory key, 4 is the effect type, 5 and 6 are the numbers
        /// an effect uses, and 7 is compared with "True" for apply-on-load.
        /// </summary>
        private readonly Dictionary<string, string[]> consumableList = new Dictionary<string, string[]>();

        #endregion

        #region Public Variables

        /// <summary>
        /// Id of the item TryEquip last offered for purchase because the player owned none.
        /// </summary>
        public ObscuredInt PurchaseItemId = 0;

        public ObscuredString consumableDescription;
        public ObscuredString consumableEffect;
        public ObscuredInt consumableId;
        public ObscuredString consumableName;
        public ObscuredFloat consumablePower;
        public ObscuredFloat consumableprice;
        public ObscuredFloat consumableSize;
        public ObscuredBool consumableuseOnLoad;

        /// <summary>
        /// Three equip slots holding item ids 1 to 12, with 0 meaning empty; mirrored in the
        /// ObscuredPrefs keys equippedItems0, equippedItems1 and equippedItems2.
        /// </summary>
        public int[] equippedArray = new int[3];
        /// <summary>
        /// Last value GetEquippedItemEffect returned for a filled slot.
        /// </summary>
        public ObscuredString equippedEffect;
        public ObscuredInt equippedSlot;

        /// <summary>
        /// Each timed effect keeps an active flag, a duration, an end time on the round clock, an
        /// amount and the slot it came from, so RunActiveConsumables can fill that slot's UI and
        /// end the right effect.
        /// </summary>
        public ObscuredBool consumableSpeedActive = false;

        /// <summary>
        /// Player and enemy speeds captured in Setup when a level scene loads.
        /// </summary>
        public ObscuredFloat playerPresetSpeed;

        public ObscuredFloat consumableSpeedTime;
        public ObscuredFloat consumableSpeedEndTime;
        public ObscuredFloat consumableSpeedAmt;
        /// <summary>
        /// Slot index 0..2 passed to UIManager.RadialFill while the effect runs.
        /// </summary>
        public ObscuredInt consumableSpeedSlot;

        public ObscuredFloat enemyPresetSpeed;

        public ObscuredFloat consumableStunTime;
        public ObscuredFloat consumableStunEndTime;
        public ObscuredFloat consumableStunAmt;
        public ObscuredInt consumableStunSlot;

        public ObscuredBool consumableStunActive = false;

        public GameObject[] AiChasers;
        public GameObject[] AiGuards;

        /// <summary>
        /// For gravity, Time holds the duration and Amt the collider radius.
        /// </summary>
        public ObscuredFloat consumableGravityTime;
        public ObscuredFloat consumableGravityEndTime;
        public ObscuredFloat consumableGravityAmt;
        public ObscuredInt consumableGravitySlot;

        public ObscuredBool consumableGravityActive = false;

        /// <summary>
        /// Whether the player was already caught when the teleport started; this decides if the
        /// caught trigger is re-enabled on arrival.
        /// </summary>
        public ObscuredBool wasPlayerHitBeforeTeleport;
        public ObscuredFloat consumableTeleportEndTime;
        public ObscuredInt consumableTeleportSlot;

        public ObscuredBool consumableTeleportActive = false;
        /// <summary>
        /// Goal objects found at teleport time and the one picked at random as the destination.
        /// </summary>
        public GameObject[] _goals;
        public GameObject theTargetGoal;

        #endregion

        #region Mono Methods

        public override void Awake()
        {
            base.Awake();
            // Must exist before Setup, because Setup builds the catalogue with it.
            consumable = new Consumable();
            Setup();
        }

        void Start()
        {
            // Removing before adding leaves exactly one subscription, even though Setup already
            // subscribed in Awake; += alone would play each sound twice.
            SoundEvents.ConsumableAudio -= CCAudioListener;
            SoundEvents.ConsumableAudio += CCAudioListener;
        }

        static void CCAudioListener(string msg)
        {
            // Uses the event's string as the clip name, e.g. "ConsumableSpeed" sent from
            // UseConsumable.
            AudioManager.Instance.PlayAudio(msg);
        }

        /// <summary>
        /// Called from Awake. It subscribes audio, builds the catalogue and inventory, then fills
        /// the slots according to the current scene.
        /// </summary>
        void Setup()
        {
            SoundEvents.ConsumableAudio -= CCAudioListener;
            SoundEvents.ConsumableAudio += CCAudioListener;

            // Order matters: InventoryInitializer loops over GetListItemCount and GetItemProperty,
            // which give 0 and "Blank" until the catalogue is filled.
            ConsumableInitializer();
            InventoryInitializer();
            equippedArray = new int[3];

            // The scene is found by casting the build index to GameManager.Scene; any other scene
            // keeps the empty slots set above.
            switch ((GameManager.Scene)Application.loadedLevel)
            {
                // Menu scene: slots start empty and the player equips through the inventory UI.
                case GameManager.Scene.Main:
                    UIManager.Instance.EquippedConsumablesUI("Inventory");
                    equippedArray = new int[3];
                    break;

                // Level scenes restore the equip choice written by EquipItem and UnEquip in the
                // menu.
                case GameManager.Scene.Level1:
                case GameManager.Scene.Level2:
                case GameManager.Scene.Level3:
                case GameManager.Scene.Level4:
                case GameManager.Scene.Level5:
                    equippedArray = new[]
                    {
                        ObscuredPrefs.GetInt("equippedItems0"),
                        ObscuredPrefs.GetInt("equippedItems1"),
                        ObscuredPrefs.GetInt("equippedItems2")
                    };
                    UIManager.Instance.EquippedConsumablesUI("InGamePanel");
                    // Base speeds are captured before any consumable changes them.
                    playerPresetSpeed = PlayerBase.Instance.Speed;
                    enemyPresetSpeed = AIBase.Speed;
                    break;
            }
        }

        void Update()
        {
            // Runs every frame, so effect timers are checked against the round clock without a
            // coroutine.
            RunActiveConsumables();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Registers three families of three tiers (Stun, Gravity, Speed), priced 200, 100 and 50,
        /// plus three specials; TryEquip and ToggleItemAvailability group by exactly these ids.
        /// </summary>
        private void ConsumableInitializer()
        {
            // 1 - 3
            var item = consumable.ConsumableItem(1, 200f, "Stun3", "15 seconds", "Stun", 2f, 15f);
            // Dictionary.Add throws on a duplicate key, so this runs once per instance from Awake.
            consumableList.Add(item[0], item);
            item = consumable.ConsumableItem(2, 100f, "Stun2", "10 seconds", "Stun", 2f, 10f);
            consumableList.Add(item[0], item);
            item = consumable.ConsumableItem(3, 50f, "Stun1", "5 seconds", "Stun", 2f, 5f);
            consumableList.Add(item[0], item);

            // 4 - 6
            item = consumable.ConsumableItem(4, 200f, "Gravity3", "Large", "Gravity", 30, 16f);
            consumableList.Add(item[0], item);
            item = consumable.ConsumableItem(5, 100f, "Gravity2", "Medium", "Gravity", 30, 11f);
            consumableList.Add(item[0], item);
            item = consumable.ConsumableItem(6, 50f, "Gravity1", "Small", "Gravity", 30, 7f);
            consumableList.Add(item[0], item);

            // 7 - 9
            item = consumable.ConsumableItem(7, 200f, "Speed3", "30 seconds", "Speed", 3f, 30f);
            consumableList.Add(item[0], item);
            item = consumable.ConsumableItem(8, 100f, "Speed2", "20 seconds", "Speed", 3f, 20f);
            consumableList.Add(item[0], item);
            item = consumable.ConsumableItem(9, 50f, "Speed1", "10 seconds", "Speed", 3f, 10f);
            consumableList.Add(item[0], item);

            // 10 - 12
            item = consumable.ConsumableItem(10, 300f, "Special_Time", "+30 Seconds", "Time", 30f, 30f);
            consumableList.Add(item[0], item);

            item = consumable.ConsumableItem(11, 300f, "Special_Heal", "Heal 1 health", "Health", 1f, 1f);
            consumableList.Add(item[0], item);

            item = consumable.ConsumableItem(12, 300f, "Special_Teleport", "Teleport to a random goal", "Teleport", 1f,
                1f);
            consumableList.Add(item[0], item);
        }

        /// <summary>
        /// Ensures every catalogue item has an inventory count, keyed by item name (element 2).
        /// With no stored data, a new dictionary is created and each item gets 3. Stored data
        /// without "Stun1" also gets every name added with 3, while data that has it is left as is.
        /// </summary>
        private void InventoryInitializer()
        {
            var temp = GameDataManager.InventoryData;

            if (temp == null)
            {
                Debug.LogError("Inventory data is null!");
                // Assigning back to GameDataManager makes the seeded counts the shared ones that
                // the other methods read.
                temp = GameDataManager.InventoryData = new Dictionary<string, int>();
                // Iterates ids 1..Count and relies on catalogue ids being consecutive from 1;
                // twelve items give twelve entries of 3.
                for (var i = 1; i <= GetListItemCount(); i++)
                {
                    var itemName = GetItemProperty(i, 2);
                    const int itemQty = 3;
                    temp.Add(itemName, itemQty);
                }
                // Returns early because the fresh counts already cover every item.
                return;
            }

            // The presence of "Stun1" is taken as the sign that counts were already seeded.
            if (!temp.ContainsKey("Stun1"))
            {
                for (var i = 1; i <= GetListItemCount(); i++)
                {
                    var itemName = GetItemProperty(i, 2);
                    const int itemQty = 3;
                    temp.Add(itemName, itemQty);
                }
            }
        }

        #endregion

        #region Public Methods

        #region GET Methods

        /// <summary>
        /// Maps the id to its name, then reads the count. A name not yet in the inventory is
        /// inserted with 0, so a later AddToInventory on it can use +=.
        /// </summary>
        public int InventoryQtybyId(int itemId)
        {
            // An unknown id gives "Blank", which then follows the missing-key path below.
            var itemName = GetItemProperty(itemId, 2);

            var temp = GameDataManager.InventoryData;
            // Without inventory data the count reads as 0, which TryEquip treats as needing a
            // purchase.
            if (temp == null)
            {
                Debug.LogError("Inventory data InventoryQtybyId is null!");
                return 0;
            }
            if (!temp.ContainsKey(itemName))
            {
                Debug.LogError("Inventory data Key is null!");
                const int value = 0;
                temp[itemName] = value;
                return value;
            }
            int tempq = temp[itemName];
            return tempq;
        }

        /// <summary>
        /// Unlike InventoryQtybyId, a missing name is not inserted; the Dictionary indexer throws
        /// KeyNotFoundException for it.
        /// </summary>
        public int InventoryQtybyName(string itemName)
        {
            var temp = GameDataManager.InventoryData;

            if (temp == null)
            {
                Debug.LogError("Inventory data InventoryQtybyName is null!");
                return 0;
            }
            int tempq = temp[itemName];
            return tempq;
        }

        /// <summary>
        /// Number of distinct item names in the inventory, or 0 when there is no data.
        /// </summary>
        public int GetInventoryLength()
        {
            var temp = GameDataManager.InventoryData;

            if (temp == null)
            {
                Debug.LogError("Inventory data GetInventoryLength is null!");
                return 0;
            }
            int templength = temp.Count;
            return templength;
        }

        /// <summary>
        /// Adds amount to the item's stored count. The += reads the existing key first, so the name
        /// must already be present; InventoryInitializer or InventoryQtybyId adds it. Nothing is
        /// saved here.
        /// </summary>
        public void AddToInventory(int itemID, int amount)
        {
            var itemName = GetItemProperty(itemID, 2);
            var temp = GameDataManager.InventoryData;

            if (temp == null)
            {
                Debug.LogError("Inventory data AddToInventory is null!");
                return;
            }
            temp[itemName] += amount;
        }

        /// <summary>
        /// Subtracts amount, then starts a save of the main slot, so each consumable use is stored
        /// right away.
        /// </summary>
        public void RemoveFromInventory(int itemID, int amount)
        {
            var itemName = GetItemProperty(itemID, 2);
            var temp = GameDataManager.InventoryData;

            if (temp == null)
            {
                Debug.LogError("Inventory data AddToInventory is null!");
                return;
            }
            temp[itemName] -= amount;

            // Save is a coroutine from SaveManager, started on this MonoBehaviour so it runs
            // across frames.
            StartCoroutine(SaveManager.Instance.Save(CritterCatchConstants.SaveIndex.MainSave));
        }

        /// <summary>
        /// Returns the effect type (element 4) of the item in the given slot, or "Blank" for an
        /// empty slot. Emptiness is judged from equippedArray, but the item id is read from prefs,
        /// which EquipItem and UnEquip write alongside the array.
        /// </summary>
        public string GetEquippedItemEffect(int equippedSlot)
        {
            if (equippedArray[equippedSlot] != 0)
            {
                var itemKey = ObscuredPrefs.GetInt("equippedItems" + equippedSlot).ToString();
                equippedEffect = consumableList[itemKey][4];
                return equippedEffect;
            }
            return "Blank";
        }

        public string GetItemProperty(int key, int element)
        {
            // Keys are decimal strings, so id 4 looks up "4".
            var x = key.ToString();
            if (consumableList.ContainsKey(x))
            {
                var temp = consumableList[x][element];
                return temp;
            }
            // An id not in the catalogue yields "Blank" rather than throwing, and callers treat
            // "Blank" as an empty slot.
            return "Blank";
        }

        public int GetListItemCount()
        {
            var count = consumableList.Count;
            return count;
        }

        //These methods will be used on level start to show init what consumables player has equipped
        public void OnLoadConsumables()
        {
            // Covers slots 0, 1 and 2: sets each slot icon and applies items flagged to take
            // effect on load.
            for (var i = 0; i <= 2; i++)
            {
                var consumableEffectType = Instance.GetEquippedItemEffect(i);
                // The sprite path is "Sprites/" plus the effect type, so an empty slot loads
                // Sprites/Blank. Each slot needs an object tagged EquippedConsumable0..2 whose
                // first child has an Image.
                var image = Resources.Load<Sprite>("Sprites/" + consumableEffectType);
                var consumableImage = GameObject.FindGameObjectWithTag("EquippedConsumable" + i);
                consumableImage.transform.GetChild(0).GetComponent<Image>().sprite = image;

                // Element 7 equal to "True" marks an item applied at load instead of by button;
                // its button is then disabled so it cannot also be used by hand.
                if (Instance.GetItemProperty(Instance.equippedArray[i], 7) == "True")
                {
                    float powerToAdd;

                    switch (consumableEffectType)
                    {
                        // These types do nothing at load.
                        case "Effect":
                        case "Health":
                        case "Time":
                            break;

                        case "Strength":
                            // Strength lowers the player's ObjectWeight by the item's element 5
                            // value.
                            powerToAdd = float.Parse(GetItemProperty(equippedArray[i], 5));
                            PlayerBase.Instance.ObjectWeight -= powerToAdd;
                            break;
                    }
                    consumableImage.GetComponent<Button>().interactable = false;
                }
            }
        }

        #endregion

        #region CONSUMABLE ACTIONS

        /// <summary>
        /// Triggers the item in slot iSlot (0..2). Each branch disables the slot's button and
        /// removes one item, which saves, except Health at full health and the Gravity removal in
        /// the Tutorial scene. Timed effects set their end to WorldRoundTime minus the duration,
        /// and RunActiveConsumables ends them when WorldRoundTime falls to that value, so the round
        /// clock counts down. "Blank" or an unmatched type does nothing.
        /// </summary>
        public void UseConsumable(int iSlot)
        {
            var consumableEffectType = GetEquippedItemEffect(iSlot);
            var consumableImage = GameObject.FindGameObjectWithTag("EquippedConsumable" + iSlot);

            switch (consumableEffectType)
            {
                case "Speed":
                    consumableSpeedActive = true;

                    // Element 6 is the duration and element 5 the speed added. The amount adds
                    // onto whatever consumableSpeedAmt holds, which is 0 after a previous speed
                    // effect ended.
                    consumableSpeedTime = float.Parse(GetItemProperty(equippedArray[iSlot], 6));
                    consumableSpeedAmt = consumableSpeedAmt + float.Parse(GetItemProperty(equippedArray[iSlot], 5));
                    // E.g. at round time 120 with a 20-second item, the end time is 100.
                    consumableSpeedEndTime = GameTimeManager.Instance.WorldRoundTime - consumableSpeedTime;

                    // The whole accumulated amount is added here, and the same amount is
                    // subtracted on expiry, returning the player to the earlier speed.
                    PlayerBase.Instance.Speed += consumableSpeedAmt;

                    consumableSpeedSlot = iSlot;
                    // Needs one active object tagged FX_PlayerSmoke with a ParticleSystem.
                    GameObject.FindGameObjectWithTag("FX_PlayerSmoke")
                        .GetComponent<ParticleSystem>()
                        .Play(true);
                    SoundEvents.OnConsumableUsed("ConsumableSpeed");
                    consumableImage.GetComponent<Button>().interactable = false;

                    RemoveFromInventory(equippedArray[iSlot], 1);
                    break;

                case "Time":
                    // Element 6 is the number of seconds added to the round's EndTime.
                    var timeToAdd = float.Parse(GetItemProperty(equippedArray[iSlot], 6));
                    GameTimeManager.Instance.EndTime += timeToAdd;  // += 30 secs

                    SoundEvents.OnConsumableUsed("ConsumableTime");

                    // Each running effect's end time moves by the same amount, keeping it in step
                    // with the shift of the round's EndTime.
                    if (consumableSpeedActive)
                    {
                        consumableSpeedEndTime += timeToAdd;
                    }
                    if (consumableGravityActive)
                    {
                        consumableGravityEndTime += timeToAdd;
                    }
                    if (consumableStunActive)
                    {
                        consumableStunEndTime += timeToAdd;
                    }
                    consumableImage.GetComponent<Button>().interactable = false;

                    RemoveFromInventory(equippedArray[iSlot], 1);
                    break;

                case "Stun":
                {
                    // Stun slows every object tagged AI or AIGuard by the accumulated element 5
                    // amount for element 6 seconds.
                    consumableStunActive = true;
                    consumableStunTime = float.Parse(GetItemProperty(equippedArray[iSlot], 6));
                    consumableStunAmt = consumableStunAmt + float.Parse(GetItemProperty(equippedArray[iSlot], 5));
                    consumableStunEndTime = GameTimeManager.Instance.WorldRoundTime - consumableStunTime;

                    // Agents are found at use time, so only the ones active now are slowed. Each
                    // needs a NavMeshAgent and an effect/FX_AIZap child with a ParticleSystem.
                    var aiChasers = GameObject.FindGameObjectsWithTag("AI");
                    var i = 0;
                    while (i < aiChasers.Length)
                    {
                        // Speed is lowered by subtraction here, but on expiry it is set from
                        // ChaserSpeed or GuardSpeed instead of having the amount added back.
                        aiChasers[i].GetComponent<NavMeshAgent>().speed -= consumableStunAmt;
                        aiChasers[i].transform.FindChild("effect")
                            .transform.FindChild("FX_AIZap")
                            .GetComponent<ParticleSystem>()
                            .Play(true);
                        i++;
                    }
                    var aiGualards = GameObject.FindGameObjectsWithTag("AIGuard");
                    i = 0;
                    while (i < aiGualards.Length)
                    {
                        aiGualards[i].GetComponent<NavMeshAgent>().speed -= consumableStunAmt;
                        aiGualards[i].transform.FindChild("effect")
                            .transform.FindChild("FX_AIZap")
                            .GetComponent<ParticleSystem>()
                            .Play(true);
                        i++;
                    }

                    consumableStunSlot = iSlot;
                    SoundEvents.OnConsumableUsed("ConsumableStun");
                    consumableImage.GetComponent<Button>().interactable = false;

                    RemoveFromInventory(equippedArray[iSlot], 1);
                    break;
                }

                // Gravity reads element 5 as its duration and element 6 as its radius.
                case "Gravity":
                    consumableGravityActive = true;
                    consumableGravityTime = float.Parse(GetItemProperty(equippedArray[iSlot], 5));
                    // The radius adds onto any earlier value in consumableGravityAmt.
                    consumableGravityAmt = consumableGravityAmt + float.Parse(GetItemProperty(equippedArray[iSlot], 6));
                    consumableGravityEndTime = GameTimeManager.Instance.WorldRoundTime - consumableGravityTime;

                    consumableGravitySlot = iSlot;
                    // The gravity object is placed at the player's position once, at use.
                    PlayerGravity.Instance.GravityObj.transform.position =
                        PlayerBase.Instance.transform.position;
                    PlayerGravity.Instance.GravityObj.SetActive(true);
                    PlayerGravity.Instance.GravityObj.GetComponent<ParticleSystem>().Play(true);
                    // The collider radius equals the amount, and the particle start sizes scale
                    // with it: 16 gives 3.6 for the first child and 5.6 for the second.
                    PlayerGravity.Instance.GravityObj.transform.GetComponent<SphereCollider>().radius =
                        consumableGravityAmt;
                    PlayerGravity.Instance.GravityObj.transform.GetChild(0).GetComponent<ParticleSystem>().
                        startSize = consumableGravityAmt/10 + 2;
                    PlayerGravity.Instance.GravityObj.transform.GetChild(1).GetComponent<ParticleSystem>().
                        startSize = consumableGravityAmt/10 + 4;
                    SoundEvents.OnConsumableUsed("ConsumableGravity");
                    consumableImage.GetComponent<Button>().interactable = false;
                    // In the Tutorial scene the item is used without being removed from inventory.
                    if (Application.loadedLevelName != "Tutorial")
                        RemoveFromInventory(equippedArray[iSlot], 1);
                    break;

                case "Health":
                    // Heals only below 3 health; at 3 nothing happens, the button stays enabled
                    // and the item is kept.
                    if (PlayerHealth.Instance.playerHealth < 3)
                    {
                        // The UI is updated with the health value from before the increment.
                        UIManager.Instance.HealthUI(PlayerHealth.Instance.playerHealth, true);
                        PlayerHealth.Instance.playerHealth++;
                        SoundEvents.OnConsumableUsed("ConsumableHeal");
                        consumableImage.GetComponent<Button>().interactable = false;

                        RemoveFromInventory(equippedArray[iSlot], 1);
                    }
                    break;

                case "Teleport":
                    // Teleport waits element 6 seconds of round time before RunActiveConsumables
                    // moves the player.
                    consumableTeleportActive = true;
                    consumableTeleportEndTime = GameTimeManager.Instance.WorldRoundTime -
                                                float.Parse(GetItemProperty(equippedArray[iSlot], 6));
                    consumableTeleportSlot = iSlot;
                    GameObject.FindGameObjectWithTag("FX_PlayerTeleport").transform.position =
                        PlayerBase.Instance.transform.position;
                    GameObject.FindGameObjectWithTag("FX_PlayerTeleport")
                        .GetComponent<ParticleSystem>()
                        .Play(true);
                    // If the player is already caught, the caught trigger is left alone and the
                    // flag keeps it from being re-enabled on arrival. Otherwise the trigger is
                    // turned off for the teleport.
                    if (PlayerBase.Instance.Caught)
                    {
                        wasPlayerHitBeforeTeleport = true;
                    }
                    
                    if (!PlayerBase.Instance.Caught)
                    {
                        GameObject.FindGameObjectWithTag("Character").transform.FindChild("AIPlayerCaughtTrigger")
                            .GetComponent<CapsuleCollider>().enabled = false;

                        wasPlayerHitBeforeTeleport = false;
                    }

                    // Random.Range with int arguments excludes the upper bound, so any goal index
                    // 0..count-1 can be picked; at least one Goal-tagged object must exist.
                    _goals = GameObject.FindGameObjectsWithTag("Goal");
                    var goalCnt = GameObject.FindGameObjectsWithTag("Goal").Length;
                    goalCnt = Random.Range(0, goalCnt);
                    theTargetGoal = _goals[goalCnt];

                    SoundEvents.OnConsumableUsed("PlayerTeleportOut");
                    consumableImage.GetComponent<Button>().interactable = false;
                    RemoveFromInventory(equippedArray[iSlot], 1);
                    break;
            }
        }

        /// <summary>
        /// Checks each active effect on its own every frame, so several can run at once. For each
        /// one it reports the remaining fraction to the slot's radial fill, and once the round
        /// clock reaches the end time it undoes or completes the effect.
        /// </summary>
        public void RunActiveConsumables()
        {
            if (consumableSpeedActive)
            {
                // Remaining fraction: with end 100 and duration 20, round time 110 gives
                // (110-100)/20 = 0.5. It runs from 1 at use to 0 at the end, and the duration is
                // re-read from the catalogue for the slot's item.
                var x = (GameTimeManager.Instance.WorldRoundTime - consumableSpeedEndTime)/
                        float.Parse(GetItemProperty(equippedArray[consumableSpeedSlot], 6));
                UIManager.Instance.RadialFill(consumableSpeedSlot, x);

                // The <= test ends the effect on the first frame the clock reaches or passes the
                // end time.
                if (GameTimeManager.Instance.WorldRoundTime <= consumableSpeedEndTime)
                {
                    consumableSpeedActive = false;
                    // Subtracts the same accumulated amount added at use, then clears it so the
                    // next Speed use starts from zero.
                    PlayerBase.Instance.Speed -= consumableSpeedAmt;
                    consumableSpeedTime = 0;
                    consumableSpeedAmt = 0;
                    GameObject.FindGameObjectWithTag("FX_PlayerSmoke").GetComponent<ParticleSystem>().Stop(true);
                }
            }

            if (consumableStunActive)
            {
                // Stun's fraction uses the duration stored at use.
                var x = (GameTimeManager.Instance.WorldRoundTime - consumableStunEndTime)/consumableStunTime;
                UIManager.Instance.RadialFill(consumableStunSlot, x);

                if (GameTimeManager.Instance.WorldRoundTime <= consumableStunEndTime)
                {
                    // Agents get their configured ChaserSpeed or GuardSpeed back, not whatever
                    // speed they had before the stun.
                    consumableStunTime = 0;
                    consumableStunActive = false;


                    // Agents are looked up again, so any that appeared during the stun also get
                    // their speed set.
                    var aiChasers = GameObject.FindGameObjectsWithTag("AI");
                    var i = 0;
                    while (i < aiChasers.Length)
                    {
                        aiChasers[i].GetComponent<NavMeshAgent>().speed =
                            aiChasers[i].GetComponent<AIChaser>().ChaserSpeed;
                        aiChasers[i].transform.FindChild("effect")
                            .transform.FindChild("FX_AIZap")
                            .GetComponent<ParticleSystem>()
                            .Stop(true);

                        i++;
                    }
                    var aiGualards = GameObject.FindGameObjectsWithTag("AIGuard");
                    i = 0;
                    while (i < aiGualards.Length)
                    {
                        aiGualards[i].GetComponent<NavMeshAgent>().speed = aiGualards[i].GetComponent<AIGuard>().GuardSpeed;
                        aiGualards[i].transform.FindChild("effect")
                            .transform.FindChild("FX_AIZap")
                            .GetComponent<ParticleSystem>()
                            .Stop(true);

                        i++;
                    }
                }
            }
            if (consumableGravityActive)
            {
                // Gravity's fraction uses the duration stored from element 5.
                var x = (GameTimeManager.Instance.WorldRoundTime - consumableGravityEndTime)/
                        consumableGravityTime;
                UIManager.Instance.RadialFill(consumableGravitySlot, x);

                if (GameTimeManager.Instance.WorldRoundTime <= consumableGravityEndTime)
                {
                    // Deactivating the gravity object turns off its collider and particles
                    // together.
                    PlayerGravity.Instance.GravityObj.SetActive(false);
                    consumableGravityActive = false;
                }
            } 
            if (consumableTeleportActive)
            {
                // The remaining time is divided by one second, so the fill starts at the delay
                // value and falls to 0.
                var x = (GameTimeManager.Instance.WorldRoundTime - consumableTeleportEndTime)/
                        1f;
                UIManager.Instance.RadialFill(consumableTeleportSlot, x);

                if (GameTimeManager.Instance.WorldRoundTime <= consumableTeleportEndTime)
                {
                    // The caught trigger is re-enabled only if the teleport turned it off.
                    if (!wasPlayerHitBeforeTeleport)
                    PlayerBase.Instance.transform.GetChild(0).transform.FindChild(
                        "AIPlayerCaughtTrigger")
                        .GetComponent<CapsuleCollider>().enabled = true;

                    GameObject.FindGameObjectWithTag("FX_PlayerTeleport").GetComponent<ParticleSystem>().Stop(true);
                    // The NavMeshAgent is off while the transform is moved and on again
                    // afterwards, so the agent does not override the move.
                    PlayerBase.Instance.transform.GetComponent<NavMeshAgent>().enabled = false;
                    // The player lands at the goal's x and z, with y fixed at 1.
                    PlayerBase.Instance.transform.position = new Vector3(theTargetGoal.transform.position.x,
                        1, theTargetGoal.transform.position.z);
                    // The teleport effect is moved to the arrival point and played again for the
                    // arrival.
                    GameObject.FindGameObjectWithTag("FX_PlayerTeleport").transform.position =
                        PlayerBase.Instance.transform.position;
                    GameObject.FindGameObjectWithTag("FX_PlayerTeleport").GetComponent<ParticleSystem>().Play(true);
                    PlayerBase.Instance.GetComponent<NavMeshAgent>().enabled = true;
                    SoundEvents.OnConsumableUsed("PlayerTeleportIn");
                    consumableTeleportActive = false;
                }
            }
        }

        #endregion

        #region EQUIP/UNEQUIP Methods

        /// <summary>
        /// Equips an owned item if a slot is free and nothing from its family is equipped. Stun
        /// 1-3, Gravity 4-6 and Speed 7-9 each allow one tier at a time, and specials 10-12 one
        /// each. With a count of 0 it opens the purchase panel when coins cover the price, else the
        /// funds panel. If the item is owned but all three slots are full, nothing happens.
        /// </summary>
        public void TryEquip(int ItemId)
        {
            if (InventoryQtybyId(ItemId) > 0)
            {
                // Contains(0) means at least one slot is empty, which EquipItem depends on.
                if (equippedArray.Contains<int>(0))
                {
                    switch (ItemId)
                    {
                        case 1:
                        case 2:
                        case 3:
                            // E.g. with [2,0,0], trying id 3 is refused because id 2 is already a
                            // Stun tier.
                            if (!equippedArray.Contains<int>(1) && !equippedArray.Contains<int>(2) &&
                                !equippedArray.Contains<int>(3))
                                EquipItem(ItemId);
                            break;

                        case 4:
                        case 5:
                        case 6:
                            if (!equippedArray.Contains<int>(4) && !equippedArray.Contains<int>(5) &&
                                !equippedArray.Contains<int>(6))
                                EquipItem(ItemId);
                            break;

                        case 7:
                        case 8:
                        case 9:
                            if (!equippedArray.Contains<int>(7) && !equippedArray.Contains<int>(8) &&
                                !equippedArray.Contains<int>(9))
                                EquipItem(ItemId);
                            break;

                        case 10:
                            if (!equippedArray.Contains<int>(10))
                                EquipItem(ItemId);
                            break;

                        case 11:
                            if (!equippedArray.Contains<int>(11))
                                EquipItem(ItemId);
                            break;

                        case 12:
                            if (!equippedArray.Contains<int>(12))
                                EquipItem(ItemId);
                            break;
                    }
                }
            }
            else
            {
                PurchaseItemId = ItemId;
                // Element 1 is parsed as an int price, and the >= means an exact balance is
                // enough.
                if (PurchaseManager.Instance.GetCurrencyBalance("Coins") >= int.Parse(GetItemProperty(ItemId, 1)))
                {
                    UIManager.Instance.TogglePanel("PurchaseItem", true);
                    UIManager.Instance.PopulatePurchasePanel(ItemId);
                }
                else 
                {
                    UIManager.Instance.TogglePanel("GetFunds", true);
                }
            }
        }

        /// <summary>
        /// Puts the id in the lowest empty slot, saves all three slots to prefs, and refreshes the
        /// inventory UI and button states.
        /// </summary>
        public void EquipItem(int ItemId)
        {
            var slot = 0;
            // Scanning from 2 down to 0 leaves slot at the lowest empty index: [7,0,0] picks 1.
            // With no empty slot the item would overwrite slot 0, which TryEquip's free-slot check
            // prevents.
            for (var i = 2; i >= 0; i--)
            {
                if (equippedArray[i] == 0)
                    slot = i;
            }

            equippedArray[slot] = ItemId;
            ToggleItemAvailability(ItemId, true);
            // All three keys are rewritten so the prefs match equippedArray; Setup and
            // GetEquippedItemEffect read them back.
            ObscuredPrefs.SetInt("equippedItems0", equippedArray[0]);
            ObscuredPrefs.SetInt("equippedItems1", equippedArray[1]);
            ObscuredPrefs.SetInt("equippedItems2", equippedArray[2]);

            // RefreshEquippedConsumablesPanel!
            UIManager.Instance.EquippedConsumablesUI("Inventory");
            UIManager.Instance.PopulateInventory();
        }

        /// <summary>
        /// Empties slot SlotId if it holds an item, saves, and re-enables that item's family
        /// buttons; an empty slot is ignored.
        /// </summary>
        public void UnEquip(int SlotId)
        {
            int selectedItemId = equippedArray[SlotId];
            if (selectedItemId != 0)
            {
                equippedArray[SlotId] = 0;
                ObscuredPrefs.SetInt("equippedItems0", equippedArray[0]);
                ObscuredPrefs.SetInt("equippedItems1", equippedArray[1]);
                ObscuredPrefs.SetInt("equippedItems2", equippedArray[2]);

                // RefreshEquippedConsumablesPanel!
                UIManager.Instance.EquippedConsumablesUI("Inventory");

                // Uses the id saved before the slot was cleared.
                ToggleItemAvailability(selectedItemId, false);
                UIManager.Instance.PopulateInventory();
            }
        }

        /// <summary>
        /// Maps an item id to the names of the shop buttons for its family and tints or resets
        /// them; unknown ids do nothing. Buttons are found by object name, so they must be active
        /// in the scene.
        /// </summary>
        public void ToggleItemAvailability(int ItemId, bool Equip)
        {
            switch (ItemId)
            {
                // stun 1 - 3
                case 1:
                    // The first name is the item being equipped and gets the tint; the other two
                    // are its sibling tiers, whose interactable state changes too.
                    ToggleItemAvailabilitySub("Stun3", "Stun2", "Stun1", Equip);
                    break;

                case 2:
                    ToggleItemAvailabilitySub("Stun2", "Stun3", "Stun1", Equip);
                    break;

                case 3:
                    ToggleItemAvailabilitySub("Stun1", "Stun2", "Stun3", Equip);
                    break;

                // gravity 4 - 6
                case 4:
                    ToggleItemAvailabilitySub("Gravity3", "Gravity2", "Gravity1", Equip);

                    break;

                case 5:
                    ToggleItemAvailabilitySub("Gravity2", "Gravity3", "Gravity1", Equip);

                    break;

                case 6:
                    ToggleItemAvailabilitySub("Gravity1", "Gravity2", "Gravity3", Equip);

                    break;

                // speed 7 - 9
                case 7:
                    ToggleItemAvailabilitySub("Speed3", "Speed2", "Speed1", Equip);

                    break;

                case 8:
                    ToggleItemAvailabilitySub("Speed2", "Speed3", "Speed1", Equip);

                    break;

                case 9:
                    ToggleItemAvailabilitySub("Speed1", "Speed2", "Speed3", Equip);

                    break;

                // special 10 - 12
                case 10:
                    // Specials have no siblings, so only their own button changes.
                    if (Equip)
                    {
                        GameObject.Find("Special_Time").GetComponent<Image>().color =
                            new Color(0.4f, 0.75f, 0.4f, 0.95f);
                        GameObject.Find("Special_Time").GetComponent<Button>().interactable = false;
                    }
                    else
                    {
                        GameObject.Find("Special_Time").GetComponent<Image>().color =
                            new Color(256f, 256f, 256f, 256f);
                        GameObject.Find("Special_Time").GetComponent<Button>().interactable = true;
                    }
                    break;

                case 11:
                    if (Equip)
                    {
                        GameObject.Find("Special_Heal").GetComponent<Image>().color =
                            new Color(0.4f, 0.75f, 0.4f, 0.95f);
                        GameObject.Find("Special_Heal").GetComponent<Button>().interactable = false;
                    }
                    else
                    {
                        GameObject.Find("Special_Heal").GetComponent<Image>().color =
                            new Color(256f, 256f, 256f, 256f);
                        GameObject.Find("Special_Heal").GetComponent<Button>().interactable = true;
                    }
                    break;

                case 12:
                    if (Equip)
                    {
                        GameObject.Find("Special_Teleport").GetComponent<Image>().color =
                            new Color(0.4f, 0.75f, 0.4f, 0.95f);
                        GameObject.Find("Special_Teleport").GetComponent<Button>().interactable = false;
                    }
                    else
                    {
                        GameObject.Find("Special_Teleport").GetComponent<Image>().color =
                            new Color(256f, 256f, 256f, 256f);
                        GameObject.Find("Special_Teleport").GetComponent<Button>().interactable = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Equipping tints item1 and disables all three buttons, so no second tier of the family
        /// can be picked. Unequipping resets item1's colour and re-enables all three.
        /// </summary>
        public void ToggleItemAvailabilitySub(string item1, string item2, string item3, bool Equip)
        {
            if (Equip)
            {
                GameObject.Find(item1).GetComponent<Image>().color = new Color(0.4f, 0.75f, 0.4f, 0.95f);
                GameObject.Find(item1).GetComponent<Button>().interactable = false;
                GameObject.Find(item2).GetComponent<Button>().interactable = false;
                GameObject.Find(item3).GetComponent<Button>().interactable = false;
            }
            else
            {
                GameObject.Find(item1).GetComponent<Image>().color = new Color(256f, 256f, 256f, 256f);
                GameObject.Find(item1).GetComponent<Button>().interactable = true;
                GameObject.Find(item2).GetComponent<Button>().interactable = true;
                GameObject.Find(item3).GetComponent<Button>().interactable = true;
            }
        }

        #endregion

        public void RefundUnusedConsumables()
        {
            for (var i = 0; i <= 2; i++)
            {
                var consumableImage = GameObject.FindGameObjectWithTag("EquippedConsumable" + i);
                if (consumableImage.GetComponent<Button>().interactable)
                {
                    var itemId = equippedArray[i];

                    if (itemId != 0)
                    {
                    }
                }
            }
        }

        #endregion
    }
}
