/// <summary>
/// PoolController hands out again any pooled object whose IsActive is false.
/// </summary>
public interface IPoolable
{
	bool IsActive { get; set; }
}
