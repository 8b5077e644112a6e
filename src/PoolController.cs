using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps copies of the pooled prefabs and hands out a free one, making a new copy when none is free.
/// </summary>
public class PoolController : MonoBehaviour, IController
{
	[SerializeField] private List<GameObject> _pooledPrefabs;
	private readonly List<IPoolable> _pool = new List<IPoolable>();

	public Type ControllerType => typeof(PoolController);

	public List<T> GetPool<T>() where T : IPoolable
	{
		return _pool.OfType<T>().ToList();
	}

	public T GetPoolObject<T>() where T : IPoolable
	{
		var freeObject = _pool.OfType<T>().FirstOrDefault(x => !x.IsActive);
		if (freeObject != null)
			return freeObject;
		var prefab = _pooledPrefabs.Find(x => x.GetComponent<T>() != null);
		var newObject = Instantiate(prefab, transform).GetComponent<T>();
		_pool.Add(newObject);
		return newObject;
	}

	public void Initialize() { }
	public void OnLevelLoad() { }
	public void EnableController() { }
	public void DisableController() { }
}
