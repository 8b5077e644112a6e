/*
 * Drives the main menu. On Start it disables gameplay controllers, syncs the sound and music
 * toggles with AudioController, builds one level button per level from the "Levels Data" resource,
 * and listens for Escape to go back or quit. Level buttons load their scene through SceneLoader
 * unless a fade is running. The settings toggles call SwitchSoundsSettings and
 * SwitchMusicSettings, which save the choice to PlayerPrefs and update AudioController and the
 * on/off images.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

public class MainMenuView : MonoBehaviour
{
    #region Panels
    [Header("Panels")]
    [SerializeField] private GameObject _panelMain;
    [SerializeField] private GameObject _panelLevels;
    [SerializeField] private GameObject _panelSettings;
    #endregion

    #region Panel Levels
    [Header("Panel Levels")]
    [SerializeField] private Button             _button      = default;
    [SerializeField] private ScrollRect         _scrollRect  = default;
    /// <summary>
    /// This is how many levels past the completed count stay playable, so with one the next
    /// unplayed level is open.
    /// </summary>
    private const int DefaultUnlockedLevelsCount = 1;
    [SerializeField] private Sprite             _passedLevel = default;
    [SerializeField] private Sprite             _lockedLevel = default;
    #endregion

    #region Panel Settings
    [Header("Panel Settings")]
    [SerializeField] private Toggle _soundsToggle  = default;
    [SerializeField] private Toggle _musicToggle   = default;
    [SerializeField] private GameObject _soundsOnImage  = default;
    [SerializeField] private GameObject _soundsOffImage = default;
    [SerializeField] private GameObject _musicOnImage   = default;
    [SerializeField] private GameObject _musicOffImage  = default;
    #endregion

    #region Unity Methods
    private void Start()
    {
        Container.Get<LevelController>().DisableAllMissiles();
        Container.Get<TutorialController>().DisableController();

        InitializeSettings();

        LevelDataList levelData = Resources.Load<LevelDataList>("Levels Data");

        // Only spawned buttons are counted, so the skipped dev scene does not shift the unlock
        // position.
        int spawnedLevelButtons = 0;
        int completedLevelsCount = Container.Get<LevelController>().CompletedLevels.CompletedLevels.Count;
        foreach (var level in levelData.LevelsData)
        {
            if (level.LevelName == "_Dev Scene") continue;

            spawnedLevelButtons++;

            // _button is a template. Each copy is placed in the scroll content and activated
            // below, so the template itself can stay inactive.
            var spawned = Instantiate(_button, _scrollRect.content);
            spawned.GetComponentInChildren<Text>().text = level.LevelNumber.ToString();
            // The lambda captures this iteration's level, so each button loads its own scene.
            // Clicks made while a fade is running are ignored.
            spawned.onClick.AddListener(() => 
            {   
                if (Container.Get<FadeController>().IsEnabled) return;
                PlayButtonUISound();
                SceneLoader.LoadScene(level.LevelName);
            });
            if (Container.Get<LevelController>().CompletedLevels.CompletedLevels.Contains(level.LevelNumber))
            {
                spawned.GetComponent<Image>().sprite = _passedLevel;
                spawned.GetComponentInChildren<Text>().color = Color.black;
            }
            spawned.gameObject.SetActive(true);
            // Locking depends on a button's position, not on which levels are done. With 3
            // completed, buttons 1 to 4 stay open, and buttons 5 onward get the locked sprite and
            // no number, which overrides the passed sprite. Testing versions skip locking.
            if (!Container.Get<LevelController>().IsTestingVersion && spawnedLevelButtons > completedLevelsCount + DefaultUnlockedLevelsCount)
            {
                spawned.interactable = false;
                spawned.GetComponent<Image>().sprite = _lockedLevel;
                spawned.GetComponentInChildren<Text>().text = "";
            }
        }

        // Escape on the main panel quits the app. On any other panel it returns to the main panel
        // and scrolls the level list back to the top.
        this.UpdateAsObservable()
            .Where(x => Input.GetKeyDown(KeyCode.Escape))
            .Subscribe(x => 
            {
                if (_panelMain.activeSelf)
                {
                    Application.Quit();
                }
                else
                {
                    _panelMain.SetActive(true);
                    _panelLevels.SetActive(false);
                    _panelSettings.SetActive(false);
                    _scrollRect.normalizedPosition = Vector2.up;
                }
            });

        // The fade is lifted only after the menu is fully built.
        Container.Get<FadeController>().DisableFade();
    }
    #endregion  

    #region Methods
    private void InitializeSettings()
    {
        bool isSoundsOn = Container.Get<AudioController>().IsSoundsOn;
        bool isMusicOn = Container.Get<AudioController>().IsMusicOn;
        
        _soundsToggle.isOn = isSoundsOn;
        _soundsOnImage.SetActive(isSoundsOn);
        _soundsOffImage.SetActive(!isSoundsOn);

        _musicToggle.isOn = isMusicOn;
        _musicOnImage.SetActive(isMusicOn);
        _musicOffImage.SetActive(!isMusicOn);
    }

    public void SwitchSoundsSettings(bool isOn)
    {
        // The choice is saved as 1 or 0, and the label turns gray while the option is off.
        PlayerPrefs.SetInt("Sounds Settings", isOn ? 1 : 0);  
        Container.Get<AudioController>().IsSoundsOn = isOn;
        _soundsToggle.GetComponentInChildren<Text>().color = isOn ? Color.black : Color.gray;
        _soundsOnImage.SetActive(isOn);
        _soundsOffImage.SetActive(!isOn);
    }

    public void SwitchMusicSettings(bool isOn)
    {
        PlayerPrefs.SetInt("Music Settings", isOn ? 1 : 0);  
        Container.Get<AudioController>().IsMusicOn = isOn;
        _musicToggle.GetComponentInChildren<Text>().color = isOn ? Color.black : Color.gray;
        _musicOnImage.SetActive(isOn);
        _musicOffImage.SetActive(!isOn);

        // Music also starts or stops the main theme loop right away, while the sounds toggle only
        // changes the flag.
        if (isOn)
            Container.Get<AudioController>().PlayLoopSound(SoundName.MainTheme);
        else
            Container.Get<AudioController>().StopLoopSound(SoundName.MainTheme);
    }

    public void PlayButtonUISound()
    {
        Container.Get<AudioController>().PlaySound(SoundName.ButtonUI);
    }

    public void OpenPrivacyPolicy()
    {
        Application.OpenURL("http://studio.example/privacy-policy/");
    }

    public void Exit()
    {
        PlayButtonUISound();
        Application.Quit();
    }
    #endregion
}
