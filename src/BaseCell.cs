/*
 * Implements a damageable cell whose health falls under laser contact until it reaches zero, which
 * captures the cell and notifies every group it belongs to. Awake caches components and then runs
 * Init, which fixes MaxHealth, picks the body type and either raises the shield or subscribes to
 * laser trigger events. A laser entering deals a single hit, while a laser staying starts a
 * repeating timer that deals damage scaled by frame time until the trigger exits or the cell is
 * captured. Groups hear about damage start, damage stop and capture through MyGroups, and
 * registered connections are told when the cell is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

[Serializable]
public abstract class BaseCell : MonoBehaviour, ICell
{
    [Header("Base properties")]
    public CellType Type;
    /// <summary>
    /// The inspector value is full health, because Init copies it into MaxHealth.
    /// </summary>
    [SerializeField] private float _health;
    [NonSerialized] public float MaxHealth;

    /// <summary>
    /// Handle of the repeating damage subscription; OnStopRoutineDamage disposes it.
    /// </summary>
    public IDisposable ContinuousDamageRoutine;

    public bool IsImmuneToLaser;
    public bool IsImmuneToExplosions;
    /// <summary>
    /// Makes the body kinematic in Init, so physics forces do not move it.
    /// </summary>
    public bool IsImmuneToBlastWave;
    public bool IsCaptured;
    /// <summary>
    /// Stays null until the first InitAsGroupMember call; QuitFromGroup and GetGroup expect it to
    /// be set.
    /// </summary>
    public List<BaseCellGroup> MyGroups;

    [SerializeField] private GameObject _glow;
    [SerializeField] private GameObject _shield;

    private bool _isUnderLaser;
    private List<CellConnectionBase> _connections;

    public SpriteRenderer _spriteRenderer;
    protected Color _color;
    protected Rigidbody2D _rigidbody2D;
    private Animator _groupEffectAnimator;

    public bool IsUnderLaser { get => _isUnderLaser; set => _isUnderLaser = value; }
    public float Health { get => _health; set => _health = value; }

    /// <summary>
    /// Components are fetched before Init because Init uses the rigidbody; _connections is created
    /// here so OnDestroy always has a list to walk.
    /// </summary>
    public void Awake()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
        _rigidbody2D = GetComponent<Rigidbody2D>();
        _groupEffectAnimator = GetComponent<Animator>();
        _connections = new List<CellConnectionBase>();

        Init();
    }

    public virtual void Init()
    {
        // MaxHealth takes whatever _health holds at call time, so calling Init again after damage
        // would lower the maximum.
        MaxHealth = _health;

        _rigidbody2D.bodyType = IsImmuneToBlastWave ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;

        // The shield shows only for an immune cell that is not yet captured; any other cell gets
        // the laser trigger subscriptions, and each call adds another set.
        if (IsImmuneToLaser && !IsCaptured)
        {
            if (_shield != null)
            {
                _shield.SetActive(true);
            }

            OnBecameImmuneToLaser();
        }
        else
        {
            OnBecameNotImmuneToLaser();
        }

        if (_glow != null)
        {
            _glow.SetActive(false);
        }
    }

    public void InitAsGroupMember(BaseCellGroup newGroup)
    {
        if (MyGroups == null)
        {
            MyGroups = new List<BaseCellGroup>();
        }

        MyGroups.Add(newGroup);
    }

    public void QuitFromGroup(BaseCellGroup groupToLeave)
    {
        if (MyGroups.Contains(groupToLeave))
        {
            MyGroups.Remove(groupToLeave);
        }
    }

    public bool IsMemberOfGroup(BaseCellGroup group)
    {
        if (MyGroups != null)
        {
            return MyGroups.Contains(group);
        }

        return false;
    }

    /// <summary>
    /// Compares exact runtime types, so a group of a subclass of groupType does not match.
    /// </summary>
    public bool IsMemberOfGroup(Type groupType)
    {
        if (MyGroups != null)
        {
            return MyGroups.Select(x => x.GetType()).ToList().Contains(groupType);
        }

        return false;
    }

    public T GetGroup<T>()
    {
        // First throws when no group of type T is present.
        return MyGroups.OfType<T>().First();
    }

    public virtual void OnTakeDamage(float damageAmount)
    {
        if (IsCaptured)
        {
            return;
        }

        // Damage is subtracted and clamped: health 10 of 10 minus 3 gives 7, minus 15 gives 0, and
        // a negative amount heals up to MaxHealth.
        _health = Mathf.Clamp(_health + ((-1) * damageAmount), 0, MaxHealth);

        if (Type != CellType.Server)
        {
            UpdateCellColor();
        }

        // Reaching zero captures the cell, and after that the IsCaptured check at the top ignores
        // all further damage.
        if (_health <= 0)
        {
            OnCapture();
        }
    }

    public virtual void OnCapture()
    {
        if (IsCaptured)
        {
            return;
        }

        // Continuous damage stops before the flag is set; the flag then keeps groups from being
        // told about the capture twice.
        OnStopRoutineDamage();

        IsCaptured = true;

        if (MyGroups != null  && MyGroups.Count > 0)
        {
            MyGroups.ForEach(group => group.CellCaptured(this));
        }
    }

    public virtual void OnStartRoutineDamage(Func<float> damageSource, bool affectAdjusted)
    {
        if (_glow != null)
        {
            _glow.SetActive(true);
        }

        if (MyGroups != null && MyGroups.Count > 0)
        {
            MyGroups.ForEach(group => group.OnCellTakingDamage(this));
        }

        // The 5 ms timer repeats; each tick applies damageSource() times smoothDeltaTime, so a
        // damage of 20 at 0.016 s removes 0.32 health per tick.
        ContinuousDamageRoutine = Observable.Timer(new System.TimeSpan(0, 0, 0, 0, 5)).RepeatSafe().Subscribe(x =>
        {
            OnTakeDamage(damageSource.Invoke() * Time.smoothDeltaTime);
        });
    }

    public virtual void OnStopRoutineDamage()
    {
        if (_glow != null)
        {
            _glow.SetActive(false);
        }

        if (MyGroups != null && MyGroups.Count > 0)
        {
            MyGroups.ForEach(group => group.OnCellStoppedTakingDamage(this));
        }

        // The handle is not cleared, so later calls dispose the same subscription again.
        ContinuousDamageRoutine?.Dispose();
    }

    public virtual void OnBecameImmuneToLaser()
    {
        IsImmuneToLaser = true;
        OnStopRoutineDamage();
    }

    public virtual void OnBecameNotImmuneToLaser()
    {
        IsImmuneToLaser = false;

        this.OnTriggerEnter2DAsObservable().Subscribe(col =>
        {
            // Entering deals one hit of the virus's current damage, and only while virus missiles
            // are in use.
            if (col.tag == "Laser" && !IsImmuneToLaser && Container.Get<Virus>().UseVirusMissiles)
            {
                OnTakeDamage(Container.Get<Virus>().CurrentDamage);
            }
        });

        this.OnTriggerStay2DAsObservable().Subscribe(col =>
        {
            // The _isUnderLaser flag makes the sound and routine start once per contact rather
            // than on every stay event.
            if (col.tag == "Laser" && !_isUnderLaser && !IsCaptured && !IsImmuneToLaser)
            {
                _isUnderLaser = true;
                Container.Get<AudioController>().PlayLoopSound(SoundName.LaserDealDamage);
                OnStartRoutineDamage(() => { return Container.Get<Virus>().CurrentDamage; }, true);
            }
        });

        this.OnTriggerExit2DAsObservable().Subscribe(col =>
        {
            // This runs for any collider leaving, not only the laser, and it stops the sound and
            // the damage.
            Container.Get<AudioController>().StopLoopSound(SoundName.LaserDealDamage);
            OnStopRoutineDamage();
            _isUnderLaser = false;
        });
    }

    public virtual void EnableGroupGlow()
    {
        if (_groupEffectAnimator != null)
        {
            // Clearing the opposite trigger keeps a pending trigger from firing after this one.
            _groupEffectAnimator.ResetTrigger("Disappear");
            _groupEffectAnimator.SetTrigger("Appear");
        }
    }

    public virtual void DisableGroupGlow()
    {
        if (_groupEffectAnimator != null)
        {
            _groupEffectAnimator.ResetTrigger("Appear");
            _groupEffectAnimator.SetTrigger("Disappear");
        }
    }

    public void AddConnection(CellConnectionBase connectionBase)
    {
        _connections.Add(connectionBase);
    }

    public void RemoveConnection(CellConnectionBase connectionBase)
    {
        _connections.Remove(connectionBase);
    }

    //color depends on current health
    //Color.black means 0 / maxhealth
    //Color.white means maxhealth / maxhealth
    public virtual void UpdateCellColor(Color? newColor = null)
    {
        // An explicit color wins; otherwise health 5 of 10 gives a mid grey of (0.5, 0.5, 0.5).
        _spriteRenderer.color = newColor ?? Color.Lerp(Color.black, Color.white, _health / MaxHealth);
    }

    //could be used to lock disabled cells
    public void SetLayer(string layerName)
    {
        gameObject.layer = LayerMask.NameToLayer(layerName);
    }

    public void InitColor()
    {
        _color = _spriteRenderer.color;
    }
    
    private void OnDestroy()
    {
        //notify all connected cells when destroyed
        _connections.ForEach(connection =>
        {
            // Connections that Unity has already destroyed compare equal to null and are skipped.
            if (connection != null)
            {
                connection.OnConnectedCellCapture();
            }
        });

        //dispose repeating coroutine
        OnStopRoutineDamage();
    }
}
