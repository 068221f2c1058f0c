using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pool for one prefab. Only returned, inactive instances are kept in _objects, and they are handed
/// out oldest first; instances in use are tracked by GameObjectPoolManager.
/// </summary>
public class GameObjectPool
{
	//this creates a new pool and defines its properties
	
	//the resource we will be instantiating.
	private GameObject _prefab;
	
	//the instance we created from the resources
	private GameObject _instantiatedObj;

	//an array of the objects we create so that we can create copies if we run out
	private List<GameObject> _objects = new List<GameObject>();	

	public GameObjectPool(GameObject prefab)
	{
		_prefab = prefab;
	}

	public int Count {
		get {
			return _objects.Count;
		}
	}

	//this gets called every time someone needs an object from the pools.
	public GameObject Fetch()
	{
		// fetch
		GameObject obj = null;
		// The loop repeats only when a queued entry was destroyed by Unity and so compares equal
		// to null. A new instance always ends it.
		while (null == obj)
		{
			if (_objects.Count == 0) {
				//instantiate a new one
				obj = UnityEngine.Object.Instantiate (_prefab) as GameObject;

				//add the managed component
				obj.AddComponent<GameObjectPoolManaged>();
			} else {
				//grab an inactive one from the _objects queue
				obj = _objects[0];
				_objects.RemoveAt(0);

				//If this reference is null, then this is a stale reference we should remove
				if (null == obj)
				{
					continue;
				}

				//reset the position with the prefabs' initial position
				obj.transform.localScale = _prefab.transform.localScale;
				obj.transform.position = _prefab.transform.position;
				obj.transform.rotation = _prefab.transform.rotation;

				//set the object active
				obj.SetActive(true);

				// PoolAwake goes only to reused instances. New ones are set up by
				// GameObjectPoolManaged.Awake instead.
				obj.BroadcastMessage("PoolAwake",SendMessageOptions.DontRequireReceiver);
			}
		}
		return obj;
	}

	//this gets called every time someone needs an object from the pools.
	public GameObject Fetch(Vector3 position, Quaternion rotation)
	{
		// fetch
		GameObject obj = null;
		while (null == obj)
		{
			if (_objects.Count == 0) {
				//instantiate a new one
				obj = UnityEngine.Object.Instantiate (_prefab, position, rotation) as GameObject;

				//add the managed component
				obj.AddComponent<GameObjectPoolManaged>();
			} else {
				//grab an inactive one from the _objects queue
				obj = _objects[0];
				_objects.RemoveAt(0);

				//If this reference is null, then this is a stale reference we should remove
				if (null == obj)
				{
					continue;
				}

				//reset the position with the prefabs' initial position
				obj.transform.localScale = _prefab.transform.localScale;
				obj.transform.position = position;
				obj.transform.rotation = rotation;

				//set the object active
				obj.SetActive(true);
				obj.BroadcastMessage("PoolAwake",SendMessageOptions.DontRequireReceiver);
			}
		}
		return obj;
	}

	//this gets called every time someone needs an object from the pools.
	public GameObject Fetch(Transform newTransform)
	{

		// fetch
		GameObject obj = null;
		while (null == obj)
		{
			if (_objects.Count == 0) {
				//instantiate a new one
				obj = UnityEngine.Object.Instantiate (_prefab, newTransform.position, newTransform.rotation) as GameObject;

				//add the managed component
				obj.AddComponent<GameObjectPoolManaged>();
			} else {
				//grab an inactive one from the _objects queue
				obj = _objects[0];
				_objects.RemoveAt(0);

				//If this reference is null, then this is a stale reference we should remove
				if (null == obj)
				{
					continue;
				}

				//reset the position with the prefabs' initial position
				obj.transform.position = newTransform.position;
				obj.transform.rotation = newTransform.rotation;
			}

			// In this overload, scale and parent are applied to new and reused instances alike,
			// and PoolAwake is also broadcast to new ones.
			obj.transform.localScale = newTransform.localScale;

			obj.transform.parent = newTransform.parent;
			

			//set the object active
			obj.SetActive(true);

			obj.BroadcastMessage("PoolAwake",SendMessageOptions.DontRequireReceiver);
		}

		return obj;
	}
	
	//this gets called every time someone wants to explicitly destroy an object
	public void Return( GameObject obj )
	{
		//lets remove the parent so that we can reset the position...

		obj.transform.parent = null;

		//then set the object inactive
		if (obj.activeInHierarchy) {
			// The parent was cleared first, so this test depends only on the object's own active
			// flag. An instance that is already inactive is queued without the OnPoolDestroy
			// reset.
			obj.BroadcastMessage ("OnPoolDestroy", SendMessageOptions.DontRequireReceiver);
			obj.SetActive (false);
		}

		//we want to add this to the end of the queue once it's inactive so that we get a new one next time
		_objects.Add( obj );
	}
	
	//preallocate a certain amount of instances
	public void Preallocate( int amount, bool forceAllocate = false)
	{
		// Drops entries that Unity has destroyed, so they are not counted toward the requested
		// amount.
		var newObjects = new List<GameObject>(_objects.Count);
		foreach (GameObject obj in _objects) {
			if (null != obj) {
				newObjects.Add(obj);
			}
		}
		if (newObjects.Count != _objects.Count) {
			Debug.Log("Removed " + (_objects.Count - newObjects.Count) + " null objects");
			_objects = newObjects;
		}
		// Tops the queue up to amount. With 3 queued and amount 5, this creates 2; with
		// forceAllocate it creates all 5.
		var instantiateNeeded = amount - _objects.Count;
		if (forceAllocate) {
			instantiateNeeded = amount;
		}
		if (instantiateNeeded > 0)
		{
			List<GameObject> newlyAllocated = new List<GameObject>(instantiateNeeded);
			for (int i = 0; i < instantiateNeeded; i++)
			{
				//instantiate a new one
				GameObject obj = UnityEngine.Object.Instantiate (_prefab) as GameObject;

				//add the managed component
				obj.AddComponent<GameObjectPoolManaged>();
				
				_objects.Add(obj);
				newlyAllocated.Add(obj);
			}
			// Instances stay active until all are created, so GameObjectPoolManaged.Awake runs on
			// AddComponent. They are deactivated without an OnPoolDestroy broadcast.
			foreach (GameObject obj in newlyAllocated) {
				obj.SetActive(false);
			}
		}
	}

}
