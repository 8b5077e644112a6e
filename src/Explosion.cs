/*
 * Moves a reusable explosion object to a position, sizes its trigger collider and point-effector
 * force, and plays an effect. If the damage is positive, it also damages nearby cells. After Time
 * seconds it disables the collider and parks the object back at InitialPos. Explode only starts
 * the ExplosionInProgress coroutine, and IsExploding stays true from the start of the coroutine
 * until that reset.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class Explosion : MonoBehaviour
{
    public float ExplosionForce = 100;
    public float Time = 1f;

    [SerializeField]
    private ParticleSystem _explosionNoDamage;
    [SerializeField]
    private ParticleSystem _explosionWithDamage;

    private PointEffector2D _pointEffector2D;
    private CircleCollider2D _circleCollider2D;

    /// <summary>
    /// The object waits here between explosions; every explosion ends by moving it back to this
    /// spot.
    /// </summary>
    private static readonly Vector3 InitialPos = new Vector3(-100, -200);
    private static readonly float RadiusModifier = 1.2f;

    public bool IsExploding;
    
    private void Awake()
    {
        _pointEffector2D = GetComponent<PointEffector2D>();
        _circleCollider2D = GetComponent<CircleCollider2D>();
    }

    public void Explode(Vector3 position, float radius, float damageAmount, float force, ExplosiveCellGroup explosiveGroup)
    {
        StartCoroutine(ExplosionInProgress(position, radius, damageAmount, force, explosiveGroup));
    }

    public IEnumerator ExplosionInProgress(Vector3 position, float radius, float damageAmount, float force, ExplosiveCellGroup explosiveGroup = null)
    {
        IsExploding = true;
        transform.position = position;
        _circleCollider2D.enabled = true;

        // The effector's collider is made 1.2 times the requested size, so a radius of 2 becomes
        // 2.4.
        _circleCollider2D.radius = radius * RadiusModifier;

        // A force of exactly 0 means no force was given, so the ExplosionForce default of 100 is
        // used instead.
        _pointEffector2D.forceMagnitude = (force == 0) ? ExplosionForce : force;

        if (damageAmount > 0)
        {
            // The query radius is the already enlarged collider radius times the x scale times
            // RadiusModifier again. For radius 2 at scale 1 that is 2.4 × 1 × 1.2 = 2.88. Only
            // colliders on the "Cell" layer are checked.
            var colliders = 
                Physics2D.OverlapCircleAll(transform.position, GetComponent<CircleCollider2D>().radius * transform.localScale.x * RadiusModifier, LayerMask.GetMask("Cell"))
                .ToList().Select(x => x.GetComponent<BaseCell>());

            // Cells immune to explosions, and cells in the group that caused this blast, are
            // filtered out. The query is lazy, so these filters run inside the foreach below.
            colliders = colliders.Where(x => !x.IsImmuneToExplosions);

            if (explosiveGroup != null)
                colliders = colliders.Where(x => !x.IsMemberOfGroup(explosiveGroup));

            foreach (var cell in colliders)
            {
                cell.OnTakeDamage(damageAmount);
            }
            Container.Get<AudioController>().PlaySound(SoundName.Explosion);
            _explosionWithDamage.Play();
        }
        else
        {
            _explosionNoDamage.Play();
        }


        // The push stays active for Time seconds (default 1) before the collider is switched off.
        yield return new WaitForSeconds(Time);
        _circleCollider2D.enabled = false;
        transform.position = InitialPos;
        IsExploding = false;
    }
}
