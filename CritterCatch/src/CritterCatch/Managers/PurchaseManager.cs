/*
 * Routes the game's coin currency and store purchases through Unibiller. After each purchase,
 * credit, debit or clear, it starts a SaveManager.Save coroutine and rewrites every coin label
 * from the live balance. Start hooks the billing success and failure events, and either one only
 * raises a flag. Update uses that flag to unlock the selected character's button in the scene at
 * build index 0. Character purchases turn the current character name into a product id before
 * billing.
 */
using System.Linq;
using System.Text;
using CritterCatch.Billing;
using CritterCatch.Player;
using TMPro;
using UnityEngine;

namespace CritterCatch.Managers
{
    /// <summary>
    /// RequireComponent makes Unity add an InitializeBilling component to the same GameObject
    /// whenever this one is added.
    /// </summary>
    [RequireComponent(typeof(InitializeBilling))]
    public class PurchaseManager : UnitySingleton<PurchaseManager>
    {
        private readonly StringBuilder _stringBuilder = new StringBuilder();
        /// <summary>
        /// Starts true, so the first Update runs the unlock pass once even if no purchase event has
        /// arrived. Each pass clears it, and either billing callback sets it again.
        /// </summary>
        private bool _requireUiRefresh = true;

        public void Start()
        {
            // Unsubscribing before subscribing keeps each handler registered at most once on the
            // static events if Start runs again.
            Unibiller.onPurchaseCompleteEvent -= PurchaseCheckSuccess;
            Unibiller.onPurchaseFailed -= PurchaseCheckFail;
            Unibiller.onPurchaseCompleteEvent += PurchaseCheckSuccess;
            Unibiller.onPurchaseFailed += PurchaseCheckFail;
        }

        public void UpdateCoinText()
        {
            // FindGameObjectsWithTag returns only active objects at call time. The Where drops
            // labels whose text is empty, so a label is updated only if it already shows
            // something.
            var coinObjs = GameObject.FindGameObjectsWithTag("CoinsAmount");

            foreach (
                var coins in coinObjs
                    .Select(coinobj => coinobj.GetComponent<TextMeshProUGUI>())
                    .Where(coins => coins.text.Length > 0))
            {
                _stringBuilder.Replace(coins.text, Unibiller.GetCurrencyBalance("Coins")
                    .ToString(System.Globalization.CultureInfo.InvariantCulture));
                // Invariant culture keeps the number's text the same on every device locale.
                coins.text = Unibiller.GetCurrencyBalance("Coins").ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public void PurchaseCoins1000()
        {
            // Save and UpdateCoinText run as soon as initiatePurchase returns. The completion
            // event only sets _requireUiRefresh and calls neither of them.
            Unibiller.initiatePurchase("crittercatch.coins.1000", string.Empty);
            StartCoroutine(SaveManager.Instance.Save());
            UpdateCoinText();
        }

        /// <summary>
        /// The cast to int drops any fractional part. SaveManager stores this value as CoinData.
        /// </summary>
        public int GetCurrencyBalance(string currencyType = "Coins") => (int) Unibiller.GetCurrencyBalance(currencyType);

        public void VideoReward(string currencyType = "Coins")
        {
            // Credits a fixed 100 to the given currency, so a Coins balance of 250 becomes 350.
            Unibiller.CreditBalance(currencyType, 100);
            StartCoroutine(SaveManager.Instance.Save());
            UpdateCoinText();
        }

        public void PurchaseItem(string itemName)
        {
            Unibiller.initiatePurchase(itemName, string.Empty);
            StartCoroutine(SaveManager.Instance.Save());
            UpdateCoinText();
        }

        /// <summary>
        /// Heal4 is passed to PurchaseItem as the product id.
        /// </summary>
        public void PurchaseLifeButton() => PurchaseItem("Heal4");

        public void PurchaseConsumable()
        {
            // The item's cost comes from property column 1 of its id. int.Parse throws on
            // non-numeric text before any coins are debited. DebitCoins already saves once, and
            // the later Save runs after the inventory change, so the file ends up holding the new
            // item.
            int consumableId = (int) ConsumableManager.Instance.PurchaseItemId;
            var cost = int.Parse(ConsumableManager.Instance.GetItemProperty(consumableId, 1));
            DebitCoins(cost);
            ConsumableManager.Instance.AddToInventory(consumableId, 1);
            ConsumableManager.Instance.TryEquip(consumableId);
            UIManager.Instance.PopulateInventory();
            UIManager.Instance.TogglePanel("PurchaseItem", false);
            StartCoroutine(SaveManager.Instance.Save());
            UpdateCoinText();
        }

        public void PurchaseCharacter()
        {
            // The name is used both to pick the product id and to refresh the stats panel.
            var characterName = (string) Character.Instance.characterName;
            string purchaseName;
            switch (characterName)
            {
                case "Bear":
                    purchaseName = "crittercatch.character.bear";
                    break;
                case "Cat":
                    purchaseName = "crittercatch.character.cat";
                    break;
                case "Fox":
                    purchaseName = "crittercatch.character.fox";
                    break;
                case "Penguin":
                    purchaseName = "crittercatch.character.penguin";
                    break;
                case "Rabbit":
                    purchaseName = "crittercatch.character.rabbit";
                    break;
                case "Dog":
                    purchaseName = "crittercatch.character.dog";
                    break;
                // An unknown name logs an error and returns before any billing call or UI update.
                default:
                    Debug.LogError("Character Doesn't exist");
                    return;
            }

            Unibiller.initiatePurchase(purchaseName, string.Empty);
            // Character and UI updates run straight after initiatePurchase, without waiting for
            // the billing result.
            Character.Instance.AfterPurchase();
            UIManager.Instance.UpdateCharacterSelect();
            Character.Instance.UpdateCharacterStatsPanel(characterName);
        }

        private void Update() => TryRefreshUi();

        private void TryRefreshUi()
        {
            // Each time the flag is set, the body runs at most once.
            if (_requireUiRefresh == false)
            {
                return;
            }

            _requireUiRefresh = false;

            // loadedLevel is the build index of the current scene. The selection list is only
            // touched in scene 0.
            if (Application.loadedLevel == 0)
            {
                foreach (var selectionCharacter in UIManager.Instance.selectionCharacters)
                {
                    // Null entries are skipped, and names match ordinally ignoring case, so an
                    // object named "bear" matches "Bear". A match hides its LockedCharacter child
                    // and enables its button.
                    if (selectionCharacter != null && selectionCharacter.name.Equals(
                            (string) Character.Instance.characterName, System.StringComparison.OrdinalIgnoreCase))
                    {
                        selectionCharacter.transform.FindChild("LockedCharacter").gameObject.SetActive(false);
                        selectionCharacter.GetComponent<UnityEngine.UI.Button>().interactable = true;
                    }
                }
            }
        }

        /// <summary>
        /// Success and failure both just request the UI pass. Neither one reads its event argument.
        /// </summary>
        private void PurchaseCheckSuccess(Unibill.PurchaseEvent purchaseEvent) => _requireUiRefresh = true;

        private void PurchaseCheckFail(Unibill.PurchaseFailedEvent purchaseFailedEvent) => _requireUiRefresh = true;

        public void FacebookInviteReward(int inviteCount, string currencyType = "Coins")
        {
            // Credits 100 per invite, so 3 invites give 300.
            var reward = inviteCount * 100;
            Unibiller.CreditBalance(currencyType, reward);
            StartCoroutine(SaveManager.Instance.Save());
            UpdateCoinText();
        }

        public void FacebookInviteAcceptedReward(int inviteCount, string currencyType = "Coins")
        {
            // Credits 200 per accepted invite, so 3 give 600.
            var reward = inviteCount * 200;
            Unibiller.CreditBalance(currencyType, reward);
            StartCoroutine(SaveManager.Instance.Save());
            UpdateCoinText();
        }

        public void AddCoins()
        {
            Unibiller.CreditBalance("Coins", 100);
            StartCoroutine(SaveManager.Instance.Save());
            UpdateCoinText();
        }

        public void RCoins()
        {
            // Debits a fixed 100 Coins, mirroring AddCoins.
            Unibiller.DebitBalance("Coins", 100);
            StartCoroutine(SaveManager.Instance.Save());
            UpdateCoinText();
        }

        public void DebitCoins(int currencyAmt, string currencyType = "Coins")
        {
            // PurchaseConsumable goes through this method to charge an item's cost.
            Unibiller.DebitBalance(currencyType, currencyAmt);
            StartCoroutine(SaveManager.Instance.Save());
            UpdateCoinText();
        }

        public void Clear()
        {
            // The save that follows reads the balance after the transactions are cleared.
            Unibiller.clearTransactions();
            StartCoroutine(SaveManager.Instance.Save());
            UpdateCoinText();
        }
    }
}
