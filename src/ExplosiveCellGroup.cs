/*
 * A group whose capture sets off damaging explosions that spread outward in both directions from
 * the captured cell through CellsGroup, one step per delay. The main cells explode afterwards when
 * AffectMainCell is set.
 */
using System.Collections;
using UnityEngine;

public class ExplosiveCellGroup : BaseCellGroup
{
    [Header("Explosive Group Properties")]
    [SerializeField] float _damage = 100;
    [SerializeField] float _radiusModifier = 1.5f;
    [SerializeField] float _force = 300;
    [SerializeField] private float _delayBetweenDestroys = 0.2f;
    [SerializeField] private bool _countChildCellsAsMain;

    public override void InitGroup()
    {
        // Marked cells move into MainCells before the base class collects the rest.
        if (Type == CellGroupType.OneMainCell && _countChildCellsAsMain && CellsGroup != null) 
        {
            //MainCells should not null
            MainCells = new System.Collections.Generic.List<BaseCell>(CellsGroup);
            CellsGroup.Clear();
        }

        base.InitGroup();
    }

    public override void OnCapture(BaseCell capturedCell)
    {
        if (IsGroupCaptured)
        {
            return;
        }
        IsGroupCaptured = true;
        StartCoroutine(DestroyCellsInChain(capturedCell));
    }

    IEnumerator DestroyCellsInChain(BaseCell capturedCell)
    {
        int indexLeft = 0;
        int indexRight = 0;

        // IndexOf gives -1 for a cell not in CellsGroup, such as a main cell: no chain, only the
        // main cells below.
        int capturedCellIndex = CellsGroup.IndexOf(capturedCell);

        if (capturedCellIndex != -1) CreateExplosionAndDestroyCell(CellsGroup[capturedCellIndex]);

        indexRight = indexLeft = capturedCellIndex;

        var delay = new WaitForSeconds(_delayBetweenDestroys);

        // Each pass moves one step left and one step right, and a side stops at the end of the
        // list or at a null entry. With five cells and a capture at 2, cell 2 explodes at once,
        // then 1 and 3, then 0 and 4, then both sides hit the ends and the loop stops.
        while (indexLeft != -1 || indexRight != -1)
        {
            yield return delay;

            indexLeft = GetNextCellIndex(indexLeft, false);
            indexRight = GetNextCellIndex(indexRight, true);

            if (indexLeft != -1)
            {
                CreateExplosionAndDestroyCell(CellsGroup[indexLeft]);
            }

            if (indexRight != -1)
            {
                CreateExplosionAndDestroyCell(CellsGroup[indexRight]);
            }
        }

        if (AffectMainCell)
        {
            foreach (var mainCell in MainCells)
            {
                CreateExplosionAndDestroyCell(mainCell);
            }
        }

        IsGroupCaptured = true;
    }
    

    private void CreateExplosionAndDestroyCell(BaseCell explodedCell) 
    {
        explodedCell.GetComponent<CircleCollider2D>().enabled = false;
        // The radius scales the collider radius by the cell's x scale and _radiusModifier, so 0.5
        // * 2 * 1.5 gives 1.5.
        Container.Get<ExplosionController>().CreateExplosion(explodedCell.transform.position, explodedCell.GetComponent<CircleCollider2D>().radius * explodedCell.transform.localScale.x * _radiusModifier, _damage, _force, this);
        Destroy(explodedCell.gameObject);
    }

    private int GetNextCellIndex(int currentIndex, bool searchForward)
    {
        if (currentIndex == -1) return -1;

        var nextIndex = searchForward ? currentIndex + 1 : currentIndex - 1;

        if (nextIndex <= -1 || nextIndex >= CellsGroup.Count) return -1;

        // A destroyed neighbour compares equal to null in Unity, which ends that side of the
        // chain. IndexOf returns the first position that holds the cell.
        if (CellsGroup[nextIndex] != null) return CellsGroup.IndexOf(CellsGroup[nextIndex]);

        return -1;

    }
}
