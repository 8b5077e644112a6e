/*
 * The level's starting cell. TransferLaserToInitialCell prepares the aimed server's section, moves
 * the virus here with its laser off and has the camera follow. In the editor the cell draws aiming
 * gizmos.
 */
using UnityEngine;

public class InitialCell : BaseCell
{
	[Header("Debug")]
	[SerializeField] 
	private float _debugCircleDistance = 10;
	[SerializeField] 
	private float _debugCircleRadius = 0.5f;
	
	[SerializeField] 
	private float _angle;
	[SerializeField] 
	private Transform _objectToAim;

	public Transform ObjectToAim => _objectToAim;

	public void TransferLaserToInitialCell()
	{
		if (_objectToAim != null)
		{
			// The server lays out its section by the angle from this cell's position to itself.
			_objectToAim.GetComponent<ServerCell>().InitializeSection(transform.position);
		}
		// false is passed here, where a captured server's transfer passes true.
		Container.Get<Virus>().SetNewPosition(transform.position, GetComponent<BaseCell>(), false);
		Container.Get<Virus>().DisableLaser();
		Container.Get<CameraController>().OnVirusTransfer(_objectToAim, null, false, true);
	}
	
	private void OnDrawGizmos()
	{
		if (_objectToAim == null)
			return;
		float dy = _objectToAim.position.y - transform.position.y;
		float dx = _objectToAim.position.x - transform.position.x;
		// The -90 turns the gizmo frame so its local up axis points at _objectToAim.
		float angle = Mathf.Atan2(dy, dx) * Mathf.Rad2Deg - 90f;
		Vector3 wantedRotation = transform.localRotation.eulerAngles + Quaternion.Euler(0f, 0f, angle).eulerAngles;
		Gizmos.matrix = Matrix4x4.TRS(transform.position, Quaternion.Euler(wantedRotation), Vector3.one);
		Gizmos.color = Color.yellow;
		Vector3 camBoundaries = Camera.main.ScreenToWorldPoint(new Vector3(Camera.main.rect.width, Camera.main.rect.height, 1));
		Gizmos.DrawWireCube(Vector3.zero + new Vector3(0, 6.35f, 0), camBoundaries * 2);
		float radianAngle = (angle + 90f + _angle) * Mathf.Deg2Rad;
		Gizmos.DrawWireSphere(new Vector3(Mathf.Cos(radianAngle) * _debugCircleDistance,
			Mathf.Sin(radianAngle) * _debugCircleDistance), _debugCircleRadius);
	}
}
