/*
 * Fades a full-screen image between transparent and opaque black with DOTween, optionally after a
 * UniRx timer delay, and runs a callback when the tween completes. IsEnabled changes when a fade
 * starts, not when it ends, so LevelController's scene-loading methods return early from the start
 * of a fade-in until a fade-out begins. On each level start it fades the screen away after
 * _fadeAwayDelay and then invokes LevelController's OnLevelAwake, which marks the level active.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class FadeController : MonoBehaviour, IController {
	public Canvas FadeCanvas;
	[SerializeField] private Image _fadeImage;
	/// <summary>
	/// Both times are in milliseconds and are divided by 1000.0f for DOTween, so 1000 gives a
	/// one-second tween.
	/// </summary>
	[SerializeField] private int _fadeTransitionTime = 1000;
	[SerializeField] private int _fadeAwayDelay = 1000;
	private Color _disabledColor = new Color(0, 0, 0, 0);
	private Color _enabledColor = new Color(0, 0, 0, 1);
	public bool IsEnabled;

	public System.Type ControllerType { get { return typeof(FadeController); } }

	public void Initialize() {
		Container.Get<LevelController>().OnLevelStart += OnLevelLoad;
	}
	public void OnLevelLoad() {
		DisableFade(_fadeAwayDelay, () => Container.Get<LevelController>().OnLevelAwake.Invoke());
	}
	public void EnableController() {
	}
	public void DisableController() {
	}
	/// <summary>
	/// Enables the fade image on screen.
	/// </summary>
	/// <param name="delayMs"> delay before starting in ms </param> 
	/// <param name="onEnabled"> action on start </param> 
	public void EnableFade(int delayMs = 0, Action onEnabled = null) {
		// A second call while already enabled returns at once and never runs its onEnabled
		// callback.
		if (IsEnabled) return;
		IsEnabled = true;
		// The image blocks UI raycasts while it is dark, and this is cleared only when a fade-out
		// tween completes.
		_fadeImage.raycastTarget = true;
		if (delayMs == 0) {
			_fadeImage.DOColor(_enabledColor, _fadeTransitionTime / 1000.0f).OnComplete(() => onEnabled?.Invoke());
		} else {
			TimeSpan timeSpan = new TimeSpan(0, 0, 0, 0, delayMs);
			Observable.Timer(timeSpan).Subscribe(x => {
				_fadeImage.DOColor(_enabledColor, _fadeTransitionTime / 1000.0f).OnComplete(() => onEnabled?.Invoke());
			});
		}
	}
	/// <summary>
	/// Disables the fade image.
	/// </summary>
	/// <param name="delayMs"> delay before starting in ms </param> 
	/// <param name="onDisabled"> action on start </param>
	public void DisableFade(int delayMs = 0, Action onDisabled = null) {
		// When the screen is already clear, no tween runs, but the callback still fires after a
		// fixed one second, whatever delayMs is, so OnLevelAwake is still raised on level start.
		if (!IsEnabled) {
			Observable.Timer(System.TimeSpan.FromSeconds(1)).Subscribe(x => {
				onDisabled?.Invoke();
			});
			return;
		}
		IsEnabled = false;
		if (delayMs == 0) {
			_fadeImage.DOColor(_disabledColor, _fadeTransitionTime / 1000.0f).OnComplete(() => {
					_fadeImage.raycastTarget = false;
					onDisabled?.Invoke();
			});
		} else {
			TimeSpan timeSpan = new TimeSpan(0, 0, 0, 0, delayMs);
			Observable.Timer(timeSpan).Subscribe(x => {
				_fadeImage.DOColor(_disabledColor, _fadeTransitionTime / 1000.0f).OnComplete(() => {
									_fadeImage.raycastTarget = false;
									onDisabled?.Invoke();
				});
			});
		}
	}
}
