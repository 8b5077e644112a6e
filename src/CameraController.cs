using System;
using DG.Tweening;
using SleekRender;
using UnityEngine;

/// <summary>
/// Holds the main camera: frames the virus turned toward the object it aims at, shakes on
/// explosions and gives the pointer's world position.
/// </summary>
public class CameraController : MonoBehaviour, IController
{
	[SerializeField] private Camera _camera;
	[SerializeField] private SleekRenderPostProcess _postProcess;
	[SerializeField] private SpriteRenderer _background;
	[SerializeField] private float _transferDuration = 1f;
	[SerializeField] private float _shakeStrength = 0.2f;
	/// <summary>
	/// The frame's centre lies this far ahead of the virus, as the gizmos of InitialCell and
	/// ServerCell draw it.
	/// </summary>
	private const float FrameOffset = 6.35f;

	public Vector2 WorldMousePos => _camera.ScreenToWorldPoint(Input.mousePosition);

	public Type ControllerType => typeof(CameraController);

	public void SetColorSettings(SleekRenderSettings postEffectSettings, Color backgroundColor, Sprite backgroundTexture)
	{
		_postProcess.settings = postEffectSettings;
		_camera.backgroundColor = backgroundColor;
		_background.sprite = backgroundTexture;
	}

	/// <summary>
	/// Frames the virus turned toward aim (keeping the turn when there is none): smoothly, then
	/// calls back, or at once at level start.
	/// </summary>
	public void OnVirusTransfer(Transform aim, Action onTransferred, bool isSmooth, bool isLevelStart)
	{
		Vector3 virusPosition = Container.Get<Virus>().transform.position;
		Transform cameraTransform = _camera.transform;
		float angle = cameraTransform.eulerAngles.z;
		if (aim != null)
			angle = Mathf.Atan2(aim.position.y - virusPosition.y, aim.position.x - virusPosition.x) * Mathf.Rad2Deg - 90f;
		Vector3 position = virusPosition + Quaternion.Euler(0f, 0f, angle) * new Vector3(0f, FrameOffset, 0f);
		position.z = cameraTransform.position.z;
		cameraTransform.DOKill();
		if (isLevelStart || !isSmooth)
		{
			cameraTransform.position = position;
			cameraTransform.rotation = Quaternion.Euler(0f, 0f, angle);
			onTransferred?.Invoke();
			return;
		}
		cameraTransform.DOBlendableLocalRotateBy(new Vector3(0f, 0f, Mathf.DeltaAngle(cameraTransform.eulerAngles.z, angle)), _transferDuration, RotateMode.FastBeyond360);
		cameraTransform.DOMove(position, _transferDuration).SetEase(Ease.InOutBack).OnComplete(() => onTransferred?.Invoke());
	}

	public void ShakeCamera()
	{
		_camera.transform.DOBlendableMoveBy(new Vector3(_shakeStrength, _shakeStrength, 0f), 0.05f).SetLoops(4, LoopType.Yoyo);
	}

	public void Initialize() { }
	public void OnLevelLoad() { }
	public void EnableController() { }
	public void DisableController() { }
}
