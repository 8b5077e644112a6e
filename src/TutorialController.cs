/*
 * Shows tutorial stages over a fade overlay; each stage is a GameObject with an ordered list of
 * step objects. A stage starts on level load when its LevelNumber matches the level and it has not
 * been passed, or when another component reports a special event. Mouse clicks advance the steps
 * while the level is active, and Escape ends the stage at once. Finished stage numbers are saved
 * as JSON in PlayerPrefs under "Passed Stages List" and skipped later. Initialize must run before
 * the other entry points because it loads that saved list.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class TutorialController : MonoBehaviour, IController
{
    public List<TutorialStage> Stages;

    public bool IsTutorialInProgress;

    public Canvas TutorialCanvas;

    [SerializeField] 
    private GameObject _tutorialFade;

    private TutorialStage _currentStage;
    private PassedStagesList _passedStages;

    /// <summary>
    /// A value of -1 means no step is shown yet; ShowNextStep raises it to 0 before showing the
    /// first step.
    /// </summary>
    private int _currentStep = -1;

    /// <summary>
    /// Counts TapToActiveLaser requests in the current level and is reset to 0 on each level load.
    /// </summary>
    private int _destroyedCells;

    /// <summary>
    /// Expects _currentStage to be set already, as OnLevelLoad does just before calling this.
    /// </summary>
    public void StartTutorialStage()
    {
        IsTutorialInProgress = true;
        
        _tutorialFade.SetActive(true);
        _currentStep = -1;
        _currentStage.StageObject.SetActive(true);
        
        ShowNextStep();
    }

    /// <summary>
    /// A special stage is found in Stages by the enum's integer value, the same LevelNumber field
    /// that normal levels use.
    /// </summary>
    public void StartTutorialStage(SpecialTutorialStage tutorialStage)
    {
        // Only VirusTakeDamage is checked against the passed stages here. Requests made while
        // another stage is running are dropped, not queued.
        if (IsTutorialInProgress || 
            (tutorialStage == SpecialTutorialStage.VirusTakeDamage &&
             _passedStages.LevelNumbers.Contains((int) SpecialTutorialStage.VirusTakeDamage)))
        {
            return;
        }

        if (tutorialStage == SpecialTutorialStage.VirusTakeDamage)
        {
            // Game time is frozen for this stage; FinishTutorialStage sets timeScale back to 1.
            Time.timeScale = 0f;
        }
        if (tutorialStage == SpecialTutorialStage.TapToActiveLaser)
        {
            // The stage appears on the third request. Setting the counter to -1000 keeps later
            // requests in the same level far below 3, so the counter runs 1, 2, 3 and then -999,
            // -998 and so on.
            _destroyedCells++;
            if (_destroyedCells < 3)
                return;

            _destroyedCells = -1000;
            Container.Get<Virus>().DisableLaser();
        }
        _currentStage = Stages.Find(stage => stage.LevelNumber == (int)tutorialStage);

        if (_currentStage == null)
            return;
        
        IsTutorialInProgress = true;
        
        _tutorialFade.SetActive(true);
        _currentStep = -1;
        _currentStage.StageObject.SetActive(true);
        
        ShowNextStep();
    }

    public void ShowNextStep()
    {
        // Hides the step that was showing before moving on.
        if (_currentStep != -1)
        {
            _currentStage.Steps[_currentStep].SetActive(false);
        }

        _currentStep++;
        // Going past the last step ends the stage; with 3 steps, the fourth call reaches index 3
        // and finishes.
        if (_currentStep >= _currentStage.Steps.Count)
        {
            FinishTutorialStage();
            return;
        }

        _currentStage.Steps[_currentStep].SetActive(true);
    }

    public void FinishTutorialStage()
    {
        Time.timeScale = 1f;
        _currentStage.StageObject.SetActive(false);
        IsTutorialInProgress = false;
        
        _tutorialFade.SetActive(false);

        // Each stage number is stored once, and the whole list is written back as JSON.
        if (!_passedStages.LevelNumbers.Contains(_currentStage.LevelNumber))
        {
            _passedStages.LevelNumbers.Add(_currentStage.LevelNumber);
            PlayerPrefs.SetString("Passed Stages List", JsonUtility.ToJson(_passedStages));
        }
    }

    public Type ControllerType => typeof(TutorialController);

    public void Initialize()
    {
        Container.Get<LevelController>().OnLevelStart += OnLevelLoad;
        // Escape skips the rest of the current stage in one go.
        this.UpdateAsObservable().Where(x => Input.GetKeyDown(KeyCode.Escape) && IsTutorialInProgress).Subscribe(
            x =>
            {
                FinishTutorialStage();
            });
        
        // A click only advances a step while LevelController reports the level as active.
        this.UpdateAsObservable().Where(x => Input.GetMouseButtonDown(0) && IsTutorialInProgress && Container.Get<LevelController>().IsLevelActive).Subscribe(
            x => { ShowNextStep(); });

        if (!PlayerPrefs.HasKey("Passed Stages List"))
        {
            // Seeds an empty list on first run so FromJson below always has valid JSON to read.
            PlayerPrefs.SetString("Passed Stages List", "{\"LevelNumbers\":[]}");
        }

        _passedStages = JsonUtility.FromJson<PassedStagesList>(PlayerPrefs.GetString("Passed Stages List"));
    }

    public void OnLevelLoad()
    {
        _destroyedCells = 0;
        // The destroyed-cell counter is reset before this check, so it resets even for levels
        // without a tutorial. Only levels whose name contains "Level" can get a stage.
        if (!Container.Get<LevelController>().CurrentLevelData.LevelName.Contains("Level"))
        {
            return;
        }
        
        _currentStage = Stages.Find(stage =>
            stage.LevelNumber == Container.Get<LevelController>().CurrentLevelData.LevelNumber);
        // A stage saved to "Passed Stages List" is not shown again.
        if (_currentStage == null || _passedStages.LevelNumbers.Contains(_currentStage.LevelNumber))
        {
            return;
        }
        
        StartTutorialStage();
    }

    public void EnableController() 
    {
        
    }

    /// <summary>
    /// Only hides the stage object and clears the flag. Unlike FinishTutorialStage, it leaves the
    /// fade and timeScale as they are and does not record the stage.
    /// </summary>
    public void DisableController()
    {
        if (!IsTutorialInProgress)
        {
            return;
        }
        _currentStage.StageObject.SetActive(false);
        IsTutorialInProgress = false;
    }

    [Serializable]
    public class TutorialStage
    {
        public GameObject StageObject;
        public int LevelNumber;
        public List<GameObject> Steps;
    }

    /// <summary>
    /// Mirrors the JSON kept in PlayerPrefs; the field name must match the "LevelNumbers" key in
    /// the seed string.
    /// </summary>
    private class PassedStagesList
    {
        public List<int> LevelNumbers;
    }
}
