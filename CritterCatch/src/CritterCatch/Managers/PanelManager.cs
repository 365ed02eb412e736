using System.Collections.Generic;
using UnityEngine;

namespace CritterCatch.Managers
{
    public class PanelManager : UnitySingleton<PanelManager>
    {
        public GameObject[] Panels;
        public Dictionary<string, GameObject> PanelsDictionary = new Dictionary<string, GameObject>();

        // Setup
        public override void Awake()
        {
            base.Awake();

            // The UIManager setup runs only in the "Main" scene, before the panels are collected.
            if (Application.loadedLevelName == "Main")
            {
                UIManager.Instance.DifficultyReferences();
                UIManager.Instance.HideCloseGameInGameText();
            }

            // Get all the panels in the scene and set it
            SetPanels();
        }

        // Sets all the panels initially
        private void SetPanels()
        {
            // Finds all the panels and fills the dictionary
            Panels = GameObject.FindGameObjectsWithTag("Panel");

            // Go through each panels and set it, fill the dictionary
            foreach (GameObject panel in Panels)
            {
                //set rect transform. The Panel inspector values should be what we actually use, some of these may have been changed before reload. 
                RectTransform rect = panel.GetComponent<RectTransform>();
                // Zero offsets make each panel fill its anchors again, undoing sizes changed at
                // runtime before a reload.
                rect.offsetMax = rect.offsetMin = new Vector2(0, 0);
                
                //deactivate panel
                panel.SetActive(false);
                
                //setup dictionary
                if (PanelsDictionary.ContainsKey(panel.name))
                {
                    // When two panels share a name, the last one found wins. Removing the old
                    // entry first stops Add from throwing on the duplicate key.
                    PanelsDictionary.Remove(panel.name);
                }
                PanelsDictionary.Add(panel.name, panel);
            }
        }

        public void OpenInventroyPanel()
        {
            UIManager.Instance.PopulateInventory();
        }

        public void OpenPurchasePanel()
        {

        }
    }
}
