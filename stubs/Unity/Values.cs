// Stand-in for Unity's rendering, audio and UI components: they hold the values the game sets and
// remember what was played; nothing is drawn or heard.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
	public class Sprite : Object { }
	public class AudioClip : Object { }
	public class Material : Object { public Color color = Color.white; }

	public class Renderer : Behaviour
	{
		private Material _material;
		/// <summary>
		/// Reading material here lazily makes a fresh white Material and keeps it, whereas Unity
		/// returns an instance copied from the renderer's shared material.
		/// </summary>
		public Material material { get => _material ?? (_material = new Material()); set => _material = value; }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public int sortingOrder;
	}

	public class LineRenderer : Renderer
	{
		private Vector3[] _positions = new Vector3[0];
		public AnimationCurve widthCurve = new AnimationCurve();
		public Gradient colorGradient = new Gradient();
		public int positionCount { get => _positions.Length; set => Array.Resize(ref _positions, value); }
		public void SetPositions(Vector3[] positions) => Array.Copy(positions, _positions, Math.Min(positions.Length, _positions.Length));
		public Vector3[] Positions => (Vector3[])_positions.Clone();
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public int PlayCount { get; private set; }
		public Color startColor = Color.white;
		public void Play(bool withChildren = true) { isPlaying = true; PlayCount++; }
		public void Stop(bool withChildren = true) => isPlaying = false;
		/// <summary>
		/// Clear does nothing in this stub, while Unity's Clear removes the system's live
		/// particles.
		/// </summary>
		public void Clear(bool withChildren = true) { }
	}

	public class Animator : Behaviour
	{
		public readonly HashSet<string> Triggers = new HashSet<string>();
		/// <summary>
		/// Triggers stay in the set until ResetTrigger is called, whereas Unity's Animator consumes
		/// a trigger once a transition uses it.
		/// </summary>
		public void SetTrigger(string name) => Triggers.Add(name);
		public void ResetTrigger(string name) => Triggers.Remove(name);
	}

	public class AudioListener : Behaviour { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		public bool loop;
		public bool isPlaying { get; private set; }
		/// <summary>Every clip this source has played, one shots and Play alike, with its volume.</summary>
		public readonly List<(AudioClip Clip, float Volume)> Played = new List<(AudioClip, float)>();
		public void PlayOneShot(AudioClip clip, float volumeScale = 1) => Played.Add((clip, volumeScale));
		public void Play() { isPlaying = true; Played.Add((clip, volume)); }
		public void Stop() => isPlaying = false;
	}

	public class Camera : Behaviour
	{
		public bool orthographic = true;
		public float orthographicSize = 10;
		public Color backgroundColor;
		public Rect rect = new Rect(0, 0, 1, 1);
		public static Camera main
		{
			get
			{
				foreach (var camera in Object.FindObjectsOfType<Camera>())
					if (camera.enabled && camera.tag == "MainCamera") return camera;
				return null;
			}
		}
		private Vector2 Extent => new Vector2(orthographicSize * Screen.width / Screen.height, orthographicSize);
		/// <summary>
		/// This stub always maps with orthographic math over the full screen and ignores
		/// orthographic and rect, both of which Unity's Camera takes into account.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 screen)
		{
			var local = new Vector3((screen.x / Screen.width * 2 - 1) * Extent.x, (screen.y / Screen.height * 2 - 1) * Extent.y, screen.z);
			return transform.position + transform.rotation * local;
		}
		public Vector3 WorldToScreenPoint(Vector3 world)
		{
			var local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
			return new Vector3((local.x / Extent.x + 1) / 2 * Screen.width, (local.y / Extent.y + 1) / 2 * Screen.height, local.z);
		}
	}

	public class Canvas : Behaviour { }

	public static class Screen
	{
		/// <summary>
		/// These are fixed, writable portrait sizes, whereas Unity's Screen reports the real
		/// display and cannot be set.
		/// </summary>
		public static int width = 1080, height = 1920;
	}

	public enum TextAnchor { UpperLeft }

	public class GUIStyleState { public Color textColor; }

	public class GUIStyle
	{
		public TextAnchor alignment;
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState();
	}

	public static class GUI
	{
		/// <summary>The labels drawn in this frame's OnGUI calls.</summary>
		public static readonly List<string> Labels = new List<string>();
		public static void Label(Rect position, string text, GUIStyle style) => Labels.Add(text);
	}

	/// <summary>Editor-only drawing: nothing happens outside Unity's editor.</summary>
	public static class Gizmos
	{
		public static Color color;
		public static Matrix4x4 matrix;
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}
}

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEvent
	{
		private readonly List<Action> _listeners = new List<Action>();
		public void AddListener(Action call) => _listeners.Add(call);
		public void Invoke() => _listeners.ToArray().ForEach(l => l());
	}

	[Serializable]
	public class UnityEvent<T>
	{
		private readonly List<Action<T>> _listeners = new List<Action<T>>();
		public void AddListener(Action<T> call) => _listeners.Add(call);
		public void RemoveListener(Action<T> call) => _listeners.Remove(call);
		public void Invoke(T value) => _listeners.ToArray().ForEach(l => l(value));
	}

	internal static class ArrayExtension
	{
		internal static void ForEach<T>(this T[] items, Action<T> action) => Array.ForEach(items, action);
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : Behaviour { }
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;
		public RectTransform rectTransform => transform as RectTransform;
	}

	public class Text : Graphic { public string text = ""; }

	public class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount = 1;
	}

	public class Selectable : Behaviour { public bool interactable = true; }

	public class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		[SerializeField] private bool m_IsOn;
		public bool isOn
		{
			get => m_IsOn;
			set
			{
				if (m_IsOn == value) return;
				m_IsOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class ScrollRect : Behaviour
	{
		public RectTransform content;
		public Vector2 normalizedPosition;
	}
}
