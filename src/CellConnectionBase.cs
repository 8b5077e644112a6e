/*
 * Base for the link objects between group cells. A link is registered on each cell it joins,
 * reacts when objects tagged Laser enter or leave its trigger, and destroys itself when a
 * connected cell is captured.
 */
using System.Collections.Generic;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public abstract class CellConnectionBase : MonoBehaviour
{
    public ConnectionType Type;
    public List<BaseCell> ConnectedCells;

    public abstract void OnLaserEnter();
    public abstract void OnLaserExit();

    protected void Start() 
    {
        // Init runs before the trigger subscriptions are made.
        Init();
        this.OnTriggerEnter2DAsObservable()
            .Where(col => col.tag == "Laser")
            .Subscribe(col => OnLaserEnter());

        this.OnTriggerExit2DAsObservable()
            .Where(col => col.tag == "Laser")
            .Subscribe(col => OnLaserExit());
    }

    protected virtual void Init() { }

    public void AddConnectedCell(BaseCell cell)
    {
        if (ConnectedCells == null) 
        {
            ConnectedCells = new List<BaseCell>();
        }
        ConnectedCells.Add(cell);
        cell.AddConnection(this);
    }

    public void OnConnectedCellCapture()
    {
        Destroy(this.gameObject);
    }

}
