// Stand-in for the Prime31 Flurry Android plugin (FlurryAndroid): no service to send to, so each event is kept and printed (one line).
using System.Collections.Generic;
using UnityEngine;

public static class FlurryAndroid
{
    public static readonly List<string> Events = new List<string>();

    public static void onStartSession(string apiKey, bool initializeInAppPurchases, bool useInAppPurchaseSandbox, bool enableAds) { }
    public static void logEvent(string eventName, bool isTimed) { logEvent(eventName, null, isTimed); }
    public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed)
    {
        Events.Add(eventName + (parameters == null ? "" : " " + string.Join(", ", parameters)));
        Debug.Log("Flurry event " + Events[Events.Count - 1]);
    }
}
