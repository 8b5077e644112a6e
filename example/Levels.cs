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
				break;
			case "Level 2":
				var first = Server("Server 1", new Vector2(0, 12), DataCells("Server 1 Cells", new Vector2(-2, 8), new Vector2(0, 8), new Vector2(2, 8)));
				var second = Server("Server 2", new Vector2(0, 24), DataCells("Server 2 Cells", new Vector2(-2, 20), new Vector2(0, 20), new Vector2(2, 20)));
				Set(first, "_objectToAim", second.transform);
				Initial(new Vector2(0, 0), first.transform);
				break;
			case "Level 3":
				var third = Server("Server 1", new Vector2(6, 11), DataCells("Server 1 Cells", new Vector2(3, 7), new Vector2(5, 8.5f)));
				Initial(new Vector2(0, 0), third.transform);
				Mirror(new Vector2(4.5f, 4));
				break;
		}
	}

	public static T Cell<T>(string name, Vector2 position, Transform parent = null, float health = 5) where T : BaseCell
	{
		var cell = Make<T>(name, parent, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D));
		cell.gameObject.layer = Layer("Cell");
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
