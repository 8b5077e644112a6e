using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The start: runs the game from '_Main Menu' (or --scene NAME; --release for a release build;
/// --constant-laser and --tap-to-move for those LevelController settings) and
/// turns typed commands into the pointer, keys and UI clicks, printing what the screen shows.
/// </summary>
public static class Program
{
	private static readonly List<string> Log = new List<string>();
	private static readonly Dictionary<AudioSource, int> Heard = new Dictionary<AudioSource, int>();

	public static void Main(string[] args)
	{
		int sceneArg = Array.IndexOf(args, "--scene");
		Debug.Logged += (kind, message) => Log.Add(kind == "Log" ? message : kind + ": " + message);
		GameWorld.Start(sceneArg >= 0 ? args[sceneArg + 1] : "_Main Menu", args.Contains("--release"),
			constantLaser: args.Contains("--constant-laser"), tapToMove: args.Contains("--tap-to-move"));
		Host.Step();
		Print("start");
		string line;
		while (!Application.QuitRequested && (line = Console.ReadLine()) != null)
		{
			if (line.Trim().Length == 0) continue;
			try { Run(line.Trim().Split(' ', 2)); }
			catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException) { Log.Add("Unknown command: " + line); }
			Print(line.Trim());
		}
		if (Application.QuitRequested) Console.WriteLine("The game quit.");
	}

	private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

	private static void Pointer(string xy)
	{
		var p = xy.Split(' ');
		Host.SetPointer(Camera.main.WorldToScreenPoint(new Vector3(F(p[0]), F(p[1]))));
	}

	private static void Run(string[] command)
	{
		switch (command[0])
		{
			case "press": Pointer(command[1]); Host.SetButton(true); Host.Step(); break;
			case "move": Pointer(command[1]); Host.Step(); break;
			case "release": Host.SetButton(false); Host.Step(); break;
			case "tap": Pointer(command[1]); Host.SetButton(true); Host.Step(); Host.SetButton(false); Host.Step(); break;
			case "key": Host.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), command[1])); Host.Step(); break;
			case "click": if (!Click(command[1])) Log.Add("Nothing to click named " + command[1]); Host.Step(); break;
			case "wait": Host.Run(F(command[1])); break;
			default: throw new FormatException();
		}
	}

	/// <summary>Clicks the active, interactable button or toggle of that name, or of that label (the level buttons).</summary>
	public static bool Click(string name)
	{
		var selectable = UnityEngine.Object.FindObjectsOfType<Selectable>()
			.FirstOrDefault(s => (s.name == name || s.GetComponentInChildren<Text>()?.text == name) && s.interactable);
		if (selectable is Button button) button.onClick.Invoke();
		else if (selectable is Toggle toggle) toggle.isOn = !toggle.isOn;
		return selectable != null;
	}

	private static string P(Vector2 v) => $"({v.x:0.##}, {v.y:0.##})";

	private static void Print(string command)
	{
		Console.WriteLine($"> {command}");
		Console.WriteLine($"  scene: {SceneManager.GetActiveScene().name}, time {Time.time:0.##} s");
		var menu = UnityEngine.Object.FindObjectOfType<MainMenuView>();
		if (menu != null) PrintMenu();
		else PrintLevel();
		foreach (var label in GUI.Labels) Console.WriteLine($"  fps label: {label}");
		PrintSounds();
		foreach (var entry in Log) Console.WriteLine($"  log: {entry}");
		Log.Clear();
	}

	/// <summary>The sounds played since the last command; the AudioSource stand-in remembers them.</summary>
	private static void PrintSounds()
	{
		var sounds = new List<string>();
		foreach (var source in Container.Get<AudioController>().GetComponents<AudioSource>())
		{
			Heard.TryGetValue(source, out int heard);
			sounds.AddRange(source.Played.Skip(heard).Select(p => p.Clip.name + (source.loop ? " (loop)" : "")));
			Heard[source] = source.Played.Count;
		}
		if (sounds.Count > 0) Console.WriteLine("  sounds: " + string.Join(", ", sounds));
	}

	private static void PrintMenu()
	{
		var panel = new[] { "Main Panel", "Levels Panel", "Settings Panel" }.FirstOrDefault(n => UnityEngine.Object.FindObjectsOfType<Transform>().Any(t => t.name == n));
		Console.WriteLine($"  open panel: {panel}");
		var content = UnityEngine.Object.FindObjectOfType<ScrollRect>()?.content;
		if (content != null)
			Console.WriteLine("  level buttons: " + string.Join(" ", content.GetComponentsInChildren<Button>().Select(b =>
				$"[{b.GetComponentInChildren<Text>().text}{(b.GetComponent<Image>().sprite?.name == "Passed Level" ? " passed" : "")}{(b.interactable ? "" : " locked")}]")));
		foreach (var toggle in UnityEngine.Object.FindObjectsOfType<Toggle>())
			Console.WriteLine($"  toggle {toggle.name}: {(toggle.isOn ? "on" : "off")}");
	}

	private static void PrintLevel()
	{
		var virus = UnityEngine.Object.FindObjectOfType<Virus>();
		if (virus == null) return;
		var level = Container.Get<LevelController>();
		Console.WriteLine($"  virus: health {virus.CurrentHealth:0.#}/{virus.MaxHealth:0} at {P(virus.transform.position)}, level {(level.IsLevelActive ? "active" : "not active")}");
		var camera = Camera.main.transform;
		Console.WriteLine($"  camera: at {P(camera.position)} turned {Mathf.RoundToInt(camera.eulerAngles.z) % 360}°");
		var line = virus.GetComponentInChildren<LineRenderer>();
		if (line != null && line.enabled)
		{
			var points = new List<Vector2>();
			foreach (Vector2 point in line.Positions)
				if (points.Count == 0 || Vector2.Distance(points.Last(), point) > 0.01f) points.Add(point);
			Console.WriteLine("  laser: " + string.Join(" -> ", points.Select(P)));
		}
		foreach (var cell in UnityEngine.Object.FindObjectsOfType<BaseCell>().Where(c => !(c is InitialCell)))
			Console.WriteLine($"  {cell.GetType().Name} '{cell.name}' at {P(cell.transform.position)}: health {cell.Health:0.#}/{cell.MaxHealth:0.#}{(cell.IsCaptured ? ", captured" : "")}"
				+ (cell.GetComponent<Animator>()?.Triggers.Contains("Appear") == true ? ", glowing" : ""));
		foreach (var connection in UnityEngine.Object.FindObjectsOfType<CellConnectionBase>())
			Console.WriteLine($"  {connection.GetType().Name} links '{string.Join("' and '", connection.ConnectedCells.Select(c => c.name))}'");
		foreach (var server in UnityEngine.Object.FindObjectsOfType<ServerCell>().Where(s => s.HpText != null && s.HpText.enabled))
			Console.WriteLine($"  HP label of '{server.name}': \"{server.HpText.text}\" turned {Mathf.RoundToInt(server.HpText.transform.eulerAngles.z) % 360}°");
		var end = UnityEngine.Object.FindObjectsOfType<Text>().FirstOrDefault(t => t.name == "End Game Text");
		if (end != null)
		{
			var buttons = end.transform.parent.GetComponentsInChildren<Button>().Select(b => b.name);
			var timer = UnityEngine.Object.FindObjectsOfType<Image>().FirstOrDefault(i => i.name == "Revive Timer");
			Console.WriteLine($"  end panel: \"{end.text}\" [{string.Join("] [", buttons)}]" + (timer != null ? $" revive timer {timer.fillAmount:0.##}" : ""));
		}
		var tutorial = Container.Get<TutorialController>();
		if (tutorial.IsTutorialInProgress)
			foreach (var stage in tutorial.Stages.Where(s => s.StageObject.activeSelf))
				Console.WriteLine($"  tutorial: {string.Join(", ", stage.Steps.Where(s => s.activeSelf).Select(s => s.name))}");
	}
}
