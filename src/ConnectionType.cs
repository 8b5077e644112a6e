/// <summary>
/// Declares no members; a field of this type still defaults to zero.
/// </summary>
public enum ConnectionType
{
}
