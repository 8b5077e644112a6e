/*
 * A link that, while the laser touches it, fires a pooled missile and keeps draining the virus's
 * health until the laser leaves.
 */
using UniRx;
using System;
using UnityEngine;

public class FirewallConnection : CellConnectionBase
{
    [SerializeField] private float _damageToVirus = 10;

    private IDisposable ContinuousDamageRoutine;

    public override void OnLaserEnter()
    {
        Container.Get<AudioController>().PlayLoopSound(SoundName.FirewallDamage);

        Container.Get<PoolController>().GetPoolObject<FirewallCellMissile>().Launch(Container.Get<Virus>().LaserDamageZonePosition);
        // An earlier drain is disposed first so repeated entries don't stack.
        ContinuousDamageRoutine?.Dispose();
        // The damage per tick is scaled by frame time, so 10 * 0.02 gives 0.2, and the repeating
        // stops when this component is disabled.
        ContinuousDamageRoutine = Observable.Timer(TimeSpan.FromMilliseconds(5))
                                    .RepeatSafe()
                                    .RepeatUntilDisable(this)
                                    .Subscribe(x => Container.Get<Virus>().DecreaseHealth(_damageToVirus * Time.smoothDeltaTime));
    }

    public override void OnLaserExit()
    {
        ContinuousDamageRoutine?.Dispose();
        Container.Get<AudioController>().StopLoopSound(SoundName.FirewallDamage);
    }

}
