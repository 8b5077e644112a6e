using System.Collections.Generic;
using UnityEngine;

public class ExplosionController : MonoBehaviour, IController {
	[SerializeField] private GameObject _explosionPrefab;
	public int InitialPoolSize = 20;
	private List<Explosion> _explosionsPool;

	public System.Type ControllerType { get { return typeof(ExplosionController); } }

	public void Initialize() {
		_explosionsPool = new List<Explosion>();
		for (int i = 0; i < InitialPoolSize; i++)
		{
			AddExplosionToPool();
		}
		// LevelController must already be in the container when this runs.
		Container.Get<LevelController>().OnLevelStart += OnLevelLoad;
	}
	public void OnLevelLoad() {
	}
	public void EnableController() {
		gameObject.SetActive(true);
	}
	public void DisableController() {
		gameObject.SetActive(false);
	}
	/// <summary>
	/// Actives the first inactive Explosion and calls its Explode method. 
	/// If there are no inactive Explosions, creates new and adds it to the pool. 
	/// </summary>
	public void CreateExplosion(Vector3 position, float radius, float damageAmount = 0, float force = 0, ExplosiveCellGroup explosiveGroup = null) {
		// The first explosion that is not exploding is reused. When all are busy the pool grows by
		// one, and it never shrinks.
		var explosion = _explosionsPool.Find(x => !x.IsExploding);
		if (explosion != null)
		{
			explosion.Explode(position, radius, damageAmount, force, explosiveGroup);
			return;
		}
		AddExplosionToPool().Explode(position, radius, damageAmount, force, explosiveGroup);
	}
	/// <summary>
	/// Adds new Explosion to pool. 
	/// </summary>
	/// <returns> Explosion </returns>
	private Explosion AddExplosionToPool()
	{
		// New explosions wait at (-100, -200) until Explode is called with a position.
		var explosion = Instantiate(_explosionPrefab, new Vector3(-100, -200), Quaternion.identity, transform).GetComponent<Explosion>();
		_explosionsPool.Add(explosion);
		return explosion;
	}
}
