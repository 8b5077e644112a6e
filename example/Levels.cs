using System.Collections.Generic;
using UnityEngine;
using static GameWorld;

/// <summary>
/// The level scenes of 'Levels Data', small, as the game's level scenes would hold them: the virus
/// starts on an InitialCell aiming at the first server; each server aims at the next and has a
/// container of cells.
/// </summary>
public static class Levels
{
	public static void Build(string name)
	{
		MakeContainer();
		switch (name)
		{
			case "Level 1":
				var server = Server("Server 1", new Vector2(0, 12), DataCells("Server 1 Cells", new Vector2(-2, 8), new Vector2(0, 8), new Vector2(2, 8)));
				Initial(new Vector2(0, 0), server.transform);
				Make<Rotator>("Server Ring", server.transform);
				break;
			case "Level 2":
				var firstCells = DataCells("Server 1 Cells", new Vector2(-2, 8), new Vector2(0, 8), new Vector2(2, 8));
				Cell<BarrierCell>("Barrier", new Vector2(4, 9), firstCells);
				var first = Server("Server 1", new Vector2(0, 12), firstCells);
				var second = Server("Server 2", new Vector2(6, 24), DataCells("Server 2 Cells", new Vector2(-2, 20), new Vector2(0, 20), new Vector2(2, 20)));
				Set(first, "_objectToAim", second.transform);
				Initial(new Vector2(0, 0), first.transform);
				break;
			case "Level 3":
				var third = Server("Server 1", new Vector2(6, 11), DataCells("Server 1 Cells", new Vector2(3, 7), new Vector2(5, 8.5f)));
				Initial(new Vector2(0, 0), third.transform);
				Mirror(new Vector2(4.5f, 4));
				break;
			case "_Dev Scene":
				var far = Server("Server 2", new Vector2(0, 24), DataCells("Server 2 Cells", new Vector2(0, 20)));
				var near = Server("Server 1", new Vector2(0, 12), DataCells("Server 1 Cells", new Vector2(-2, 8), new Vector2(2, 8)));
				Set(near, "_objectToAim", far.transform);
				Initial(Vector2.zero, near.transform);
				var spawn = Make<TestRoundSpawn>("Test Round Spawn");
				spawn.Prefab = Host.Prefab(() => Make("Marker"));
				spawn.Server1 = near.transform;
				spawn.Server2 = far.transform;
				Make<DevTestUtility>("Dev Test Utility").obj = Make("Dev Object");
				break;
			case "Level 4":
				Initial(Vector2.zero, Server("Server 1", new Vector2(0, 14), FirewallsAndRockets()).transform);
				break;
			case "Level 5":
				Initial(Vector2.zero, Server("Server 1", new Vector2(0, 14), Explosives()).transform);
				break;
			case "Level 6":
				var moving = Server("Server 1", new Vector2(0, 14), MovingCells());
				var grouped = Server("Server 2", new Vector2(0, 28), CaptureGroup(out var group));
				group._serverToCapture = grouped;
				grouped._controlledByGroup = group;
				Set(moving, "_objectToAim", grouped.transform);
				Initial(Vector2.zero, moving.transform);
				break;
		}
	}

	/// <summary>A point at this angle (degrees from +x) and distance from the virus's start.</summary>
	public static Vector2 At(float angle, float distance) => new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad)) * distance;

	public static T Group<T>(string name, Transform parent, CellGroupType type) where T : BaseCellGroup
	{
		var group = Make<T>(name, parent);
		group.Type = type;
		group.CellsGroup = new List<BaseCell>();
		group.MainCells = new List<BaseCell>();
		return group;
	}

	/// <summary>Two linked firewalls, linked data cells about a "Special" main cell, a rocket launcher.</summary>
	private static Transform FirewallsAndRockets()
	{
		var cells = Make("Server 1 Cells").transform;
		var firewalls = Group<DestroyCellGroup>("Firewall Group", cells, CellGroupType.AllCellsEqual);
		firewalls.GenerateConnections = true;
		Cell<FirewallCell>("Firewall 1", At(150, 8), firewalls.transform);
		Cell<FirewallCell>("Firewall 2", At(130, 8), firewalls.transform);
		var data = Group<DestroyCellGroup>("Data Group", cells, CellGroupType.OneMainCell);
		data.GenerateConnections = true;
		for (int i = 0; i < 3; i++) Cell<DataCell>("Data Cell " + (i + 1), At(100 - 10 * i, 8), data.transform);
		data.MainCells.Add(Cell<DataCell>("Special Data Cell", At(60, 8), data.transform));
		var rockets = Group<RocketCellGroup>("Rocket Group", cells, CellGroupType.AllCellsEqual);
		Cell<RocketLauncherCell>("Rocket Launcher", At(30, 9), rockets.transform, 5, "Rocket Launcher Cell").Type = CellType.RocketLauncher;
		return cells;
	}

	/// <summary>An explosive cell beside a cell immune to explosions, a chain of five, a barrier and a laser control cell.</summary>
	private static Transform Explosives()
	{
		var cells = Make("Server 1 Cells").transform;
		Set(Explosive("Explosive Cell", At(150, 8), cells), "_damage", 10f);
		Cell<DataCell>("Blast Neighbour", At(150, 9.4f), cells);
		Cell<DataCell>("Immune Cell", At(150, 8) + new Vector2(-0.7f, -1.21f), cells).IsImmuneToExplosions = true;
		var chain = Group<ExplosiveCellGroup>("Explosive Chain", cells, CellGroupType.AllCellsEqual);
		for (int i = 0; i < 5; i++) Explosive("Chain Cell " + (i + 1), At(110 - 10 * i, 8), chain.transform);
		chain.AffectMainCell = true;
		chain.MainCells.Add(Cell<BarrierCell>("Chain Main Barrier", new Vector2(1.5f, 10.5f), cells));
		Cell<DataCell>("Chain Neighbour", new Vector2(0, 9.3f), cells);
		Cell<BarrierCell>("Barrier", At(30, 8), cells);
		var control = Cell<LaserControlCell>("Laser Control Cell", At(50, 8), cells);
		Set(control, "_typeOnCapture", LaserType.DamageIncreased);
		Set(control, "_duration", 3);
		return cells;
	}

	private static ExplosiveCell Explosive(string name, Vector2 position, Transform parent)
	{
		var cell = Cell<ExplosiveCell>(name, position, parent);
		cell.Type = CellType.Explosive;
		Make<ParticleSystem>("Particles", cell.transform);
		return cell;
	}

	/// <summary>A cell moving between two waypoints and two turning about a centre.</summary>
	private static Transform MovingCells()
	{
		var cells = Make("Server 1 Cells").transform;
		Transform Point(string name, Vector2 position)
		{
			var point = Make(name, cells).transform;
			point.position = position;
			return point;
		}
		var waypoints = Group<MoveCellGroup>("Waypoint Group", cells, CellGroupType.AllCellsEqual);
		Cell<DataCell>("Moving Cell", new Vector2(-4, 8), waypoints.transform);
		Set(waypoints, "_waypoints", new List<Transform> { Point("Waypoint 1", new Vector2(-4, 8)), Point("Waypoint 2", new Vector2(4, 8)) });
		var rotation = Group<MoveCellGroup>("Rotation Group", cells, CellGroupType.AllCellsEqual);
		Cell<DataCell>("Turning Cell 1", new Vector2(-2, 5), rotation.transform);
		Cell<DataCell>("Turning Cell 2", new Vector2(2, 5), rotation.transform);
		Set(rotation, "_currentMoveType", MoveCellGroup.MoveType.Rotation);
		Set(rotation, "_centerOfRotation", Point("Centre Of Rotation", new Vector2(0, 5)));
		return cells;
	}

	/// <summary>Two main data cells whose capture group holds the second server.</summary>
	private static Transform CaptureGroup(out ServerCaptureGroup group)
	{
		var cells = Make("Server 2 Cells").transform;
		group = Group<ServerCaptureGroup>("Capture Group", cells, CellGroupType.PercentOfMainCells);
		Cell<DataCell>("Main Cell 1", new Vector2(-2, 22), group.transform);
		Cell<DataCell>("Main Cell 2", new Vector2(2, 22), group.transform);
		return cells;
	}

	public static T Cell<T>(string name, Vector2 position, Transform parent = null, float health = 5, string layer = "Cell") where T : BaseCell
	{
		var cell = Make<T>(name, parent, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(Animator));
		cell.gameObject.layer = Layer(layer);
		cell.transform.position = position;
		Set(cell, "_health", health);
		return cell;
	}

	public static Transform DataCells(string name, params Vector2[] positions)
	{
		var container = Make(name).transform;
		for (int i = 0; i < positions.Length; i++) Cell<DataCell>("Data Cell " + (i + 1), positions[i], container);
		return container;
	}

	public static ServerCell Server(string name, Vector2 position, Transform cells)
	{
		var server = Cell<ServerCell>(name, position, null, 1);
		server.Type = CellType.Server;
		server.IsImmuneToLaser = true;
		server.IsImmuneToExplosions = true;
		server.transform.localScale = new Vector3(2, 2, 1);
		Set(server, "_cellsContainer", cells);
		Set(server, "_shield", Inactive(Make("Shield", server.transform)));
		return server;
	}

	public static InitialCell Initial(Vector2 position, Transform aim)
	{
		var initial = Cell<InitialCell>("Initial Cell", position);
		Set(initial, "_objectToAim", aim);
		return initial;
	}

	public static GameObject Mirror(Vector2 position, float angle = 0)
	{
		var mirror = Make("Mirror", null, typeof(BoxCollider2D));
		mirror.layer = Layer("Mirror");
		mirror.transform.position = position;
		mirror.transform.rotation = Quaternion.Euler(0, 0, angle);
		mirror.GetComponent<BoxCollider2D>().size = new Vector2(0.3f, 4);
		return mirror;
	}
}
