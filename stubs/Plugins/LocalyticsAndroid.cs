// Stand-in for the Localytics Android plugin (LocalyticsAndroid): no service to send to, so each event is kept and printed (one line).
using System.Collections.Generic;
using UnityEngine;

public static class LocalyticsAndroid
{
    public static readonly List<string> Events = new List<string>();

    public static void startSession(string apiKey, string[] customDimensions) { }
    public static void tagEvent(string eventName) { tagEventWithAttributesAndReportAttributes(eventName, null, null, 0); }
    public static void tagEventWithAttributes(string eventName, Dictionary<string, string> attributes) { tagEventWithAttributesAndReportAttributes(eventName, attributes, null, 0); }
    public static void tagEventWithAttributesAndReportAttributes(string eventName, Dictionary<string, string> attributes,
        List<string> customDimensions, long customerValueIncrease)
    {
        Events.Add(eventName + (attributes == null ? "" : " " + string.Join(", ", attributes)) + (customerValueIncrease == 0 ? "" : " value " + customerValueIncrease));
        Debug.Log("Localytics event " + Events[Events.Count - 1]);
    }
}
