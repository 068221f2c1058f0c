/*
 * Maps string keys to functions that read live device values (here the Unity screen width and
 * height) and returns the result as an object or as a typed out value. The shared Instance is
 * created on first access. Each lookup calls the stored function again, so values are never
 * cached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Trinity.Core.Information
{
	public class InformationService
	{
		private Dictionary<string, Func<object>> informationFunctions;
		private static InformationService instance;
		
		public InformationService() 
		{
			registerQueries();
		}
		
		public static InformationService Instance
		{
			get 
			{
				if (instance == null)
				{
					instance = new InformationService();
				}
				return instance;
			}
		}
		
		public object QueryObject(string key)
		{
			Func<object> queryAction;
			if (informationFunctions.TryGetValue(key, out queryAction))
			{
				return queryAction();
			}
			// An unknown key gives null, which both typed Query overloads report as false.
			return null;
		}

		public bool Query<T>(string key, out T rval) where T: struct
		{
			rval = default(T);
			object o = QueryObject(key);
			// Screen.width is boxed as an int, so Query<int> succeeds while Query<float> returns
			// false, because the type test needs the exact type.
			if (o != null && o is T)
			{
				rval = (T)o;
				return true;
			}
			return false;
		}
		
		public bool Query(string key, out string rval)
		{
			rval = null;
			object o = QueryObject(key);
			if (o != null && o is string)
			{
				rval = o as string;
				return true;
			}
			return false;
		}

		private void registerQueries()
		{
			informationFunctions = new Dictionary<string, Func<object>>();
		
			// hw.display.width
			// Device's current screen width.
			informationFunctions.Add("hw.display.width", delegate() { return Screen.width; });
			// hw.display.height
			// Device's current screen height.
			informationFunctions.Add("hw.display.height", delegate() { return Screen.height; });
		}
	}
}
