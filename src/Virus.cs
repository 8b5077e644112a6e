/*
 * The player's virus sits in a cell, aims and fires a laser through LaserController toward the
 * pointer, tracks its health, and can run a missile launcher while it fires. Initialize hooks
 * OnLevelLoad to level start. OnLevelLoad rebuilds the input subscriptions, moves the laser to the
 * initial cell, refills health and, in constant-laser levels, turns the laser off until the first
 * click. There are two input modes. In constant mode one click turns the laser on for the rest of
 * the level, and it follows the last held pointer position. Otherwise press, hold and release
 * start, aim and stop the laser, gated on the tutorial, level and section-initialize state.
 * SetLaserType swaps the laser type and damage multiplier for a timed period.
 */
using System;
using UnityEngine;
using UniRx;
using UniRx.Triggers;

public class Virus : MonoBehaviour, IController
{
    [SerializeField] 
    private LaserController _laserController;
    [SerializeField]
    private VirusMissilesController _virusMissilesController;
    
    /// <summary>
    /// Set by SetNewPosition and null until the first move.
    /// </summary>
    [NonSerialized]
    public BaseCell CurrentLocatedCell;
    
    public float MaxHealth = 100f;
    public float CurrentHealth = 100f;
    /// <summary>
    /// Used only in constant mode, where it lets just the first click turn the laser on.
    /// </summary>
    public bool LaserCanBeEnabled = true;
    /// <summary>
    /// Gates aiming and ray casting in both input modes.
    /// </summary>
    private bool _isLaserEnabled = true;
    
    [Header("Laser Damage")]
    [SerializeField]
    private GameObject _laserInitialSparks;
    public float LaserBaseDamage = 1f;
    public float CurrentDamageMultiplier = 1f;
    /// <summary>
    /// For example, a base of 1 with a 2x laser-type multiplier gives 2.
    /// </summary>
    public float CurrentDamage => LaserBaseDamage * CurrentDamageMultiplier;
    public Vector2 LaserDamageZonePosition => _laserController.LaserDamageZonePosition;

    [Header("Virus info")]
    public bool UseVirusMissiles;

    private IDisposable _bonusDecreaseTimer;
    private IDisposable _enableLaserOnce;

    /// <summary>
    /// The pending revert to the standard laser. SetLaserType disposes it first, so an older timer
    /// cannot cut a newer type short.
    /// </summary>
    private IDisposable _laserTypeTimer;
    private readonly CompositeDisposable _laserInputs = new CompositeDisposable();
    public Type ControllerType => typeof(Virus);

    public void Initialize()
    {
        Container.Get<LevelController>().OnLevelStart += OnLevelLoad;
    }

    /// <summary>
    /// Updated only while the button is held in constant mode, so after release the laser keeps
    /// aiming at the last held spot.
    /// </summary>
    private Vector2 lastTapPosition;

    public void OnLevelLoad()
    {
        InitLaser();

        var initialCell = FindObjectOfType<InitialCell>();
        if (initialCell == null)
        {
            Debug.LogError("There is no Initial Cell on the scene.");
        }
        else
        {
            initialCell.TransferLaserToInitialCell();
        }
        
        CurrentHealth = MaxHealth;
        Container.Get<LevelUIController>().SetVirusHealth(CurrentHealth);
        transform.rotation = Quaternion.Euler(Vector3.zero);

        // In constant mode the laser starts off; InitLaser's first-click handler turns it on.
        if (Container.Get<LevelController>().IsLaserConstant)
        {
            DisableLaser();
        }
    }

    public void EnableController()
    {
        gameObject.SetActive(true);
    }

    public void DisableController()
    {
        gameObject.SetActive(false);
    }

    private void InitLaser()
    {
        // The last level's input subscriptions go, so they never pile up over loads.
        _laserInputs.Clear();
        if (Container.Get<LevelController>().IsLaserConstant)
        {
            // Constant mode starts with the laser off and the next click allowed to turn it on.
            _isLaserEnabled = false;
            LaserCanBeEnabled = true;
            this.UpdateAsObservable().Where(_ => Input.GetMouseButtonDown(0)).Subscribe(
                x =>
                {
                    if (LaserCanBeEnabled)
                    {
                        // After the first click, later clicks do nothing; in this class the flag
                        // is set back to true only in InitLaser on the next load.
                        LaserCanBeEnabled = false;
                        _isLaserEnabled = true;
                    }
                }).AddTo(_laserInputs);
            
            this.UpdateAsObservable().Where(_ => Input.GetMouseButton(0)).Subscribe(
                x =>
                {
                    lastTapPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                }).AddTo(_laserInputs);
            
            // Runs every frame, not only on input, so once the laser is on it keeps firing at
            // lastTapPosition without the button held.
            this.UpdateAsObservable().Subscribe(x =>
            {
                if (!_isLaserEnabled) 
                    return;
                
                var pos = lastTapPosition;
                // Atan2 gives the angle from the +x axis, and subtracting 90 turns the local up
                // axis toward the target. A target straight above gives 90 - 90 = 0.
                var angle = Mathf.Rad2Deg * Mathf.Atan2(pos.y - transform.position.y, pos.x - transform.position.x);
                transform.rotation = Quaternion.Euler(0,0, angle - 90);
                _laserController.CastRay(lastTapPosition);
            }).AddTo(_laserInputs);
            
            return;
        }
        
        // In normal mode the same four conditions gate press, hold and release, so no input is
        // handled during a tutorial, an inactive level or a section setup.
        this.UpdateAsObservable().Where(_ =>
            Input.GetMouseButtonDown(0) &&
            !Container.Get<TutorialController>().IsTutorialInProgress && 
            Container.Get<LevelController>().IsLevelActive && 
            !Container.Get<SectionInitializeController>().IsSectionInitializeInProgress)
            .Subscribe(x =>
            {
                _isLaserEnabled = true;
                if (UseVirusMissiles)
                {
                    _virusMissilesController.EnableMissileLauncher();
                }
                _laserInitialSparks.SetActive(true);
                Container.Get<AudioController>().PlaySound(SoundName.LaserStart);
                Container.Get<AudioController>().PlayLoopSound(SoundName.LaserMoving);
            }).AddTo(_laserInputs);

        this.UpdateAsObservable().Where(_ =>
            Input.GetMouseButton(0) && 
            !Container.Get<TutorialController>().IsTutorialInProgress && 
            Container.Get<LevelController>().IsLevelActive && 
            !Container.Get<SectionInitializeController>().IsSectionInitializeInProgress)
            .Subscribe(x =>
            {
                // Holding does nothing unless a gated press turned the laser on, for example when
                // the press came while a tutorial was showing.
                if (!_isLaserEnabled) 
                    return;
                
                var pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                var angle = Mathf.Rad2Deg * Mathf.Atan2(pos.y - transform.position.y, pos.x - transform.position.x);
                transform.rotation = Quaternion.Euler(0,0, angle - 90);
                _laserController.CastRay(pos);
            }).AddTo(_laserInputs);

        this.UpdateAsObservable().Where(_ =>
            Input.GetMouseButtonUp(0) && 
            !Container.Get<TutorialController>().IsTutorialInProgress && 
            Container.Get<LevelController>().IsLevelActive && 
            !Container.Get<SectionInitializeController>().IsSectionInitializeInProgress)
            .Subscribe(x =>
            {
                // Every gated release calls DisableLaser, even if no press turned the laser on.
                DisableLaser();
                if (UseVirusMissiles)
                {
                    _virusMissilesController.DisableMissileLauncher();
                }
            }).AddTo(_laserInputs);
    }

    public void DecreaseHealth(float amount)
    {
        // Health is kept within 0 and MaxHealth. Taking 25 damage at 10 health gives 0, and a
        // negative amount heals, but never past MaxHealth.
        CurrentHealth = Mathf.Clamp(CurrentHealth - amount, 0, MaxHealth);
        Container.Get<LevelUIController>().SetVirusHealth(CurrentHealth);
        // At 80 % or less (80 of 100) every hit asks for the VirusTakeDamage stage.
        // TutorialController ignores the request once that stage is passed or while another stage
        // is running.
        if (CurrentHealth <= MaxHealth * 0.8f)
        {
            Container.Get<TutorialController>().StartTutorialStage(SpecialTutorialStage.VirusTakeDamage);
        }

        // The clamp above makes exactly 0 reachable, so this equality check catches death.
        if (CurrentHealth == 0)
        {
            DisableLaser();
            Container.Get<AudioController>().PlaySound(SoundName.VirusDead);
            Container.Get<LevelController>().OnLevelEnd(false);
        }
    }

    public void SetNewPosition(Vector2 newPos, BaseCell newLocatedCell, bool playSound = true)
    {
        // Moving to the same cell does nothing, with no sound and no layer change.
        if (newLocatedCell == CurrentLocatedCell)
        {
            return;
        }

        if (playSound)
        {
            Container.Get<AudioController>().PlaySound(SoundName.VirusMove);
        }
     
        // The new cell is hidden and moved to "Virus Location", and the old cell goes back to
        // "Cell". Layer-masked "Cell" checks, such as Explosion's overlap query, therefore skip
        // the cell the virus is in.
        newLocatedCell.GetComponent<SpriteRenderer>().enabled = false;
        newLocatedCell.SetLayer("Virus Location");
        if (CurrentLocatedCell != null)
        {
            CurrentLocatedCell.SetLayer("Cell");
        }

        CurrentLocatedCell = newLocatedCell;
        transform.position = newPos;
    }

    public void EnableLaser()
    {
        _isLaserEnabled = true;
    }

    /// <summary>
    /// Stops both loop sounds and plays the end sound on every call, even when the laser was
    /// already off.
    /// </summary>
    public void DisableLaser()
    {
        _isLaserEnabled = false;

        _laserInitialSparks.SetActive(false);
        Container.Get<AudioController>().StopLoopSound(SoundName.LaserDealDamage);
        Container.Get<AudioController>().StopLoopSound(SoundName.LaserMoving);
        Container.Get<AudioController>().PlaySound(SoundName.LaserEnd);

        _laserController.DisableLaser();
    }

    public void DisableMissileLauncher()
    {
        _virusMissilesController.DisableMissileLauncher();
    }

    /// <summary>
    /// The duration is cast to int for the TimeSpan, so 2.7 seconds becomes 2.
    /// </summary>
    public void SetLaserType(LaserType newType, float duration)
    {
        _laserTypeTimer?.Dispose();
        
        _laserController.SetLaserType(newType);
        CurrentDamageMultiplier = _laserController.Configs.Find(laserType => laserType.Type == newType)
            .DamageMultiplier;

        // When the timer fires, the laser goes back to Standard and the multiplier to 1.
        _laserTypeTimer = Observable.Timer(new TimeSpan(0, 0, 0, (int) duration)).Subscribe(x =>
        {
            _laserController.SetLaserType(LaserType.Standard);
            CurrentDamageMultiplier = 1f;
        });
    }

    public void SetLaserColor(Gradient newColor)
    {
        _laserController.SetLaserColor(newColor);
    }
}
