using UnityEngine;

public class LaserControlCell : BaseCell
{
	[Header("Laser Control Cell Properties")]
	[SerializeField] 
	private LaserType _typeOnCapture;
	[SerializeField] 
	private int _duration;

	public override void OnCapture()
	{
		base.OnCapture();
		// Always applies DamageIncreased; the serialized _typeOnCapture is not read here.
		Container.Get<Virus>().SetLaserType(LaserType.DamageIncreased, _duration);
		Container.Get<ExplosionController>().CreateExplosion(transform.position, GetComponent<CircleCollider2D>().radius);
		Destroy(gameObject);
	}
}
