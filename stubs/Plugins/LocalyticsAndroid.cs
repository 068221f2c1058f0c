// Stand-in for the Localytics Android plugin (LocalyticsAndroid): no Android device, so nothing is sent.
using System.Collections.Generic;

public static class LocalyticsAndroid
{
    public static void startSession(string apiKey, string[] customDimensions) { }
    public static void tagEvent(string eventName) { }
    public static void tagEventWithAttributes(string eventName, Dictionary<string, string> attributes) { }
    public static void tagEventWithAttributesAndReportAttributes(string eventName, Dictionary<string, string> attributes,
        List<string> customDimensions, long customerValueIncrease) { }
}
