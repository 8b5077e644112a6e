/*
 * Runs the in-level UI from LevelController's start and end events. On load it deactivates stray
 * canvases and event systems and destroys the previous server labels. During play it shows virus
 * health, a missile toggle, and world-space server labels rotated along the server chain. At level
 * end it shows the result panel and, on a loss with a rewarded video available, a revive countdown
 * that calls Restart when it runs out; watching an ad, or a testing build, can resume the level
 * instead. Initialize must run first, since it creates _serverTexts.
 */
using System;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

public class LevelUIController : MonoBehaviour, IController
{
    /// <summary>
    /// Seconds the revive timer takes to drain from full to empty.
    /// </summary>
    private float _reviveTimerDuration = 5;

    [HeaderAttribute("General")]
    [SerializeField] private Canvas _worldSpaceMainCanvas;
    [SerializeField] private Canvas _mainCanvas;
    [SerializeField] private EventSystem _mainEventSystem;
    [SerializeField] private Text _fpsText;
    [SerializeField] private bool _showFps;

    [HeaderAttribute("Servers Info")]
    [SerializeField] private GameObject _serverHealthTextPrefab;
    private List<GameObject> _serverTexts;

    [HeaderAttribute("Eng Game UI")]
    [SerializeField] private GameObject _endGamePanel;
    [SerializeField] private Text _endGameText;
    [SerializeField] private Image _reviveTimerImage;
    [SerializeField] private Button _reviveWatchAdButton;
    [SerializeField] private Button _menuButton;
    [SerializeField] private Button _nextButton;
    [SerializeField] private Button _replayButton;
    /// <summary>
    /// Holds the countdown's per-frame subscription; StopReviveDisposable ends it along with its
    /// loop sound.
    /// </summary>
    private IDisposable _reviveTimerDisposable;

    [HeaderAttribute("Virus UI")]
    [SerializeField] private Image _virusHealthBar;
    [SerializeField] private Toggle _virusUseMissilesToggle;

    public Canvas WorldSpaceCanvas => _worldSpaceMainCanvas;
    public Type ControllerType => typeof(LevelUIController);

    public void Initialize()
    {
        // Each Initialize call adds another handler to both events.
        Container.Get<LevelController>().OnLevelEnd += OnLevelFinish;
        Container.Get<LevelController>().OnLevelStart += OnLevelLoad;
        _serverTexts = new List<GameObject>();

        _virusUseMissilesToggle.isOn = Container.Get<Virus>().UseVirusMissiles;
        // isOn is set before subscribing because UniRx's toggle observable emits the current isOn
        // on subscribe, so SetUseMissiles runs once immediately with the stored value.
        _virusUseMissilesToggle.OnValueChangedAsObservable().Subscribe(SetUseMissiles);

        GetComponent<FPSDisplay>().enabled = _showFps;

        _reviveWatchAdButton.onClick.AddListener(ReviveWatchAd);
        _menuButton.onClick.AddListener(LoadMainMenu);
        // Next and Replay share Restart, which always asks LevelController for the next level.
        _nextButton.onClick.AddListener(Restart);
        _replayButton.onClick.AddListener(Restart);
    }

    #region Controller

    public void OnLevelLoad()
    {
        // Deactivates every Canvas in the scene except the main, world-space, fade and tutorial
        // canvases.
        foreach (var canv in FindObjectsOfType<Canvas>())
        {
            if (canv != _mainCanvas && canv != _worldSpaceMainCanvas && canv != Container.Get<FadeController>().FadeCanvas &&
                canv != Container.Get<TutorialController>().TutorialCanvas)
            {
                canv.gameObject.SetActive(false);
            }
        }

        foreach (var es in FindObjectsOfType<EventSystem>())
        {
            if (es != _mainEventSystem)
            {
                es.gameObject.SetActive(false);
            }
        }

        if (_serverTexts.Count > 0)
        {
            foreach (var text in _serverTexts)
            {
                Destroy(text);
            }

            _serverTexts.Clear();
        }
    }

    public void EnableController()
    {
        gameObject.SetActive(true);
    }

    public void DisableController()
    {
        gameObject.SetActive(false);
    }

    #endregion

    #region Virus

    public void SetVirusHealth(float health)
    {
        // Fill is health as a fraction of MaxHealth: a MaxHealth of 200 and health of 50 give
        // 0.25.
        _virusHealthBar.fillAmount = 1f / Container.Get<Virus>().MaxHealth * health;
    }

    public void SetUseMissiles(bool value)
    {
        Container.Get<Virus>().UseVirusMissiles = value;
        if (!value)
        {
            // Turning missiles off also shuts the launcher down; turning them on only sets the
            // flag.
            Container.Get<Virus>().DisableMissileLauncher();
        }
    }

    #endregion

    #region EndGame

    public void OnLevelFinish(bool isSuccess)
    {
        _endGameText.text = isSuccess ? "You won!" : "You lose!";
        _nextButton.gameObject.SetActive(isSuccess);
        _replayButton.gameObject.SetActive(!isSuccess);

        _endGamePanel.SetActive(true);

        // Testing builds show the timer image on any loss; otherwise it needs a rewarded video.
        // The countdown below still starts only when a video is available.
        if (Container.Get<LevelController>().IsTestingVersion)
        {
            _reviveTimerImage.gameObject.SetActive(!isSuccess);
        }
        else
        {
            _reviveTimerImage.gameObject.SetActive(!isSuccess && Container.Get<AdsController>().IsRewardedVideoAvailable);
        }

        if (!isSuccess && Container.Get<AdsController>().IsRewardedVideoAvailable)
        {
            _reviveTimerImage.fillAmount = 1;
            _reviveTimerImage.color = new Color(0, 0.78f, 0);
            StopReviveDisposable();
            Container.Get<AudioController>().PlayLoopSound(SoundName.ReviveTimer);
            // Each frame drains unscaledDeltaTime / 5 of the fill, so the timer runs even when
            // timeScale is 0. It turns red after 2.5 seconds, once below half, and reaching 0
            // calls Restart.
            _reviveTimerDisposable = this.UpdateAsObservable().Subscribe(x =>
            {
                _reviveTimerImage.fillAmount -= 1 / _reviveTimerDuration * Time.unscaledDeltaTime;
                if (_reviveTimerImage.fillAmount < 0.5f)
                {
                    _reviveTimerImage.color = new Color(0.8f, 0.09f, 0);
                }

                if (_reviveTimerImage.fillAmount <= 0)
                {
                    Restart();
                    StopReviveDisposable();
                    Container.Get<AudioController>().PlaySound(SoundName.GameOver);
                }
            });
        }
    }

    #endregion

    #region ServerInfo

    public Text SpawnServerHealth(Vector3 serverPos)
    {
        // The label is parented to the world-space canvas at the server's position and kept so
        // OnLevelLoad can destroy it.
        var serverHealthText = Instantiate(_serverHealthTextPrefab, serverPos, Quaternion.identity, _worldSpaceMainCanvas.transform);
        _serverTexts.Add(serverHealthText);
        return serverHealthText.GetComponent<Text>();
    }

    public void CheckAllServerTextsSpawned()
    {
        // Rotations are set only once the label count equals the level's ServersToWin.
        if (_serverTexts.Count == Container.Get<LevelController>().CurrentLevelData.ServersToWin)
        {
            SetupServerTextRotations();
        }
    }

    private void SetupServerTextRotations()
    {
        // Walks the aim chain from InitialCell through ObjectToAim, collecting ServerCells until a
        // target is null or not a ServerCell.
        var initialCell = FindObjectOfType<InitialCell>();
        var serverCells = new List<ServerCell>();
        var currentCell = initialCell.ObjectToAim.GetComponent<ServerCell>();
        while (currentCell != null)
        {
            serverCells.Add(currentCell);
            if (currentCell.ObjectToAim == null)
            {
                break;
            }

            currentCell = currentCell.ObjectToAim.GetComponent<ServerCell>();
        }

        // Each label is turned to the Atan2 angle of the vector from its server to the previous
        // cell in the chain, plus 90 degrees: a previous cell straight above gives 90 + 90 = 180.
        var deltaY = initialCell.gameObject.transform.position.y - serverCells[0].gameObject.transform.position.y;
        var deltaX = initialCell.gameObject.transform.position.x - serverCells[0].gameObject.transform.position.x;
        var angle = Mathf.Atan2(deltaY, deltaX);
        var angleAsDegrees = 180 / Math.PI * angle;
        var rotation = 90 + angleAsDegrees;
        serverCells[0].HpText.rectTransform.rotation = Quaternion.Euler(0f, 0f, (float)rotation);

        for (var i = 1; i < serverCells.Count; i++)
        {
            deltaY = serverCells[i - 1].gameObject.transform.position.y - serverCells[i].gameObject.transform.position.y;
            deltaX = serverCells[i - 1].gameObject.transform.position.x - serverCells[i].gameObject.transform.position.x;
            angle = Mathf.Atan2(deltaY, deltaX);
            angleAsDegrees = 180 / Math.PI * angle;
            rotation = 90 + angleAsDegrees;
            serverCells[i].HpText.rectTransform.rotation = Quaternion.Euler(0f, 0f, (float)rotation);
        }
    }

    #endregion

    #region Buttons

    // called by Button
    public void LoadMainMenu()
    {
        Container.Get<AudioController>().PlaySound(SoundName.ButtonUI);

        // Stopping the countdown first keeps it from calling Restart after the menu load has
        // begun.
        StopReviveDisposable();

        _endGamePanel.SetActive(false);
        Container.Get<LevelController>().LoadMainMenu();
    }

    // called by Button
    public void Restart()
    {
        Container.Get<AudioController>().PlaySound(SoundName.ButtonUI);

        // Also called by the expired countdown, so it stops the timer and its loop sound itself.
        StopReviveDisposable();

        _endGamePanel.SetActive(false);
        Container.Get<LevelController>().LoadNextLevel();
    }

    private void StopReviveDisposable()
    {
        Container.Get<AudioController>().StopLoopSound(SoundName.ReviveTimer);
        _reviveTimerDisposable?.Dispose();
    }

    #endregion

    #region Ads

    public void ReviveWatchAd()
    {
        Container.Get<AudioController>().PlaySound(SoundName.ButtonUI);

        StopReviveDisposable();
        // Time is paused for the ad and set back to 1 only after a finished video or in testing
        // builds.
        Time.timeScale = 0;
        if (Container.Get<LevelController>().IsTestingVersion)
        {
            Container.Get<LevelController>().AttemptCount++;
            // DecreaseHealth is called with the negated MaxHealth before the level is marked
            // active again.
            Container.Get<Virus>().DecreaseHealth(-Container.Get<Virus>().MaxHealth);
            Container.Get<LevelController>().IsLevelActive = true;
            _endGamePanel.SetActive(false);
            Time.timeScale = 1;
            return;
        }

        Container.Get<AdsController>().ShowRewardedVideo(showResult =>
        {
            switch (showResult)
            {
                case ShowResult.Failed:
                    Restart();
                    break;
                case ShowResult.Skipped:
                    // A skipped video changes nothing here: the panel stays up, the countdown
                    // stays stopped and timeScale stays 0.
                    break;
                case ShowResult.Finished:
                    AnalyticsManager.AdWatched();
                    Container.Get<LevelController>().AttemptCount++;
                    Container.Get<Virus>().DecreaseHealth(-Container.Get<Virus>().MaxHealth);
                    Container.Get<LevelController>().IsLevelActive = true;
                    _endGamePanel.SetActive(false);
                    Time.timeScale = 1;
                    break;
            }
        });
    }

    #endregion
}
