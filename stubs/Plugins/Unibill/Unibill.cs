// Stands in for Unibill (Unibiller and the Unibill types): virtual currency balances are kept for real in the
// PlayerPrefs; every purchase is answered unpaid.
using System;
using System.Collections.Generic;
using System.Text.Json;
using Unibill;
using Unibill.Impl;
using UnityEngine;

namespace Unibill
{
    public enum UnibillState
    {
        Success
    }

    public class PurchasableItem
    {
        public string Id { get; }

        public PurchasableItem(string id)
        {
            Id = id;
        }
    }

    public class PurchaseEvent
    {
        public PurchasableItem PurchasedItem { get; }

        public PurchaseEvent(PurchasableItem item)
        {
            PurchasedItem = item;
        }
    }

    public class PurchaseFailedEvent
    {
        public PurchasableItem PurchasedItem { get; }
        public string Reason { get; }

        public PurchaseFailedEvent(PurchasableItem item, string reason)
        {
            PurchasedItem = item;
            Reason = reason;
        }
    }
}

namespace Unibill.Impl
{
    /// <summary>
    /// Balances and purchase counts, kept together in one PlayerPrefs entry.
    /// </summary>
    internal static class BillingRecords
    {
        private const string PrefsKey = "Unibill";

        public static decimal Get(string name) => Load().TryGetValue(name, out var value) ? value : 0m;

        public static void Set(string name, decimal value)
        {
            var records = Load();
            records[name] = value;
            PlayerPrefs.SetString(PrefsKey, JsonSerializer.Serialize(records));
        }

        public static void Clear() => PlayerPrefs.SetString(PrefsKey, string.Empty);

        private static Dictionary<string, decimal> Load()
        {
            var json = PlayerPrefs.GetString(PrefsKey);
            return string.IsNullOrEmpty(json) ? new Dictionary<string, decimal>() : JsonSerializer.Deserialize<Dictionary<string, decimal>>(json);
        }
    }
}

public static class Unibiller
{
    public static event Action<UnibillState> onBillerReady;
    public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
    public static event Action<PurchaseFailedEvent> onPurchaseFailed;
    public static event Action<PurchasableItem> onPurchaseRefunded;
    public static event Action<bool> onTransactionsRestored;

    public static bool Initialised { get; private set; }

    public static void Initialise(IEnumerable<PurchasableItem> items)
    {
        Initialised = true;
        onBillerReady?.Invoke(UnibillState.Success);
    }

    public static decimal GetCurrencyBalance(string currency) => BillingRecords.Get("balance:" + currency);

    public static void CreditBalance(string currency, decimal amount) =>
        BillingRecords.Set("balance:" + currency, BillingRecords.Get("balance:" + currency) + amount);

    /// <summary>
    /// Debits only what the balance covers; a larger amount leaves the balance and returns false.
    /// </summary>
    public static bool DebitBalance(string currency, decimal amount)
    {
        var balance = BillingRecords.Get("balance:" + currency);
        if (balance < amount) return false;
        BillingRecords.Set("balance:" + currency, balance - amount);
        return true;
    }

    /// <summary>
    /// Always 0 here, since no purchase ever completes, while Unibill counts each completed
    /// purchase.
    /// </summary>
    public static int GetPurchaseCount(string id) => (int) BillingRecords.Get("purchases:" + id);

    /// <summary>
    /// No store takes payment here: every purchase fails unpaid.
    /// </summary>
    public static void initiatePurchase(string id, string developerPayload)
    {
        onPurchaseFailed?.Invoke(new PurchaseFailedEvent(new PurchasableItem(id), "unpaid"));
    }

    public static void clearTransactions() => BillingRecords.Clear();
}
