using CritterCatch.AI;
using CritterCatch.Managers;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// What is a Consumable?!?! I don't know, this is what it is doing:
/// Consumable items and power ups. If power ups get to complicated this should prob
/// be reworked, but as a start this is working.
/// </summary>
public class Consumable
{
    #region Variables

    public ObscuredString consumableId; // index
    public ObscuredString consumableprice; //Monetize   
    public ObscuredString consumableName; // Power Up Name
    public ObscuredString consumableDescription; // What it does
    public ObscuredString consumableEffect; // Which local effect index switch to mod
    public ObscuredString consumablePower; // Value of change
    public ObscuredString consumableSize; // tempory size of scale
    public ObscuredString consumableUseOnLoad; // Immediately use when bought and loaded    
    public ObscuredString InventoryId; // index
    public ObscuredString InventoryconsumableName; // Power up Name
    public ObscuredString consumableInventoryQty; // Count

    #endregion

    /// <summary>
    /// IMPORT CONSUMABLE ITEM VALUES
    /// </summary>
    public string[] ConsumableItem(int id, float price, string name, string description, string effect, float cpower, float csize, bool useOnLoad = false)
    {
        consumableId = id.ToString();
        // The float is formatted with the current culture, so the decimal separator can differ
        // between devices.
        consumableprice = price.ToString();
        consumableName = name;
        consumableDescription = description;
        consumableEffect = effect;
        consumablePower = cpower.ToString();
        consumableSize = csize.ToString();
        consumableUseOnLoad = useOnLoad.ToString();

        //SET ALL INTO STRING ARRAY
        string[] cfi = { consumableId, consumableprice, consumableName, consumableDescription, consumableEffect, consumablePower, consumableSize, consumableUseOnLoad };
        return cfi;
    }

    /// <summary>
    /// IMPORT INVENTORY ITEM VALUES
    /// </summary>
    public string[] InventoryItem(string name, int qty)
    {
        InventoryconsumableName = name;
        consumableInventoryQty = qty.ToString();

        //SET ALL INTO STRING ARRAY
        string[] ifi = { InventoryconsumableName, consumableInventoryQty };

        return ifi;
    }
}
