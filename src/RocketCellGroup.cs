/*
 * Starts attacks on a set of rocket launchers once the group activates. The activation filter
 * matches the other groups: capture-driven modes need a real captured cell, while timer and
 * server-health triggers pass null. InitGroup can replace the launcher list with child launchers
 * and hooks the server's health event; IsGroupCaptured latches the first activation. PauseAttack
 * and ResumeAttack stop or restart every launcher that still exists.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public class RocketCellGroup : BaseCellGroup
{
    [Header("Rocket Group Properties")]
    [SerializeField] private bool _setChildLaunchersAsMine = true;
    [SerializeField] public ActivationType _activateOn;
    [SerializeField] private List<RocketLauncherCell> _rocketLaunchers;
    [SerializeField] private ServerCell _server;
    [SerializeField] private int _serverHpPercent;
    [Tooltip("Time in seconds before group will activate")]
    [SerializeField] private int _timer;

    public override void InitGroup()
    {
        if (_setChildLaunchersAsMine)
        {
            // This replaces the inspector list entirely rather than adding to it.
            _rocketLaunchers = GetComponentsInChildren<RocketLauncherCell>().ToList();
        }

        base.InitGroup();

        switch (_activateOn)
        {
            case ActivationType.ServerDamagePercent:
                // Without a server, this mode simply never activates from health changes.
                if (_server != null)
                {
                    _server.OnHealthChanged += OnCorrespondServerHpChanged;
                }
                break;
        }
    }
    
    public override void OnCapture(BaseCell capturedCell)
    {
        // A null cell means a timer or server-hp trigger; GroupDestroyOrCapture and
        // TimerAfterCapture react only to real captured cells, other modes only to null.
        bool activatedByCapture = _activateOn == ActivationType.GroupDestroyOrCapture || _activateOn == ActivationType.TimerAfterCapture;
        if (activatedByCapture && capturedCell == null || !activatedByCapture && capturedCell != null)
        {
            return;
        }

        if (IsGroupCaptured)
        {
            return;
        }

        IsGroupCaptured = true;

        if (_activateOn == ActivationType.TimerAfterCapture)
        {
            Observable.Timer(new System.TimeSpan(0, 0, 0, _timer)).Subscribe(x =>
            {
                foreach (var launcher in _rocketLaunchers)
                {
                    // Launchers destroyed during the delay compare equal to null and are skipped.
                    if (launcher == null) continue;
                    launcher.StartAttack();
                }
            });
        }
        else
        {
            foreach (var launcher in _rocketLaunchers)
            {
                if (launcher == null)
                {
                    continue;
                }

                launcher.StartAttack();
            }
        }
    }

    public void OnCaptureByTimer()
    {
        if (_activateOn == ActivationType.Timer)
        {
            Observable.Timer(new System.TimeSpan(0, 0, 0, _timer)).Subscribe(x =>
            {
                OnCapture(null);
            });
        }
    }

    public void PauseAttack()
    {
        foreach (var launcher in _rocketLaunchers)
        {
            if (launcher == null)
            {
                continue;
            }

            launcher.StopAttack();
        }
    }

    public void ResumeAttack()
    {
        foreach (var launcher in _rocketLaunchers)
        {
            if (launcher == null)
            {
                continue;
            }

            launcher.StartAttack();
        }
    }

    private void OnCorrespondServerHpChanged(float currentHp)
    {
        // For example, 30 of 100 hp gives 30 percent, which is below a threshold of 40 and
        // activates the group once.
        if (Mathf.RoundToInt((currentHp / _server.MaxHealth) * 100f) < _serverHpPercent)
        {
            OnCapture(null);
        }
    }
}
