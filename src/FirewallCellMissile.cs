/*
 * A pooled missile flown from the laser damage zone to the virus. On any trigger contact it swaps
 * its trail for a hit effect and deactivates itself one second later.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;

public class FirewallCellMissile : MonoBehaviour, IPoolable
{
	[SerializeField] 
	private float _speed = 2;
	[SerializeField] 
	private ParticleSystem _moveEffect;
	[SerializeField] 
	private ParticleSystem _hitEffect;
	
	private bool _isActive;
	public bool IsActive {
		get => _isActive;
		set
		{
			if (value == false)
			{
				// Deactivation stops tweens, hides the object and moves it to a fixed parking
				// position until the pool reuses it.
				transform.DOKill();
				gameObject.SetActive(false);
				transform.position = new Vector2(-100, -200);
			}
			_isActive = value;
		}
	}

	public void Launch(Vector2 initialPosition)
	{
		IsActive = true;
		gameObject.SetActive(true);
		transform.position = initialPosition;
		_moveEffect.Play();
		// SetSpeedBased makes _speed a speed in units per second, not a duration.
		transform.DOMove(Container.Get<Virus>().transform.position, _speed).SetSpeedBased().SetEase(Ease.InQuart);
	}

	private void OnTriggerEnter2D(Collider2D col)
	{
		_moveEffect.Stop();
		_hitEffect.Play();
		Observable.Timer(new TimeSpan(0, 0, 0, 1)).Subscribe(x =>
		{
			gameObject.SetActive(false);
			transform.position = new Vector2(-100, -200);
			IsActive = false;
		});
	}
}
