// Stand-in for the GameAnalytics Unity SDK (GA.API.Design/Business, GA.SettingsGA): no service to send to, so each event is kept
// and printed (one line: name and values); the custom area is kept.
using System.Collections.Generic;
using UnityEngine;

public static class GA
{
    public static readonly GA_API API = new GA_API();
    public static readonly GA_Settings SettingsGA = new GA_Settings();
    public static readonly List<string> Events = new List<string>();

    internal static void Keep(string e) { Events.Add(e); Debug.Log("GameAnalytics event " + e); }
}

public class GA_API
{
    public readonly GA_Design Design = new GA_Design();
    public readonly GA_Business Business = new GA_Business();
}

public class GA_Settings
{
    public string CustomArea = string.Empty;

    public void SetCustomArea(string customArea) { CustomArea = customArea; }
}

public class GA_Design
{
    public void NewEvent(string eventName) { GA.Keep(eventName); }
    public void NewEvent(string eventName, float eventValue) { GA.Keep(eventName + " " + eventValue); }
    public void NewEvent(string eventName, Vector3 trackPosition) { GA.Keep(eventName + " at " + trackPosition); }
    public void NewEvent(string eventName, float eventValue, Vector3 trackPosition) { GA.Keep(eventName + " " + eventValue + " at " + trackPosition); }
}

public class GA_Business
{
    public void NewEvent(string eventName, string currency, int amount) { GA.Keep(eventName + " " + amount + " " + currency); }
}
