// A stand-in for Unity Ads, the ad service, not the service itself: it is ready once initialised,
// shows no ad and answers each Show with Skipped.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public bool pause { get; set; }
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        static bool s_Initialized;

        public static bool isSupported { get { return true; } }
        public static bool allowPrecache { get; set; }

        public static void Initialize(string appId, bool testMode)
        {
            s_Initialized = true;
            Debug.Log("Ads: initialised for " + appId);
        }

        public static bool isReady(string zoneId) { return s_Initialized; }

        public static void Show(string zoneId, ShowOptions options)
        {
            Debug.Log("Ads: no ad is shown");
            if (options.resultCallback != null) options.resultCallback(ShowResult.Skipped);
        }
    }
}
