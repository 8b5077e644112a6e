/// <summary>
/// A link that does nothing when the laser enters or exits.
/// </summary>
public class DataConnection : CellConnectionBase
{
    public override void OnLaserEnter()
    {
    }

    public override void OnLaserExit()
    {
    }

}
