/*
 * When a trigger on the "Cell" layer enters, one of two particle effects plays, depending on
 * whether that cell is immune to the laser. Exit is not filtered by layer, so leaving any collider
 * stops both effects.
 */
using UnityEngine;
using UniRx;
using UniRx.Triggers;

public class LaserDamageZone : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem _laserNotImmuneCellEffect;
    [SerializeField]
    private ParticleSystem _laserImmuneCellEffect;

    private void Start()
    {
        this.OnTriggerEnter2DAsObservable().Where(col => col.gameObject.layer == LayerMask.NameToLayer("Cell")).Subscribe(
            col =>
            {
                if (col.gameObject.GetComponent<BaseCell>().IsImmuneToLaser)
                {
                    _laserImmuneCellEffect.Play();
                }
                else
                {
                    _laserNotImmuneCellEffect.Play();
                }
                
            });

        this.OnTriggerExit2DAsObservable().Subscribe(
            col =>
            {
                _laserImmuneCellEffect.Stop();
                _laserNotImmuneCellEffect.Stop();

            });
    }
}
