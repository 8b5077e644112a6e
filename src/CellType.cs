/// <summary>
/// Four cell kinds, valued zero to three in declaration order.
/// </summary>
public enum CellType
{
	Explosive,
	Rocket,
	RocketLauncher,
	Server
}
