/*
 * A pooled rocket flown in a straight line from a launcher to the virus. Touching the virus layer
 * deals damage. Reaching the target, being captured or being deactivated resets the rocket for
 * reuse instead of destroying it.
 */
using DG.Tweening;
using UnityEngine;

public class RocketCell : BaseCell, IPoolable
{
	[Header("Rocket Cell Properties")]
	[SerializeField] 
	private float _transferSpeed;
	[SerializeField] 
	private float _damageToVirus = 10;

	public bool _isActive;
	public bool IsActive
	{
		get => _isActive;
		set
		{
			// The field is cleared before OnHitOrCapture runs, so that method's own IsActive =
			// false sees it already false and doesn't recurse.
			if (_isActive && !value)
			{
				_isActive = value;
				OnHitOrCapture();
			}

			_isActive = value;
		}
	}
	
	public override void OnCapture()
	{
		base.OnCapture();
		Container.Get<AudioController>().PlaySound(Random.Range(0, 4) < 2 ? SoundName.CellDestroyed_1 : SoundName.CellDestroyed_2);
		OnHitOrCapture();
	}
	
	// Launches rockets as rockets launcher activated.
	public void Launch(Vector2 launchOrigin)
	{
		IsActive = true;
		transform.position = launchOrigin;
		gameObject.SetActive(true);
		GetComponentInChildren<ParticleSystem>().Play(true);
		// Duration is distance over speed: 8 units at 4 per second take 2 s. The target is the
		// virus position at launch time.
		transform.DOMove(Container.Get<Virus>().transform.position, Vector2.Distance(launchOrigin, Container.Get<Virus>().transform.position) / _transferSpeed).SetEase(Ease.Linear)
			.OnComplete(() =>
		{ 
			Container.Get<AudioController>().PlaySound(SoundName.VirusTakeDamage);
			OnHitOrCapture();
		});
	}
	
	public void OnHitOrCapture() // Deactivates rocket and set to the default state.
	{
		gameObject.SetActive(false);
		IsActive = false;
		IsCaptured = false;
		IsUnderLaser = false;
		_spriteRenderer.color = Color.white;
		Health = MaxHealth;
		transform.DOKill();
	}

	// Deals damage to virus as a result of collision.
	private void OnTriggerEnter2D(Collider2D col)
	{
		if (col.gameObject.layer == LayerMask.NameToLayer("Virus"))
		{
			Container.Get<Virus>().DecreaseHealth(_damageToVirus);
		}
	}
}
