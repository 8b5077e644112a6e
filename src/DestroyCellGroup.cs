/*
 * A group whose capture destroys every cell in turn, with an explosion effect and a sound for each
 * cell and a fixed pause between cells.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DestroyCellGroup : BaseCellGroup
{
    [Header("Destroy Group Properties")]
    [SerializeField] private float _delayBetweenDestroys = 0.2f;
    [SerializeField] private bool _countChildCellsAsMain;

    public override void InitGroup()
    {
        // With _countChildCellsAsMain, the assigned cells become the main cells and CellsGroup is
        // emptied, so the base class refills it from the child cells minus those main cells.
        if (Type == CellGroupType.OneMainCell && _countChildCellsAsMain && CellsGroup != null)
        {
            //MainCells should not null
            MainCells = new List<BaseCell>(CellsGroup);
            CellsGroup.Clear();
        }

        base.InitGroup();
    }

    public override void OnCapture(BaseCell capturedCell)
    {
        // Only the first capture starts the chain, and later calls return here.
        if (IsGroupCaptured)
        {
            return;
        }
        IsGroupCaptured = true;
        StartCoroutine(DestroyCellsInChain());
    }

    IEnumerator DestroyCellsInChain()
    {
        var delay = new WaitForSeconds(_delayBetweenDestroys);
        var listOfCurrentCells = new List<BaseCell>(CellsGroup);

        // Main cells come last, after all other members.
        if (Type == CellGroupType.OneMainCell) listOfCurrentCells.AddRange(MainCells);

        foreach (var cell in listOfCurrentCells)
        {
            if(cell == null ) continue;

            // The int overload of Random.Range excludes 4, so 0 or 1 out of 0-3 picks the first
            // sound, which gives even odds.
            Container.Get<AudioController>().PlaySound(Random.Range(0, 4) < 2 ? SoundName.Explosion_1 : SoundName.Explosion_2);

            Container.Get<ExplosionController>().CreateExplosion(cell.transform.position, cell.GetComponent<CircleCollider2D>().radius, 0f, 0f);
            // A data cell's server takes 1 damage only when no group controls that server.
            if (cell.GetType() == typeof(DataCell) && cell.GetComponent<DataCell>().CorrespondServer != null && 
                cell.GetComponent<DataCell>().CorrespondServer._controlledByGroup == null) 
            {
                cell.GetComponent<DataCell>().CorrespondServer.OnTakeDamage(1);
            }
            Destroy(cell.gameObject);

            yield return delay;
        }
    }
}
