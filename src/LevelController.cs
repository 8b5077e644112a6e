/*
 * Runs the level lifecycle: on each scene load it resets per-level state, finds LevelData by scene
 * name, applies a color preset and fires OnLevelStart, to which other controllers subscribe. Each
 * server capture counts toward ServersToWin, and reaching it saves the level as completed in
 * PlayerPrefs JSON and raises OnLevelEnd(true), whose handler freezes time and deactivates pooled
 * missiles. LoadNextLevel then replays the same scene after a loss or moves to the next entry of
 * the level list, wrapping to the first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using UniRx.Triggers;


/// <summary>
/// Wrapper object because JsonUtility serializes objects rather than a bare list; stored under the
/// "Completed Levels" PlayerPrefs key.
/// </summary>
[Serializable]
public class CompletedLevelsList {
    public List<int> CompletedLevels;
}

public class LevelController : MonoBehaviour, IController {
    [SerializeField] private LevelDataList _levelDataList;
    [HideInInspector] public CompletedLevelsList CompletedLevels;
    [HideInInspector] public LevelData CurrentLevelData;

    public bool MoveToServerOnCapture;
    public bool IsLaserConstant;
    public bool IsLevelActive;

    public bool IsTestingVersion = true; //TRUE FOR TESTING VERSION; //FALSE FOR RELEASE VERSION

    /// <summary>
    /// Each action starts as an empty lambda, so invoking it directly with no subscribers does not
    /// throw.
    /// </summary>
    public Action OnLevelStart = () => { };
    public Action OnLevelAwake = () => { };
    public Action<bool> OnLevelEnd = (bool x) => { };
    /// <summary>
    /// Reset to 1 on every level load and sent to analytics when the level is left.
    /// </summary>
    public int AttemptCount = 1;
    private int _capturedServersAmount;
    private bool _isLastLevelSucceeded;

    #region Color Settings

    [Space]
    public bool UseColorSettings;
    [SerializeField] private List<ColorSettings> _colorSettings;

    #endregion

    #region Color Presets
    [Header("Color Presets")]
    [SerializeField] private int _currentPreset;
    [SerializeField] private List<NewColorSettings.ColorSettings> _colorPresets;
    #endregion

    public Type ControllerType {
        get { return typeof(LevelController); }
    }

    public void Initialize() {
        // Delegates run in the order they were added, so OnLevelFinish runs before handlers added
        // after this call.
        OnLevelEnd += OnLevelFinish;
        OnLevelAwake += () => IsLevelActive = true;

        //Back to Main Menu
        this.UpdateAsObservable().Where(x => Input.GetKeyDown(KeyCode.Escape)).Subscribe(x => {
            if (SceneLoader.GetActiveSceneName() != "_Main Menu") {
                Container.Get<LevelController>().DisableAllMissiles();
                // Goes through the Menu button so the revive countdown and the end panel end too.
                Container.Get<LevelUIController>().LoadMainMenu();
            }
        });

        InitializeCompletedLevelsList();
    }
    public void OnLevelLoad() {
    }
    public void EnableController() {
    }
    public void DisableController() {
    }
    /// <summary>
    /// Initialize Level on Scene loaded.
    /// </summary>
    /// <param name="sceneName"> Active scene name. </param>
    public void OnSceneLoaded(string sceneName) {
        // Data is loaded before OnLevelStart fires so subscribers see the new CurrentLevelData.
        LoadLevelData(sceneName);

        SetColorPreset();

        OnLevelStart();
    }
    /// <summary>
    /// Load Level data.
    /// </summary>
    /// <param name="levelName"> Scene name. </param>
    public void LoadLevelData(string levelName) {
        // Undoes the timeScale of 0 set by OnLevelFinish, so a replayed or next level runs.
        Time.timeScale = 1;
        _capturedServersAmount = 0;
        AttemptCount = 1;
        _isLastLevelSucceeded = false;
        if (levelName == "_Dev Scene") {
            // The dev scene gets placeholder data and returns before the analytics start event.
            CurrentLevelData = new LevelData("_Dev Scene", null, -1, 10);
            return;
        } else {
            // Matched by exact scene name; the first matching entry is used.
            CurrentLevelData = _levelDataList.LevelsData.Find(level => level.LevelName == levelName);
            // A level missing from the list logs a warning and gets placeholder data, as the dev scene does.
            if (CurrentLevelData == null) {
                Debug.LogWarning("Level " + levelName + " doesn't exist in Levels Data file. Check Assets/Resources/Levels Data.");
                CurrentLevelData = new LevelData(levelName, null, -1, 10);
                return;
            }
        }
        // Only levels found in the list reach this point, so only they report a start.
        AnalyticsManager.LevelStarted(CurrentLevelData.LevelNumber);
    }
    /// <summary>
    /// Registered event on single server capture. Counts captured servers and call OnFinishLevel() if win. 
    /// </summary>
    public void OnServerCapture() {
        _capturedServersAmount++;
        // With ServersToWin of 3, the third capture is the one that ends the level as a win.
        if (_capturedServersAmount >= CurrentLevelData.ServersToWin) {
            // The completion is written to PlayerPrefs before the end event fires.
            AddCompletedLevelNumber(CurrentLevelData.LevelNumber);
            Container.Get<AudioController>().PlaySound(SoundName.Victory);
			OnLevelEnd(true);
        }
    }

    /// <summary>
    /// Registered on level end event. Processing level win or lose. 
    /// </summary>
    /// <param name="isSuccess"> True - player win, false - player lose.  </param>
    private void OnLevelFinish(bool isSuccess) {
        // For Tutorial
        if (Container.Get<TutorialController>().IsTutorialInProgress) {
            Container.Get<TutorialController>().FinishTutorialStage();
        }

        // Setting timeScale to 0 freezes scaled-time gameplay until the next LoadLevelData or menu load.
        Time.timeScale = 0;
        IsLevelActive = false;
        // Kept for LoadNextLevel and analytics; false makes LoadNextLevel reload the same scene.
        _isLastLevelSucceeded = isSuccess;
        DisableAllMissiles();
    }
    /// <summary>
    /// Loads Main Menu.
    /// </summary>
    public void LoadMainMenu() {
        // Ignored while FadeController reports IsEnabled, that is, during a fade-in or while the
        // screen stays dark.
        if (Container.Get<FadeController>().IsEnabled) return;
        if (CurrentLevelData.LevelName != "_Dev Scene") {
            AnalyticsManager.LevelFinished(CurrentLevelData.LevelNumber, AttemptCount, _isLastLevelSucceeded);
        }
        SceneLoader.LoadScene("_Main Menu");
    }
    /// <summary>
    /// Loads next level or reload current on lose.
    /// </summary>
    public void LoadNextLevel() {
        if (Container.Get<FadeController>().IsEnabled) return;
        // The dev scene reloads itself and sends no analytics.
        if (SceneLoader.GetActiveSceneName() == "_Dev Scene") {
            SceneLoader.LoadScene("_Dev Scene");
            return;
        }
        AnalyticsManager.LevelFinished(CurrentLevelData.LevelNumber, AttemptCount, _isLastLevelSucceeded);
        if (!_isLastLevelSucceeded) {
            SceneLoader.LoadScene(CurrentLevelData.LevelName);
        } else {
            // With 5 levels and the current one at index 4, this gives 5, which is past index 4,
            // so it wraps to 0; placeholder data not in the list gives IndexOf -1, so index 0.
            int nextLevelNumber = _levelDataList.LevelsData.IndexOf(CurrentLevelData) + 1;
            if (nextLevelNumber > _levelDataList.LevelsData.Count - 1) nextLevelNumber = 0;
            // A null entry in the list falls back to reloading the current level.
            SceneLoader.LoadScene(_levelDataList.LevelsData[nextLevelNumber] != null ? _levelDataList.LevelsData[nextLevelNumber].LevelName : CurrentLevelData.LevelName);
        }
    }
    /// <summary>
    /// Clears IsActive on every pooled RocketCell and FirewallCellMissile, idle or in flight;
    /// called on level finish and on Escape.
    /// </summary>
    public void DisableAllMissiles() {
        foreach (var item in Container.Get<PoolController>().GetPool<RocketCell>()) {
            item.IsActive = false;
        }
        foreach (var item in Container.Get<PoolController>().GetPool<FirewallCellMissile>()) {
            item.IsActive = false;
        }
    }
    #region CompletedLevelList
    public void InitializeCompletedLevelsList() {
        // Seeds an empty list on first run so FromJson always gets valid JSON.
        if (!PlayerPrefs.HasKey("Completed Levels")) PlayerPrefs.SetString("Completed Levels", "{\"CompletedLevels\":[]}");
        CompletedLevels = JsonUtility.FromJson<CompletedLevelsList>(PlayerPrefs.GetString("Completed Levels"));
    }
    public void AddCompletedLevelNumber(int levelNumber) {
        // Null until InitializeCompletedLevelsList runs; a level number already in the list is not
        // added again.
        if (CompletedLevels == null) return;
        if (CompletedLevels.CompletedLevels.Contains(levelNumber)) return;
        CompletedLevels.CompletedLevels.Add(levelNumber);
        // The whole list is rewritten as JSON on each new completion.
        PlayerPrefs.SetString("Completed Levels", JsonUtility.ToJson(CompletedLevels));
    }
	#endregion

    #region Color Settings
	private void SetColorSettings() {
        ColorSettings currentSettings = _colorSettings.Exists(x => x.UseThisSetting) ? _colorSettings.Find(x => x.UseThisSetting) : _colorSettings[UnityEngine.Random.Range(0, _colorSettings.Count)];

        Container.Get<CameraController>().SetColorSettings(currentSettings.PostEffectSettings, currentSettings.BackgroundColor, currentSettings.BackgroundTexture);

        BaseCell[] cellsInScene = FindObjectsOfType<BaseCell>();
        for (int i = 0; i < cellsInScene.Length; i++) {
            BaseCell cell = cellsInScene[i];

            CellColorSettings cellSettings = currentSettings.CellsSettings.Find(x => x.Type == cell.Type);

            if (cell.Type == CellType.Explosive || cell.Type == CellType.Rocket) {
                ParticleSystem[] particleSystems = cell.GetComponentsInChildren<ParticleSystem>();
                foreach (var item in particleSystems) {
                    item.startColor = cellSettings.Color;
                }
            } else if (cell.Type == CellType.RocketLauncher) {
                cell._spriteRenderer.color = cellSettings.Color;

                SpriteRenderer[] spriteRenderers = cell.GetComponentsInChildren<SpriteRenderer>();
                foreach (var item in spriteRenderers) {
                    item.color = cellSettings.Color;
                }

            } else {
                cell._spriteRenderer.material = currentSettings.Material;
				cell._spriteRenderer.sprite = cellSettings.Sprite;
                cell._spriteRenderer.color = cellSettings.Color;
            }
            cell.InitColor();
        }
    }
    #endregion

    #region Color Presets
    private void SetColorPreset() {
        // The first preset flagged UseThisSetting wins; otherwise one is picked at random, and
        // with 4 presets Random.Range(0, 4) returns 0 to 3 because the int overload excludes its
        // upper bound.
        NewColorSettings.ColorSettings currentPreset = _colorPresets.Exists(x => x.UseThisSetting) ? _colorPresets.Find(x => x.UseThisSetting) : _colorPresets[UnityEngine.Random.Range(0, _colorPresets.Count)];

        // The background color is fixed to white here; only the post effects and texture come from
        // the preset.
        Container.Get<CameraController>().SetColorSettings(currentPreset.PostEffectSettings, Color.white, currentPreset.BackgroundTexture);

        // FindObjectsOfType only finds objects in loaded scenes, so this works because
        // OnSceneLoaded calls it after the level scene has loaded.
        foreach (ExplosiveCell cell in FindObjectsOfType<ExplosiveCell>()) {
            ParticleSystem[] particleSystems = cell.GetComponentsInChildren<ParticleSystem>();
            foreach (var item in particleSystems) {
                // Every particle system under each explosive cell gets the preset's explosive
                // color.
                item.startColor = currentPreset.ExplosiveCellColor;
            }
        }

        // The virus laser takes the preset's color, so it matches the current theme.
        Container.Get<Virus>().SetLaserColor(currentPreset.VirusColor);
           

        _currentPreset += 1;
    }
    #endregion
}
