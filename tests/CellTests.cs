/*
 * Exercises cells, cell groups, explosions and the virus's missiles through whole-level play. Each
 * test loads a level, drives the laser by pressing, holding and releasing at positions, and lets
 * game time pass. It then checks health, active pooled objects, played sounds and which cells are
 * gone. Private fields are read and written by name through the statically imported Get and Set,
 * and some tests build extra groups and cells at run time. Many checks sit at fixed times, so the
 * waits between them are part of what each test proves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static GameWorld;

public class FirewallAndRocketTests
{
	/// <summary>
	/// Prefs JSON whose Passed Stages List entry is itself a JSON string listing stage 1001; that
	/// nesting inside a C# literal is why the escaping is doubled.
	/// </summary>
	private const string DamageTutorialPassed = "{\"Passed Stages List\":\"{\\\"LevelNumbers\\\":[1001]}\"}";

	/// <summary>
	/// Halts both rocket sources, the group's attack and the level's missiles, so any later change
	/// in virus health comes from the cells under test.
	/// </summary>
	private static void StopRockets()
	{
		Object.FindObjectOfType<RocketCellGroup>().PauseAttack();
		Container.Get<LevelController>().DisableAllMissiles();
	}

	/// <summary>
	/// Counts only pool members whose IsActive is set, which tells objects in flight apart from
	/// idle ones the pool also holds.
	/// </summary>
	private static int Active<T>() where T : IPoolable => Container.Get<PoolController>().GetPool<T>().Count(x => x.IsActive);

	[Fact]
	public void LaseringAFirewallOrItsLinkHurtsTheVirusAndFiresAMissileUntilReleased()
	{
		Play.Level("Level 4", prefs: DamageTutorialPassed);
		StopRockets();
		var virus = Container.Get<Virus>();
		// The first target is the firewall cell itself and the second is the midpoint between it
		// and the point at (130, 8), so the same checks cover lasering the link.
		foreach (var target in new[] { Levels.At(150, 8), (Levels.At(150, 8) + Levels.At(130, 8)) / 2 })
		{
			float before = virus.CurrentHealth;
			int missiles = Active<FirewallCellMissile>();
			Play.Press(target.x, target.y);
			Play.Wait(0.5f);
			// Half a second of lasering must cost the virus between 4 and 12 health and launch
			// exactly one more firewall missile.
			Assert.InRange(before - virus.CurrentHealth, 4, 12);
			Assert.Equal(missiles + 1, Active<FirewallCellMissile>());
			Assert.True(Play.Looping(SoundName.FirewallDamage));
			Play.Release();
			// One frame lets the release take effect before the baseline is read, so damage from
			// that frame is not counted against the hold-still check.
			Play.Frames();
			float after = virus.CurrentHealth;
			Play.Wait(0.5f);
			Assert.Equal(after, virus.CurrentHealth);
			Assert.False(Play.Looping(SoundName.FirewallDamage));
			Play.Wait(1);
		}
		Assert.Equal(5, Play.Cell<FirewallCell>("Firewall 1").Health);
	}

	[Fact]
	public void RocketsHitTheVirusAreShotDownByTheLaserAndStopWithTheirServer()
	{
		Play.Level("Level 4", prefs: DamageTutorialPassed);
		var group = Object.FindObjectOfType<RocketCellGroup>();
		StopRockets();
		var virus = Container.Get<Virus>();
		// The virus starts at 100 health, and resuming then pausing at once lets exactly one
		// rocket out.
		Assert.Equal(100, virus.CurrentHealth);
		group.ResumeAttack();
		group.PauseAttack();
		Assert.Equal(1, Active<RocketCell>());
		Play.Wait(3);
		// Within 3 seconds that rocket reaches the virus, costs exactly 10 health (100 to 90) and
		// leaves no active rocket, and the damage sound has played.
		Assert.Equal(90, virus.CurrentHealth);
		Assert.Equal(0, Active<RocketCell>());
		Assert.NotEmpty(Play.Played("VirusTakeDamage"));

		group.ResumeAttack();
		group.PauseAttack();
		Play.Wait(1);
		var rocket = Container.Get<PoolController>().GetPool<RocketCell>().First(r => r.IsActive).transform.position;
		// Holding the laser on the rocket's current position for 0.3 seconds shoots it down:
		// health stays at 90 and no rocket stays active.
		Play.Hold(rocket.x, rocket.y, 0.3f);
		Play.Wait(2);
		Assert.Equal(90, virus.CurrentHealth);
		Assert.Equal(0, Active<RocketCell>());

		// A server that does not win keeps time running, so launches after its capture would show.
		var launcher = Play.Cell<RocketLauncherCell>("Rocket Launcher");
		// A launch rate of 10 is set so that further launches would show within the half-second
		// wait if the launcher kept running after its server's capture.
		Set(launcher, "_rocketLaunchRate", 10);
		group.ResumeAttack();
		var server = Object.FindObjectOfType<ServerCell>();
		Set(server, "_countAsWinPoint", false);
		server.OnCapture();
		Play.Wait(0.5f);
		Assert.True(launcher == null);
		Assert.Equal(0, Active<RocketCell>());
	}

	[Fact]
	public void EachActivationStartsTheLaunchersOnItsOwnTriggerOnly()
	{
		// Each ActivationType gets a freshly loaded level, so nothing from one type's run carries
		// into the next.
		foreach (ActivationType type in Enum.GetValues(typeof(ActivationType)))
		{
			Play.Level("Level 3", prefs: DamageTutorialPassed);
			var server = Object.FindObjectOfType<ServerCell>();
			var cells = Make("Test Cells").transform;
			// Builds a rocket group by hand with a 1-second timer and the level's server at a 75
			// percent threshold. Its members are two launchers and one data cell.
			var group = Levels.Group<RocketCellGroup>("Test Group", cells, CellGroupType.AllCellsEqual);
			Set(group, "_activateOn", type);
			Set(group, "_timer", 1);
			Set(group, "_server", server);
			Set(group, "_serverHpPercent", 75);
			var doomed = Levels.Cell<RocketLauncherCell>("Doomed Launcher", new Vector2(-7, 6), group.transform, 5, "Rocket Launcher Cell");
			var launcher = Levels.Cell<RocketLauncherCell>("Test Launcher", new Vector2(-6, 6), group.transform, 5, "Rocket Launcher Cell");
			var data = Levels.Cell<DataCell>("Test Data", new Vector2(-6, 3), group.transform);
			Play.Frames();
			// A launcher counts as started once its private _rocketLaunchRoutine is non-null.
			bool Started() => Get<IDisposable>(launcher, "_rocketLaunchRoutine") != null;

			// Runs section start-up for the test cells and waits frame by frame until it ends;
			// only Immediately may have started launches by then.
			Container.Get<SectionInitializeController>().InitializeSection(cells, 0, new Vector3(-6, 4.5f));
			while (Container.Get<SectionInitializeController>().IsSectionInitializeInProgress) Play.Frames();
			Assert.Equal(type == ActivationType.Immediately, Started());
			Play.Wait(1.1f);
			// After 1.1 seconds the 1-second timer has run out, so Timer has started too.
			Assert.Equal(type == ActivationType.Immediately || type == ActivationType.Timer, Started());
			server.OnTakeDamage(1);
			// One point of damage to the server is enough to cross the 75 percent threshold. The
			// comparison relies on enum order, treating every value up to Timer as already
			// started.
			Assert.Equal(type <= ActivationType.Timer || type == ActivationType.ServerDamagePercent, Started());
			data.OnCapture();
			doomed.OnCapture();
			// Capturing the data cell and one launcher of the group starts every type except
			// TimerAfterCapture. That type waits out its own 1-second timer, which the final check
			// after another 1.1 seconds confirms.
			Assert.Equal(type != ActivationType.TimerAfterCapture, Started());
			Play.Wait(1.1f);
			Assert.True(Started(), type.ToString());
		}
	}
}

public class ExplosionTests
{
	[Fact]
	public void AnExplosiveCellShakesTheCameraAndHurtsCellsInItsRadiusButNotImmuneOnes()
	{
		Play.Level("Level 5");
		var position = Levels.At(150, 8);
		// The camera position is recorded before pressing so that the shake, and the camera's
		// return at the end, can be measured against it.
		var camera = Camera.main.transform.position;
		Play.Press(position.x, position.y);
		// After 0.55 seconds of laser the explosive cell is gone. Its blast leaves the neighbour
		// at 0 health and the immune cell at 5, and the explosion sound plays once.
		Play.Wait(0.55f);
		Assert.Null(Play.Cell<ExplosiveCell>("Explosive Cell"));
		Assert.True(Vector2.Distance(camera, Camera.main.transform.position) > 0.01f);
		Assert.Equal(0, Play.Cell<DataCell>("Blast Neighbour").Health);
		Assert.Equal(5, Play.Cell<DataCell>("Immune Cell").Health);
		Assert.Single(Play.Played("Explosion"));
		Play.Release();
		Play.Wait(0.5f);
		// Half a second after release the camera is back near where it started.
		Play.Near(camera, Camera.main.transform.position);
	}

	[Fact]
	public void AChainGoesOneStepEachWaySparingItsOwnCellsStopsAtADestroyedOneAndTakesTheMainCells()
	{
		Play.Level("Level 5");
		// With chain cell 2 removed first, the chain from the cell held at (0, 8) cannot cross the
		// gap, so cell 1 beyond it ends with 5 health.
		Object.Destroy(Play.Cell<ExplosiveCell>("Chain Cell 2").gameObject);
		Play.Hold(0, 8, 0.55f);
		Assert.Null(Play.Cell<ExplosiveCell>("Chain Cell 3"));
		// Each step of the chain waits a delay. Right after the first blast, cell 4 is still whole
		// while the neighbour is already at 0, and cell 4 goes only 0.2 seconds later.
		Assert.Equal(5, Play.Cell<ExplosiveCell>("Chain Cell 4").Health);
		Assert.Equal(0, Play.Cell<DataCell>("Chain Neighbour").Health);
		Play.Wait(0.2f);
		Assert.Null(Play.Cell<ExplosiveCell>("Chain Cell 4"));
		Assert.NotNull(Play.Cell<ExplosiveCell>("Chain Cell 5"));
		Assert.NotNull(Play.Cell<BarrierCell>("Chain Main Barrier"));
		// Cell 5 and the main barrier go only after another 0.5 seconds, so the chain reaches the
		// group's main cells last.
		Play.Wait(0.5f);
		Assert.Null(Play.Cell<ExplosiveCell>("Chain Cell 5"));
		Assert.Null(Play.Cell<BarrierCell>("Chain Main Barrier"));
		Assert.Equal(5, Play.Cell<ExplosiveCell>("Chain Cell 1").Health);

		// This second group counts every child explosive as main and affects main cells. Capturing
		// both added cells must leave none of its explosives after one frame.
		var group = Levels.Group<ExplosiveCellGroup>("All Main", null, CellGroupType.OneMainCell);
		Set(group, "_countChildCellsAsMain", true);
		group.AffectMainCell = true;
		group.CellsGroup.Add(Levels.Cell<ExplosiveCell>("Main 1", new Vector2(-6, 20), group.transform));
		group.CellsGroup.Add(Levels.Cell<ExplosiveCell>("Main 2", new Vector2(-8, 20), group.transform));
		Play.Frames();
		Play.Cell<ExplosiveCell>("Main 1").OnCapture();
		Play.Cell<ExplosiveCell>("Main 2").OnCapture();
		Play.Frames();
		Assert.Empty(group.GetComponentsInChildren<ExplosiveCell>());
	}

	[Fact]
	public void ABarrierGoesOnCaptureAndTheLaserControlCellRaisesTheDamageForItsDuration()
	{
		Play.Level("Level 5");
		var barrier = Levels.At(30, 8);
		Play.Hold(barrier.x, barrier.y, 0.55f);
		Assert.Null(Play.Cell<BarrierCell>("Barrier"));
		// Either of the two crash sounds may play, but only one in total.
		Assert.Single(Play.Played("BarrierCrash1").Concat(Play.Played("BarrierCrash2")));

		var control = Levels.At(50, 8);
		Play.Hold(control.x, control.y, 0.55f);
		Assert.Null(Play.Cell<LaserControlCell>("Laser Control Cell"));
		// The captured control cell triples the virus's damage over its base and turns the laser
		// red.
		Assert.Equal(3, Container.Get<Virus>().CurrentDamage / Container.Get<Virus>().LaserBaseDamage);
		Assert.Equal(Color.red, Play.Laser.material.color);
		// The boost still holds 2.5 seconds later and is gone 0.6 seconds after that, when the
		// laser is white again.
		Play.Wait(2.5f);
		Assert.Equal(3, Container.Get<Virus>().CurrentDamageMultiplier);
		Play.Wait(0.6f);
		Assert.Equal(1, Container.Get<Virus>().CurrentDamageMultiplier);
		Assert.Equal(Color.white, Play.Laser.material.color);

		// A control cell with a 3-second duration is captured while SetLaserType has already put
		// the laser in DamageIncreased. That capture must leave the multiplier at 1.
		var standard = Levels.Cell<LaserControlCell>("Standard Control Cell", new Vector2(-6, 6));
		Set(standard, "_duration", 3);
		Container.Get<Virus>().SetLaserType(LaserType.DamageIncreased, 3);
		standard.OnCapture();
		Assert.Equal(1, Container.Get<Virus>().CurrentDamageMultiplier);
	}
}

public class GroupTests
{
	[Fact]
	public void TheSpecialMainCellGlowsItsGroupAndItsCaptureDestroysTheGroupOneCellADelay()
	{
		// This is the same prefs string as DamageTutorialPassed in FirewallAndRocketTests, written
		// out again.
		Play.Level("Level 4", prefs: "{\"Passed Stages List\":\"{\\\"LevelNumbers\\\":[1001]}\"}");
		Object.FindObjectOfType<RocketCellGroup>().PauseAttack();
		var server = Object.FindObjectOfType<ServerCell>();
		var special = Levels.At(60, 8);
		Play.Press(special.x, special.y);
		Play.Frames(2);
		// Two frames of pressing the special main cell make its group glow: the cells get the
		// Appear trigger, which the Animator stub keeps until it is reset.
		Assert.Contains("Appear", Play.Cell<DataCell>("Data Cell 2").GetComponent<Animator>().Triggers);
		Play.Wait(0.5f);
		Play.Release();
		Assert.Contains("Disappear", Play.Cell<DataCell>("Data Cell 2").GetComponent<Animator>().Triggers);
		// From the press, cells go one per quarter second. At 2 seconds Data Cell 1 is gone and
		// the server has 2 health; Data Cell 2 goes 0.25 seconds later, and the server is captured
		// 0.25 seconds after that.
		Play.Wait(1.5f);
		Assert.Equal(2, server.Health);
		Assert.Null(Play.Cell<DataCell>("Data Cell 1"));
		Assert.NotNull(Play.Cell<DataCell>("Data Cell 2"));
		Play.Wait(0.25f);
		Assert.Null(Play.Cell<DataCell>("Data Cell 2"));
		Play.Wait(0.25f);
		Assert.True(server.IsCaptured);
	}

	[Fact]
	public void ConnectionsComeAfterTheSectionAndGoWithACellTheyLink()
	{
		Play.Start("Level 4");
		// Right after start no connection exists, and they are checked again after 3.5 seconds,
		// once the section has started.
		Assert.Empty(Object.FindObjectsOfType<CellConnectionBase>());
		Play.Wait(3.5f);
		var firewall = Object.FindObjectOfType<FirewallConnection>();
		// The firewall link is scaled to 8 * 2 * sin 10°, about 2.78, the chord of a 20-degree arc
		// of radius 8, checked to two decimal places.
		Assert.Equal(8 * 2 * Mathf.Sin(10 * Mathf.Deg2Rad), firewall.transform.localScale.x, 2);
		var hinge = Play.Cell<FirewallCell>("Firewall 2").GetComponent<HingeJoint2D>();
		Assert.Same(firewall.GetComponent<Rigidbody2D>(), hinge.connectedBody);
		Assert.Equal(2, Object.FindObjectsOfType<DataConnection>().Length);
		Object.Destroy(Play.Cell<DataCell>("Data Cell 1").gameObject);
		// Two frames pass before counting, so the destroy and the removal of the connection it
		// linked are both done.
		Play.Frames(2);
		Assert.Single(Object.FindObjectsOfType<DataConnection>());
	}

	[Fact]
	public void MoveGroupsMoveAlongWaypointsAndTurnAboutTheirCentreOnceActivated()
	{
		Play.Start("Level 6");
		var moving = Play.Cell<DataCell>("Moving Cell");
		var turning = Play.Cell<DataCell>("Turning Cell 1");
		while (!Container.Get<LevelController>().IsLevelActive || Container.Get<SectionInitializeController>().IsSectionInitializeInProgress) Play.Frames();
		Play.Near(new Vector2(-4, 8), moving.transform.position);
		Play.Wait(1);
		// The moving cell goes from (-4, 8) to (-1, 8) in 1 second, which is 3 units a second.
		// After 1.5 seconds more it is near (3.5, 8), 4.5 units further at the same speed.
		Play.Near(new Vector2(-1, 8), moving.transform.position);
		Vector2 offset = turning.transform.position - new Vector3(0, 5);
		// The turning cell stays 2 units from the centre (0, 5) and has turned to between 130 and
		// 140 degrees.
		Assert.Equal(2, offset.magnitude, 2);
		Assert.InRange(Mathf.Atan2(offset.y, offset.x) * Mathf.Rad2Deg, 130, 140);
		Play.Wait(1.5f);
		Play.Near(new Vector2(3.5f, 8), moving.transform.position, 0.1f);
		Play.Wait(0.5f);
		Play.Near(new Vector2(-3, 8), moving.transform.position, 0.1f);
	}

	[Fact]
	public void FiniteAndPingPongWaypointLoops()
	{
		// Uses waypoints (-6, 2), (-6, 5) and (-3, 5) with two loops, run once plain and once
		// ping-pong. The positions checked below imply a speed of 3 units a second.
		foreach (bool pingPong in new[] { false, true })
		{
			Play.Level("Level 3");
			var group = Levels.Group<MoveCellGroup>("Test Group", null, CellGroupType.AllCellsEqual);
			var cell = Levels.Cell<DataCell>("Test Cell", new Vector2(-6, 2), group.transform);
			var points = new[] { new Vector2(-6, 2), new Vector2(-6, 5), new Vector2(-3, 5) }.Select(p => { var t = Make("Point").transform; t.position = p; return t; }).ToList();
			Set(group, "_waypoints", points);
			Set(group, "_pingPong", pingPong);
			Set(group, "_loopCountWaypoints", 2);
			Play.Frames();
			// Calling the group's OnCapture with null starts the movement.
			group.OnCapture(null);
			Play.Wait(1.5f);
			// At 1.5 seconds the cell has covered 4.5 units, 3 up the first leg and 1.5 along the
			// second, so it is at (-4.5, 5) in both modes.
			Play.Near(new Vector2(-4.5f, 5), cell.transform.position, 0.1f);
			Play.Wait(1);
			// At 2.5 seconds it has covered 7.5 units. The ping-pong path has turned at (-3, 5)
			// and come back 1.5, while the plain loop has restarted at (-6, 2) and climbed 1.5.
			Play.Near(pingPong ? new Vector2(-4.5f, 5) : new Vector2(-6, 3.5f), cell.transform.position, 0.1f);
			Play.Wait(2.5f);
			// At 5 seconds both have used up their two loops and stopped: the ping-pong one at the
			// first waypoint after 12 units, the plain one at the last waypoint.
			Play.Near(pingPong ? new Vector2(-6, 2) : new Vector2(-3, 5), cell.transform.position);
		}
	}

	[Fact]
	public void TheCaptureGroupSetsItsServersHealthAndItsCaptureCapturesTheServer()
	{
		Play.Level("Level 6");
		var second = Play.Cell<ServerCell>("Server 2");
		// Server 2 in Level 6 starts at 2 health, and its HP text shows it.
		Assert.Equal(2, second.Health);
		Assert.Equal("2", second.HpText.text);
		Play.Cell<ServerCell>("Server 1").OnCapture();
		Play.Wait(4);
		// After Server 1 is captured and 4 seconds pass, holding the laser at (-2, 22) and then
		// (2, 22) for 0.6 seconds each captures the second server and ends the game in a win.
		Play.Hold(-2, 22, 0.6f);
		Play.Hold(2, 22, 0.6f);
		Play.Wait(1.5f);
		Assert.True(second.IsCaptured);
		Assert.Equal("You won!", Play.Find<UnityEngine.UI.Text>("End Game Text").text);
		Play.Click("Next");
		Play.Wait(1.1f);
		Assert.Equal("Level 1", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

		Play.Level("Level 3");
		var group = Levels.Group<ServerCaptureGroup>("Test Group", null, CellGroupType.PercentOfMainCells);
		// The test server is made under a throwaway parent and then moved into the group. Server
		// and group are linked by setting their fields directly.
		var server = Levels.Server("Test Server", new Vector2(-6, 6), Make("Empty").transform);
		server.transform.SetParent(group.transform);
		server._controlledByGroup = group;
		group._serverToCapture = server;
		Levels.Cell<DataCell>("Main 1", new Vector2(-8, 3), group.transform);
		Levels.Cell<DataCell>("Main 2", new Vector2(-4, 3), group.transform);
		Play.Frames();
		// With two main data cells the server gets 2 health, and the server itself is not counted
		// among the main cells.
		Assert.Equal(2, server.Health);
		Assert.DoesNotContain(server, group.MainCells);
		// Once the group is switched to AllCellsEqual, capturing a single main cell is enough to
		// capture the server.
		group.Type = CellGroupType.AllCellsEqual;
		group.CellCaptured(group.MainCells[0]);
		Assert.True(server.IsCaptured);
	}
}

public class VirusMissileTests
{
	[Fact]
	public void TheMissilesToggleLaunchesMissilesThatBounceOffMirrorsAndDamageCells()
	{
		Play.Level("Level 3");
		Assert.True(Play.Click("Missiles"));
		Assert.True(Container.Get<Virus>().UseVirusMissiles);
		var pool = Container.Get<PoolController>();
		// Pressing launches one missile at once and a second within 0.35 seconds, after which the
		// pool holds two.
		Play.Press(3, 7);
		Assert.Single(pool.GetPool<VirusMissile>(), m => m.IsActive);
		Play.Wait(0.35f);
		Assert.Equal(2, pool.GetPool<VirusMissile>().Count);
		Play.Wait(0.4f);
		Play.Release();
		// Within 0.75 seconds of the press, the missiles have brought Data Cell 1 to 0 health.
		Assert.Equal(0, Play.Cell<DataCell>("Data Cell 1").Health);

		Play.Press(4.35f, 3);
		// The active missile's private path has at least three points, and its second point lies
		// at the pressed position, so the path carries on past the target.
		var path = Get<List<Vector2>>(pool.GetPool<VirusMissile>().First(m => m.IsActive), "_movementPath");
		Assert.True(path.Count >= 3);
		Play.Near(new Vector2(4.35f, 3), path[1]);
		// With the toggle off, the pool's size stays the same for a second, so no new missile is
		// made.
		Play.Click("Missiles");
		Assert.False(Container.Get<Virus>().UseVirusMissiles);
		int count = pool.GetPool<VirusMissile>().Count;
		Play.Wait(1);
		Assert.Equal(count, pool.GetPool<VirusMissile>().Count);
	}
}
