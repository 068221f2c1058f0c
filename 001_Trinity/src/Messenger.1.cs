// The game's message bus for handlers of 1 argument (see Messenger.cs).
using System.Collections.Generic;
using UnityEngine;

public static class Messenger<T1>
{
	private static readonly Messenger.Table<Callback<T1>> s_Table = new Messenger.Table<Callback<T1>>();

	public static void AddListener(GameObject owner, string eventType, Callback<T1> handler)
	{
		s_Table.Add(owner, eventType, handler);
	}

	public static void RemoveListener(GameObject owner, string eventType, Callback<T1> handler)
	{
		s_Table.Remove(owner, eventType, handler);
	}

	public static bool Broadcast(GameObject target, string eventType, ref T1 arg1)
	{
		// The default mode does not require a listener, so an unanswered event is not treated as
		// required.
		return Broadcast(target, eventType, ref arg1, MessengerMode.DONT_REQUIRE_LISTENER);
	}

	public static bool Broadcast(GameObject target, string eventType, ref T1 arg1, bool dontRequireListener)
	{
		return Broadcast(target, eventType, ref arg1, Messenger.ModeOf(dontRequireListener));
	}

	public static bool Broadcast(GameObject target, string eventType, ref T1 arg1, MessengerMode mode)
	{
		// The listeners for the target are collected before any handler runs. Report then deals
		// with an unanswered event according to mode.
		bool answered = Send(s_Table.Collect(eventType, target, false), ref arg1);
		Messenger.Report(answered, target, eventType, mode);
		return answered;
	}

	public static bool BroadcastToAllListeners(string eventType, ref T1 arg1)
	{
		// No target is passed and Report is never called, so an event with no listeners just
		// returns false.
		return Send(s_Table.Collect(eventType, null, true), ref arg1);
	}

	private static bool Send(List<Messenger.Table<Callback<T1>>.Entry> entries, ref T1 arg1)
	{
		bool answered = false;
		foreach(Messenger.Table<Callback<T1>>.Entry e in entries)
		{
			// Each collected entry is checked again just before its call. Only entries still live
			// count as answering.
			if(s_Table.IsLive(e))
			{
				answered = true;
				// arg1 goes by ref, so each handler sees what earlier handlers wrote. The caller
				// ends up with the last value written.
				e.Handler(ref arg1);
			}
		}
		return answered;
	}
}
