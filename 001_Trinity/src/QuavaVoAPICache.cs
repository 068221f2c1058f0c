/*
 * Caches response data by id in an in-memory dictionary, backed when allowed by persistent files
 * named "<id>.cache" in the "api" folder. Entries expire by UTC time. Lookups pull entries from
 * disk into memory on demand and drop expired ones as they find them. Writes update memory and
 * disk together.
 */
using System.Collections.Generic;
using System;

public static class QuavaVoAPICache
{
    [Serializable]
    public class CacheItem
    {
        public DateTime Expires;
        public string Data;
        public byte[] DataBytes;

        public bool IsExpired()
        {
            // The comparison is strict, so an entry is still valid at the exact instant it
            // expires.
            return Expires < DateTime.UtcNow;
        }
    }

    public static bool DiskCacheEnabled = true;

    public static bool CanSaveToDisk()
    {
        // Disk storage is off in the editor and on the web player, even when DiskCacheEnabled is
        // true.
        return DiskCacheEnabled && !UnityEngine.Application.isWebPlayer && !UnityEngine.Application.isEditor;
    }

	private static Dictionary<string, CacheItem> _cache = new Dictionary<string, CacheItem>();

    /// <summary>
    /// Only replaces the in-memory dictionary. Files on disk remain, and TryGetCacheItem reloads
    /// them on the next lookup.
    /// </summary>
    public static void Reset()
    {
        _cache = new Dictionary<string, CacheItem>();
    }
	
	public static bool IsCached(string id)
	{
        CacheItem item = null;
        if (TryGetCacheItem(id, out item))
        {
            if (item.IsExpired())
            {
                UnCache(id);
            }
            else
            {
                return true;
            }
        }

        return false;
	}

    private static bool TryGetCacheItem(string id, out CacheItem item)
    {
        item = null;
        if (_cache.ContainsKey(id))
        {
            item = _cache[id];
        }
        else if (CanSaveToDisk() && Utilities.TryLoadPersistent<CacheItem>(id + ".cache", out item, "api"))
        {
            _cache.Add(id, item);
        }

        if (item != null && item.IsExpired())
        {
            item = null;
            UnCache(id);
        }

        return item != null;
    }

	public static void Cache(string id, string data, float timespan)
	{
        Cache(id, data, null, timespan);
	}

    public static void Cache(string id, byte[] data, float timespan)
    {
        Cache(id, null, data, timespan);
    }

    private static void Cache(string id, string data, byte[] dataBytes, float timespan)
	{
        CacheItem item;

        if (_cache.ContainsKey(id))
        {
            item = _cache[id];
        }
        else
        {
            item = new CacheItem();
            _cache.Add(id, item);
        }

        // Reuses an existing entry and overwrites both payload fields, so storing bytes clears an
        // earlier string. A negative timespan stores an entry that is already expired.
        item.Expires = DateTime.UtcNow.AddSeconds(timespan);
        item.Data = data;
        item.DataBytes = dataBytes;

        if(CanSaveToDisk())
            Utilities.SavePersistent<CacheItem>(id + ".cache", item, "api");
	}

	private static void UnCache(string id)
	{
		_cache.Remove(id);
        if(CanSaveToDisk())
		    Utilities.DeletePersistent(id + ".cache", "api");
	}

    /// <summary>
    /// Returns true for any live entry, even one stored as a string. In that case, data is null.
    /// </summary>
    public static bool TryGetFromCache(string id, out byte[] data)
    {
        CacheItem item = null;
        if (TryGetCacheItem(id, out item))
        {
            data = item.DataBytes;
            return true;
        }

        data = null;
        return false;
    }

    public static bool TryGetFromCache(string id, out string data)
	{
        CacheItem item = null;
        if (TryGetCacheItem(id, out item))
		{
            data = item.Data;
            return true;
		}

        data = null;
		return false;
	}

    public static void FlushExpired()
	{
        List<string> expid = null;
        // Expired keys are collected first, because removing from _cache while enumerating its
        // Keys throws. Entries that exist only on disk are not examined.
        foreach (var cacheItem in _cache.Keys)
        {
            if (_cache[cacheItem].IsExpired())
            {
                if (expid == null)
                    expid = new List<string>();
                expid.Add(cacheItem);
            }
        }

        if (expid != null)
        {
            foreach (var item in expid)
                UnCache(item);
        }
	}

    public static void FlushAll()
    {
        // Copies the keys before removing them. Files for ids that were never loaded into memory
        // are not deleted.
        List<string> deathRow = new List<string>();
        foreach (var cacheItem in _cache.Keys)
        {
            deathRow.Add(cacheItem);
        }
        foreach (var item in deathRow)
            UnCache(item);
    }
}
