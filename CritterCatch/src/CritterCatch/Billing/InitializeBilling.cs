/*
 * Hooks the Unibill billing library's static events and starts the biller if it is not running. A
 * completed purchase refreshes the coin display through PurchaseManager, and the other handlers
 * accept their events and do nothing.
 */
using CritterCatch.Managers;
using Unibill;
using UnityEngine;

namespace CritterCatch.Billing
{
    public class InitializeBilling : UnitySingleton<InitializeBilling>
    {
        /// <summary>
        /// Subscribe to the biller events and initialise the biller.
        /// </summary>
        private void Start()
        {
            // Each handler is removed before it is added so a repeated Start leaves one
            // subscription per static event, not one extra call per run.
            Unibiller.onBillerReady -= OnBillerReady;
            Unibiller.onBillerReady += OnBillerReady;

            Unibiller.onPurchaseCompleteEvent -= OnPurchased;
            Unibiller.onPurchaseCompleteEvent += OnPurchased;

            Unibiller.onPurchaseFailed -= OnFailed;
            Unibiller.onPurchaseFailed += OnFailed;

            Unibiller.onPurchaseRefunded -= OnRefunded;
            Unibiller.onPurchaseRefunded += OnRefunded;

            Unibiller.onTransactionsRestored -= OnTransactionsRestored;
            Unibiller.onTransactionsRestored += OnTransactionsRestored;

            // Initialise runs only when the biller reports it is not yet initialised, so a second
            // instance does not start it again.
            if (!Unibiller.Initialised)
            {
                Unibiller.Initialise(null);
            }
        }

        private static void OnBillerReady(UnibillState state)
        {
        }

        private static void OnPurchased(PurchaseEvent e)
        {
            // The purchase event's data is not read here; the coin text is rebuilt from
            // PurchaseManager.
            UnitySingleton<PurchaseManager>.Instance.UpdateCoinText();
        }

        private static void OnFailed(PurchaseFailedEvent e)
        {
        }

        private static void OnRefunded(PurchasableItem item)
        {
        }

        private static void OnTransactionsRestored(bool success)
        {
        }

        private void OnDeferred(PurchasableItem item)
        {
        }
    }
}
