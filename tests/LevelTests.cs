/*
 * Plays whole levels through the Play helpers and checks what a player would see: the start
 * sequence from the menu, laser damage and capture, servers giving up their sections, and the win,
 * lose and revive endings. Each test begins with Play.Start or Play.Level, which reset the saved
 * prefs and the captured log. It then drives time with Wait and Frames, and input with Press,
 * Hold, Click and Key. It reads state through Container.Get, scene queries, reflection and the
 * log. The tests share one static game world, log and prefs file, so they run one at a time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LevelStartTests
{
	[Fact]
	public void LevelFromTheMenuPutsTheVirusOnTheInitialCellAndFramesTheFirstServer()
	{
		// Starts at the main menu so that the level is reached by two clicks, going through the
		// menu's own fade and start event.
		Play.Start();
		Play.Click("Play");
		Play.Click("3");
		// Across these tests, 1.1 seconds after a scene change is enough for the new scene to be
		// active.
		Play.Wait(1.1f);
		Assert.Equal("Level 3", SceneManager.GetActiveScene().name);
		Assert.Contains("FB event: Level Started {Level: 3}", Play.Log);
		Assert.Equal(1, Time.timeScale);
		var initial = Object.FindObjectOfType<InitialCell>();
		// Near takes a Vector2, so only the x and y of the virus are compared.
		Play.Near((Vector2)initial.transform.position, Container.Get<Virus>().transform.position);
		Assert.False(initial.GetComponent<SpriteRenderer>().enabled);
		Assert.Equal(LayerMask.NameToLayer("Virus Location"), initial.gameObject.layer);
		var cell = Play.Cell<DataCell>("Data Cell 1");
		// While the section is still initializing, the data cell is away from its resting point
		// (3, 7); the second half of the test checks it arrives there.
		Assert.NotEqual(new Vector2(3, 7), (Vector2)cell.transform.position);
		Assert.True(Container.Get<SectionInitializeController>().IsSectionInitializeInProgress);
		var server = Object.FindObjectOfType<ServerCell>();
		Vector2 toServer = server.transform.position;
		// The camera sits 6.35 units from the origin toward the server; for example, a server at
		// (6, 8) gives the direction (0.6, 0.8) and a camera at (3.81, 5.08).
		Play.Near(toServer.normalized * 6.35f, Camera.main.transform.position);
		Play.Facing(toServer, Camera.main.transform.eulerAngles.z);
		Assert.Equal("2", server.HpText.text);
		Play.Facing(toServer, server.HpText.rectTransform.eulerAngles.z);
		Assert.Equal(Color.white, Camera.main.backgroundColor);
		// Reads the private _colorPresets list by reflection; Assert.Same needs the laser to hold
		// the very gradient object of the first preset, not an equal copy.
		Assert.Same(Get<List<NewColorSettings.ColorSettings>>(Container.Get<LevelController>(), "_colorPresets")[0].VirusColor, Play.Laser.colorGradient);
		Assert.False(Container.Get<LevelController>().IsLevelActive);

		// Three more seconds, 4.1 after the click, end the intro, so the level becomes active and
		// the section is in place.
		Play.Wait(3);
		Assert.True(Container.Get<LevelController>().IsLevelActive);
		Assert.False(Container.Get<SectionInitializeController>().IsSectionInitializeInProgress);
		Play.Near(new Vector2(3, 7), cell.transform.position);
		Assert.Equal(0, Play.Find<Image>("Fade Image").color.a);
		Play.NoErrors();
	}

	/// <summary>
	/// Forwards to GameWorld.Get, which reads a non-public field by its name.
	/// </summary>
	private static T Get<T>(object target, string field) => GameWorld.Get<T>(target, field);

	[Fact]
	public void EveryServerOfALevelStartedByNameShowsItsLabelAndAnUnknownLevelWarns()
	{
		Play.Level("Level 2");
		// Both servers of Level 2 show the same starting label, and exactly one label clone exists
		// per server.
		Assert.Equal(new[] { "3", "3" }, Object.FindObjectsOfType<ServerCell>().Select(s => s.HpText.text));
		Assert.Equal(2, Object.FindObjectsOfType<Text>().Count(t => t.name == "Server HP(Clone)"));
		Assert.True(Container.Get<LevelController>().IsLevelActive);
		Play.NoErrors();

		// The scene is built from Level 3's layout under a name the levels data has no entry for.
		Host.RegisterScene("Bonus Level", () => Levels.Build("Level 3"));
		Host.LoadScene("Bonus Level");
		// A missing entry only warns; the level still loads and the virus is placed on the initial
		// cell.
		Assert.Contains("Warning: Level Bonus Level doesn't exist in Levels Data file. Check Assets/Resources/Levels Data.", Play.Log);
		Assert.Same(Object.FindObjectOfType<InitialCell>(), Container.Get<Virus>().CurrentLocatedCell);
		Play.NoErrors();
	}
}

public class LaserTests
{
	[Fact]
	public void PressingCastsTheLaserOntoACellWhichLosesHealthUntilCapturedAndReleaseTurnsItOff()
	{
		Play.Start("Level 3");
		// A press during the intro does not turn the laser on.
		Play.Press(3, 7);
		Assert.False(Play.Laser.enabled);
		Play.Release();
		// 3.5 seconds, as in Play.Level, lets the level become active before the real press.
		Play.Wait(3.5f);

		var cell = Play.Cell<DataCell>("Data Cell 1");
		Play.Press(3, 7);
		Assert.True(Play.Laser.enabled);
		// The laser ends half a unit short of the pressed point, checked to two decimals.
		Assert.Equal(0.5f, Vector2.Distance(Play.Laser.Positions.Last(), new Vector2(3, 7)), 2);
		Play.Facing(new Vector2(3, 7), Container.Get<Virus>().transform.eulerAngles.z);
		Assert.True(Vector2.Distance(Container.Get<Virus>().LaserDamageZonePosition, new Vector2(3, 7)) < 0.5f);
		Assert.Single(Play.Played("LaserStart"));
		Assert.True(Play.Looping(SoundName.LaserMoving));
		Play.Wait(0.25f);
		// From the 5 health the immune cell keeps in the next test, a quarter second of damage
		// leaves 1.5 to 3.5, and another half second brings it to zero.
		Assert.InRange(cell.Health, 1.5f, 3.5f);
		Assert.True(Play.Looping(SoundName.LaserDealDamage));
		// The damaged cell is tinted, with its red channel pulled into the middle of its range.
		Assert.InRange(cell._spriteRenderer.color.r, 0.3f, 0.7f);
		Play.Wait(0.5f);
		Assert.Equal(0, cell.Health);
		// Counted first because LaserEnd may already have played earlier in the test; the release
		// must add exactly one more.
		int ends = Play.Played("LaserEnd").Count;
		Play.Release();
		Assert.False(Play.Laser.enabled);
		Assert.False(Play.Looping(SoundName.LaserMoving));
		Assert.Equal(ends + 1, Play.Played("LaserEnd").Count);
	}

	[Fact]
	public void AShieldedServerTakesNoLaserDamageAndAMirrorBouncesTheLaser()
	{
		Play.Level("Level 3");
		var cell = Play.Cell<DataCell>("Data Cell 1");
		// Makes the cell immune, so holding the laser on it for 0.3 seconds leaves its health at
		// 5.
		cell.OnBecameImmuneToLaser();
		Play.Hold(3, 7, 0.3f);
		Assert.Equal(5, cell.Health);
		var server = Object.FindObjectOfType<ServerCell>();
		Play.Hold(5, 8.5f, 0.8f);
		Play.Wait(1);
		Assert.Equal(1, server.Health);
		// Lasering the server itself while its shield is up leaves its health at 1.
		Play.Hold(6, 11, 1);
		Assert.Equal(1, server.Health);
		Assert.True(Play.Find("Shield").activeSelf);

		Play.Press(4.35f, 3);
		// Duplicate points are dropped, so the bounce shows up as distinct corners of the line.
		var points = Play.Laser.Positions.Select(p => (Vector2)p).Distinct().ToList();
		Play.Near(new Vector2(4.35f, 3), points.First(p => p.x > 4));
		// Past the mirror at (4.35, 3) the laser turns left and up, so its last point has a
		// smaller x and a larger y.
		Assert.True(points.Last().x < 4.35f && points.Last().y > 3);
		// One width key is 0.3 squared, 0.09, compared with a tolerance for float rounding.
		Assert.Contains(Play.Laser.widthCurve.keys, k => System.Math.Abs(k.value - 0.3f * 0.3f) < 1e-4f);
	}

	[Fact]
	public void ConstantLaserStaysOnAfterTheFirstTapAndFollowsTheLastHeldPoint()
	{
		Play.Start("Level 3");
		// The flag is set on the live controller and the scene is reloaded, so the level starts
		// with a constant laser.
		Container.Get<LevelController>().IsLaserConstant = true;
		Host.LoadScene("Level 3");
		Play.Wait(3.5f);
		Assert.False(Play.Laser.enabled);
		Play.Press(3, 7);
		Play.Release();
		Play.Frames(2);
		Assert.True(Play.Laser.enabled);
		// Once the constant laser is on, the virus no longer reports that the laser can be
		// enabled.
		Assert.False(Container.Get<Virus>().LaserCanBeEnabled);
		Play.Press(5, 8.5f);
		Play.Release();
		// Moving the pointer without a press does not move the laser; it stays on the last held
		// point.
		Play.Pointer(0, 0);
		Play.Frames(2);
		Assert.Equal(0.5f, Vector2.Distance(Play.Laser.Positions.Last(), new Vector2(5, 8.5f)), 2);
	}
}

public class ServerCaptureTests
{
	[Fact]
	public void EachDataCellCostsItsServerOneAndTheCapturedServerTakesTheVirusToTheNextSection()
	{
		Play.Level("Level 2");
		var first = Play.Cell<ServerCell>("Server 1");
		var hits = new List<float>();
		// Records the health after each change, so the order of the hits can be checked.
		first.OnHealthChanged += health => hits.Add(health);
		Play.Hold(0, 8, 0.8f);
		Play.Hold(-2, 8, 0.8f);
		var rocket = Container.Get<PoolController>().GetPoolObject<RocketCell>();
		// A pooled rocket launched before the capture is expected to be inactive once the server
		// falls.
		rocket.Launch(new Vector2(10, 30));
		Play.Hold(2, 8, 0.8f);
		Play.Wait(1);
		// Three data cells each take one from the server: 3 to 2 to 1 to 0.
		Assert.Equal(new float[] { 2, 1, 0 }, hits);
		Assert.True(first.IsCaptured);
		Assert.False(first.HpText.enabled);
		Assert.False(rocket.IsActive);
		Play.Near(new Vector2(0, 12), Container.Get<Virus>().transform.position);
		Assert.Single(Play.Played("VirusMove"));
		Assert.NotEqual(new Vector2(0, 20), (Vector2)Play.Cell<DataCell>("Data Cell 2").transform.position);
		Play.Wait(3);
		Play.Near(new Vector2(0, 20), Play.Cell<DataCell>("Data Cell 2").transform.position);
		// The camera sits 6.35 units from the virus toward (6, 12); normalized that is about
		// (0.447, 0.894), so the camera is near (2.84, 17.68).
		Play.Near(new Vector2(0, 12) + new Vector2(6, 12).normalized * 6.35f, Camera.main.transform.position);
		Play.Facing(new Vector2(6, 12), Camera.main.transform.eulerAngles.z);
		// _isLaserEnabled is private and read by reflection.
		Assert.True(GameWorld.Get<bool>(Container.Get<Virus>(), "_isLaserEnabled"));
		Assert.Equal("3", Play.Cell<ServerCell>("Server 2").HpText.text);
	}

	[Fact]
	public void WithoutMoveOnCaptureATapOnTheCapturedServerMovesTheVirusAndTheCellsLeftAreCaptured()
	{
		Play.Start();
		// Turned off before the scene loads, so the level is built with the virus staying put on
		// capture.
		Container.Get<LevelController>().MoveToServerOnCapture = false;
		Host.LoadScene("Level 2");
		Play.Wait(3.5f);
		var first = Play.Cell<ServerCell>("Server 1");
		first.OnCapture();
		Play.Frames();
		Play.Near(Vector2.zero, Container.Get<Virus>().transform.position);
		// The remaining cells are captured over frames: two have their colliders off after one
		// frame and three after the next.
		Assert.Equal(2, Object.FindObjectsOfType<DataCell>().Count(c => !c.GetComponent<CircleCollider2D>().enabled));
		Play.Frames();
		Assert.Equal(3, Object.FindObjectsOfType<DataCell>().Count(c => !c.GetComponent<CircleCollider2D>().enabled));
		// With move on capture off, pressing on the captured server's position is what moves the
		// virus there.
		Play.Press(0, 12);
		Play.Near(new Vector2(0, 12), Container.Get<Virus>().transform.position);
		Play.Release();
		Assert.True(GameWorld.Get<bool>(Container.Get<Virus>(), "_isLaserEnabled"));
		Play.Wait(2);
		// After two seconds three data cells are left, and the barrier is gone.
		Assert.Equal(3, Object.FindObjectsOfType<DataCell>().Length);
		Assert.Null(Play.Cell<BarrierCell>("Barrier"));
	}

	[Fact]
	public void ADataCellWithNoServerIsJustRemoved()
	{
		Play.Level("Level 3");
		// A cell made at run time, belonging to no server.
		var cell = Levels.Cell<DataCell>("Loose Cell", new Vector2(-5, 5));
		Play.Frames();
		cell.OnCapture();
		Play.Frames();
		// Uses == rather than Assert.Null, because Unity's overloaded equality reports a destroyed
		// object as null while the C# reference stays set.
		Assert.True(cell == null);
	}
}

public class LevelEndTests
{
	/// <summary>
	/// 100 damage, the full health a revive restores, ends the level; one frame lets the end game
	/// screen appear.
	/// </summary>
	private static void Lose()
	{
		Container.Get<Virus>().DecreaseHealth(100);
		Play.Frames();
	}

	/// <summary>
	/// Every start or restart of Level 3 logs one more start event, so restarts are counted from
	/// the log.
	/// </summary>
	private static int Starts() => Play.Log.Count(l => l == "FB event: Level Started {Level: 3}");

	[Fact]
	public void CapturingTheServersToWinSavesTheLevelAndNextLoadsTheNextOne()
	{
		Play.Level("Level 3");
		Play.Hold(3, 7, 0.8f);
		Play.Hold(5, 8.5f, 0.8f);
		Play.Wait(1.5f);
		Assert.Equal("You won!", Play.Find<Text>("End Game Text").text);
		Assert.True(Play.Find("Next").activeSelf);
		Assert.False(Play.Find("Replay").activeSelf);
		Assert.Equal(0, Time.timeScale);
		Assert.Single(Play.Played("Victory"));
		// The completed levels are saved to PlayerPrefs as JSON.
		Assert.Equal("{\"CompletedLevels\":[3]}", PlayerPrefs.GetString("Completed Levels"));
		Container.Get<LevelController>().AddCompletedLevelNumber(3);
		// Adding a level that is already saved does not add it twice.
		Assert.Equal("{\"CompletedLevels\":[3]}", PlayerPrefs.GetString("Completed Levels"));
		Play.Click("Next");
		// The finish event is logged at the click, before the fade to the next level.
		Assert.Contains("FB event: Level Finished {Level: 3, Attempts: 1, Success: True}", Play.Log);
		Play.Wait(1.1f);
		Assert.Equal("Level 4", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void LosingStartsTheReviveCountdownWhichRestartsTheLevelAtZero()
	{
		Play.Level("Level 3");
		Lose();
		Assert.Single(Play.Played("VirusDead"));
		Assert.Equal("You lose!", Play.Find<Text>("End Game Text").text);
		Assert.True(Play.Find("Replay").activeSelf);
		Assert.False(Play.Find("Next").activeSelf);
		Assert.True(Play.Looping(SoundName.ReviveTimer));
		Play.Wait(3);
		var timer = Play.Find<Image>("Revive Timer");
		// Three seconds into the countdown the timer is 0.3 to 0.5 full and tinted red.
		Assert.InRange(timer.fillAmount, 0.3f, 0.5f);
		Assert.Equal(new Color(0.8f, 0.09f, 0), timer.color);
		// At 5.1 seconds the countdown has ended, game over has played, and the timer loop has
		// stopped; the level restarts 1.1 seconds later.
		Play.Wait(2.1f);
		Assert.Single(Play.Played("GameOver"));
		Assert.False(Play.Looping(SoundName.ReviveTimer));
		Play.Wait(1.1f);
		Assert.Equal(2, Starts());

		Lose();
		// Replay restarts the level just as the countdown does.
		Play.Click("Replay");
		Play.Wait(1.1f);
		Assert.Equal(3, Starts());
	}

	[Fact]
	public void ReviveInATestingBuildRevivesAtOnce()
	{
		Play.Level("Level 3");
		Lose();
		Play.Click("Revive");
		var level = Container.Get<LevelController>();
		// A revive counts as a second attempt.
		Assert.Equal(2, level.AttemptCount);
		Assert.Equal(100, Container.Get<Virus>().CurrentHealth);
		Assert.True(level.IsLevelActive);
		Assert.Equal(1, Time.timeScale);
		Assert.False(Play.Find("End Game Panel").activeSelf);
	}

	[Fact]
	public void ReviveInAReleaseBuildFollowsTheRewardedVideo()
	{
		Play.Level("Level 3", release: true);
		Lose();
		Play.Click("Revive");
		Assert.Contains("FB event: Ad Watched", Play.Log);
		Assert.Equal(100, Container.Get<Virus>().CurrentHealth);
		Assert.Equal(1, Time.timeScale);

		Lose();
		// A skipped ad leaves the end panel up and time frozen.
		Host.AdResult = UnityEngine.Advertisements.ShowResult.Skipped;
		Play.Click("Revive");
		Assert.True(Play.Find("End Game Panel").activeSelf);
		Assert.Equal(0, Time.timeScale);
		// A failed ad restarts the level instead.
		Host.AdResult = UnityEngine.Advertisements.ShowResult.Failed;
		Play.Click("Revive");
		Play.Wait(1.1f);
		Assert.Equal(2, Starts());
	}

	[Fact]
	public void MenuAfterAWinShowsTheCompletedLevelAndRunsAtNormalSpeed()
	{
		Play.Level("Level 3");
		// Capturing the server directly is enough for a win.
		Object.FindObjectOfType<ServerCell>().OnCapture();
		Play.Click("Menu");
		Assert.Contains("FB event: Level Finished {Level: 3, Attempts: 1, Success: True}", Play.Log);
		Play.Wait(1.1f);
		Assert.Equal("_Main Menu", SceneManager.GetActiveScene().name);
		Assert.False(Container.Get<Virus>().gameObject.activeSelf);
		// The test expects the third image in the menu's scroll content to show the passed sprite.
		Assert.Equal("Passed Level", Object.FindObjectOfType<ScrollRect>().content.GetComponentsInChildren<Image>()[2].sprite.name);
		Play.Wait(1.1f);
		Assert.Equal(0, Play.Find<Image>("Fade Image").color.a);
		Assert.Equal(1, Time.timeScale);
		Play.Click("Play");
		Play.Click("3");
		// Two clicks, two button sounds: the sounds play although the level menu has just been
		// entered.
		Assert.Equal(2, Play.Played("ButtonUI").Count);
	}

	[Fact]
	public void EscapeFromALostLevelEndsTheReviveCountdownAndGoesToTheMenu()
	{
		Play.Level("Level 2");
		Lose();
		// Escape logs the level as finished without success.
		Play.Key(KeyCode.Escape);
		Assert.Contains("FB event: Level Finished {Level: 2, Attempts: 1, Success: False}", Play.Log);
		Assert.False(Play.Find("End Game Panel").activeSelf);
		Assert.False(Play.Looping(SoundName.ReviveTimer));
		Play.Wait(1.1f);
		Assert.Equal("_Main Menu", SceneManager.GetActiveScene().name);
		Host.LoadScene("Level 3");
		// Six seconds outlast the 5.1 second countdown, so if no game over plays, the countdown
		// ended with the lost level.
		Play.Wait(6);
		Assert.Empty(Play.Played("GameOver"));
		Assert.Equal(1, Starts());
	}
}
