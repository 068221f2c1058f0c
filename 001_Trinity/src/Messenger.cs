// The game's message bus: string keys, listeners owned by GameObjects, arguments passed by ref.
using System.Collections.Generic;
using UnityEngine;

public static class Messenger
{
	/// <summary>
	/// The listeners of one handler type by key. Broadcasts work on a copy, so handlers may add or
	/// remove listeners (or destroy objects) while a broadcast runs.
	/// </summary>
	public sealed class Table<D> where D : class
	{
		public sealed class Entry
		{
			public GameObject Owner;
			public bool HasOwner;
			public D Handler;
			public bool Removed;
		}

		private readonly Dictionary<string, List<Entry>> m_Listeners = new Dictionary<string, List<Entry>>();

		public void Add(GameObject owner, string key, D handler)
		{
			if(null == key || null == handler)
			{
				return;
			}
			List<Entry> list;
			if(!m_Listeners.TryGetValue(key, out list))
			{
				list = new List<Entry>();
				m_Listeners[key] = list;
			}
			list.Add(new Entry { Owner = owner, HasOwner = !ReferenceEquals(owner, null), Handler = handler });
		}

		public void Remove(GameObject owner, string key, D handler)
		{
			List<Entry> list;
			if(null == key || null == handler || !m_Listeners.TryGetValue(key, out list))
			{
				return;
			}
			for(int i = list.Count - 1; i >= 0; --i)
			{
				Entry e = list[i];
				if(ReferenceEquals(e.Owner, owner) && e.Handler.Equals(handler))
				{
					e.Removed = true;
					list.RemoveAt(i);
					break;
				}
			}
			if(list.Count == 0)
			{
				m_Listeners.Remove(key);
			}
		}

		/// <summary>
		/// The listeners of key owned by target or by an object below it (all of them when target
		/// is not given and all is set).
		/// </summary>
		public List<Entry> Collect(string key, GameObject target, bool all)
		{
			List<Entry> found = new List<Entry>();
			List<Entry> list;
			if(null == key || !m_Listeners.TryGetValue(key, out list))
			{
				return found;
			}
			Transform targetTransform = all ? null : (target != null ? target.transform : null);
			if(!all && null == targetTransform)
			{
				return found;
			}
			for(int i = 0; i < list.Count; ++i)
			{
				Entry e = list[i];
				if(e.HasOwner && e.Owner == null)
				{
					// The owner was destroyed without removing its listener.
					e.Removed = true;
					list.RemoveAt(i--);
				}
				else if(all || (e.HasOwner && IsUnder(e.Owner, targetTransform)))
				{
					found.Add(e);
				}
			}
			return found;
		}

		/// <summary>
		/// False once the listener was removed, or its owner or handler object was destroyed.
		/// </summary>
		public bool IsLive(Entry e)
		{
			if(e.Removed || (e.HasOwner && e.Owner == null))
			{
				return false;
			}
			Object handlerObject = (e.Handler as System.Delegate).Target as Object;
			return ReferenceEquals(handlerObject, null) || handlerObject != null;
		}
	}

	private static bool IsUnder(GameObject owner, Transform target)
	{
		if(owner == null)
		{
			return false;
		}
		for(Transform t = owner.transform; t != null; t = t.parent)
		{
			if(ReferenceEquals(t, target))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Reports a broadcast that no listener answered when the mode requires one.
	/// </summary>
	public static void Report(bool answered, GameObject target, string eventType, MessengerMode mode)
	{
		if(!answered && mode == MessengerMode.REQUIRE_LISTENER)
		{
			Debug.LogWarning("Messenger: no listener for \"" + eventType + "\"" + (target != null ? " on " + target.name : string.Empty));
		}
	}

	/// <summary>
	/// The trailing bool of Broadcast: true lets the message go unanswered silently.
	/// </summary>
	public static MessengerMode ModeOf(bool dontRequireListener)
	{
		return dontRequireListener ? MessengerMode.DONT_REQUIRE_LISTENER : MessengerMode.REQUIRE_LISTENER;
	}

	private static readonly Table<Callback> s_Table = new Table<Callback>();

	public static void AddListener(GameObject owner, string eventType, Callback handler)
	{
		s_Table.Add(owner, eventType, handler);
	}

	public static void RemoveListener(GameObject owner, string eventType, Callback handler)
	{
		s_Table.Remove(owner, eventType, handler);
	}

	public static bool Broadcast(GameObject target, string eventType)
	{
		return Broadcast(target, eventType, MessengerMode.DONT_REQUIRE_LISTENER);
	}

	public static bool Broadcast(GameObject target, string eventType, bool dontRequireListener)
	{
		return Broadcast(target, eventType, ModeOf(dontRequireListener));
	}

	public static bool Broadcast(GameObject target, string eventType, MessengerMode mode)
	{
		bool answered = Send(s_Table.Collect(eventType, target, false));
		Report(answered, target, eventType, mode);
		return answered;
	}

	public static bool BroadcastToAllListeners(string eventType)
	{
		return Send(s_Table.Collect(eventType, null, true));
	}

	private static bool Send(List<Table<Callback>.Entry> entries)
	{
		bool answered = false;
		foreach(Table<Callback>.Entry e in entries)
		{
			if(s_Table.IsLive(e))
			{
				answered = true;
				e.Handler();
			}
		}
		return answered;
	}
}
