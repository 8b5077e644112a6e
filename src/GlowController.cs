/*
 * Places a particle glow at a cell's position and world scale, then keeps it over the cell through
 * a UniRx subscription that fires whenever the cell's position changes. HideGlow stops and clears
 * the particles and disposes that subscription.
 */
using System;
using UnityEngine;
using UniRx;

public class GlowController : MonoBehaviour
{
    public static GlowController Instance { get; private set; }
    [SerializeField] private Transform _glow;
    private ParticleSystem _glowSystem;

    private IDisposable _followCellDisposable;

    void Awake()
    {
        Instance = this;
        _glowSystem = _glow.GetComponent<ParticleSystem>();
    }

    public void ShowGlow(Transform glowCell)
    {
        _glow.position = glowCell.position;
        _glow.localScale = glowCell.lossyScale;
        _glowSystem.Play(true);

        // The watch repeats until the cell's GameObject is destroyed.
        _followCellDisposable = Observable.RepeatUntilDestroy(this.ObserveEveryValueChanged(gc => glowCell.position), glowCell.gameObject).Subscribe(x =>
        {
            _glow.position = glowCell.position;
        });
    }

    public void HideGlow()
    {
        if (_glowSystem != null)
        {
            _glowSystem.Stop(true);
            _glowSystem.Clear(true);
        }

        _followCellDisposable?.Dispose();
    }
}
