/*
 * EnableMissileLauncher fires a pooled missile from the virus toward the world mouse position at
 * once, then again every _launchRate milliseconds (300 by default). Calling it again disposes the
 * earlier timer first, so only one launcher runs. The repeat stops when DisableMissileLauncher
 * disposes it or when this component is disabled.
 */
using System;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class VirusMissilesController : MonoBehaviour
{
    [SerializeField]
    private GameObject _virusMissilePrefab;
    [SerializeField]
    private int _initialPoolSize = 10;
    [Tooltip("Launch Rate in milliseconds")]
    [SerializeField]
    private int _launchRate = 300;

    private IDisposable _missileLauncherRoutine;

    private void Start()
    {
    }

    public void EnableMissileLauncher()
    {
        _missileLauncherRoutine?.Dispose();
        Container.Get<PoolController>().GetPoolObject<VirusMissile>().Launch(Container.Get<Virus>().transform.position, Container.Get<CameraController>().WorldMousePos);
        _missileLauncherRoutine = Observable.Timer(new TimeSpan(0,0,0,0,_launchRate)).RepeatSafe().RepeatUntilDisable(this).
            Subscribe(x =>
                    Container.Get<PoolController>().GetPoolObject<VirusMissile>().Launch(
                        Container.Get<Virus>().transform.position, Container.Get<CameraController>().WorldMousePos));
    }

    public void DisableMissileLauncher()
    {
        _missileLauncherRoutine?.Dispose();
    }
}
