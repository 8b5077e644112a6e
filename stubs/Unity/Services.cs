// Stand-in for Unity's services: time, input, scenes, resources, player prefs (kept in a JSON file),
// JsonUtility, Debug and Application.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Time
	{
		public static float time, deltaTime, unscaledDeltaTime, timeScale = 1;
		/// <summary>
		/// This returns the raw deltaTime, unlike Unity, which returns a smoothed value.
		/// </summary>
		public static float smoothDeltaTime => deltaTime;
		internal static void Reset() { time = deltaTime = unscaledDeltaTime = 0; timeScale = 1; }
		internal static void Advance(float dt)
		{
			unscaledDeltaTime = dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
		}
	}

	/// <summary>
	/// Only two keys exist, and their values are 0 and 1, unlike Unity, where Space is 32 and
	/// Escape is 27.
	/// </summary>
	public enum KeyCode { Space, Escape }

	public static class Input
	{
		public static Vector3 mousePosition;
		internal static bool NextButton;
		internal static readonly HashSet<KeyCode> NextKeys = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();
		private static bool _button, _down, _up;
		private static GameObject _mouseTarget;

		internal static void Reset()
		{
			mousePosition = Vector3.zero;
			NextButton = _button = _down = _up = false;
			NextKeys.Clear();
			_keysDown.Clear();
			_mouseTarget = null;
		}

		internal static void BeginFrame()
		{
			_down = NextButton && !_button;
			_up = !NextButton && _button;
			_button = NextButton;
			_keysDown.Clear();
			_keysDown.UnionWith(NextKeys);
			NextKeys.Clear();
		}

		/// <summary>OnMouseDown goes to the object whose collider is under the pointer, OnMouseUp to the same one.</summary>
		internal static void SendMouseMessages()
		{
			var camera = Camera.main;
			if (_down && camera != null)
			{
				_mouseTarget = Physics2D.OverlapPoint(camera.ScreenToWorldPoint(mousePosition))?.gameObject;
				if (_mouseTarget != null) Engine.SendToObject(_mouseTarget, "OnMouseDown");
			}
			if (_up && _mouseTarget != null)
			{
				Engine.SendToObject(_mouseTarget, "OnMouseUp");
				_mouseTarget = null;
			}
		}

		/// <summary>
		/// Only button 0 is tracked here, so buttons 1 and 2 always read false, unlike Unity, which
		/// reports the right and middle buttons too.
		/// </summary>
		public static bool GetMouseButton(int button) => button == 0 && _button;
		public static bool GetMouseButtonDown(int button) => button == 0 && _down;
		public static bool GetMouseButtonUp(int button) => button == 0 && _up;
		public static bool GetKeyDown(KeyCode key) => _keysDown.Contains(key);
	}

	public static class Debug
	{
		/// <summary>Each line logged, with its kind: Log, Warning, Error or Exception.</summary>
		public static event Action<string, string> Logged = (kind, message) => { };
		private static void Write(string kind, object message)
		{
			Console.Error.WriteLine($"[{kind}] {message}");
			Logged(kind, message?.ToString());
		}
		public static void Log(object message) => Write("Log", message);
		public static void LogWarning(object message) => Write("Warning", message);
		public static void LogError(object message) => Write("Error", message);
		public static void LogException(Exception exception) => Write("Exception", exception);
	}

	public static class Application
	{
		/// <summary>
		/// This is a fixed string, unlike Unity, which reads the version from the project settings.
		/// </summary>
		public static string version = "1.0";
		public static bool QuitRequested { get; private set; }
		public static readonly List<string> OpenedUrls = new List<string>();
		internal static void Reset() { QuitRequested = false; OpenedUrls.Clear(); }
		/// <summary>
		/// This only sets a flag for the host to check and does not stop the process, unlike Unity,
		/// which closes the player.
		/// </summary>
		public static void Quit() => QuitRequested = true;
		public static void OpenURL(string url)
		{
			OpenedUrls.Add(url);
			Debug.Log("Open URL: " + url);
		}
	}

	public class ScriptableObject : Object
	{
		/// <summary>
		/// Awake and OnEnable are not called on the new instance, unlike Unity's CreateInstance,
		/// which calls them.
		/// </summary>
		public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
	}

	public static class Resources
	{
		internal static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();

		/// <summary>Host-registered assets, or a data file Resources/PATH.json beside the program read into T.</summary>
		public static T Load<T>(string path) where T : Object
		{
			if (!Assets.TryGetValue(path, out var asset))
			{
				var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
				if (!typeof(ScriptableObject).IsAssignableFrom(typeof(T)) || !File.Exists(file)) return null;
				asset = (Object)Activator.CreateInstance(typeof(T));
				asset.name = path;
				JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
				Assets[path] = asset;
			}
			return asset as T;
		}
	}

	/// <summary>Keys kept in a JSON file: $PLAYERPREFS_PATH, else playerprefs.json beside the program.</summary>
	public static class PlayerPrefs
	{
		private static Dictionary<string, JsonNode> _values = new Dictionary<string, JsonNode>();
		public static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS_PATH") ?? Path.Combine(AppContext.BaseDirectory, "playerprefs.json");

		internal static void Load()
		{
			_values = new Dictionary<string, JsonNode>();
			if (!File.Exists(FilePath)) return;
			foreach (var pair in JsonNode.Parse(File.ReadAllText(FilePath)).AsObject())
				_values[pair.Key] = pair.Value?.DeepClone();
		}

		private static void Set(string key, JsonNode value)
		{
			_values[key] = value;
			var json = new JsonObject();
			foreach (var pair in _values) json[pair.Key] = pair.Value?.DeepClone();
			// The whole file is rewritten on every SetInt and SetString, unlike Unity, which
			// writes to disk on Save or when the application quits.
			File.WriteAllText(FilePath, json.ToJsonString());
		}

		public static bool HasKey(string key) => _values.ContainsKey(key);
		public static int GetInt(string key, int defaultValue = 0) => _values.TryGetValue(key, out var v) ? v.GetValue<int>() : defaultValue;
		public static string GetString(string key, string defaultValue = "") => _values.TryGetValue(key, out var v) ? v.GetValue<string>() : defaultValue;
		public static void SetInt(string key, int value) => Set(key, JsonValue.Create(value));
		public static void SetString(string key, string value) => Set(key, JsonValue.Create(value));
	}

	/// <summary>Reads and writes the public and [SerializeField] fields of plain classes.</summary>
	public static class JsonUtility
	{
		/// <summary>
		/// Fields that hold UnityEngine.Object references are skipped here, unlike Unity, which
		/// writes them as instance IDs. Nested classes also need no [Serializable] attribute here,
		/// unlike Unity, which requires it.
		/// </summary>
		private static IEnumerable<FieldInfo> Fields(Type type) => type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
			.Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !typeof(Object).IsAssignableFrom(f.FieldType));

		public static string ToJson(object obj) => Write(obj).ToJsonString();
		public static T FromJson<T>(string json) => (T)Read(JsonNode.Parse(json), typeof(T));
		public static void FromJsonOverwrite(string json, object target) => Fill(JsonNode.Parse(json).AsObject(), target);

		private static JsonNode Write(object value)
		{
			switch (value)
			{
				case null: return null;
				case string s: return JsonValue.Create(s);
				case bool b: return JsonValue.Create(b);
				case Enum e: return JsonValue.Create(Convert.ToInt32(e));
				case int i: return JsonValue.Create(i);
				case float f: return JsonValue.Create(f);
				case IList list: return new JsonArray(list.Cast<object>().Select(Write).ToArray());
			}
			var obj = new JsonObject();
			foreach (var f in Fields(value.GetType())) obj[f.Name] = Write(f.GetValue(value));
			return obj;
		}

		private static object Read(JsonNode node, Type type)
		{
			if (node == null) return null;
			if (type == typeof(string)) return node.GetValue<string>();
			if (type.IsEnum) return Enum.ToObject(type, node.GetValue<int>());
			if (type.IsPrimitive) return Convert.ChangeType(node.GetValue<double>(), type);
			if (typeof(IList).IsAssignableFrom(type))
			{
				var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				var items = node.AsArray().Select(n => Read(n, element)).ToList();
				if (type.IsArray)
				{
					var array = Array.CreateInstance(element, items.Count);
					for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
					return array;
				}
				var list = (IList)Activator.CreateInstance(type);
				items.ForEach(x => list.Add(x));
				return list;
			}
			var result = type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
			Fill(node.AsObject(), result);
			return result;
		}

		private static void Fill(JsonObject json, object target)
		{
			foreach (var f in Fields(target.GetType()))
				if (json.TryGetPropertyValue(f.Name, out var value)) f.SetValue(target, Read(value, f.FieldType));
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public string name { get; }
		public int buildIndex { get; }
		internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
	}

	public static class SceneManager
	{
		internal static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
		internal static Scene Active;
		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		internal static void Reset()
		{
			Builders.Clear();
			Active = default;
			sceneLoaded = null;
		}
		internal static void RaiseLoaded(Scene scene)
		{
			// Every handler gets LoadSceneMode.Single, unlike Unity, which passes the mode the
			// scene was actually loaded with.
			foreach (Action<Scene, LoadSceneMode> handler in sceneLoaded?.GetInvocationList() ?? new Delegate[0])
				Engine.Guard(() => handler(scene, LoadSceneMode.Single));
		}
		public static Scene GetActiveScene() => Active;
		public static void LoadScene(string sceneName) => Engine.PendingScene = sceneName;
		public static void LoadScene(int sceneBuildIndex)
		{
			if (sceneBuildIndex >= 0 && sceneBuildIndex < Builders.Count) LoadScene(Builders.Keys.ElementAt(sceneBuildIndex));
			else Debug.LogError($"Scene with build index {sceneBuildIndex} couldn't be loaded.");
		}
	}
}
