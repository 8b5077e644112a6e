/*
 * Casts a 2D ray from this object toward a target point and follows bounces off colliders on the
 * "Mirror" layer, up to _maxReflections. It draws the resulting points with the LineRenderer,
 * narrowing later segments according to the config that SetLaserType picks. Unless virus missiles
 * are on, the damage zone is moved just past the beam's end. DisableLaser hides the line, parks
 * the zone and stops the laser loop sounds.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class LaserController : MonoBehaviour
{
    [SerializeField] GameObject _laserDamageZone;

    [SerializeField] private LayerMask _layerMask;

    [SerializeField] private int _maxReflections = 2;

    public List<LaserConfig> Configs;
    private LaserConfig _currentConfig;

    private List<Vector3> _laserPositions;
    public LineRenderer _lineRenderer;

    /// <summary>
    /// _direction holds a target point, not a direction: the ray heads along (_direction -
    /// _startPoint).
    /// </summary>
    private Vector2 _startPoint, _direction;
    private int _currentReflections = 0;

    private const int MaxRayDistance = 20;
    private readonly Vector2 _laserDamageZoneInitialPoint = new Vector2(0, -100);

    public float LaserWidthDivider = 0.3f;
    public Vector2 LaserDamageZonePosition
    {
        get => _laserDamageZone.transform.position;
    }

    void Start()
    {
        _laserPositions = new List<Vector3>();
        SetLaserType(LaserType.Standard);

        DisableLaser();
    }

    public void CastRay(Vector2 direction)
    {
        _lineRenderer.enabled = true;

        _startPoint = transform.position;
        _direction = direction;

        var hitData = Physics2D.Raycast(_startPoint, (_direction - _startPoint).normalized, MaxRayDistance, _layerMask);

        _currentReflections = 0;
        _laserPositions.Clear();

        _laserPositions.Add(_startPoint);
        if (hitData)
        {
            // Only mirror hits extend the beam; any other hit, or a miss, adds one end point, so
            // the list always has at least two points.
            if (hitData.collider.gameObject.layer == LayerMask.NameToLayer("Mirror"))
            {
                ReflectFurther(_startPoint, hitData);
            }
            else
            {
                _laserPositions.Add(hitData.point);
                _currentReflections++;
            }
        }
        else
        {
            _laserPositions.Add(_startPoint + (_direction - _startPoint).normalized * MaxRayDistance);
        }

        if (!Container.Get<Virus>().UseVirusMissiles)
        {
            // Puts the damage zone 1% of the last segment's length past the end: a last segment
            // from (0,0) to (0,10) gives (0,10.1).
            var damageZonePosition = _laserPositions[_laserPositions.Count - 1] + 0.01f * (_laserPositions[_laserPositions.Count - 1] - _laserPositions[_laserPositions.Count - 2]); 
            _laserDamageZone.transform.position = damageZonePosition;
        }

        _lineRenderer.widthCurve = CurveLaserWidth(_laserPositions);
        // Each point is repeated, so [A, B] becomes [A, A, B, B] before AccurateLaserLineList runs
        // on it.
        _laserPositions = _laserPositions.SelectMany(x => Enumerable.Range(0, 2), (x, y) => x).ToList().AccurateLaserLineList();
        _lineRenderer.positionCount = _laserPositions.Count;
        _lineRenderer.SetPositions(_laserPositions.ToArray());
    }

    /// <summary>
    /// Records the mirror hit, then, if the cap allows, casts the reflected ray and recurses on
    /// another mirror hit. With _maxReflections = 2, the third mirror hit in a row becomes the
    /// final point and no ray leaves it.
    /// </summary>
    private void ReflectFurther(Vector2 origin, RaycastHit2D hitData)
    {
        _currentReflections++;
        _laserPositions.Add(hitData.point);

        if (_currentReflections > _maxReflections)
        {
            return;
        }

        var newReflectDirection = Vector2.Reflect((hitData.point - origin).normalized, hitData.normal);
        // The cast starts 0.0002 units off the hit point along the new direction, so it does not
        // begin exactly on the surface just hit.
        var newHitData = Physics2D.Raycast(hitData.point + newReflectDirection * 0.0002f, newReflectDirection * 100, MaxRayDistance,
            _layerMask);

        if (newHitData)
        {
            if (newHitData.collider.gameObject.layer == LayerMask.NameToLayer("Mirror"))
            {
                ReflectFurther(hitData.point, newHitData);
            }
            else
            {
                _laserPositions.Add(newHitData.point);
                _currentReflections++;
            }
        }
        else
        {
            _laserPositions.Add(hitData.point + newReflectDirection * MaxRayDistance);
        }
    }

    public void DisableLaser()
    {
        if (_lineRenderer != null)
        {
            _lineRenderer.enabled = false;
        }

        _laserDamageZone.transform.localPosition = _laserDamageZoneInitialPoint;

        Container.Get<AudioController>().StopLoopSound(SoundName.LaserDealDamage);
        Container.Get<AudioController>().StopLoopSound(SoundName.LaserMoving);
    }

    public void SetLaserType(LaserType type)
    {
        _currentConfig = Configs.FirstOrDefault(x => x.Type == type);
        // When called from Start the point list is empty, so the curve holds only the initial
        // width at time 0 and its copy at 0.01.
        _lineRenderer.widthCurve = CurveLaserWidth(_laserPositions);
        _lineRenderer.material.color = _currentConfig.Color;
    }

    /// <summary>
    /// Key times are cumulative fractions of the total length at each segment end. With segments of
    /// 6 and 4 and a LaserWidthDivider of 0.3, there is a key of W at 0, then keys of W at 0.6 and
    /// 0.3W at 1.0, and every key gets a copy 0.01 later.
    /// </summary>
    private AnimationCurve CurveLaserWidth(List<Vector3> positions)
    {
        List<float> lengths = new List<float>();
        for (int i = 0; i < positions.Count - 1; i++)
        {
            lengths.Add(Vector2.Distance(positions[i], positions[i + 1]));
        }
        float totalLength = lengths.Sum();
        for (int i = 0; i < lengths.Count; i++)
        {
            lengths[i] = lengths[i] / totalLength;
        }
        for (int i = 1; i < lengths.Count; i++)
        {
            lengths[i] = lengths[i] + lengths[i - 1];
        }

        AnimationCurve curve = new AnimationCurve();
        curve.AddKey(0, _currentConfig.InitialWidth);
        for (int i = 0; i < lengths.Count; i++)
        {
            curve.AddKey(lengths[i], _currentConfig.InitialWidth * Mathf.Pow(LaserWidthDivider, i));
        }

        var keys = curve.keys;
        var keysList = new List<Keyframe>();
        
        foreach(var key in keys)
        {
            keysList.Add(key);
            keysList.Add(new Keyframe(key.time + 0.01f, key.value));
        }

        curve.keys = keysList.ToArray();

        return curve;
    }

    public void SetLaserColor(Gradient newColor)
    {
        _lineRenderer.colorGradient = newColor;
    }
    
    [Serializable]
    public class LaserConfig{
        public LaserType Type;
        public Color Color;
        public float InitialWidth;
        public float DamageMultiplier;
    }
}
