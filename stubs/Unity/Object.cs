// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Transform):
// a plain replacement that lets the game's scripts run outside Unity. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		internal bool _destroyed;
		private string _name;
		public virtual string name { get => _name; set => _name = value; }

		private static bool IsNull(Object o) => (object)o == null || o._destroyed;
		public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);
		public override string ToString() => name;

		public static void Destroy(Object obj) => Engine.Destroy(obj);
		public static void DontDestroyOnLoad(Object target) => Engine.DontDestroyOnLoad(target);

		public static T Instantiate<T>(T original) where T : Object => Engine.Instantiate(original, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Instantiate(original, parent, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Engine.Instantiate(original, null, (position, rotation));
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Engine.Instantiate(original, parent, (position, rotation));

		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object =>
			Engine.Live().Where(g => g.activeInHierarchy).SelectMany(g => g._components).OfType<T>().ToArray();
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal bool _active = true;
		internal bool _isAsset;
		internal bool _keep;
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			Engine.Register(this);
			AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
			foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(type);
		}

		public Transform transform => (Transform)_components[0];
		public GameObject gameObject => this;
		public bool activeSelf => _active;
		public bool activeInHierarchy => _active && !_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (_active == value) return;
			bool was = activeInHierarchy;
			_active = value;
			if (!was && activeInHierarchy) Engine.Activate(this);
			else if (was && !activeInHierarchy) Engine.Deactivate(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			var component = (Component)Activator.CreateInstance(type);
			component._gameObject = this;
			_components.Add(component);
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(required.Type) == null) AddComponent(required.Type);
			Engine.Added(component);
			return component;
		}

		public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();
		public Component GetComponent(Type type) => _components.FirstOrDefault(type.IsInstanceOfType);
		public T[] GetComponents<T>() => _components.OfType<T>().ToArray();
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
			Hierarchy().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g._components.OfType<T>()).ToArray();

		internal IEnumerable<GameObject> Hierarchy()
		{
			yield return this;
			foreach (var child in transform._children.ToList())
				foreach (var g in child.gameObject.Hierarchy()) yield return g;
		}
	}

	public class Component : Object
	{
		internal GameObject _gameObject;
		public override string name { get => _gameObject.name; set => _gameObject.name = value; }
		public GameObject gameObject => _gameObject;
		public Transform transform => _gameObject.transform;
		public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
		public T GetComponent<T>() => _gameObject.GetComponent<T>();
		public Component GetComponent(Type type) => _gameObject.GetComponent(type);
		public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
		public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
	}

	public class Behaviour : Component
	{
		private bool _enabled = true;
		public bool enabled
		{
			get => _enabled;
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (this is MonoBehaviour m && m._awoken && _gameObject.activeInHierarchy)
					Engine.Send(this, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken, _started;
		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
	}

	public class Transform : Component
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent { get => _parent; set => SetParent(value); }
		public int childCount => _children.Count;
		public Transform GetChild(int index) => _children[index];

		public void SetParent(Transform newParent, bool worldPositionStays = true)
		{
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			bool was = gameObject.activeInHierarchy;
			_parent?._children.Remove(this);
			_parent = newParent;
			newParent?._children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 parentScale = _parent == null ? Vector3.one : _parent.lossyScale;
				localScale = new Vector3(scale.x / parentScale.x, scale.y / parentScale.y, scale.z / parentScale.z);
			}
			bool now = gameObject.activeInHierarchy;
			if (!was && now) Engine.Activate(gameObject);
			else if (was && !now) Engine.Deactivate(gameObject);
		}

		public Vector3 position
		{
			get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
			set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => _parent == null ? localRotation : _parent.rotation * localRotation;
			set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

		public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);
		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (point - position), scale = lossyScale;
			return new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
		}
		public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
	}

	/// <summary>
	/// This type has no members of its own, unlike Unity's RectTransform, which has anchors, pivot
	/// and sizeDelta.
	/// </summary>
	public class RectTransform : Transform { }
	public sealed class Coroutine { internal Coroutine() { } }

	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class SpaceAttribute : Attribute { }
	/// <summary>
	/// Header, Tooltip and Range drop their arguments here, unlike Unity, where header, tooltip,
	/// min and max are readable fields.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
	[AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	/// <summary>
	/// This attribute takes only one type, unlike Unity, whose RequireComponent also accepts a
	/// second and a third type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute { public readonly Type Type; public RequireComponent(Type type) { Type = type; } }
}
