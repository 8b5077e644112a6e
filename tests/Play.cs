/*
 * Drives the game the way a player would, as the only way the tests touch it. A static log gathers
 * every message the game writes, and a prefs file per process holds the saved PlayerPrefs. Start
 * resets both and begins a scene; each input helper sets its input through Host and then steps one
 * frame, so every input is handled before the next assertion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game through the example's prefabs and scenes, as a new player would.</summary>
public static class Play
{
	/// <summary>
	/// Plain messages are kept as they are; other kinds get their kind as a prefix, so a warning
	/// reads "Warning: ...", as the tests match.
	/// </summary>
	public static readonly List<string> Log = new List<string>();
	/// <summary>
	/// Named after the process id, so test runs in separate processes do not share saved prefs.
	/// </summary>
	private static readonly string PrefsFile = Path.Combine(Path.GetTempPath(), $"virus-prefs-{Environment.ProcessId}.json");

	static Play()
	{
		// Set in the static constructor, so it is in place before any game start reads the prefs.
		Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", PrefsFile);
		Debug.Logged += (kind, message) => Log.Add(kind == "Log" ? message : kind + ": " + message);
	}

	/// <summary>A new player; prefs is the saved PlayerPrefs file, none when null.</summary>
	public static void Start(string scene = "_Main Menu", bool release = false, string prefs = null, bool keepPrefs = false)
	{
		// Null prefs delete the file and start with nothing saved; keepPrefs leaves the last run's
		// prefs in place.
		if (!keepPrefs)
		{
			if (prefs == null) File.Delete(PrefsFile);
			else File.WriteAllText(PrefsFile, prefs);
		}
		// The log is cleared on every start, so counts in a test cover only the current run.
		Log.Clear();
		GameWorld.Start(scene, release);
		// One step runs the first frame before the test goes on.
		Host.Step();
	}

	public static void Frames(int count = 1)
	{
		for (int i = 0; i < count; i++) Host.Step();
	}

	public static void Wait(float seconds) => Host.Run(seconds);

	/// <summary>Starts the level and waits until it is active and its first section is in place.</summary>
	public static void Level(string name, bool release = false, string prefs = null)
	{
		Start(name, release, prefs);
		Wait(3.5f);
	}

	/// <summary>
	/// Converts through the main camera, so the same world point lands differently after the camera
	/// moves or turns.
	/// </summary>
	public static void Pointer(float x, float y) => Host.SetPointer(Camera.main.WorldToScreenPoint(new Vector3(x, y)));

	public static void Press(float x, float y)
	{
		Pointer(x, y);
		Host.SetButton(true);
		Host.Step();
	}

	public static void Release()
	{
		Host.SetButton(false);
		Host.Step();
	}

	public static void Hold(float x, float y, float seconds)
	{
		Press(x, y);
		Wait(seconds);
		Release();
	}

	public static void Key(KeyCode key)
	{
		Host.PressKey(key);
		Host.Step();
	}

	/// <summary>
	/// The first cell of that type and name, or null when there is none.
	/// </summary>
	public static T Cell<T>(string name) where T : BaseCell => UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.name == name);

	public static LineRenderer Laser => Container.Get<Virus>().GetComponentInChildren<LineRenderer>();

	/// <summary>The object of that name under an active root, itself active or not.</summary>
	public static GameObject Find(string name) => UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)
		.SelectMany(t => t.GetComponentsInChildren<Transform>(true)).FirstOrDefault(t => t.name == name)?.gameObject;

	public static T Find<T>(string name) where T : Component => Find(name)?.GetComponent<T>();

	public static bool Click(string name)
	{
		// Steps a frame even when nothing was clicked, and returns whether the click was made.
		bool clicked = Program.Click(name);
		Host.Step();
		return clicked;
	}

	/// <summary>
	/// Lists every recorded play of the sound across all sources, so Count gives how often it
	/// played.
	/// </summary>
	public static List<string> Played(string sound) => Container.Get<AudioController>().GetComponents<AudioSource>()
		.SelectMany(s => s.Played).Select(p => p.Clip.name).Where(n => n == sound).ToList();

	/// <summary>
	/// Only a source that loops, is playing and holds that clip counts.
	/// </summary>
	public static bool Looping(SoundName sound) => Container.Get<AudioController>().GetComponents<AudioSource>()
		.Any(s => s.loop && s.isPlaying && s.clip.name == sound.ToString());

	/// <summary>
	/// Compares only x and y, so z never fails a check.
	/// </summary>
	public static void Near(Vector2 expected, Vector3 actual, float tolerance = 0.01f) =>
		Assert.True(Vector2.Distance(expected, actual) < tolerance, $"Expected {expected}, got {actual}");

	/// <summary>The z angle turns an object's up toward the direction.</summary>
	public static void Facing(Vector2 direction, float z) =>
		Assert.Equal(0, Mathf.DeltaAngle(Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90, z), 2);

	/// <summary>
	/// Matches the prefixes the Log gives to errors and exceptions.
	/// </summary>
	public static void NoErrors() => Assert.DoesNotContain(Log, l => l.StartsWith("Error") || l.StartsWith("Exception"));
}
