using UnityEngine;

using System.Collections.Generic;

//Use this script to mark objects as a singleton - an instance of this object should never be created more than once - for example an audiomanager should only ever have one instance
public class MakeSingleton : MonoBehaviour
{
	public static HashSet<string> _LoadedSingletons = new HashSet<string>();
	
	/// <summary>
	/// Objects count as the same singleton when their names match. A later copy is destroyed at
	/// once and the first one persists.
	/// </summary>
	void Awake()
	{
		if (!_LoadedSingletons.Contains(gameObject.name))
		{
			DontDestroyOnLoad(gameObject);
			
			_LoadedSingletons.Add(gameObject.name);
		}
		else
		{
			// The name belongs to the surviving instance, so this copy must not remove it in
			// OnDestroy.
			_RemoveFromList = false;
			DestroyImmediate(gameObject);
		}
	}

	void OnDestroy()
	{
		if (_RemoveFromList)
		{
			_LoadedSingletons.Remove(gameObject.name);
		}
	}

	private bool _RemoveFromList = true;
}
