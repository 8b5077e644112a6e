/*
 * When captured, plays one of two crash sounds with even odds, then destroys the barrier.
 */
using System;
using UnityEngine;

public class BarrierCell : BaseCell
{
    public override void OnCapture()
    {
        Container.Get<AudioController>().PlaySound((UnityEngine.Random.Range(0, 4) < 2) ? SoundName.BarrierCrash1 : SoundName.BarrierCrash2);
        Destroy(gameObject);
    }
}
