/*
 * When captured, switches the virus laser to _typeOnCapture for _duration, shows an explosion and
 * destroys itself.
 */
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
		Container.Get<Virus>().SetLaserType(_typeOnCapture, _duration);
		Container.Get<ExplosionController>().CreateExplosion(transform.position, GetComponent<CircleCollider2D>().radius);
		Destroy(gameObject);
	}
}
