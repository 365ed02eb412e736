using CritterCatch.Managers;
using TMPro;
using UnityEngine;

/// <summary>
/// Used by buttons throughout the game, there isnt any actual
/// logic in here apart from calling external methods and passing
/// that data along.
/// </summary>
public class ButtonPress : MonoBehaviour
{
    /// <summary>
    /// Thin forwarders meant for UI button OnClick hooks. Each one sends the press to a singleton
    /// manager.
    /// </summary>
    public void ShowUnityRewardAd()
    {
        UnitySingleton<UnityAdsManager>.Instance.ShowRewardAd();
    }

    public void PurchaseCoins1000()
    {
        UnitySingleton<PurchaseManager>.Instance.PurchaseCoins1000();
    }

    public void UpdateCoinText()
    {
        UnitySingleton<PurchaseManager>.Instance.UpdateCoinText();
    }

    public void FacebookInvite()
    {
        UnitySingleton<FacebookManager>.Instance.InviteFriends();
    }

    public void ShowFacebookUsername()
    {
		// A null username means no Facebook login, and the fallback text is shown instead.
		string fbUsername = FacebookManager.FacebookUsername ?? "Not signed-in";
        // Needs an active object named FacebookAccountUsername with a TextMeshProUGUI. Otherwise
        // Find returns null and this throws.
        GameObject.Find("FacebookAccountUsername").GetComponent<TextMeshProUGUI>().text = "Facebook: " + fbUsername;
    }

    public void Facebook_PostScore()
    {
        StartCoroutine(UnitySingleton<FacebookManager>.Instance.ShareLinkEnum(false));
    }
    
    public void SetNewPlayerName()
    {
        StartCoroutine(UnitySingleton<SpellbookCloudManager>.Instance.AskForUsername());
    }

    public void UpdateInventory()
    {
        UnitySingleton<UIManager>.Instance.PopulateInventory();
    }
}
