/// <summary>
/// Two laser kinds, valued zero and one in declaration order.
/// </summary>
public enum LaserType
{
	Standard,
	DamageIncreased
}
