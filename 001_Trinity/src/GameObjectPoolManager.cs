using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Static registry with one pool per prefab. It also maps each instance in use to its pool so that
/// Destroy can return it.
/// </summary>
public class GameObjectPoolManager
{
    // stores reference to our pools
    protected static Dictionary<GameObject , GameObjectPool> _poolsByPrefab = new Dictionary<GameObject , GameObjectPool>();

    // stores reference to our objects in use
    protected static Dictionary<GameObject, GameObjectPool> _poolsByInstance = new Dictionary<GameObject , GameObjectPool>();

    private static float _lastDebugOutput;

    /// <summary>
    /// Unity never calls this, because the class is not a MonoBehaviour. Clearing is done by
    /// GameObjectPoolManagerComponent.
    /// </summary>
    private void Awake()
    {
        ClearPools();
    }

    public static void ClearPools()
    {
        // Only the references are dropped here. Queued instances are not destroyed.
        _poolsByPrefab.Clear();
        _poolsByInstance.Clear();
    }

    public static void Preallocate( GameObject prefab, int count, bool forceAllocate = false)
    {
        var pool = GetPoolByPrefab( prefab );

        pool.Preallocate( count, forceAllocate );
    }

    public static void OutputStats()
    {

    }
    
    public static GameObject Instantiate( GameObject prefab )
    {
        // check if we have the pool
        

        GameObjectPool pool = GetPoolByPrefab( prefab );
        // Dictionary.Add throws if this instance is still tracked, so each fetched object must be
        // returned before it is fetched again.
        GameObject obj = pool.Fetch();
        
        //track our instances to pools
        _poolsByInstance.Add( obj , pool );

        OutputStats();
        return obj;
    }

    public static GameObject Instantiate( GameObject prefab , Vector3 position , Quaternion rotation )
    {
        GameObjectPool pool = GetPoolByPrefab( prefab );
        GameObject obj = pool.Fetch( position , rotation );
        
        //track our instances to pools
        _poolsByInstance.Add( obj , pool );

        OutputStats();
        return obj;
    }
    
    public static GameObject Instantiate( GameObject prefab , Transform newTransform )
    {
        GameObjectPool pool = GetPoolByPrefab( prefab );
        GameObject obj = pool.Fetch(newTransform);
        
        //track our instances to pools
        _poolsByInstance.Add( obj , pool );

        OutputStats();
        return obj;
    }
    
    public static void Destroy( GameObject instance, bool DestroyIfNotFound = true )
    {
        GameObjectPool pool;
        bool destroyed = false;
        // Only instances fetched through this manager are pooled. Others are destroyed unless
        // DestroyIfNotFound is false.
        if (_poolsByInstance.TryGetValue(instance, out pool)) {
            pool.Return(instance);
            _poolsByInstance.Remove(instance);
            destroyed = true;
        }
        if (!destroyed && DestroyIfNotFound) {
            GameObject.Destroy(instance);
        }
        OutputStats();
    }

    public static void DestroyObject( GameObject instance )
    {
        Destroy(instance, true);
    }
    
    protected static GameObjectPool GetPoolByPrefab( GameObject prefab )
    {
        GameObjectPool pool;

        //try to get the pool by the prefab
        if (_poolsByPrefab.TryGetValue(prefab, out pool))
        {
            //if we got it, then we can just return it and be done
            return pool;
        }

        //otherwise, we'll create one and then add it to the list.
        pool = new GameObjectPool( prefab );
        _poolsByPrefab.Add( prefab , pool );
        return pool;
    }
}
