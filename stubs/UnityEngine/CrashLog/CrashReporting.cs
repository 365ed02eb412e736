// Stands in for Unity's crash reporting (UnityEngine.CrashLog): Init starts nothing, as no crash is sent anywhere.
namespace UnityEngine.CrashLog
{
    public static class CrashReporting
    {
        public static void Init(string appId, string version, string customId)
        {
        }
    }
}
