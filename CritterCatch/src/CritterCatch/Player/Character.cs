/*
 * Keeps a stats table for the seven playable animals, spawns the saved animal under the Player
 * object when a level loads, and drives the character selection and purchase screen. Awake builds
 * the table before CharacterInstantiator reads it, so that order matters. Cost lookup, purchase,
 * unlocking and selection share the characterName field. It must be set through PurchaseCharacter
 * or TryToSetCharacter before GetCharactercost or AddCharacterToInventory run. After a store
 * purchase, a polling coroutine unlocks bought animals in the selection UI until it is stopped,
 * and stopping it also saves the game.
 */
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using CritterCatch.Managers;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CritterCatch.Player
{
    public class Character : UnitySingleton<Character>
    {
        public GameObject player;
        public GameObject purchaseChar_Button;
        public ObscuredString characterName;
        public GameObject bear;
        public GameObject cat;
        public GameObject dog;
        public GameObject fox;
        public GameObject panda;
        public GameObject penguin;
        public GameObject rabbit;
        ObscuredFloat speed;
        ObscuredFloat strength;
        /// <summary>
        /// Keyed by animal name. Each value is {name, cost, speed, strength} stored as strings, so
        /// readers parse indexes 1 to 3 back into numbers.
        /// </summary>
        private readonly Dictionary<string,string[]> CharacterStatList = new Dictionary<string, string[]>();

        [UsedImplicitly]
        public override void Awake()
        {
            base.Awake();

            // The stat table must exist before CharacterInstantiator looks up the chosen animal's
            // speed and weight.
            SetupCharacterStats();
            CharacterInstantiator();
        }

        public void SetupCharacterStats()
        {
            // Every animal costs 1000. Speed runs from 6 to 7 and strength from 0.2 to 0.4, with
            // the faster animals given the higher value.
            string[] charBear = CharacterStat("Bear", 1000, 6, .2f), charCat = CharacterStat("Cat", 1000, 7, .4f),
                charDog = CharacterStat("Dog", 1000, 6.5f, .3f), charFox = CharacterStat("Fox", 1000, 6.5f, .3f),
                charPanda = CharacterStat("Panda", 1000, 6, .2f),
                charPenguin = CharacterStat("Penguin", 1000, 6.5f, .3f), charRabbit = CharacterStat("Rabbit", 1000, 7, .4f);

            // Dictionary.Add throws on a duplicate key, so a second SetupCharacterStats call on
            // the same instance fails at the first entry.
            CharacterStatList.Add(charBear[0], charBear);
            CharacterStatList.Add(charCat[0], charCat);
            CharacterStatList.Add(charDog[0], charDog);
            CharacterStatList.Add(charFox[0], charFox);
            CharacterStatList.Add(charPanda[0], charPanda);
            CharacterStatList.Add(charPenguin[0], charPenguin);
            CharacterStatList.Add(charRabbit[0], charRabbit);
        }

        /// <summary>
        /// Packs the four values as strings in a fixed order: index 0 name, 1 cost, 2 speed, 3
        /// strength.
        /// </summary>
        private string[] CharacterStat(string id, int cost, float speed, float strength)
        {
            string characterID = id, characterCost = cost.ToString(), characterSpeed = speed.ToString(),
                characterStrength = strength.ToString();
            string[] characterStat = {characterID, characterCost, characterSpeed, characterStrength};

            return characterStat;
        }

        public void CharacterInstantiator()
        {
            // On the Main scene no animal is spawned. The purchase button is found and hidden, and
            // the reference is kept so TryToSetCharacter can toggle it later.
            if (Application.loadedLevelName == "Main")
            {
                purchaseChar_Button = GameObject.Find("purchaseChar_Button");
                purchaseChar_Button.SetActive(false);
                return;
            }

            // Removes any models already parented to the Player before the chosen animal is
            // spawned.
            player = GameObject.FindGameObjectWithTag("Player");
            int i;
            for (i = 0; i < player.transform.childCount; i++)
                Destroy(player.transform.GetChild(i).gameObject);

            // Spawning is skipped whenever the Player still reports children after the destroy
            // loop.
            if (player.transform.childCount != 0)
                return;
            string currentCharacter = ObscuredPrefs.GetString("Character");
            // Falls back to Panda when no name is stored. Unrecognised names also spawn the Panda
            // model in the default branch below.
            if (currentCharacter == null)
                currentCharacter = "Panda";
            GameObject obj;
            switch (currentCharacter)
            {
                case "Bear":
                    obj = Instantiate(bear);
                    break;
                case "Cat":
                    obj = Instantiate(cat);
                    break;
                case "Dog":
                    obj = Instantiate(dog);
                    break;
                case "Fox":
                    obj = Instantiate(fox);
                    break;
                case "Panda":
                    obj = Instantiate(panda);
                    break;
                case "Penguin":
                    obj = Instantiate(penguin);
                    break;
                case "Rabbit":
                    obj = Instantiate(rabbit);
                    break;
                default:
                    obj = Instantiate(panda);
                    break;
            }

            // Example: Cat sets Speed 7 and ObjectWeight 0.4. A name missing from the table gets 6
            // and 0.2, the same values Panda has.
            if (CharacterStatList.ContainsKey(currentCharacter))
            {
                PlayerBase.Instance.Speed = float.Parse(CharacterStatList[currentCharacter][2]);
                PlayerBase.Instance.ObjectWeight = float.Parse(CharacterStatList[currentCharacter][3]);
            }
            else
            {
                PlayerBase.Instance.Speed = 6f;
                PlayerBase.Instance.ObjectWeight = 0.2f;
            }

            // The spawned model follows the Player and starts at its position. The animator
            // reference is then taken from whatever object carries the Character tag.
            obj.transform.parent = player.transform;
            obj.transform.position = player.transform.position;
            PlayerBase.Instance.PlayerAnimator = GameObject.FindGameObjectWithTag("Character").GetComponent<Animator>();
        }

        /// <summary>
        /// Reads the cost at index 1 for characterName. A name not in the table throws
        /// KeyNotFoundException.
        /// </summary>
        public int GetCharactercost()
        {
            var characterCost = int.Parse(CharacterStatList[characterName][1]);
            return characterCost;
        }

        /// <summary>
        /// Only remembers the animal and opens the panel. PurchaseThisCharacter later fills that
        /// panel with the name and price.
        /// </summary>
        public void PurchaseCharacter(string character)
        {
            characterName = character;
            UIManager.Instance.TogglePanel("PurchaseCharacter", true);
        }

        public void PurchaseThisCharacter()
        {
            UIManager.Instance.TogglePanel("PurchaseCharacter", true);
            UIManager.Instance.PopulateCharacterPurchasePanel(characterName, GetCharactercost());
        }

        /// <summary>
        /// An animal whose count in CharactersUnlocked is zero or less cannot be chosen and shows
        /// the purchase button. An owned one is saved as the choice for the next spawn.
        /// purchaseChar_Button must already have been found by CharacterInstantiator on the Main
        /// scene.
        /// </summary>
        public void TryToSetCharacter(string cName)
        {
            characterName = cName;
            var inventory = GameDataManager.CharactersUnlocked;
            if (inventory[characterName] <= 0)
            {
                GameObject.Find("SelectedCharacterText").GetComponent<TextMeshProUGUI>().text =
                    "You don't own this character";
                purchaseChar_Button.SetActive(true);
            }
            else
            {
                ObscuredPrefs.SetString("Character", characterName);
                GameObject.Find("SelectedCharacterText").GetComponent<TextMeshProUGUI>().text = characterName;

                purchaseChar_Button.SetActive(false);
            }

            UpdateCharacterStatsPanel(characterName);
        }

        public void AddCharacterToInventory()
        {
            var inventory = GameDataManager.CharactersUnlocked;
            if (inventory == null)
            {
                Debug.LogError("Inventory data AddCharacterToInventory is null!");
                return;
            }

            // Marks characterName as owned with a count of 1, whatever it held before.
            inventory[characterName] = 1;
        }

        /// <summary>
        /// The parameter hides the field of the same name.
        /// </summary>
        public void UpdateCharacterStatsPanel(string characterName)
        {
            var currentPanel = UIManager.Instance.CurrentPanel;

            UIManager.Instance.UpdateInventoryCharacter(currentPanel);

            var charSpeed = float.Parse(CharacterStatList[characterName][2]);
            GameObject.Find("SpeedSlider").GetComponent<Slider>().value = charSpeed;
            // The strength slider shows 1 minus the stored weight, so Bear's 0.2 reads as 0.8 and
            // Cat's 0.4 reads as 0.6.
            var charStrength = 1 - float.Parse(CharacterStatList[characterName][3]);
            GameObject.Find("StrengthSlider").GetComponent<Slider>().value = charStrength;
        }

        public void AfterPurchase()
        {
            // Started by name so that StopCheckingCharInventory can halt it with the string
            // overload of StopCoroutine, which only matches coroutines started this way.
            StartCoroutine("CheckCharacterInventory");
        }

        public void StopCheckingCharInventory()
        {
            // Saves the main slot, then halts the polling.
            StartCoroutine(SaveManager.Instance.Save(CritterCatchConstants.SaveIndex.MainSave, true));
            StopCoroutine("CheckCharacterInventory");
        }

        private IEnumerator CheckCharacterInventory()
        {
            yield return new WaitForSeconds(1f);
            // After a 1 second delay, purchases are polled 12 times, 5 seconds apart. This covers
            // about a minute unless the polling is stopped earlier.
            for (var i = 0; i < 12; i++)
            {
                var data = GameDataManager.CharactersUnlocked;
                foreach (var obj in UIManager.Instance.selectionCharacters)
                {
                    string characterId;
                    // Maps each selection button's name to its store id. Panda and any other name
                    // get an empty id.
                    switch (obj.name)
                    {
                        case "Bear":
                            characterId = "crittercatch.character.bear";
                            break;
                        case "Cat":
                            characterId = "crittercatch.character.cat";
                            break;
                        case "Fox":
                            characterId = "crittercatch.character.fox";
                            break;
                        case "Penguin":
                            characterId = "crittercatch.character.penguin";
                            break;
                        case "Rabbit":
                            characterId = "crittercatch.character.rabbit";
                            break;
                        case "Dog":
                            characterId = "crittercatch.character.dog";
                            break;
                        default:
                            characterId = string.Empty;
                            break;
                    }

                    // A purchase count of one or more marks the animal owned in the save data and
                    // unlocks its selection button.
                    if (Unibiller.GetPurchaseCount(characterId) >= 1)
                    {
                        data[obj.name] = 1;
                        obj.transform.FindChild("LockedCharacter").gameObject.SetActive(false);
                        obj.GetComponent<Button>().interactable = true;
                    }
                }

                yield return new WaitForSeconds(5f);
            }
        }
    }
}
