using System;
using System.Collections.Generic;
using UnityEngine;

public static class Container
{
	public static Dictionary<Type, IController> Controllers = new Dictionary<Type, IController>();

	/// <summary>
	/// Add IController interefaces to a container with proper type as key. 
	/// </summary>
	/// <param name="key"> IController type </param>
	/// <param name="value"> IController object linked with type </param>
	public static void Add(Type key, IController value)
	{
		// Add keeps the first registration for a type; a later Add with the same key is ignored
		// and does not replace it.
		if (!Controllers.ContainsKey(key))
		{
			Controllers.Add(key, value);
		}
	}
	/// <summary>
	/// Returns specific controller.
	/// </summary>
	/// <typeparam name="T"> IController type </typeparam>
	/// <returns> IController object </returns>
	public static T Get<T>() where T : class, IController
	{
		var type = typeof(T);
		if (!Controllers.ContainsKey(type))
		{
			// A missing type only logs an error and returns null, so a caller that chains on the
			// result throws at that call.
			Debug.LogError($"Controller {type} doesn't exist in container.");
			return default(T);
		}
		return Controllers[type] as T;
	}
	/// <summary>
	/// Removes IController interface from container.
	/// </summary>
	/// <param name="key"> IController type </param>
	public static void Remove(Type key)
	{
		if (Controllers.ContainsKey(key))
		{
			Controllers.Remove(key);
		}
	}
}
