/*
 * A launcher cell. Once StartAttack is called, it fires a pooled rocket at once and then one every
 * _rocketLaunchRate milliseconds until it is stopped, captured or destroyed.
 */
using System;
using UniRx;
using UnityEngine;

[Serializable]
public class RocketLauncherCell : BaseCell
{
	[SerializeField]
	private int _rocketLaunchRate = 1000;
	[Header("Rocket Launcher Cell Properties")]
	private IDisposable _rocketLaunchRoutine;
	
	public override void OnCapture()
	{
		base.OnCapture();
		Container.Get<AudioController>().PlaySound(UnityEngine.Random.Range(0, 4) < 2 ? SoundName.CellDestroyed_1 : SoundName.CellDestroyed_2);
		_rocketLaunchRoutine?.Dispose();
		Destroy(gameObject);
	}
	
	public void StartAttack()
	{
		GetComponentInChildren<Animator>().enabled = true;
		GetComponent<CircleCollider2D>().radius = 0.48f;
		Container.Get<AudioController>().PlaySound(SoundName.RocketCellLaunch);
		Container.Get<PoolController>().GetPoolObject<RocketCell>().Launch(transform.position);
		// RepeatUntilDestroy ties the timer to this object. Ticks that arrive during the tutorial
		// are skipped, not queued.
		_rocketLaunchRoutine = Observable.Timer(new TimeSpan(0, 0, 0, 0, _rocketLaunchRate)).RepeatSafe().RepeatUntilDestroy(this).Subscribe(x =>
		{
			if (Container.Get<TutorialController>().IsTutorialInProgress)
				return;
			Container.Get<AudioController>().PlaySound(SoundName.RocketCellLaunch);
			Container.Get<PoolController>().GetPoolObject<RocketCell>().Launch(transform.position);
		});
	}

	public void StopAttack()
	{
		// Only cancels future launches; rockets already in flight keep going.
		_rocketLaunchRoutine?.Dispose();
	}

	/// <summary>
	/// Without a color, the children fade from black to white by health: 3 of 4 health gives 75% of
	/// the way to white.
	/// </summary>
	public override void UpdateCellColor(Color? newColor = null)
	{
		foreach (SpriteRenderer childSpriteRenderer in GetComponentsInChildren<SpriteRenderer>())
			childSpriteRenderer.color = newColor ?? Color.Lerp(Color.black, Color.white, Health / MaxHealth);
	}
}
