/*
 * Tests the start-up flow and the main menu. It covers the first scene's controller container and
 * how it persists across scene loads, prefs read at start, and the level list built from completed
 * levels. It also covers the sound and music toggles and the Escape, URL and quit handling. Each
 * test starts the game with Play.Start, sometimes with prefs given as JSON, clicks UI elements by
 * name and lets frames or time pass. It then checks the log, the active scene, prefs, UI state and
 * played sounds.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class GameStartTests
{
	[Fact]
	public void FirstContainerCopiesInitializesAndDisablesControllersAndTheLaterOneGoes()
	{
		// The prefs mark level 2 completed, music off and stage 1 passed; the nested lists are
		// JSON strings inside the JSON, hence the escaping.
		Play.Start(prefs: "{\"Completed Levels\":\"{\\\"CompletedLevels\\\":[2]}\",\"Music Settings\":0,\"Passed Stages List\":\"{\\\"LevelNumbers\\\":[1]}\"}");
		var container = Object.FindObjectOfType<ControllersContainer>();
		// The container has 11 child objects and registers 11 controllers.
		Assert.Equal(11, container.transform.childCount);
		Assert.Equal(11, Container.Controllers.Count);
		// The virus is inactive on the menu; the check after the scene change shows it active once
		// a level is loaded.
		Assert.False(Container.Get<Virus>().gameObject.activeSelf);
		Assert.Contains("FB event: Version {Version: 1.0}", Play.Log);
		Assert.Equal(new[] { 2 }, Container.Get<LevelController>().CompletedLevels.CompletedLevels);
		Assert.True(Container.Get<AudioController>().IsSoundsOn);
		Assert.False(Container.Get<AudioController>().IsMusicOn);
		Assert.False(Play.Looping(SoundName.MainTheme));
		// The passed stages entry is still in prefs after start.
		Assert.Contains("\"LevelNumbers\":[1]", PlayerPrefs.GetString("Passed Stages List"));

		Host.LoadScene("Level 3");
		Play.Frames();
		// Loading another scene keeps the first container, and only that one remains.
		Assert.Same(container, Object.FindObjectOfType<ControllersContainer>());
		Assert.Single(Object.FindObjectsOfType<ControllersContainer>());
		Assert.True(Container.Get<Virus>().gameObject.activeSelf);
	}

	[Fact]
	public void MusicStartsOnAFirstRunAndAMissingControllerOnlyLogs()
	{
		Play.Start();
		Assert.True(Play.Looping(SoundName.MainTheme));
		// Getting a removed controller returns null and logs an error rather than throwing.
		Container.Remove(typeof(AdsController));
		Assert.Null(Container.Get<AdsController>());
		Assert.Contains("Error: Controller AdsController doesn't exist in container.", Play.Log);
		// Registering another object under Virus leaves the existing Virus in place, since Get
		// still returns a Virus.
		Container.Add(typeof(Virus), Container.Get<LevelController>());
		Assert.IsType<Virus>(Container.Get<Virus>());
	}
}

public class MainMenuTests
{
	/// <summary>
	/// The level buttons are the Button children of the scroll view's content.
	/// </summary>
	private static Button[] LevelButtons() => Object.FindObjectOfType<ScrollRect>().content.GetComponentsInChildren<Button>();

	[Fact]
	public void TestingBuildShowsEveryLevelAndAClickLoadsItThroughTheFade()
	{
		Play.Start(prefs: "{\"Completed Levels\":\"{\\\"CompletedLevels\\\":[2]}\"}");
		var buttons = LevelButtons();
		Assert.Equal(new[] { "1", "2", "3", "4", "5", "6" }, buttons.Select(b => b.GetComponentInChildren<Text>().text));
		Assert.All(buttons, b => Assert.True(b.interactable));
		// Completed level 2 gets the Passed Level sprite and black text, while level 1, not
		// completed, has no sprite.
		Assert.Equal("Passed Level", buttons[1].GetComponent<Image>().sprite.name);
		Assert.Equal(Color.black, buttons[1].GetComponentInChildren<Text>().color);
		Assert.Null(buttons[0].GetComponent<Image>().sprite);

		Assert.True(Play.Click("Play"));
		Assert.True(Play.Click("2"));
		Assert.Single(Play.Played("ButtonUI"));
		Assert.True(Container.Get<FadeController>().IsEnabled);
		// A second click during the fade is ignored: there is still a single click sound, and
		// Level 2 is the scene that loads.
		Assert.True(Play.Click("3"));
		Assert.Single(Play.Played("ButtonUI"));
		Play.Wait(1.1f);
		Assert.Equal("Level 2", SceneManager.GetActiveScene().name);
		Assert.Contains("FB event: Level Started {Level: 2}", Play.Log);
	}

	[Fact]
	public void ReleaseBuildLocksLevelsPastTheCompletedOnesAndOneMore()
	{
		// In release mode with nothing completed only level 1 is open; the others show the Locked
		// Level sprite and empty text.
		Play.Start(release: true);
		var buttons = LevelButtons();
		Assert.True(buttons[0].interactable);
		Assert.All(buttons.Skip(1), b =>
		{
			Assert.False(b.interactable);
			Assert.Equal("Locked Level", b.GetComponent<Image>().sprite.name);
			Assert.Equal("", b.GetComponentInChildren<Text>().text);
		});

		Play.Start(release: true, prefs: "{\"Completed Levels\":\"{\\\"CompletedLevels\\\":[1]}\"}");
		// With level 1 completed, levels 1 and 2 are open: the completed levels plus the next one.
		Assert.Equal(new[] { true, true, false, false, false, false }, LevelButtons().Select(b => b.interactable));
	}

	[Fact]
	public void DevSceneGetsNoButton()
	{
		// An entry named _Dev Scene is inserted at the front of the loaded list and the menu is
		// reloaded, and no button must appear for it. The entry is taken out again once the menu
		// is built.
		var data = Resources.Load<LevelDataList>("Levels Data");
		Play.Start();
		data.LevelsData.Insert(0, new LevelData("_Dev Scene", null, -1, 10));
		Host.LoadScene("_Main Menu");
		Play.Frames();
		data.LevelsData.RemoveAt(0);
		Assert.Equal(new[] { "1", "2", "3", "4", "5", "6" }, LevelButtons().Select(b => b.GetComponentInChildren<Text>().text));
	}

	[Fact]
	public void SoundsAndMusicSwitchAreSavedAndKeptOverARestart()
	{
		Play.Start();
		Play.Click("Settings");
		Play.Click("Sounds");
		Play.Click("Music");
		// Each toggle click turns its setting off and saves 0. The theme then stops, the Sounds
		// label turns gray and the music icon shows Off.
		Assert.Equal(0, PlayerPrefs.GetInt("Sounds Settings"));
		Assert.Equal(0, PlayerPrefs.GetInt("Music Settings"));
		Assert.False(Container.Get<AudioController>().IsSoundsOn);
		Assert.False(Play.Looping(SoundName.MainTheme));
		Assert.Equal(Color.gray, Play.Find<Toggle>("Sounds").GetComponentInChildren<Text>().color);
		Assert.False(Play.Find("Music On").activeSelf);
		Assert.True(Play.Find("Music Off").activeSelf);

		// Restarting with the same prefs brings both toggles back off. Switching music on again
		// starts the theme and turns its label black.
		Play.Start(keepPrefs: true);
		Assert.False(Play.Find<Toggle>("Sounds").isOn);
		Assert.False(Play.Find<Toggle>("Music").isOn);
		Play.Click("Settings");
		Play.Click("Music");
		Assert.True(Container.Get<AudioController>().IsMusicOn);
		Assert.True(Play.Looping(SoundName.MainTheme));
		Assert.Equal(Color.black, Play.Find<Toggle>("Music").GetComponentInChildren<Text>().color);
	}

	[Fact]
	public void EscapeGoesBackToTheMainPanelThenQuitsAndTheButtonsOpenTheUrlAndQuit()
	{
		Play.Start();
		Play.Click("Play");
		// The list is scrolled to the bottom so that the scroll reset on going back can be seen.
		Object.FindObjectOfType<ScrollRect>().normalizedPosition = Vector2.zero;
		Host.PressKey(KeyCode.Escape);
		Play.Frames();
		Assert.True(Play.Find("Main Panel").activeSelf);
		Assert.False(Play.Find("Levels Panel").activeSelf);
		// Escape from the levels panel returns to the main panel with the list at the top,
		// normalizedPosition (0, 1); a second Escape asks to quit.
		Assert.Equal(Vector2.up, Play.Find<ScrollRect>("Level List").normalizedPosition);
		Assert.False(Application.QuitRequested);
		Host.PressKey(KeyCode.Escape);
		Play.Frames();
		Assert.True(Application.QuitRequested);

		Play.Start();
		// Privacy Policy logs the URL it opens, and Exit asks to quit, with one click sound
		// between the two buttons.
		Play.Click("Privacy Policy");
		Assert.Contains("Open URL: http://studio.example/privacy-policy/", Play.Log);
		Play.Click("Exit");
		Assert.Single(Play.Played("ButtonUI"));
		Assert.True(Application.QuitRequested);
	}
}
