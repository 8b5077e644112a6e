/*
 * Moves a set of transforms along waypoints, around a centre of rotation, or both, once the group
 * activates. InitGroup can gather child cells and Mirror-layer objects into ObjectsToMove, and in
 * server-damage mode it subscribes to the server's health changes. Activation always arrives
 * through OnCapture, with a real cell in capture-driven modes and with null from OnCaptureByTimer
 * or the server-health handler in the others. The first accepted call latches IsGroupCaptured and
 * starts the chosen movement, either at once or after the timer. DOTween builds the movement: each
 * object first travels to the first waypoint and then plays a paused sequence through the rest,
 * while ping-pong mode sends only the first object along a yoyo path.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UniRx;
using UnityEngine;

public class MoveCellGroup : BaseCellGroup
{
    [Header("Move Group Properties")]
    [SerializeField] private bool _countChildAsObjectsToMove = true;
    [SerializeField] public ActivationType _activateOn;
    [SerializeField] private ServerCell _server;
    /// <summary>
    /// Activation happens once the rounded health percentage drops below this, so a value of 50
    /// fires at 49.
    /// </summary>
    [SerializeField] private int _serverHpPercent;
    /// <summary>
    /// Delay in seconds for the Timer and TimerAfterCapture modes.
    /// </summary>
    [SerializeField] private int _timer;
    [SerializeField] private MoveType _currentMoveType;

    [Header("Waypoints")]
    [SerializeField] private List<Transform> _waypoints;
    [SerializeField] private bool _pingPong;
    [Tooltip("-1 for infinite")]
    [SerializeField] private int _loopCountWaypoints = -1;
    [Tooltip("World units per 1 second")]
    [SerializeField] private float _moveSpeed = 3f;
    [SerializeField] public List<Transform> ObjectsToMove = new List<Transform>();

    [Header("Rotation")]
    [SerializeField] private Transform _centerOfRotation;
    [Tooltip("-1 for infinite")]
    [SerializeField] private int _loopCountRotations = -1;
    [SerializeField] private bool _clockwise = true;
    [SerializeField] private float _anglesInOneLoop = 360f;
    [SerializeField] private bool _pingPongRotation = false;
    [Tooltip("Angles in 1 second")]
    [SerializeField] private float _rotationSpeed = 45f;

    /// <summary>
    /// Sequences of the non-ping-pong waypoint mode, kept so they can all be killed together.
    /// </summary>
    private List<Sequence> _activeWaypointSequences;
    /// <summary>
    /// Pass counter for GeneratePingPongSequence; odd values run the reverse path.
    /// </summary>
    private int _totalLoopsCount;
    
    public override void InitGroup()
    {
        if (_countChildAsObjectsToMove)
        {
            SetChildCellsAsObjectsToMove();
        }

        base.InitGroup();

        switch (_activateOn)
        {
            case ActivationType.ServerDamagePercent:
                // Unlike RocketCellGroup there is no null check here, so _server must be assigned
                // when this mode is chosen.
                _server.OnHealthChanged += OnCorrespondServerHpChanged;
                break;
        }
    }

    public override void OnCapture(BaseCell capturedCell)
    {
        // A null cell means an internal trigger (timer or server hp), a real cell means a player
        // capture; GroupDestroyOrCapture and TimerAfterCapture accept only the latter, every other
        // mode only the former.
        bool activatedByCapture = _activateOn == ActivationType.GroupDestroyOrCapture || _activateOn == ActivationType.TimerAfterCapture;
        if (activatedByCapture && capturedCell == null || !activatedByCapture && capturedCell != null)
        {
            return;
        }

        if (IsGroupCaptured)
        {
            return;
        }

        // The latch is set before the empty-list check, so a group with nothing to move still
        // counts as captured and ignores later activations.
        IsGroupCaptured = true;

        if (ObjectsToMove.Count == 0)
        {
            Debug.LogWarning("Move group has been captured but there is no attached Objects to move.");
            return;
        }

        if (_activateOn == ActivationType.TimerAfterCapture)
        {
            // TimeSpan(days, hours, minutes, seconds) makes this a delay of _timer seconds.
            Observable.Timer(new System.TimeSpan(0, 0, 0, _timer)).Subscribe(x =>
            {
                switch (_currentMoveType)
                {
                    case MoveType.Waypoints:
                        InitWaypointMovement();
                        break;
                    case MoveType.Rotation:
                        InitRotationMovement();
                        break;
                    case MoveType.WaypointsAndRotation:
                        InitWaypointMovement();
                        InitRotationMovement();
                        break;
                }
            });
        }
        else
        {
            switch (_currentMoveType)
            {
                case MoveType.Waypoints:
                    InitWaypointMovement();
                    break;
                case MoveType.Rotation:
                    InitRotationMovement();
                    break;
                case MoveType.WaypointsAndRotation:
                    InitWaypointMovement();
                    InitRotationMovement();
                    break;
            }
        }
    }

    public void OnCaptureByTimer()
    {
        // Only Timer mode schedules anything; the delayed OnCapture(null) passes the filter
        // because Timer is not a capture-driven mode.
        if (_activateOn == ActivationType.Timer)
        {
            Observable.Timer(new System.TimeSpan(0, 0, 0, _timer)).Subscribe(x =>
            {
                OnCapture(null);
            });
        }
    }

    private void InitWaypointMovement()
    {
        _activeWaypointSequences = new List<Sequence>();

        if (!_pingPong)
        {
            foreach (var obj in ObjectsToMove)
            {
                var objSequence = GenerateWaypointSequence(obj, false);

                objSequence.SetLoops(_loopCountWaypoints);

                if (_loopCountWaypoints != -1)
                {
                    // With finite loops, the first object whose sequence finishes kills the
                    // sequences of every object.
                    objSequence.OnComplete(KillAllWaypointSequences);
                }

                // The object first moves to waypoint 0 and only then plays its paused sequence; 4
                // units at speed 2 take 2 seconds.
                obj.DOMove(_waypoints[0].position, Vector2.Distance(obj.transform.position, _waypoints[0].position) / _moveSpeed).SetEase(Ease.Linear).OnComplete(() =>
                {
                    objSequence.Play();
                });

                _activeWaypointSequences.Add(objSequence);
            }
        }
        else
        {
            // Ping-pong moves only ObjectsToMove[0], along a speed-based linear path whose loops
            // reverse direction (Yoyo).
            var waypointsPosition = _waypoints.Select(x => x.position).ToArray();

            ObjectsToMove[0].DOMove(_waypoints[0].position, Vector2.Distance(ObjectsToMove[0].transform.position, _waypoints[0].position) / _moveSpeed).SetEase(Ease.Linear).OnComplete(() =>
            {
                ObjectsToMove[0].DOPath(waypointsPosition, _moveSpeed, PathType.Linear, PathMode.TopDown2D).SetSpeedBased().SetLoops(_loopCountWaypoints, LoopType.Yoyo).SetEase(Ease.Linear);
            });
        }
    }

    //rotation doesnt call Sequence.Play()
    //tween loops on it's own with no delays
    private void InitRotationMovement()
    {
        foreach (var obj in ObjectsToMove)
        {
            // Parenting the objects to the centre lets one rotation of the centre carry all of
            // them.
            obj.SetParent(_centerOfRotation);
        }

        // Because of SetSpeedBased, _rotationSpeed is in degrees per second, so 360 degrees at 45
        // take 8 seconds; clockwise uses a negative z angle, Yoyo swings back and Incremental
        // keeps turning.
        _centerOfRotation.DOBlendableLocalRotateBy(new Vector3(0f, 0f, _clockwise ? -_anglesInOneLoop : _anglesInOneLoop), _rotationSpeed, RotateMode.FastBeyond360).SetSpeedBased().SetLoops(_loopCountRotations, _pingPongRotation ? LoopType.Yoyo : LoopType.Incremental).SetEase(Ease.Linear);
    }

    private void OnCorrespondServerHpChanged(float currentHp)
    {
        // For example, 37 of 80 hp is 46.25 percent, rounded to 46, which is below 50 and
        // activates; later calls stop at the IsGroupCaptured latch.
        if (Mathf.RoundToInt((currentHp / _server.MaxHealth) * 100f) < _serverHpPercent)
        {
            OnCapture(null);
        }
    }

    public void SetChildCellsAsObjectsToMove()
    {
        // A transform is added twice if it is both a cell and on the Mirror layer, or if it was
        // already assigned; the group's own transform is included when it qualifies.
        ObjectsToMove.AddRange(GetComponentsInChildren<BaseCell>().ToList().Select(x => x.transform));
        ObjectsToMove.AddRange(GetComponentsInChildren<Transform>().ToList().FindAll(x => x.gameObject.layer == LayerMask.NameToLayer("Mirror")));
    }

    private Sequence GenerateWaypointSequence(Transform obj, bool isReverse)
    {
        // The sequence starts paused so it can wait for the approach tween to finish.
        Sequence objSequence = DOTween.Sequence().Pause();

        if (isReverse)
        {
            // Reverse starts at Count - 3 because the object sits at Count - 2; with 5 waypoints
            // it visits 2, 1 and 0, and each leg is timed from waypoint i + 1 to i.
            for (int waypointIndex = _waypoints.Count - 3; waypointIndex >=  0; waypointIndex--)
            {
                objSequence.Append(obj.DOMove(_waypoints[waypointIndex].position, Vector2.Distance(_waypoints[waypointIndex + 1].position, _waypoints[waypointIndex].position) / _moveSpeed).SetEase(Ease.Linear));
            }
        }
        else
        {
            //no need to start from 0 because thats where object located already
            for (int waypointIndex = 1; waypointIndex < _waypoints.Count; waypointIndex++)
            {
                // Each leg is timed from the previous waypoint; waypoints at 0, 3 and 7 on a line
                // at speed 2 give legs of 1.5 and 2 seconds.
                objSequence.Append(obj.DOMove(_waypoints[waypointIndex].position, Vector2.Distance(_waypoints[waypointIndex - 1].position, _waypoints[waypointIndex].position) / _moveSpeed).SetEase(Ease.Linear));
            }
        }

        return objSequence;
    }

    private Sequence GeneratePingPongSequence(Transform obj, bool isReverse)
    {
        // Direction comes from the parity of the pass counter rather than from isReverse.
        Sequence objSequence = GenerateWaypointSequence(obj, _totalLoopsCount % 2 == 1);

        objSequence.OnComplete(() =>
        {
            KillAllWaypointSequences();

            _totalLoopsCount++;

            // Passes continue while the counter is below the loop count, or for ever when it is
            // -1.
            if (_totalLoopsCount < _loopCountWaypoints || _loopCountWaypoints == -1)
            {
                foreach (var objectToMove in ObjectsToMove)
                {
                    Sequence nextSequence = GeneratePingPongSequence(objectToMove, _totalLoopsCount % 2 == 1);

                    //another waypoint, not first or prev one
                    int nextWaypointIndex = _totalLoopsCount % 2 == 1 ? _waypoints.Count - 2 : 1;

                    obj.DOMove(_waypoints[nextWaypointIndex].position, Vector2.Distance(obj.transform.position, _waypoints[nextWaypointIndex].position) / _moveSpeed).SetEase(Ease.Linear).OnComplete(() =>
                    {
                        nextSequence.Play();
                    });

                    _activeWaypointSequences.Add(nextSequence);

                    nextSequence.Play();
                }
            }
        });

        return objSequence;
    }

    private void KillAllWaypointSequences()
    {
        foreach (Sequence seq in _activeWaypointSequences)
        {
            // Passing false kills each sequence without jumping it to its end values, so objects
            // stay where they are.
            seq.Kill(false);
        }
    }

    /// <summary>
    /// Draws red lines between consecutive waypoints only when every waypoint is assigned, and a
    /// yellow circle for each object at its distance from the centre of rotation.
    /// </summary>
    private void OnDrawGizmos()
    {
        switch (_currentMoveType)
        {
            case MoveType.Waypoints:

                if (_waypoints.Count <= 1)
                {
                    break;
                }

                if (_waypoints.All(x => x != null))
                {
                    Gizmos.color = Color.red;

                    for (int i = 0; i < _waypoints.Count - 1; i++)
                    {
                        Gizmos.DrawLine(_waypoints[i].position, _waypoints[i + 1].position);
                    }
                }

                break;

            case MoveType.Rotation:

                if (ObjectsToMove.Count <= 0 || _centerOfRotation == null)
                {
                    break;
                }

                Gizmos.color = Color.yellow;

                foreach (var obj in ObjectsToMove)
                {
                    if (obj == null)
                    {
                        continue;
                    }

                    Gizmos.DrawWireSphere(_centerOfRotation.position, Vector2.Distance(_centerOfRotation.position, obj.position));
                }

                break;

            case MoveType.WaypointsAndRotation:

                if (_waypoints.Count > 1)
                {
                    if (_waypoints.All(x => x != null))
                    {
                        Gizmos.color = Color.red;

                        for (int i = 0; i < _waypoints.Count - 1; i++)
                        {
                            Gizmos.DrawLine(_waypoints[i].position, _waypoints[i + 1].position);
                        }
                    }
                }

                if (ObjectsToMove.Count <= 0 || _centerOfRotation == null)
                {
                    break;
                }

                Gizmos.color = Color.yellow;

                foreach (var obj in ObjectsToMove)
                {
                    if (obj == null)
                    {
                        continue;
                    }

                    Gizmos.DrawWireSphere(_centerOfRotation.position, Vector2.Distance(_centerOfRotation.position, obj.position));
                }

                break;
        }
    }

    public enum MoveType
    {
        Waypoints,
        Rotation,
        /// <summary>
        /// Runs the waypoint setup first and then the rotation, which re-parents the same objects
        /// under the centre.
        /// </summary>
        WaypointsAndRotation
    }
}
