/*
 * A server the virus captures by depleting its health, which is shown on a spawned text label. A
 * standalone server gets one health point per data cell in its container and registers itself as
 * those cells' target; grouped servers are initialized by their group. On capture it may score a
 * win point, move the virus here and capture every cell in its container in turn. Clicking a
 * captured server can move the virus manually.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ServerCell : BaseCell
{
	[System.NonSerialized]
	public Text HpText;
	
	[Header("Server Cell Properties")]
	[SerializeField]
	private bool _countAsWinPoint = true;
	[SerializeField]
	private Transform _objectToAim;
	[SerializeField]
	private Transform _cellsContainer;
	[SerializeField]
	public ServerCaptureGroup _controlledByGroup;

	[Header("Debug")]
	[SerializeField]
	private float _debugCircleDistance = 10;
	[SerializeField]
	private float _debugCircleRadius = 0.5f;
	
	[SerializeField]
	private float _angle;
	
	/// <summary>
	/// Defaults to a no-op, so it can be invoked without a null check.
	/// </summary>
	public System.Action<float> OnHealthChanged = currentHealth => { };

	public Transform ObjectToAim=>_objectToAim;
	
	private void Start()
	{
		if (_controlledByGroup == null)
		{
			// Grouped servers get health from their group; standalone ones get one point per data
			// cell. As the group's, the label is made from Start, once sceneLoaded has set the
			// level data and the previous level's labels are gone.
			InitServerHealth(CalculateHealthByDataCells(), false);
		}
	}

	public override void OnTakeDamage(float damageAmount)
	{
		if (IsCaptured)
			return;
		// Clamps the hit to remaining health: 5 damage on 2 health deals 2.
		if (Health < damageAmount)
			damageAmount = Health;
		base.OnTakeDamage(damageAmount);
		if (HpText != null)
			HpText.text = (int) Health > 0 ? ((int) Health).ToString() : "";
		OnHealthChanged(Health);
	}
	
	public override void OnCapture()
	{
		if (IsCaptured)
			return;
		base.OnCapture();
		Container.Get<LevelController>().DisableAllMissiles();
		if (_countAsWinPoint)
			Container.Get<LevelController>().OnServerCapture();
		// Automatic transfer is set per level. Otherwise the player clicks the captured server.
		if (Container.Get<LevelController>().MoveToServerOnCapture)
			MessageVirusAboutTransfer();
		if (_cellsContainer != null)
			StartCoroutine(DestroyCellsInContainerRoutine());
		HpText.enabled = false;
	}

	private IEnumerator DestroyCellsInContainerRoutine()
	{
		// Launchers are stopped first so no new rockets are fired during the cascade.
		foreach (RocketLauncherCell rocketLauncher in _cellsContainer.GetComponentsInChildren<RocketLauncherCell>())
		{
			rocketLauncher.StopAttack();
		}
		// Works on a snapshot list and captures one cell every 0.01 s. The null check skips cells
		// destroyed in the meantime.
		var cells = _cellsContainer.GetComponentsInChildren<BaseCell>().ToList();
		var delay = new WaitForSeconds(0.01f);
		if (cells.Count > 0) 
			foreach (BaseCell cell in cells) 
				if (cell != null)
				{
					 cell.OnCapture();
					 yield return delay;
				}
	}
	
	private void MessageVirusAboutTransfer()
	{
		if (ObjectToAim != null)
		{
			ObjectToAim.GetComponent<ServerCell>().InitializeSection(transform.position);
		}
		Container.Get<Virus>().SetNewPosition(transform.position, GetComponent<BaseCell>(), true);
		Container.Get<Virus>().DisableLaser();
		// The callback handed to the camera either only permits the laser, when the laser is
		// constant, or switches it on directly.
		if (Container.Get<LevelController>().IsLaserConstant)
			Container.Get<CameraController>().OnVirusTransfer(_objectToAim,
				() => Container.Get<Virus>().LaserCanBeEnabled = true, true, false);
		else
			Container.Get<CameraController>().OnVirusTransfer(_objectToAim,
				() => Container.Get<Virus>().EnableLaser(), true, false);
	}
	
	/// <summary>
	/// Logs and returns -1 when there is no container or no data cells. Otherwise it returns the
	/// count, so 5 data cells give 5 health, matching one damage per arriving data cell. As a side
	/// effect, each data cell is pointed at this server.
	/// </summary>
	public float CalculateHealthByDataCells()
	{
		if (_cellsContainer == null)
		{
			Debug.LogError($"Cells container for {gameObject.name} is null.");
			return -1;
		}
		var dataCells = _cellsContainer.GetComponentsInChildren<DataCell>().ToList();
		if (dataCells.Count == 0)
		{
			Debug.LogError($"Cells container for {gameObject.name} doesn't contain data cells.");
			return -1;
		}
		dataCells.ForEach(dataCell => dataCell.CorrespondServer = this);
		return dataCells.Count;
	}
	
	public void InitServerHealth(float health, bool controlledByGroup)
	{
		MaxHealth = Health = health;
		HpText = Container.Get<LevelUIController>().SpawnServerHealth(transform.position);
		HpText.text = ((int) Health).ToString();
		Container.Get<LevelUIController>().CheckAllServerTextsSpawned();
	}
	
	public void InitializeSection(Vector3 objectAimFromPos)
	{
		if(_cellsContainer != null)
		{
			// Angle from the aiming point to this server, in degrees.
			float dy = transform.position.y - objectAimFromPos.y;
			float dx = transform.position.x - objectAimFromPos.x;
			float angle = Mathf.Atan2(dy, dx) * Mathf.Rad2Deg;
			Container.Get<SectionInitializeController>().InitializeSection(_cellsContainer, angle, transform.position);	
		}
	}
	
	private void OnMouseDown()
	{
		// Manual transfer applies only to captured servers on levels without automatic transfer.
		if (!IsCaptured || Container.Get<LevelController>().MoveToServerOnCapture)
			return;
		MessageVirusAboutTransfer();
	}

	private void OnMouseUp()
	{
		// Releasing the mouse enables the laser unless the laser is constant, or this server is
		// uncaptured on a level with automatic transfer.
		if ((!IsCaptured && Container.Get<LevelController>().MoveToServerOnCapture) ||
			Container.Get<LevelController>().IsLaserConstant)
			return;
		Container.Get<Virus>().EnableLaser();
	}

	private void OnDrawGizmos()
	{
		if (_objectToAim == null)
			return;
		float dy = _objectToAim.position.y - transform.position.y;
		float dx = _objectToAim.position.x - transform.position.x;
		float angle = Mathf.Atan2(dy, dx) * Mathf.Rad2Deg;
		Vector3 wantedRotation = transform.localRotation.eulerAngles + Quaternion.Euler(0f, 0f, angle - 90f).eulerAngles;
		Gizmos.matrix = Matrix4x4.TRS(transform.position, Quaternion.Euler(wantedRotation), Vector3.one);
		Gizmos.color = Color.yellow;
		Vector3 camBoundaries = Camera.main.ScreenToWorldPoint(new Vector3(Camera.main.rect.width, Camera.main.rect.height, 1));
		Gizmos.DrawWireCube(Vector3.zero + new Vector3(0, 6.35f, 0), camBoundaries * 2);
		float radianAngle = (wantedRotation.z + 90f + _angle) * Mathf.Deg2Rad;
		Gizmos.DrawWireSphere(new Vector3(Mathf.Cos(radianAngle) * _debugCircleDistance,
			Mathf.Sin(radianAngle) * _debugCircleDistance), _debugCircleRadius);
	}
}
