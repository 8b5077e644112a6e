/// <summary>
/// Three ways to form a cell group, valued zero to two.
/// </summary>
public enum CellGroupType
{
	OneMainCell,
	AllCellsEqual,
	PercentOfMainCells
}
