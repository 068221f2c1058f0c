// Stand-in for the Prime31 Flurry Android plugin (FlurryAndroid): no Android device, so nothing is sent.
using System.Collections.Generic;

public static class FlurryAndroid
{
    public static void onStartSession(string apiKey, bool initializeInAppPurchases, bool useInAppPurchaseSandbox, bool enableAds) { }
    public static void logEvent(string eventName, bool isTimed) { }
    public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed) { }
}
