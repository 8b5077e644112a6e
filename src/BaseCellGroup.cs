/*
 * Groups cells so that damage feedback and capture are handled for the group as a whole. Start
 * runs InitGroup, which settles the member list and passes this group to each member and main cell
 * through InitAsGroupMember. The damage and capture methods take a cell and decide what the group
 * does. Under OneMainCell only the main cells drive glow and capture, and under AllCellsEqual any
 * member does. Subclasses define the result in OnCapture, and GenerateAllConnections links members
 * in list order with objects that are both visuals and hinge joints.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public abstract class BaseCellGroup : MonoBehaviour
{
    [Header("Base Group Properties")]
    public List<BaseCell> CellsGroup;
    public CellGroupType Type;
    public List<BaseCell> MainCells;
    public bool AffectMainCell;
    protected bool IsGroupCaptured;

    public bool GenerateConnections;
    public bool ConnectFirstAndLastCell;

    public static GameObject _connectionEffect;

    public abstract void OnCapture(BaseCell capturedCell);

    public virtual void Start()
    {
        InitGroup();
    }
    
    public virtual void InitGroup()
    {
        // An empty inspector list falls back to every BaseCell under this object, found with
        // GetComponentsInChildren.
        var childCells = CellsGroup.Count == 0 ? transform.GetComponentsInChildren<BaseCell>().ToList() : new List<BaseCell>(CellsGroup);

        if (Type == CellGroupType.OneMainCell && MainCells != null && MainCells.Count > 0)
        {
            MainCells.ForEach(mainCell =>
            {
                if (mainCell == null) return;
                // Main cells are taken out of the member list, so CellsGroup ends up holding only
                // the other cells.
                childCells.Remove(mainCell);
                mainCell.InitAsGroupMember(this);
            });
        }

        CellsGroup = new List<BaseCell>(childCells);
        CellsGroup?.ForEach(cell => cell.InitAsGroupMember(this));
    }

    public void OnCellTakingDamage(BaseCell cell)
    {
        switch (Type)
        {
            case CellGroupType.OneMainCell:
                // In OneMainCell groups only a main cell whose GameObject name contains "Special"
                // lights the group.
                if (MainCells.Contains(cell) && cell.gameObject.name.Contains("Special"))
                {
                    CellsGroup.ForEach(groupCell => groupCell.EnableGroupGlow());
                    MainCells.ForEach(mainCell => mainCell.EnableGroupGlow());
                }
                break;

            case CellGroupType.AllCellsEqual:
                CellsGroup.ForEach(groupCell => groupCell.EnableGroupGlow());
                break;
                
        }

    }

    public void OnCellStoppedTakingDamage(BaseCell cell)
    {
        switch (Type)
        {
            case CellGroupType.OneMainCell:
                if (MainCells != null && CellsGroup != null && MainCells.Contains(cell))
                {
                    CellsGroup.ForEach(groupCell => groupCell.DisableGroupGlow());
                    MainCells.ForEach(mainCell => mainCell.DisableGroupGlow());
                }
                break;

            case CellGroupType.AllCellsEqual:
                CellsGroup.ForEach(groupCell => groupCell.DisableGroupGlow());
                break;
        }
    }

    public virtual void CellCaptured(BaseCell capturedCell)
    {
        switch (Type)
        {
            case CellGroupType.OneMainCell:
                // All is true on an empty list, so a group with no main cells is captured on any
                // call.
                var allMainCellsCaptured = MainCells.All(x => x.IsCaptured);
                if (allMainCellsCaptured)
                {
                    OnCapture(capturedCell);
                }
                break;

            case CellGroupType.AllCellsEqual:
                OnCapture(capturedCell);
                break;
            
        }

    }

    public void GenerateAllConnections()
    {
        if (CellsGroup == null || CellsGroup.Count == 0) return;

        // The prefab depends only on the first member's type and is stored in a static field
        // shared by every group.
        _connectionEffect = Resources.Load<GameObject>(CellsGroup[0].GetType() == typeof(FirewallCell) ?
            "Connections/Firewall Connection" : "Connections/Data Connection");

        // Four cells give links 0-1, 1-2 and 2-3, and ConnectFirstAndLastCell adds 3-0.
        for (int i = 0; i < CellsGroup.Count - 1; i++)
        {
            GenerateSingleConnection(CellsGroup[i], CellsGroup[i + 1]);
        }

        if (ConnectFirstAndLastCell)
        {
            GenerateSingleConnection(CellsGroup.Last(), CellsGroup.First());
        }
    }

    protected void GenerateSingleConnection(BaseCell cellFrom, BaseCell cellTo)
    {
        var distance = Vector2.Distance(cellFrom.transform.localPosition, cellTo.transform.localPosition);

        var direction = cellTo.transform.position - cellFrom.transform.position;
        direction = cellTo.transform.InverseTransformDirection(direction);

        // The direction is turned into cellTo's space and cellTo's z rotation is added, then the
        // group's z rotation is added below, which gives the link's rotation relative to the
        // group.
        var angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg + cellTo.transform.localEulerAngles.z;

        var centerOfConnectionPosition = (cellTo.transform.position + cellFrom.transform.position) / 2;

        var connection = Instantiate(_connectionEffect, centerOfConnectionPosition, Quaternion.identity, this.transform);

        connection.gameObject.transform.localRotation = Quaternion.Euler(0, 0, angle + this.transform.localEulerAngles.z);
        connection.GetComponent<CellConnectionBase>().AddConnectedCell(cellFrom);
        connection.GetComponent<CellConnectionBase>().AddConnectedCell(cellTo);

        // The link stretches along x to the cells' local distance over 0.65 seconds, so cells 3
        // units apart end at x scale 3.
        connection.transform.DOScale(new Vector3(distance, connection.transform.localScale.y, connection.transform.localScale.z), 0.65f);

        // A joint already on cellTo is reused, so a later link that ends at the same cell replaces
        // its connectedBody.
        if (cellTo.gameObject.GetComponent<HingeJoint2D>() == null)
        {
            cellTo.gameObject.AddComponent<HingeJoint2D>();
        }
        var joint = cellTo.gameObject.GetComponent<HingeJoint2D>();

        // The joints chain the bodies: the link hinges to cellFrom, and cellTo hinges to the link.
        connection.GetComponent<HingeJoint2D>().connectedBody = cellFrom.GetComponent<Rigidbody2D>();
        joint.connectedBody = connection.GetComponent<Rigidbody2D>();
    }
}
