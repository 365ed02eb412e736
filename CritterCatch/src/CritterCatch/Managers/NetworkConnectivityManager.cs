/*
 * Reports internet availability through a callback: Unity's reachability check is made first, and
 * if it passes, a web page is requested and any request error is treated as offline. The second
 * coroutine does the same but also shows a message when offline in the first scene. Each path
 * invokes the callback exactly once.
 */
using System;
using System.Collections;
using UnityEngine;

namespace CritterCatch.Managers
{
    public class NetworkConnectivityManager : UnitySingleton<NetworkConnectivityManager>
    {
        public IEnumerator CheckInternetConnection(Action<bool> connection)
        {
            // Reachability only tells whether a network interface is available, not whether the
            // internet works, so a real request follows when it passes.
            if (!NetworkCheck())
            {
                connection(false);
                yield break;
            }
            WWW www = new WWW("http://www.google.com/");
            yield return www;
            // Here only a null error counts as a failure, while the message variant also treats an
            // empty error string as success.
            if (www.error != null)
            {
                connection(false);
            }
            else 
            { 
                connection(true);
            }
        }

        public bool NetworkCheck()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }

        public IEnumerator NetworkInternetCheckWithMessage(Action<bool> connection)
        {
            bool result = NetworkCheck();

            if (!result)
            {
                // The offline message is shown only in scene 0; the callback still receives false
                // in every scene.
                if (Application.loadedLevel == 0)
                {
                    MessageManager.Instance.DisplayMessage("You are currently not connected to the Internet");
                }

                connection(false);
                yield break;
            }

            WWW www = new WWW("http://www.google.com/");
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                if (Application.loadedLevel == 0)
                {
                    MessageManager.Instance.DisplayMessage("You are currently not connected to the Internet");
                }
                connection(false);
            }
            else
            {
                connection(true);
            }
        }
    }
}
