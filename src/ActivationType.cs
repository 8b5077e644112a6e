/// <summary>
/// Five activation kinds, valued zero to four in declaration order.
/// </summary>
public enum ActivationType
{
	Immediately,
	Timer,
	TimerAfterCapture,
	ServerDamagePercent,
	GroupDestroyOrCapture
}
