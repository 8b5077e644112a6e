/*
 * Links a group to one server cell: InitGroup sizes the server's health from the group type, and
 * the group's first capture captures the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ServerCaptureGroup : BaseCellGroup
{
    public ServerCell _serverToCapture;
    [Header("Server Capture Group Properties")]
    [SerializeField] private bool _countChildCellsAsMain = true;

    public override void InitGroup()
    {
        base.InitGroup();

        if (Type == CellGroupType.PercentOfMainCells && _countChildCellsAsMain)
        {
            if (CellsGroup != null && CellsGroup.Count > 0)
            {
                // All grouped cells except servers become main cells and CellsGroup is emptied;
                // four cells plus a server give four main cells.
                MainCells = new List<BaseCell>(CellsGroup);
                MainCells.RemoveAll(x => x.GetType() == typeof(ServerCell));
                CellsGroup.Clear();
            }
        }

        if (Type == CellGroupType.AllCellsEqual)
        {
            // AllCellsEqual gives the server a health of 1; the other branch uses the main-cell
            // count, for example 4.
            _serverToCapture.InitServerHealth(1, true);
        }
        else if (Type == CellGroupType.PercentOfMainCells)
        {
            _serverToCapture.InitServerHealth(MainCells.Count, true);
        }
    }

    public override void OnCapture(BaseCell capturedCell)
    {
        if (IsGroupCaptured)
        {
            return;
        }

        // The latch means the server is captured only once through this group, whatever cell is
        // passed in.
        IsGroupCaptured = true;
        _serverToCapture.OnCapture();
    }
}
