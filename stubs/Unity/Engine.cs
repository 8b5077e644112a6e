// Stand-in for the Unity engine's player loop: life cycle messages in Unity's order, copies of objects,
// Destroy at the end of the frame, coroutines, scenes and the frame step. The host (example/) drives it
// through Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	internal static class Engine
	{
		internal static List<GameObject> Objects = new List<GameObject>();
		internal static List<Object> ToDestroy = new List<Object>();
		internal static List<(MonoBehaviour owner, IEnumerator routine, Func<bool> wait)> Routines = new List<(MonoBehaviour, IEnumerator, Func<bool>)>();
		internal static bool Loading, BuildingAssets;
		internal static string PendingScene;
		internal static event Action Tick = () => { };
		private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>A new player: the old objects are gone without messages, as with a closed program.</summary>
		internal static void Reset()
		{
			foreach (var g in Objects)
			{
				g._destroyed = true;
				g._components.ForEach(c => c._destroyed = true);
			}
			Objects.Clear();
			ToDestroy.Clear();
			Routines.Clear();
			PendingScene = null;
		}

		internal static IEnumerable<GameObject> Live() => Objects.ToList();

		internal static void Register(GameObject g)
		{
			g._isAsset = BuildingAssets;
			if (!g._isAsset) Objects.Add(g);
		}

		internal static void Added(Component c)
		{
			if (c is MonoBehaviour && !Loading && !c.gameObject._isAsset && c.gameObject.activeInHierarchy) Awaken(c);
		}

		private static void Awaken(Component c)
		{
			if (!(c is MonoBehaviour mb) || c._destroyed) return;
			if (!mb._awoken)
			{
				mb._awoken = true;
				Send(mb, "Awake");
			}
			if (mb.enabled && !c._destroyed) Send(mb, "OnEnable");
		}

		internal static void Activate(GameObject g)
		{
			if (Loading || g._isAsset) return;
			foreach (var go in g.Hierarchy().Where(x => x.activeInHierarchy).ToList())
				foreach (var c in go._components.ToList()) Awaken(c);
		}

		internal static void Deactivate(GameObject g)
		{
			if (Loading || g._isAsset) return;
			foreach (var go in g.Hierarchy().Where(x => x._active).ToList())
				foreach (var c in go._components.OfType<MonoBehaviour>().Where(m => m._awoken && m.enabled).ToList()) Send(c, "OnDisable");
		}

		internal static void Destroy(Object obj)
		{
			if (obj != null && !ToDestroy.Contains(obj)) ToDestroy.Add(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			if (obj is Component c && !(obj is Transform))
			{
				// Only OnDestroy is sent here, whereas Unity first sends OnDisable to an enabled
				// behaviour on an active object; the same holds for the whole hierarchy below.
				if (c is MonoBehaviour mb && mb._awoken) Send(mb, "OnDestroy");
				c._destroyed = true;
				c.gameObject._components.Remove(c);
				return;
			}
			// A Transform stands for its whole object here, while Unity refuses to destroy a
			// Transform component and logs an error.
			var root = obj is Transform t ? t.gameObject : (GameObject)obj;
			var all = root.Hierarchy().ToList();
			foreach (var g in all)
				foreach (var mb in g._components.OfType<MonoBehaviour>().Where(m => m._awoken).ToList()) Send(mb, "OnDestroy");
			foreach (var g in all)
			{
				g._destroyed = true;
				g._components.ForEach(x => x._destroyed = true);
			}
			root.transform._parent?._children.Remove(root.transform);
			root.transform._parent = null;
			Objects.RemoveAll(g => g._destroyed);
		}

		internal static void DontDestroyOnLoad(Object target)
		{
			var g = target is Component c ? c.gameObject : (GameObject)target;
			while (g.transform.parent != null) g = g.transform.parent.gameObject;
			g._keep = true;
		}

		internal static T Instantiate<T>(T original, Transform parent, (Vector3 position, Quaternion rotation)? place) where T : Object
		{
			var source = original is Component c ? c.gameObject : (GameObject)(Object)original;
			var map = new Dictionary<object, object>();
			var copy = CopyTree(source, map);
			copy.name = source.name + "(Clone)";
			copy.transform._parent = parent;
			parent?._children.Add(copy.transform);
			if (place.HasValue)
			{
				copy.transform.position = place.Value.position;
				copy.transform.rotation = place.Value.rotation;
			}
			foreach (var pair in map.ToList()) CopyFields(pair.Key, pair.Value, map);
			if (copy.activeInHierarchy) Activate(copy);
			return original is Component ? (T)map[original] : (T)(Object)copy;
		}

		private static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
		{
			var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer, _active = source._active };
			map[source] = copy;
			copy._components.Clear();
			foreach (var c in source._components)
			{
				var cc = (Component)Activator.CreateInstance(c.GetType());
				cc._gameObject = copy;
				copy._components.Add(cc);
				map[c] = cc;
			}
			var t = (Transform)map[source.transform];
			t.localPosition = source.transform.localPosition;
			t.localRotation = source.transform.localRotation;
			t.localScale = source.transform.localScale;
			foreach (var child in source.transform._children)
			{
				var cc = CopyTree(child.gameObject, map);
				cc.transform._parent = t;
				t._children.Add(cc.transform);
			}
			return copy;
		}

		private static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (; type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly) yield return f;
		}

		private static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			if (from is GameObject || from is Transform) return;
			if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
			foreach (var f in SerializedFields(from.GetType()))
				if (Copyable(f.FieldType)) f.SetValue(to, CopyValue(f.GetValue(from), map));
		}

		private static bool Copyable(Type type) =>
			!typeof(Delegate).IsAssignableFrom(type) && !type.IsInterface && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>));

		private static object CopyValue(object value, Dictionary<object, object> map)
		{
			switch (value)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
				case string _: return value;
				case IList list when value.GetType().IsArray || value.GetType().IsGenericType:
					var type = value.GetType();
					var copy = type.IsArray ? (IList)Array.CreateInstance(type.GetElementType(), list.Count) : (IList)Activator.CreateInstance(type);
					for (int i = 0; i < list.Count; i++)
						if (type.IsArray) copy[i] = CopyValue(list[i], map); else copy.Add(CopyValue(list[i], map));
					return copy;
			}
			var t = value.GetType();
			// Here a non-serializable class value is shared with the original. Unity does not
			// serialize such a field, so its copy keeps the field's initial value.
			if (t.IsPrimitive || t.IsEnum || !t.IsDefined(typeof(SerializableAttribute))) return value;
			var result = Activator.CreateInstance(t, true) ?? value;
			foreach (var f in SerializedFields(t))
				if (Copyable(f.FieldType)) f.SetValue(result, CopyValue(f.GetValue(value), map));
			return result;
		}

		/// <summary>Calls a message by name, private ones too; an exception is logged and the frame goes on.</summary>
		internal static void Send(Component target, string message, params object[] args)
		{
			var key = (target.GetType(), message);
			if (!Methods.TryGetValue(key, out var method))
			{
				for (var t = target.GetType(); t != null && method == null; t = t.BaseType)
					method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
				Methods[key] = method;
			}
			if (method == null) return;
			try { method.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		/// <summary>Runs a callback; an exception is logged and the frame goes on, as in Unity.</summary>
		internal static bool Guard(Action action)
		{
			try { action(); return true; }
			catch (Exception e) { Debug.LogException(e); return false; }
		}

		internal static void SendToObject(GameObject g, string message, params object[] args)
		{
			foreach (var c in g._components.OfType<MonoBehaviour>().ToList())
				if (!c._destroyed) Send(c, message, args);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
				return null;
			}
			Advance((owner, routine, null));
			return new Coroutine();
		}

		private static void Advance((MonoBehaviour owner, IEnumerator routine, Func<bool> wait) r)
		{
			bool more;
			try { more = r.routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); return; }
			if (!more) return;
			Func<bool> wait = null;
			// Any other yield, a nested routine or a Coroutine included, waits just one frame
			// here, whereas Unity runs a nested routine to its end first.
			switch (r.routine.Current)
			{
				case WaitForSeconds w:
					float end = Time.time + w.Seconds;
					wait = () => Time.time >= end;
					break;
				case WaitUntil u: wait = u.Predicate; break;
			}
			Routines.Add((r.owner, r.routine, wait));
		}

		internal static void Step(float dt)
		{
			Time.Advance(dt);
			Input.BeginFrame();
			if (Time.timeScale > 0) Physics2D.Step();
			Input.SendMouseMessages();
			var behaviours = Live().Where(g => g.activeInHierarchy).SelectMany(g => g._components).OfType<MonoBehaviour>().ToList();
			foreach (var mb in behaviours.Where(m => !m._started))
				if (!mb._destroyed && mb.enabled && mb._awoken && mb.gameObject.activeInHierarchy)
				{
					mb._started = true;
					Send(mb, "Start");
				}
			foreach (var mb in behaviours)
				if (!mb._destroyed && mb.enabled && mb._started && mb.gameObject.activeInHierarchy) Send(mb, "Update");
			var routines = Routines.ToList();
			Routines.Clear();
			foreach (var r in routines)
			{
				if (r.owner == null || !r.owner.gameObject.activeInHierarchy) continue;
				if (r.wait == null || r.wait()) Advance(r); else Routines.Add(r);
			}
			Tick();
			GUI.Labels.Clear();
			// OnGUI is sent once a frame here, while Unity sends it at least twice, once for its
			// layout event and once for its repaint event.
			foreach (var mb in behaviours)
				if (!mb._destroyed && mb.enabled && mb.gameObject.activeInHierarchy) Send(mb, "OnGUI");
			EndOfFrame();
		}

		internal static void EndOfFrame()
		{
			while (ToDestroy.Count > 0)
			{
				var list = ToDestroy.ToList();
				ToDestroy.Clear();
				list.ForEach(DestroyNow);
			}
			if (PendingScene != null)
			{
				var name = PendingScene;
				PendingScene = null;
				LoadNow(name);
			}
		}

		internal static void LoadNow(string sceneName)
		{
			if (!SceneManager.Builders.ContainsKey(sceneName))
			{
				Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			foreach (var g in Live().Where(g => g.transform.parent == null && !g._keep)) DestroyNow(g);
			var scene = new Scene(sceneName, SceneManager.Builders.Keys.ToList().IndexOf(sceneName));
			SceneManager.Active = scene;
			Loading = true;
			var before = Objects.ToList();
			try { SceneManager.Builders[sceneName](); }
			finally { Loading = false; }
			foreach (var g in Objects.Except(before).Where(g => g.transform.parent == null).ToList())
				if (g.activeInHierarchy) Activate(g);
			SceneManager.RaiseLoaded(scene);
		}
	}

	public sealed class WaitForSeconds { internal readonly float Seconds; public WaitForSeconds(float seconds) { Seconds = seconds; } }
	public sealed class WaitUntil { internal readonly Func<bool> Predicate; public WaitUntil(Func<bool> predicate) { Predicate = predicate; } }

	/// <summary>What the host (Unity's player, here the example) uses to run the game.</summary>
	public static class Host
	{
		public static float FrameTime = 1f / 60f;

		/// <summary>A new player: no objects, scenes, time, input, prefs read anew from their file.</summary>
		public static void Reset(int seed = 0)
		{
			Engine.Reset();
			SceneManager.Reset();
			Time.Reset();
			Input.Reset();
			Physics2D.Reset();
			Resources.Assets.Clear();
			Application.Reset();
			PlayerPrefs.Load();
			Random.Seed(seed);
			UniRx.FrameClock.Reset();
			DG.Tweening.DOTween.Reset();
			Facebook.Unity.FB.Reset();
			Advertisements.Advertisement.Reset();
		}

		/// <summary>Objects made inside build are prefabs: assets that get no life-cycle call.</summary>
		public static T Prefab<T>(Func<T> build)
		{
			Engine.BuildingAssets = true;
			try { return build(); }
			finally { Engine.BuildingAssets = false; }
		}

		public static void RegisterScene(string name, Action build) => SceneManager.Builders[name] = build;
		public static void RegisterResource(string path, Object asset) => Resources.Assets[path] = asset;
		public static void SetLayers(params string[] userLayers) => LayerMask.SetUserLayers(userLayers);
		public static void LoadScene(string name) => Engine.LoadNow(name);

		public static void Step() => Engine.Step(FrameTime);
		public static void Run(float seconds)
		{
			for (float t = 0; t < seconds && !Application.QuitRequested; t += FrameTime) Step();
		}

		public static void SetPointer(Vector2 screen) => Input.mousePosition = screen;
		public static void SetButton(bool down) => Input.NextButton = down;
		public static void PressKey(KeyCode key) => Input.NextKeys.Add(key);

		public static Advertisements.ShowResult AdResult
		{
			get => Advertisements.Advertisement.Result;
			set => Advertisements.Advertisement.Result = value;
		}
	}
}
