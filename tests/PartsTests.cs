/*
 * Tests the tutorial, audio, camera, colour presets and smaller pieces, using the Play helpers and
 * the GameWorld helpers imported statically (Get, Set, Make, Inactive). Tutorial tests read the
 * active step's name from the tutorial controller and move on by tapping. Audio tests reach into
 * the audio controller's private sound list and inspect the plays recorded by its AudioSource
 * components. The rest build or find single objects and check positions, angles and components
 * frame by frame.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static GameWorld;
using Object = UnityEngine.Object;

public class TutorialTests
{
	/// <summary>
	/// Takes the first active step object across all stages, in order; it is null when no step is
	/// showing.
	/// </summary>
	private static string Step() => Container.Get<TutorialController>().Stages.SelectMany(s => s.Steps).FirstOrDefault(s => s.activeSelf)?.name;

	/// <summary>
	/// A tap is a press and a release, one frame each, at the origin.
	/// </summary>
	private static void Tap()
	{
		Play.Press(0, 0);
		Play.Release();
	}

	[Fact]
	public void TheLevelStageBlocksTheLaserTapsWalkItsStepsAndOnceEndedItIsNotShownAgain()
	{
		Play.Level("Level 1");
		Assert.Equal("Hold to laser a cell", Step());
		// The press is taken by the tutorial: the laser stays off and the step moves on.
		Play.Press(0, 8);
		Assert.False(Play.Laser.enabled);
		Assert.Equal("Captured cells fly to their server", Step());
		Play.Release();
		Tap();
		Tap();
		Assert.False(Container.Get<TutorialController>().IsTutorialInProgress);
		Assert.Null(Step());
		// The stage is stored as passed under its level number.
		Assert.Equal("{\"LevelNumbers\":[1]}", PlayerPrefs.GetString("Passed Stages List"));

		// Keeping the prefs means the stage does not start again.
		Play.Start("Level 1", keepPrefs: true);
		Assert.False(Container.Get<TutorialController>().IsTutorialInProgress);
		Play.Start("Level 1");
		// With fresh prefs the stage starts, and Escape ends it and still saves the level as
		// passed.
		Play.Key(KeyCode.Escape);
		Assert.False(Container.Get<TutorialController>().IsTutorialInProgress);
		Assert.Contains("1", PlayerPrefs.GetString("Passed Stages List"));
	}

	[Fact]
	public void TheThirdCapturedCellOfLevelOneTurnsTheLaserOffAndAsksForATap()
	{
		// The prefs already mark the level stage as passed, so only the later stage can appear.
		Play.Level("Level 1", prefs: "{\"Passed Stages List\":\"{\\\"LevelNumbers\\\":[1]}\"}");
		Play.Hold(-2, 8, 0.6f);
		Play.Hold(2, 8, 0.6f);
		Assert.False(Container.Get<TutorialController>().IsTutorialInProgress);
		Play.Press(0, 8);
		Play.Wait(0.6f);
		// The third captured cell shows this step and turns the laser off while it is held.
		Assert.Equal("Tap to turn the laser on again", Step());
		Assert.False(Play.Laser.enabled);
		Play.Release();
		Tap();
		Assert.False(Container.Get<TutorialController>().IsTutorialInProgress);
	}

	[Fact]
	public void VirusDamageShowsItsStageOnceEverWithTimeFrozen()
	{
		Play.Level("Level 3");
		// 19 damage does not show the stage, and one more does.
		Container.Get<Virus>().DecreaseHealth(19);
		Assert.False(Container.Get<TutorialController>().IsTutorialInProgress);
		Container.Get<Virus>().DecreaseHealth(1);
		Assert.Equal("Red cells hurt the virus", Step());
		// Time is frozen while the stage shows and resumes after its two steps.
		Assert.Equal(0, Time.timeScale);
		Tap();
		Tap();
		Assert.Equal(1, Time.timeScale);
		Container.Get<Virus>().DecreaseHealth(10);
		Assert.False(Container.Get<TutorialController>().IsTutorialInProgress);
		// Kept prefs remember the stage, so even 30 damage in a new run shows it no more.
		Play.Start("Level 3", keepPrefs: true);
		Play.Wait(3.5f);
		Container.Get<Virus>().DecreaseHealth(30);
		Assert.False(Container.Get<TutorialController>().IsTutorialInProgress);
	}
}

public class AudioTests
{
	private static AudioController Audio => Container.Get<AudioController>();

	[Fact]
	public void SoundsPlayAtTheirVolumeOnceIn50MsAndNotWhenOffOrUnknown()
	{
		Play.Start();
		// The private sound list is read by reflection and indexed by the SoundName value.
		var sounds = Get<IList>(Audio, "_sounds");
		Set(sounds[(int)SoundName.Victory], "Volume", 0.5f);
		Audio.PlaySound(SoundName.Victory);
		Audio.PlaySound(SoundName.Victory);
		// Two plays in the same frame record only one, at the volume set above.
		Assert.Equal(0.5f, Audio.GetComponent<AudioSource>().Played.Single(p => p.Clip.name == "Victory").Volume);
		// Three frames of about 16.7 ms each pass 50 ms, so the next play goes through.
		Play.Frames(3);
		Audio.PlaySound(SoundName.Victory);
		Assert.Equal(2, Play.Played("Victory").Count);
		Audio.IsSoundsOn = false;
		Play.Frames(3);
		Audio.PlaySound(SoundName.Victory);
		Assert.Equal(2, Play.Played("Victory").Count);
		// Removing the entry shifts later entries down, so no entry for Victory is left and the
		// play logs an error.
		sounds.RemoveAt((int)SoundName.Victory);
		Audio.PlaySound(SoundName.Victory);
		Assert.Contains("Error: Sound Victory was not added to Audio Controller.", Play.Log);
	}

	[Fact]
	public void LoopsKeepOneSourceASoundSpareTheMainThemeAndStopOnASceneLoad()
	{
		Play.Start();
		Audio.PlayLoopSound(SoundName.LaserMoving);
		Audio.PlayLoopSound(SoundName.LaserMoving);
		// A second call for the same loop adds no source; the test expects three in all.
		Assert.Equal(3, Audio.GetComponents<AudioSource>().Length);
		Audio.StopAllLoopSounds();
		Assert.True(Play.Looping(SoundName.MainTheme));
		Assert.False(Play.Looping(SoundName.LaserMoving));
		// Without the flag the main theme is spared; with true it stops too.
		Audio.StopAllLoopSounds(true);
		Assert.False(Play.Looping(SoundName.MainTheme));
		Audio.IsSoundsOn = false;
		Audio.PlayLoopSound(SoundName.LaserMoving);
		Audio.PlayLoopSound(SoundName.MainTheme);
		// With sounds off the main theme still starts, but other loops do not.
		Assert.True(Play.Looping(SoundName.MainTheme));
		Assert.False(Play.Looping(SoundName.LaserMoving));
		Audio.IsSoundsOn = true;
		Audio.PlayLoopSound(SoundName.FirewallDamage);
		// Loading a scene stops the other loops and keeps the main theme playing.
		SceneLoader.LoadScene("Level 3");
		Assert.False(Play.Looping(SoundName.FirewallDamage));
		Assert.True(Play.Looping(SoundName.MainTheme));
	}
}

public class CameraTests
{
	[Fact]
	public void TheSmoothTransferCallsBackOnArrivalTurnedTowardTheAimAndKeepsItsTurnWithoutOne()
	{
		Play.Level("Level 3");
		var camera = Container.Get<CameraController>();
		var virus = Container.Get<Virus>().transform;
		var aim = Make("Aim").transform;
		virus.position = new Vector3(10, 0);
		aim.position = new Vector3(20, 0);
		bool arrived = false;
		// Moves the camera toward the aim with a callback on arrival; the booleans are passed as
		// they stand.
		camera.OnVirusTransfer(aim, () => arrived = true, true, false);
		Play.Frames();
		// The transfer is smooth, so one frame is not enough; within 1.1 seconds it arrives.
		Assert.False(arrived);
		Play.Wait(1.1f);
		Assert.True(arrived);
		// The camera sits 6.35 units from the virus at (10, 0) toward the aim, (1, 0), giving
		// (16.35, 0).
		Play.Near(new Vector2(16.35f, 0), Camera.main.transform.position);
		Play.Facing(new Vector2(1, 0), Camera.main.transform.eulerAngles.z);
		virus.position = new Vector3(10, -5);
		// With no aim the camera keeps its turn and is placed at once, with the same offset from
		// the moved virus.
		camera.OnVirusTransfer(null, null, false, true);
		Play.Near(new Vector2(16.35f, -5), Camera.main.transform.position);
		Play.Pointer(3, 4);
		Play.Frames();
		// WorldMousePos maps the screen pointer back to world coordinates.
		Play.Near(new Vector2(3, 4), camera.WorldMousePos);
	}
}

public class ColourPresetTests
{
	/// <summary>
	/// Reads one entry of the controller's private preset list by reflection.
	/// </summary>
	private static NewColorSettings.ColorSettings Preset(int index) =>
		Get<System.Collections.Generic.List<NewColorSettings.ColorSettings>>(Container.Get<LevelController>(), "_colorPresets")[index];

	[Fact]
	public void TheFlaggedPresetIsTakenOverARandomOneAndSetsCameraParticlesAndLaser()
	{
		Play.Start();
		Preset(0).UseThisSetting = false;
		Preset(1).UseThisSetting = true;
		// With preset 1 flagged and preset 0 unflagged, loading a level must apply preset 1.
		Host.LoadScene("Level 5");
		var preset = Preset(1);
		var camera = Camera.main;
		Assert.Equal("Red Background", camera.GetComponentInChildren<SpriteRenderer>().sprite.name);
		Assert.Same(preset.PostEffectSettings, camera.GetComponent<SleekRender.SleekRenderPostProcess>().settings);
		Assert.Equal(Color.white, camera.backgroundColor);
		// The particles of every explosive cell take the preset's colour.
		Assert.All(Object.FindObjectsOfType<ExplosiveCell>(), c => Assert.Equal(preset.ExplosiveCellColor, c.GetComponentInChildren<ParticleSystem>().startColor));
		Assert.Same(preset.VirusColor, Play.Laser.colorGradient);

		Preset(1).UseThisSetting = false;
		var seen = new System.Collections.Generic.HashSet<string>();
		// With no preset flagged, eight loads pick presets at random, and the test expects both
		// background sprites to appear.
		for (int i = 0; i < 8; i++)
		{
			Host.LoadScene("Level 3");
			seen.Add(camera.GetComponentInChildren<SpriteRenderer>().sprite.name);
		}
		Assert.Equal(2, seen.Count);
	}
}

public class SmallPartsTests
{
	[Fact]
	public void FpsLabelShowsInATestingBuildAndARotatorSpins()
	{
		Play.Start("Level 1");
		Play.Wait(1.5f);
		// At 60 fps a frame takes 1000 / 60, about 16.7 ms.
		Assert.Equal("16.7 ms (60 fps)", GUI.Labels.Single());
		var ring = Play.Find("Server Ring").transform;
		float before = ring.eulerAngles.z;
		Play.Wait(0.25f);
		// The ring turns 45 degrees in a quarter second, 180 degrees a second.
		Assert.Equal(45, Mathf.DeltaAngle(before, ring.eulerAngles.z), 0);
		// A release build shows no label.
		Play.Start("Level 1", release: true);
		Play.Wait(0.5f);
		Assert.Empty(GUI.Labels);
	}

	[Fact]
	public void DevSceneRingLeavesTheWedgeTowardServerOneEmptyAndSpaceCopiesItsObject()
	{
		Play.Start("_Dev Scene");
		// The dev scene has no level number of its own and logs no level events.
		Assert.Equal(-1, Container.Get<LevelController>().CurrentLevelData.LevelNumber);
		Assert.DoesNotContain(Play.Log, l => l.StartsWith("FB event: Level"));
		var markers = Object.FindObjectsOfType<Transform>().Where(t => t.name == "Marker(Clone)").ToList();
		Assert.Equal(1000, markers.Count);
		Vector2 server2 = new Vector2(0, 24);
		Assert.All(markers, m => Assert.Equal(10, Vector2.Distance(server2, m.position), 3));
		// All markers lie on a circle of radius 10 around (0, 24) and stay at least 44.9 degrees
		// from straight down.
		Assert.All(markers, m => Assert.True(System.Math.Abs(Mathf.DeltaAngle(-90, Mathf.Atan2(m.position.y - 24, m.position.x) * Mathf.Rad2Deg)) >= 44.9f));
		// Space copies the dev object.
		Play.Key(KeyCode.Space);
		Assert.NotNull(Play.Find("Dev Object(Clone)"));
		Play.Key(KeyCode.Escape);
		Assert.DoesNotContain(Play.Log, l => l.StartsWith("FB event: Level"));
	}

	[Fact]
	public void GlowFollowsItsCellUntilHiddenOrTheCellIsDestroyed()
	{
		Play.Level("Level 3");
		// Host.Prefab builds the glow controller with its private particle child set by
		// reflection.
		var glow = Host.Prefab(() =>
		{
			var controller = Make<GlowController>("Glow Controller");
			Set(controller, "_glow", Make<ParticleSystem>("Glow", controller.transform).transform);
			return controller;
		});
		var copy = Object.Instantiate(glow);
		// Instantiating the prefab makes the copy the static instance.
		Assert.Same(copy, GlowController.Instance);
		var cell = Play.Cell<DataCell>("Data Cell 1");
		copy.ShowGlow(cell.transform);
		var particles = copy.GetComponentInChildren<ParticleSystem>();
		Assert.True(particles.isPlaying);
		cell.transform.position = new Vector3(-6, 6);
		Play.Frames();
		Play.Near(new Vector2(-6, 6), particles.transform.position);
		copy.HideGlow();
		// Hiding the glow stops the particles, and they no longer follow the cell.
		Assert.False(particles.isPlaying);
		cell.transform.position = new Vector3(-7, 6);
		Play.Frames();
		Play.Near(new Vector2(-6, 6), particles.transform.position);
		copy.ShowGlow(cell.transform);
		Object.Destroy(cell.gameObject);
		Play.Frames(2);
		// After the followed cell is destroyed, the glow stays where the cell last was.
		Play.Near(new Vector2(-7, 6), particles.transform.position);
	}

	[Fact]
	public void ServerDamageEffectPopsFliesToItsTargetAndGoesBackToItsPool()
	{
		Play.Level("Level 3");
		// An inactive object with a sprite renderer to host the effect.
		var effect = Inactive(Make("Effect", null, typeof(SpriteRenderer))).AddComponent<ServerDamageEffect>();
		effect.ShowEffect(new Sprite { name = "Hit" }, new Vector2(0, 0), new Vector2(6, 0), new Vector2(1, 1));
		Assert.True(effect.IsActive);
		Play.Wait(0.2f);
		// At 0.2 seconds the effect is popped up to 1.3 to 1.5 times its size.
		Assert.InRange(effect.transform.localScale.x, 1.3f, 1.5f);
		Play.Wait(0.5f);
		// By 0.7 seconds it is about 70 percent of the way, 4.2 of the 6 units.
		Play.Near(new Vector2(4.2f, 0), effect.transform.position, 0.2f);
		Play.Wait(0.4f);
		Assert.False(effect.IsActive);
		Assert.False(effect.gameObject.activeSelf);
		// At 1.1 seconds it has reached its target and gone back inactive to its pool.
		Play.Near(new Vector2(6, 0), effect.transform.position);
	}

	[Fact]
	public void SceneLoaderLoadsByBuildIndexThroughTheFade()
	{
		Play.Start();
		// Build index 3 loads Level 3 and index 0 the main menu, both through the fade.
		SceneLoader.LoadScene(3);
		Play.Wait(1.1f);
		Assert.Equal("Level 3", SceneManager.GetActiveScene().name);
		SceneLoader.LoadSceneAsync(0);
		Play.Wait(1.1f);
		Assert.Equal("_Main Menu", SceneManager.GetActiveScene().name);
		SceneLoader.LoadSceneAsync("Level 2");
		Play.Wait(1.1f);
		Assert.Equal("Level 2", SceneManager.GetActiveScene().name);
	}
}
