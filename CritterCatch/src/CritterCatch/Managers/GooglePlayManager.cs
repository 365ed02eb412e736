/*
 * Connects the game to Google Play Games. Awake configures and activates the platform once,
 * outside the editor. GooglePlayLogin authenticates through Social.localUser, records the player's
 * id and email, shows the user name and, ten seconds later, collects friend ids. GooglePlayLogout
 * signs out and resets the account label.
 */
using System.Collections;
using System.Collections.Generic;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace CritterCatch.Managers
{
    public class GooglePlayManager : UnitySingleton<GooglePlayManager>
    {
        private bool _isInit;

        public string GoogleEmail;
        public List<string> GoogleFriends;
        public string GoogleId;


        [UsedImplicitly]
        public override void Awake()
        {
            base.Awake();
            // In the editor no Play Games configuration or activation runs.
            if (Application.isEditor) return;

            var builder = new PlayGamesClientConfiguration.Builder();
            var config = builder.EnableSavedGames().Build();

            if (_isInit) return;
            _isInit = true;
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.DebugLogEnabled = false;
            // Activate makes Play Games the active Social platform, which is why Social.localUser
            // is cast to PlayGamesLocalUser below.
            PlayGamesPlatform.Activate();
        }

        [UsedImplicitly]
        private void Start()
        {
        }

        public void GooglePlayLogin()
        {
            Social.localUser.Authenticate(success =>
            {
                // On failure nothing changes, so any earlier id, email and friend list stay in
                // place.
                if (!success) return;
                GoogleId = ((PlayGamesLocalUser) Social.localUser).id;
                GoogleEmail = ((PlayGamesLocalUser) Social.localUser).Email;

                StartCoroutine(GetFriendIds());
                UnitySingleton<PanelManager>.Instance.PanelsDictionary["SocialLogin"].transform
                    .FindChild("GoogleAccountUsername")
                    .GetComponent<TextMeshProUGUI>().text = "Google: " + Social.localUser.userName;
            });
        }

        private IEnumerator GetFriendIds()
        {
            // The friends list is read after a fixed 10-second wait, with no other signal awaited.
            yield return new WaitForSeconds(10);
            IUserProfile[] friends = ((PlayGamesLocalUser) Social.localUser).friends;
            // Cleared first, so signing in again does not append duplicates.
            GoogleFriends.Clear();
            foreach (var friend in friends)
            {
                GoogleFriends.Add(friend.id);
            }
        }

        public void GooglePlayLogout()
        {
            PlayGamesPlatform.Instance.SignOut();
            // The label is reset only if sign-out left the user unauthenticated; GameObject.Find
            // returns only active objects, so the label must be active then.
            if (!PlayGamesPlatform.Instance.IsAuthenticated())
            {
                GameObject.Find("GoogleAccountUsername").GetComponent<TextMeshProUGUI>().text =
                    "Google: Not signed-in";
            }
        }
    }
}
