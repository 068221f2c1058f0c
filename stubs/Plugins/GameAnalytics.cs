// Stand-in for the GameAnalytics Unity SDK (GA.API.Design/Business, GA.SettingsGA): nothing is sent; the custom area is kept.
using UnityEngine;

public static class GA
{
    public static readonly GA_API API = new GA_API();
    public static readonly GA_Settings SettingsGA = new GA_Settings();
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
    public void NewEvent(string eventName) { }
    public void NewEvent(string eventName, float eventValue) { }
    public void NewEvent(string eventName, Vector3 trackPosition) { }
    public void NewEvent(string eventName, float eventValue, Vector3 trackPosition) { }
}

public class GA_Business
{
    public void NewEvent(string eventName, string currency, int amount) { }
}
