/*
 * Thin static wrapper that forwards Flurry session and event calls to the Android Flurry plugin,
 * picking the plain or parameterized event call by whether parameters were given.
 */
using System.Collections.Generic;

public static class FlurryInterface
{
	public static void StartSession(string apiKey)
	{
		FlurryAndroid.onStartSession(apiKey, false, false, false);
	}

	public static void LogEvent(string eventName, bool isTimed = false)
	{
		// Routes through the dictionary overload with null, which then uses the plain log call.
		FlurryInterface.LogEvent(eventName, (Dictionary<string, string>)null, isTimed);
	}

	public static void LogEvent(string eventName, Dictionary<string, string> parameters = null, bool isTimed = false)
	{
		if (parameters == null)
			FlurryAndroid.logEvent(eventName, isTimed);
		else
			FlurryAndroid.logEvent(eventName, parameters, isTimed);
	}
}
