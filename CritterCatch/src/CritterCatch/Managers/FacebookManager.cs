using System;
using System.Collections;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Facebook.Unity;
using JetBrains.Annotations;

namespace CritterCatch.Managers
{
    public class FacebookManager : UnitySingleton<FacebookManager>
    {
        /// <summary>
        /// Null until signed in, which ButtonPress shows as not signed in.
        /// </summary>
        public static string FacebookUsername;

        public string FacebookId;

        [UsedImplicitly]
        public override void Awake()
        {
            base.Awake();
            FB.Init(FacebookLogin);
        }

        public void FacebookLogin()
        {
            // Id and name are read only after a successful sign-in; a failure changes nothing.
            FB.LogInWithReadPermissions(new[] {"public_profile"}, login =>
            {
                if (!FB.IsLoggedIn) return;
                FB.API("/me?fields=id,name", HttpMethod.GET, me =>
                {
                    FacebookId = (string) me.ResultDictionary["id"];
                    FacebookUsername = (string) me.ResultDictionary["name"];
                });
            });
        }

        public void InviteFriends()
        {
            FB.AppRequest("Come and catch critters with me!", title: "Critter Catch", callback: InvitesSent);
        }

        /// <summary>
        /// Records every friend invited and rewards each invite sent; a cancelled request sent none.
        /// </summary>
        public void InvitesSent(IAppRequestResult result)
        {
            if (result.Cancelled) return;
            var invited = result.To.ToList();
            GameDataManager.FacebookInviteData.AddRange(invited);
            PurchaseManager.Instance.FacebookInviteReward(invited.Count);
        }

        /// <summary>
        /// Shares the store page with the last round's score and waits for the dialog's answer,
        /// which is shown in the message panel when showResult is set.
        /// </summary>
        public IEnumerator ShareLinkEnum(bool showResult)
        {
            IShareResult answer = null;
            FB.ShareLink(new Uri("http://play.google.com/store/apps/details?id=com.examplegames.CritterCatch"),
                "Critter Catch", "I scored " + ObscuredPrefs.GetInt("PlayerCurrentScore") + " in Critter Catch!",
                callback: result => answer = result);

            while (answer == null)
            {
                yield return null;
            }

            if (showResult)
            {
                MessageManager.Instance.DisplayMessage(answer.Cancelled ? "Share cancelled" : "Score shared!");
            }
        }
    }
}
