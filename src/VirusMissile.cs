/*
 * A pooled missile flies along a path worked out in advance. Launch raycasts from the origin
 * toward a target point, bounces off "Mirror" colliders up to a reflection limit, then moves
 * through the hit points at a constant Speed with a DOTween sequence. Touching any trigger that is
 * not a mirror, or finishing the sequence, sets IsActive to false; that hides the object and kills
 * its movement so the pool can reuse it. ListExtension adds a helper that pads a line's points
 * with near-duplicate neighbours.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UniRx;
using UniRx.Triggers;

public static class ListExtension
{
    /// <summary>
    /// For n points it returns 3(n-1)+1 points: each original point, plus two extra points between
    /// each pair, each 0.0001 of the way in from one end. For [A,B] the result is A, then near A
    /// toward B, then near B toward A, then B. One point returns just that point, and an empty list
    /// returns an empty list.
    /// </summary>
    public static List<Vector3> AccurateLaserLineList(this List<Vector3> originalList)
    {
        var newLineList = new List<Vector3>();

        // process point
        var positionCount =  (originalList.Count - 1)*3+1;

        for (var i = 0; i < positionCount; i++)
        {
            if (i % 3 == 0)
            {
                newLineList.Add(originalList[i/3]);
            }
            else if (i % 3 == 1)
            {
                newLineList.Add(Vector3.Lerp(originalList[(i-1)/3], originalList[(i+2)/3], 0.0001f));
            }
            else if (i % 3 == 2)
            {
                newLineList.Add(Vector3.Lerp(originalList[(i+1)/3], originalList[(i-2)/3], 0.0001f));
            }
        }

        return newLineList;
    }
}

public class VirusMissile : MonoBehaviour, IPoolable
{
    [SerializeField] 
    private int _maxReflections = 2;
    [SerializeField]
    private LayerMask _layerMask;

    public float Speed = 0.5f;

    private List<Vector2> _movementPath;
    private Vector2 _currentDirection;
    private Vector2 _lastHitPoint;
    private int _currentReflections;

    private int _currentPointOnPath;

    private Sequence movementSequence;
    private IDisposable _moveInDirectionDisposable;

    private bool _isActive;
    /// <summary>
    /// The setter also shows or hides the GameObject. Setting it to false also stops the direction
    /// subscription and any tween still playing.
    /// </summary>
    public bool IsActive
    {
        get => _isActive;
        set
        {
            _isActive = value;
            gameObject.SetActive(value);
            if (!value)
            {
                _moveInDirectionDisposable?.Dispose();
                if (movementSequence.IsPlaying())
                    movementSequence.Kill();
            }
        }
    }

    private void Start()
    {
        // Mirror contacts are let through because the path already bounces there; any other
        // trigger ends the flight.
        this.OnTriggerEnter2DAsObservable().Subscribe(
            col =>
            {
                if (col.gameObject.layer != LayerMask.NameToLayer("Mirror"))
                { 
                    IsActive = false;
                }
            });
    }

    public void Launch(Vector2 origin, Vector2 direction)
    {
        IsActive = true;
        transform.position = origin;
        _lastHitPoint = origin;
        // The direction argument is a target point, not a vector, so the heading is target minus
        // origin, normalized.
        _currentDirection = (direction - origin).normalized;
        CalculatePath(origin, direction);
        // The origin is put at the front so the path's pairs of points include the first leg from
        // the start.
        _movementPath.Insert(0, origin);
        var movementTimes = new List<float>();
        for (var i = 0; i < _movementPath.Count - 1; i++)
        {
            // Each leg takes distance divided by Speed, so 2 units at 0.5 takes 4 seconds.
            movementTimes.Add(Vector2.Distance(_movementPath[i], _movementPath[i + 1]) / Speed);
        }
        
        movementSequence = DOTween.Sequence();
        for (var i = 1; i < _movementPath.Count; i++)
        {
            // Each leg is tweened in order with linear easing, and the sequence's completion hides
            // the missile.
            movementSequence.Append(transform.DOMove(_movementPath[i], movementTimes[i-1]).SetEase(Ease.Linear)).OnComplete(
                () => IsActive = false);
        }
        movementSequence.Play();
    }

    private void CalculatePath(Vector2 startPoint, Vector2 direction)
    {
        _movementPath = new List<Vector2>();
        _currentReflections = 0;
        // The ray reaches 100 units; a miss sends the missile to a point 100 units along the
        // heading.
        var data = Physics2D.Raycast(startPoint, (direction - startPoint).normalized, 100, _layerMask);
        if (data)
        {
            if (data.collider.gameObject.layer == LayerMask.NameToLayer("Mirror"))
            {
                ReflectFurther(startPoint, data);
            }
            else
            {
                _movementPath.Add(data.point);
                _currentReflections++;
            }
        }
        else
        {
            _movementPath.Add(startPoint + (direction - startPoint).normalized * 100f);
        }
    }

    /// <summary>
    /// Each mirror hit adds its point and then bounces again. With the default limit of 2, the
    /// counts go 1, 2, 3, so the path ends at the third mirror hit.
    /// </summary>
    private void ReflectFurther(Vector2 origin, RaycastHit2D hitData)
    {
        _currentReflections++;
        _movementPath.Add(hitData.point);
        if (_currentReflections > _maxReflections)
            return;

        var reflection = Vector2.Reflect((hitData.point - origin).normalized, hitData.normal);
        // The new ray starts 0.0002 units off the mirror along the bounce, so it does not hit the
        // same surface it leaves.
        var data = Physics2D.Raycast(hitData.point + reflection * 0.0002f, reflection * 100, 100, _layerMask);
        if (data)
        {
            if (data.collider.gameObject.layer == LayerMask.NameToLayer("Mirror"))
            {
                ReflectFurther(hitData.point, data);
            }
            else
            {
                _movementPath.Add(data.point);
                _currentReflections++;
            }
        }
        else
        {
            _movementPath.Add(hitData.point + reflection * 100);
        }
    }
}
