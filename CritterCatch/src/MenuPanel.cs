/*
 * Looks up the menu panels by scene object name when Start runs and keeps them in public fields.
 * GameObject.Find returns null for any name with no active object.
 */
using UnityEngine;

/// <summary>
/// Panel Activation / Visibility.
/// </summary>
public class MenuPanel : UnitySingleton<MenuPanel>
{
    public GameObject losePanel;
    public GameObject winPanel;
    public GameObject purchasePanel;
    public GameObject mainPanel;
    public GameObject inGamePanel;
    public GameObject inventoryPanel;
    public GameObject levelSelectPanel;

    private void Start()
    {
        // These lookups replace any references assigned in the inspector.
        inGamePanel = GameObject.Find("InGamePanel");
        winPanel = GameObject.Find("WinPanel");
        losePanel = GameObject.Find("LosePanel");
        mainPanel = GameObject.Find("MainPanel");
        inventoryPanel = GameObject.Find("InventoryPanel");
        levelSelectPanel = GameObject.Find("LevelSelectPanel");
        purchasePanel = GameObject.Find("PurchasePanel");

        var allPanels = GameObject.FindGameObjectsWithTag("Panel");
    }

    public void ActivatePanel(string panelName)
    {
    }
}
