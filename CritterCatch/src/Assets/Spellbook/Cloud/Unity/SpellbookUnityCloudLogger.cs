using NUtility.Shared.Logging;
using System;
using UnityEngine;

namespace Assets.Spellbook.Cloud.Unity
{
    public class SpellbookUnityCloudLogger : ISpellbookLogger
    {
        public bool Debug { get; set; }

        public void I(object sender, string callerMethodName, string log)
        {
            // A null sender is shown as "?" instead of throwing, so a call from a static context
            // still logs.
            string loggerName = sender != null ? sender.GetType().Name : "?";
            // The "as" cast yields null for senders that are not Unity objects. Because ctx is
            // typed UnityEngine.Object, the null check below uses Unity's equality, so a destroyed
            // object also logs without context.
            var ctx = sender as UnityEngine.Object;
            // For a sender of type Player, method "Update" and text "jumped", this gives
            // "Player.Update: jumped".
            var msg = loggerName + "." + callerMethodName + ": " + log;
            if (ctx != null)
                UnityEngine.Debug.Log(msg, ctx);
            else
                UnityEngine.Debug.Log(msg);
        }

        public void I(string tag, string callerMethodName, string log)
        {
            var msg = tag + "." + callerMethodName + ": " + log;
            UnityEngine.Debug.Log(msg);
        }

        public void D(object sender, string callerMethodName, string log)
        {
            string loggerName = sender != null ? sender.GetType().Name : "?";
            var ctx = sender as UnityEngine.Object;
            var msg = loggerName + "." + callerMethodName + ": " + log;
            if (ctx != null)
                UnityEngine.Debug.Log(msg, ctx);
            else
                UnityEngine.Debug.Log(msg);
        }

        public void D(string tag, string callerMethodName, string log)
        {
            var msg = tag + "." + callerMethodName + ": " + log;
            UnityEngine.Debug.Log(msg);
        }

        public void W(object sender, string callerMethodName, string log)
        {
            string loggerName = sender != null ? sender.GetType().Name : "?";
            var ctx = sender as UnityEngine.Object;
            var msg = loggerName + "." + callerMethodName + ": " + log;
            if (ctx != null)
                UnityEngine.Debug.LogWarning(msg, ctx);
            else
                UnityEngine.Debug.LogWarning(msg);
        }

        public void W(string tag, string callerMethodName, string log)
        {
            var msg = tag + "." + callerMethodName + ": " + log;
            UnityEngine.Debug.LogWarning(msg);
        }

        /// <summary>
        /// The console text comes from the exception itself, its message and stack trace, not from
        /// callerMethodName.
        /// </summary>
        public void E(object sender, string callerMethodName, Exception ex, bool sendEmail = true)
        {
            var ctx = sender as UnityEngine.Object;
            if (ctx != null)
                UnityEngine.Debug.LogException(ex, ctx);
            else
                UnityEngine.Debug.LogException(ex);
        }

        public void E(string tag, string callerMethodName, Exception ex, bool sendEmail = true)
        {
            UnityEngine.Debug.LogException(ex);
        }

        public void E(object sender, string callerMethodName, string log, bool sendEmail = true)
        {
            string loggerName = sender != null ? sender.GetType().Name : "?";
            var ctx = sender as UnityEngine.Object;
            var msg = loggerName + "." + callerMethodName + ": " + log;
            if (ctx != null)
                UnityEngine.Debug.LogError(msg, ctx);
            else
                UnityEngine.Debug.LogError(msg);
        }

        public void E(string tag, string callerMethodName, string log, bool sendEmail = true)
        {
            var msg = tag + "." + callerMethodName + ": " + log;
            UnityEngine.Debug.LogError(msg);
        }
    }
}
