/*
 * A heavy cell that fights back. While it is under routine damage it fires a pooled missile at the
 * virus and loops a sound. Any damage it takes drains the virus instead of itself.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class FirewallCell : BaseCell
{
	[Header("Firewall Cell Properties")]
	[SerializeField]
	private float _damageToVirus = 20;
	[SerializeField]
	private float _cellMass = 20;
	
	public override void Init()
	{
		_rigidbody2D.mass = _cellMass;
		base.Init();
	}
	
	public override void OnStartRoutineDamage(Func<float> damageSource, bool affectAdjusted)
	{
		base.OnStartRoutineDamage(damageSource, affectAdjusted);
		Container.Get<PoolController>().GetPoolObject<FirewallCellMissile>().Launch(Container.Get<Virus>().LaserDamageZonePosition);
		Container.Get<AudioController>().PlayLoopSound(SoundName.FirewallDamage);
	}
	
	public override void OnStopRoutineDamage()
	{
		base.OnStopRoutineDamage();
		Container.Get<AudioController>().StopLoopSound(SoundName.FirewallDamage);
	}

	public override void OnTakeDamage(float damageAmount)
	{
		if (IsCaptured) 
			return;
		// _damageToVirus is a rate per second: 20 at 60 frames per second is about 0.33 per frame.
		Container.Get<Virus>().DecreaseHealth(_damageToVirus * Time.smoothDeltaTime);
	}
}
