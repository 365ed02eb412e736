/*
 * Limits rewarded video ads with a view counter and a cooldown that are stored between sessions,
 * and grants coins when a view finishes. Awake initializes the ads SDK on supported platforms.
 * ShowRewardAd keeps two PlayerPrefs keys: a count of finished views, and a UTC timestamp string
 * saying when the cap was reached. Once that timestamp is at least the time limit in hours old,
 * both keys are reset. While the count is at or above the view limit, the player sees the hours
 * remaining and no ad plays. Otherwise a ready ad is shown, and only a Finished result adds to the
 * count and pays out.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Advertisements;


namespace CritterCatch.Managers
{
    public class UnityAdsManager : UnitySingleton<UnityAdsManager>
    {
        static Action<ShowResult> _onUnityAdsConfirmationPanelDismissed;

        public override void Awake()
        {
            base.Awake();
            if (Advertisement.isSupported && !Advertisement.isInitialized)
            {
                // The second argument is Unity Ads' test-mode flag, which is off here.
                Advertisement.Initialize("UNITY_ADS_GAME_ID_PLACEHOLDER", false);
            }
            else
            {
                Debug.LogWarning("Platform not supported for Unity Ads");
            }
        }

        public void ShowRewardAd()
        {
            int? hours = null;

            if (!string.IsNullOrEmpty(PlayerPrefs.GetString("UnityAdsTimer")))
            {
                DateTime lastWatched;
                DateTime.TryParse(PlayerPrefs.GetString("UnityAdsTimer"), CultureInfo.InvariantCulture, DateTimeStyles.None, out lastWatched);
                DateTime timerNow = DateTime.UtcNow;

                // This is the number of whole hours left in the cooldown. For example, with a
                // limit of 6 and a timestamp 4.7 hours old, the cast truncates 4.7 to 4, giving 2.
                // The value reaches 0 or below once the full limit has passed.
                hours = CritterCatchConstants.UnityAdTimeLimit - (int)(timerNow - lastWatched).TotalHours;
            }

            if (hours != null)
            {
                // The cooldown is over, so clearing the count and the timestamp lets the cap check
                // below pass.
                if (hours <= 0)
                {
                    PlayerPrefs.SetInt("UnityAdsLimit", 0);
                    PlayerPrefs.SetString("UnityAdsTimer", string.Empty);
                }
            }

            if (PlayerPrefs.GetInt("UnityAdsLimit") >= CritterCatchConstants.UnityAdViewLimit)
            {
                // The timestamp is written only the first time the cap is hit. The cooldown
                // therefore runs from that moment, and pressing the button again does not restart
                // it.
                if (string.IsNullOrEmpty(PlayerPrefs.GetString("UnityAdsTimer")))
                {
                    PlayerPrefs.SetString("UnityAdsTimer", DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
                }

                // The hours are computed again so that a timestamp written just now gives the full
                // limit in the message.
                if (!string.IsNullOrEmpty(PlayerPrefs.GetString("UnityAdsTimer")))
                {
                    DateTime lastWatched;
                    DateTime.TryParse(PlayerPrefs.GetString("UnityAdsTimer"), CultureInfo.InvariantCulture, DateTimeStyles.None, out lastWatched);
                    DateTime timerNow = DateTime.UtcNow;

                    hours = CritterCatchConstants.UnityAdTimeLimit - (int)(timerNow - lastWatched).TotalHours;
                }

                UnitySingleton<MessageManager>.Instance.DisplayMessage("You have reached the limit of 4 ads every 6 hours, please use our other ways to buy/earn coins - " + hours + " hours remaining.");
                return;
            }
            
            // If no ad is ready, nothing happens and the player gets no message.
            if (Advertisement.IsReady("rewardedVideoZone"))
            {
                var options = new ShowOptions { resultCallback = result =>
                  {
                      switch(result)
                      {
                     case ShowResult.Finished:
                            // Only a finished view counts toward the cap; skipped and failed views
                            // neither count nor reward.
                            PlayerPrefs.SetInt("UnityAdsLimit", PlayerPrefs.GetInt("UnityAdsLimit") + 1);
                            UnitySingleton<PurchaseManager>.Instance.VideoReward("Coins");
                         break;
				     case ShowResult.Skipped:
					        break;
				     case ShowResult.Failed:
					        break;
                      }
                }};

                Advertisement.Show("rewardedVideoZone", options);
            }
        }
    }
}
