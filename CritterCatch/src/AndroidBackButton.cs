using System;
using System.Collections.Generic;
using System.Linq;
using CritterCatch.Managers;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// A back button on android devices can be highly useful if used correct.
/// Backing out of levels, closing open panels, but if you want to be very
/// specific that can be difficult to do.
/// 
/// This class allows you to add your panels to a dictionary and if multiple
/// panels are open it will close the top panel.
/// 
/// Since the method we use to get the panel order is not exactly a stable
/// method, please view the comments in the Update() method for additional
/// information.
/// </summary>
public class AndroidBackButton : UnitySingleton<AndroidBackButton>
{
    [UsedImplicitly]
    private void Update()
	{
	    // The back key only maps to Escape on Android, so the handler is skipped on every other
	    // platform.
	    if (Application.platform != RuntimePlatform.Android) return;

	    // Reacts once per press. GetKeyDown is true only on the frame the key goes down.
	    if (!Input.GetKeyDown(KeyCode.Escape)) return;
        // If the loading screen is opened dont try to close any panels
	    if (UnitySingleton<PanelManager>.Instance.PanelsDictionary["Loading"].activeSelf) return;
        // Don't close any panels in an Ad is showing.
	    if (UnityEngine.Advertisements.Advertisement.isShowing) return;

        // Open panels are keyed by sibling index, so panels under one parent are ordered by draw
        // order. Two open panels with the same sibling index make ToDictionary throw.
        Dictionary<int, GameObject> myOpenPanels = UnitySingleton<PanelManager>.Instance.PanelsDictionary.Values.Where(panel => panel.activeSelf).ToDictionary(panel => panel.transform.GetSiblingIndex());

        // With no panel open, back asks to quit. Inside a level it also freezes the game until the
        // dialog is answered.
        if (myOpenPanels.Count <= 0)
	    {
            // I dont like this, thid could be problamatic at some point if we add 
            // local gameplay. It should be using PanelActions instead to see if it is activated.
	        if (Application.loadedLevel != 0)
	        {
                UnitySingleton<PanelManager>.Instance.PanelsDictionary["ConfirmQuit"].SetActive(true);
	            // Pauses gameplay behind the quit confirmation. Whatever closes the dialog has to
	            // restore timeScale.
	            Time.timeScale = 0;
	        }
	        else
	        {
	            UnitySingleton<PanelManager>.Instance.PanelsDictionary["ConfirmQuitGame"].SetActive(true);
	        }
	    }
        else
        {
            // A single panel over a level is treated as a pause-style overlay. Hiding it resumes
            // time.
            if (myOpenPanels.Count == 1 && Application.loadedLevel != 0)
            {
                // Inventory, win and lose panels ignore back, so the player has to leave them
                // through their own buttons.
                if (UnitySingleton<PanelManager>.Instance.PanelsDictionary["Inventory"].activeSelf)
                {
                    return;
                }

                if (UnitySingleton<PanelManager>.Instance.PanelsDictionary["WinPanel"].activeSelf ||
                    UnitySingleton<PanelManager>.Instance.PanelsDictionary["LosePanel"].activeSelf)
                {
                    return;
                }

	            var myPanel = myOpenPanels.First();
                // Message and ForceUsername cannot be dismissed with back, here either.
                if (myPanel.Value.name == "Message" || myPanel.Value.name == "ForceUsername")
                {
                    return;
                }

                myPanel.Value.SetActive(false);
	            Time.timeScale = 1;
            }

            // The highest sibling index is drawn last and sits on top, so that is the panel
            // closed.
            var panelsOpen = myOpenPanels.OrderByDescending(key => key.Key);
	        var myOpenPanel = panelsOpen.First();
            string activeObject = myOpenPanel.Value.name;

            switch (activeObject)
            {
                // Closing the quality dialog by back resets the slider, so an unconfirmed choice
                // is not kept.
                case "ConfirmQuality":
                    UnitySingleton<ButtonManager>.Instance.ResetQualitySlider();
                    break;
                // Message and ForceUsername cannot be dismissed with back.
                case "Message":
                    return;
                case "ForceUsername":
                    return;
            }

	        panelsOpen.First().Value.SetActive(false);
        }
    }
}
