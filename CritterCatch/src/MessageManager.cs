/*
 * Writes a message into the "Message" panel registered by PanelManager, using the TextMeshPro text
 * two children deep, and activates the panel if it is hidden.
 */
using CritterCatch.Managers;
using TMPro;
using UnityEngine;

public class MessageManager : UnitySingleton<MessageManager>
{
    public void DisplayMessage(string msg)
    {
        GameObject  messagePanel = PanelManager.Instance.PanelsDictionary["Message"];
        TextMeshProUGUI messageText = messagePanel.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();

        messageText.text = msg;

        if (!messagePanel.activeSelf)
        {
            messagePanel.SetActive(true);
        }
    }
}
