/*
 * A hidden cell that, when captured outside an ExplosiveCellGroup, shakes the camera, creates a
 * damaging explosion and destroys itself.
 */
using UnityEngine;

public class ExplosiveCell : BaseCell
{
	[Header("Explosive Cell Properties")]
	[SerializeField] 
	private float _radiusModifier = 1.5f;
	[SerializeField] 
	private float _damage;
	[SerializeField] 
	private float _force = 300;

	public override void Init()
	{
		base.Init();
		_spriteRenderer.enabled = false;
	}

	public override void OnCapture()
	{
		base.OnCapture();
		if (IsMemberOfGroup(typeof(ExplosiveCellGroup)))
			return;
		Container.Get<CameraController>().ShakeCamera();
		GetComponent<CircleCollider2D>().enabled = false;
		// The radius scales with the object: collider radius 0.5, scale 2 and modifier 1.5 give
		// 1.5.
		Container.Get<ExplosionController>().CreateExplosion(transform.position, GetComponent<CircleCollider2D>().radius * transform.localScale.x * _radiusModifier, _damage, _force);
		Destroy(gameObject);
	}
}
