/// <summary>
/// A marker interface that asks implementers for no members at all.
/// </summary>
public interface ICell
{
}
