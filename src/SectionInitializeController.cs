/*
 * Plays a section's entry animation as a coroutine. It records each cell's local position and body
 * type, disables colliders, makes bodies static and scatters the cells in one of three random
 * layouts. After a delay it tweens them back with DOTween. Once every tween has completed, it
 * restores physics, builds group connections, and starts rocket and move groups set to activate
 * immediately or by timer. IsSectionInitializeInProgress is true from start to finish.
 */
using System;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SectionInitializeController : MonoBehaviour, IController
{
    /// <summary>
    /// Snapshot of one cell taken before scattering, used to tween it back and restore its body
    /// type.
    /// </summary>
    private class CellInitialData
    {
        public Transform CellTransform;
        public Vector2 CellPosition;
        public RigidbodyType2D BodyType;

        public CellInitialData(Transform cellTransform, Vector2 cellPosition, RigidbodyType2D bodyType)
        {
            CellTransform = cellTransform;
            CellPosition = cellPosition;
            BodyType = bodyType;
        }
    }

    [SerializeField] private float _speedLowEnd = 20;
    [SerializeField] private float _speedHighEnd = 50;
    
    /// <summary>
    /// Counts tweens not yet completed; each OnComplete lowers it and the routine waits for it to
    /// reach 0. It is a field, so overlapping runs share it.
    /// </summary>
    int _totalObjectsCount = 0;
    private float _circleRadius = 15;
    private float _delayBeforeMovement = 1;
    public bool IsSectionInitializeInProgress = false;

    public void InitializeSection(Transform container, float angleBetweenServers, Vector3 serverPos)
    {
        StartCoroutine(InitializeContainerRoutine(container, angleBetweenServers, serverPos));
    }

    private IEnumerator InitializeContainerRoutine(Transform container, float angleBetweenServers, Vector3 serverPos)
    {
        IsSectionInitializeInProgress = true;
        // Cells are child transforms on either cell layer, including the container itself if it is
        // on one. Each must carry a Rigidbody2D, which is read and changed below.
        var cells = container.GetComponentsInChildren<Transform>().ToList().FindAll(x =>
            x.gameObject.layer == LayerMask.NameToLayer("Cell") || x.gameObject.layer == LayerMask.NameToLayer("Rocket Launcher Cell"));
        var allGroups = container.GetComponentsInChildren<BaseCellGroup>().ToList();
        // Sorting by y then x sets the order in which tweens are started.
        cells = cells.OrderBy(x => x.transform.position.y).ThenBy(x => x.transform.position.x).ToList();

        _totalObjectsCount = cells.Count;

        var cellsInitialData = new List<CellInitialData>();
        var upDownOrAroundIndex = UnityEngine.Random.Range(0, 3);

        foreach (var cell in cells)
        {
            float angle;
            cellsInitialData.Add(new CellInitialData(cell, cell.transform.localPosition, cell.GetComponent<Rigidbody2D>().bodyType));

            if (cell.GetComponent<Collider2D>() != null)
            {
                cell.GetComponent<Collider2D>().enabled = false;
            }
                
            cell.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;

            switch (upDownOrAroundIndex)
            {
                case 0:
                    // A whole-degree angle from 45 to 314, offset by angleBetweenServers - 180,
                    // puts the cell on a 15-unit circle around serverPos, leaving a 90-degree gap
                    // centred on that offset.
                    angle = (UnityEngine.Random.Range(45, 315) + angleBetweenServers - 180) * Mathf.PI / 180;
                    cell.transform.position = new Vector3(serverPos.x + Mathf.Cos(angle) * _circleRadius,
                        serverPos.y + Mathf.Sin(angle) * _circleRadius);
                    break;
                case 1:
                    // Case 1 lifts each cell 20 units; case 2 also moves it to x = 0.
                    cell.transform.position = new Vector3(cell.transform.position.x, cell.transform.position.y + 20);
                    break;
                case 2:
                    cell.transform.position = new Vector3(0, cell.transform.position.y + 20);
                    break;
            }
        }

        yield return new WaitForSeconds(_delayBeforeMovement);

        var easeType = UnityEngine.Random.Range(0,2) == 0 ? Ease.Linear : Ease.InOutBack;
        // SetSpeedBased makes this a speed in units per second, so a cell 30 units away takes 1.5
        // seconds at 20.
        var speed = easeType == Ease.InOutBack ? 15f : 20f;
        
        var counter = 0;
        const int maxCounter = 10;
        foreach (var cellData in cellsInitialData)
        {
            cellData.CellTransform.DOLocalMove(cellData.CellPosition, speed).SetEase(easeType).SetRecyclable(true).SetSpeedBased(true)
                    .OnComplete(() => { 
                        _totalObjectsCount--;
                    });
            // Starts at most 10 tweens per frame, then waits a frame.
            if (++counter == maxCounter)
            {
                counter = 0;
                yield return null;
            }
        }

        yield return new WaitUntil(() => _totalObjectsCount <= 0);

        foreach (var cellData in cellsInitialData)
        {
            // Restores the body type saved before scattering and re-enables any collider.
            cellData.CellTransform.gameObject.GetComponent<Rigidbody2D>().bodyType = cellData.BodyType;
            if (cellData.CellTransform.gameObject.GetComponent<Collider2D>() != null)
            {
                cellData.CellTransform.gameObject.GetComponent<Collider2D>().enabled = true;
            }
        }

        foreach (var group in allGroups)
        {
            if (group.GenerateConnections)
            {
                group.GenerateAllConnections();
            }

            // These are exact type checks, so subclasses of these groups are not activated here.
            if(group.GetType() == typeof(RocketCellGroup))
            {
                var rocketGroup = (RocketCellGroup)group;
                if (rocketGroup._activateOn == ActivationType.Immediately)
                {
                    rocketGroup.OnCapture(null);
                }
                else if (rocketGroup._activateOn == ActivationType.Timer)
                {
                    rocketGroup.OnCaptureByTimer();
                }
            }
            else if (group.GetType() == typeof(MoveCellGroup))
            {
                var moveGroup = (MoveCellGroup)group;
                if (moveGroup._activateOn == ActivationType.Immediately)
                {
                    moveGroup.OnCapture(null);
                }
                else if (moveGroup._activateOn == ActivationType.Timer)
                {
                    moveGroup.OnCaptureByTimer();
                }
            }
        }

        IsSectionInitializeInProgress = false;
    }

    #region Interface

    public Type ControllerType => typeof(SectionInitializeController);

    /// <summary>
    /// These IController hooks do nothing; the work starts only through InitializeSection.
    /// </summary>
    public void Initialize()
    {
    }

    public void OnLevelLoad()
    {
    }

    public void EnableController()
    {
    }

    public void DisableController()
    {
    }

    #endregion
}
