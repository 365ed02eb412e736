/*
 * Starts crash reporting once per app run on device builds: the static _isInit flag makes later
 * Start calls return early, and the editor check skips setup without setting the flag.
 */
using System.Diagnostics;
using CodeStage.AntiCheat.ObscuredTypes;
using Spellbook.Cloud.Library;
using UnityEngine;
using UnityEngine.CrashLog;
using Debug = UnityEngine.Debug;

namespace CritterCatch.Managers{

    public class CrashManager : UnitySingleton<CrashManager>
    {
        static bool _isInit;

        public void Start()
        {
            if (_isInit)
            {
                return;
            }

            if (Application.isEditor)
                return;

            _isInit = true;

            CrashReporting.Init("YOUR_CRASH_REPORTING_APP_ID", "1.1.2", "");
        }
    }
}
