// A stand-in for GameAnalytics, the analytics service, not the service itself: nothing is sent;
// each design event prints one line with its name and value.
using UnityEngine;

public static class GA
{
    public static class API
    {
        public static class Design
        {
            public static void NewEvent(string eventName)
            {
                Debug.Log("GA event: " + eventName);
            }

            public static void NewEvent(string eventName, float value)
            {
                Debug.Log("GA event: " + eventName + " = " + value);
            }
        }
    }
}
