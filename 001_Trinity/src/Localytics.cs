/*
 * Static wrapper forwarding Localytics session and event calls to the Android plugin.
 */
using System.Collections.Generic;

public static class Localytics
{
	public static void startSession(string apiKey, string[] customDimensions=null)
	{
		LocalyticsAndroid.startSession(apiKey, customDimensions);
	}

	public static void tagEvent(string eventName, Dictionary<string, string> attributes=null)
	{
		// An empty dictionary counts as no attributes, so the plain tag call is used.
		if (attributes == null || attributes.Count == 0)
		{
			LocalyticsAndroid.tagEvent(eventName);
		}
		else
		{
			LocalyticsAndroid.tagEventWithAttributes(eventName, attributes);
		}
	}

	/// <summary>
	/// Goes directly to the call with attributes, report attributes and a value increase, without
	/// the null check above.
	/// </summary>
	public static void tagEvent(string eventName, Dictionary<string, string> attributes, List<string> customDimensions, long valueIncrease)
	{
		LocalyticsAndroid.tagEventWithAttributesAndReportAttributes(eventName, attributes, customDimensions, valueIncrease);
	}
}
