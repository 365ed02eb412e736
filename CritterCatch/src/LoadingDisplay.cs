/*
 * Shows the panel registered as Loading and watches it from a coroutine until it is hidden
 * elsewhere, a stop is requested, or ten seconds pass, when it hides the panel and shows a timeout
 * message. StopLoadingPanel hides the panel and sets a flag that ends a running watcher on its
 * next frame.
 */
using UnityEngine;
using System.Collections;
using CritterCatch.Managers;

public class LoadingDisplay : UnitySingleton<LoadingDisplay>
{
    private bool _loadingPanelrunning;
    private bool _stopLoadingPanel;
    
    public void ShowLoadingPanel_Button()
    {
        StartCoroutine(ShowLoadingPanel());
    }

    public IEnumerator ShowLoadingPanel()
    {
        GameObject loadingPanel = PanelManager.Instance.PanelsDictionary["Loading"];

        // If panel active, return
        if (loadingPanel.activeSelf)
            yield break;

        // Clears the stop flag so a request from an earlier run cannot end this one at once.
        _stopLoadingPanel = false;
        _loadingPanelrunning = true;
        loadingPanel.SetActive(true);

        // Just a little timeout...
        float endTime = Time.time + 10f;
        
        // Wait for create panel to open, exit if close
        while (loadingPanel.activeSelf) 
        {
            
            // this is used to quickly stop the loading of a panel
            if (_stopLoadingPanel)
                yield break;

            if (endTime < Time.time) 
            {
                loadingPanel.SetActive(false);
                MessageManager.Instance.DisplayMessage("Connection timeout, please try again.");
                yield break;
            }

            yield return null;
        }

        // Reached only when the panel was hidden from outside; the stop and timeout exits leave
        // this flag set.
        _loadingPanelrunning = false;
    }

    public void StopLoadingPanel()
    {
        GameObject loadingPanel = PanelManager.Instance.PanelsDictionary["Loading"];

        if (_loadingPanelrunning)
            _stopLoadingPanel = true;

        if (loadingPanel.activeSelf)
            loadingPanel.SetActive(false);
    }
}
