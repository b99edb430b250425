// Stand-in for the Unity engine (UnityEngine.dll), which can't be had here: objects, game objects,
// components and their hierarchy, with Unity's null for destroyed objects. Only what the game's
// scripts use; the frame loop that drives them is in Host.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		private static int nextInstanceId;

		private readonly int instanceId = ++nextInstanceId;
		private string objectName = string.Empty;
		internal bool destroyed;

		public virtual string name {
			get { return objectName; }
			set { objectName = value; }
		}

		public int GetInstanceID()
		{
			return instanceId;
		}

		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}

		private static bool isNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static implicit operator bool(Object o)
		{
			return !isNull(o);
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = isNull(a);
			bool bNull = isNull(b);
			if (aNull || bNull) {
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			if (other == null) {
				return isNull(this);
			}
			Object o = other as Object;
			return !ReferenceEquals(o, null) && this == o;
		}

		public override int GetHashCode()
		{
			return instanceId;
		}

		// Clones a game object (or the object of a component) with its children and components.
		public static Object Instantiate(Object original)
		{
			Component component = original as Component;
			GameObject go = component != null ? component.gameObject : original as GameObject;
			// A game object or a component is needed here; Unity also clones other objects, such
			// as a Material, where this throws.
			if (go == null) {
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			Dictionary<object, object> map = new Dictionary<object, object>();
			GameObject clone = go.cloneTree(map);
			clone.name = go.name + "(Clone)";
			foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map)) {
				if (pair.Key is Component && !(pair.Key is Transform)) {
					copyFields((Component)pair.Key, (Component)pair.Value, map);
				}
			}
			return component != null ? (Object)map[component] : clone;
		}

		// Unity copies the serialized fields of scripts, and the whole state of its own components;
		// references inside the cloned hierarchy point at the clone.
		private static void copyFields(Component source, Component target, Dictionary<object, object> map)
		{
			bool builtIn = source.GetType().Assembly == typeof(Object).Assembly;
			for (Type t = source.GetType(); t != typeof(Component) && t != null; t = t.BaseType) {
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					// Non-public fields are skipped even where marked SerializeField, which Unity
					// does copy.
					if (!builtIn && (!field.IsPublic || field.IsDefined(typeof(NonSerializedAttribute), false))) {
						continue;
					}
					object value = field.GetValue(source);
					// Only arrays get a fresh copy; lists and other class instances stay shared
					// with the original, where Unity's serialization gives the clone new ones.
					Array array = value as Array;
					if (array != null) {
						Array copy = (Array)array.Clone();
						for (int i = 0; i < copy.Length; i++) {
							copy.SetValue(remap(copy.GetValue(i), map), i);
						}
						value = copy;
					} else {
						value = remap(value, map);
					}
					field.SetValue(target, value);
				}
			}
			target.OnCloned();
		}

		private static object remap(object value, Dictionary<object, object> map)
		{
			object mapped;
			if (value != null && map.TryGetValue(value, out mapped)) {
				return mapped;
			}
			return value;
		}

		// The object goes at the end of the frame; a game object with the children it has then.
		public static void Destroy(Object obj)
		{
			Host.destroyLater(obj);
		}

		public static void DestroyObject(Object obj)
		{
			Host.destroyLater(obj);
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in Host.sceneObjectsSnapshot()) {
				if (!go.activeInHierarchy) {
					continue;
				}
				if (type.IsInstanceOfType(go)) {
					found.Add(go);
				}
				foreach (Component c in go.components) {
					if (type.IsInstanceOfType(c)) {
						found.Add(c);
					}
				}
			}
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) {
				result.SetValue(found[i], i);
			}
			return (Object[])result;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		private readonly Transform ownTransform;
		private bool active = true;

		public int layer;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, true)
		{
		}

		// Assets (prefabs loaded from a bundle) are not in the scene.
		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			ownTransform = new Transform();
			ownTransform.gameObject = this;
			components.Add(ownTransform);
			if (inScene) {
				Host.addToScene(this);
			}
		}

		public Transform transform {
			get { return ownTransform; }
		}

		public bool activeSelf {
			get { return active; }
		}

		public bool activeInHierarchy {
			get {
				for (Transform t = ownTransform; t != null; t = t.parent) {
					if (!t.gameObject.active) {
						return false;
					}
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			// Only the flag changes; Unity also calls OnEnable or OnDisable on the object's
			// scripts.
			active = value;
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in Host.sceneObjectsSnapshot()) {
				// Matches the exact name only; Unity also takes a slash-separated path through the
				// hierarchy.
				if (go.name == name && go.activeInHierarchy) {
					return go;
				}
			}
			return null;
		}

		public Component AddComponent(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) {
				if (type.IsInstanceOfType(c) && !c.destroyed) {
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)GetComponent(typeof(T));
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in components) {
				if (c.GetType().Name == type && !c.destroyed) {
					return c;
				}
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			List<T> found = new List<T>();
			collectInChildren(found);
			return found.ToArray();
		}

		private void collectInChildren<T>(List<T> found) where T : Component
		{
			if (!activeInHierarchy) {
				return;
			}
			foreach (Component c in components) {
				if (c is T && !c.destroyed) {
					found.Add((T)c);
				}
			}
			foreach (Transform child in ownTransform) {
				child.gameObject.collectInChildren(found);
			}
		}

		public Renderer renderer {
			get { return GetComponent<Renderer>(); }
		}

		public Camera camera {
			get { return GetComponent<Camera>(); }
		}

		public Animation animation {
			get { return GetComponent<Animation>(); }
		}

		public GUIText guiText {
			get { return GetComponent<GUIText>(); }
		}

		public GUITexture guiTexture {
			get { return GetComponent<GUITexture>(); }
		}

		// Calls the method of that name, private ones included, on every script of this object. A
		// string (as the native app sends) is converted to the parameter's type.
		public void SendMessage(string methodName, object value = null)
		{
			foreach (Component c in components.ToArray()) {
				if (!(c is MonoBehaviour) || c.destroyed) {
					continue;
				}
				MethodInfo method = Host.findMethod(c.GetType(), methodName);
				// With no receiver the message is dropped silently; Unity's default SendMessage
				// logs an error instead.
				if (method == null) {
					continue;
				}
				ParameterInfo[] parameters = method.GetParameters();
				object[] args = new object[parameters.Length];
				if (parameters.Length == 1) {
					Type type = parameters[0].ParameterType;
					if (value is string && type != typeof(string) && typeof(IConvertible).IsAssignableFrom(type)) {
						args[0] = Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
					} else {
						args[0] = value;
					}
				}
				try {
					method.Invoke(c, args);
				} catch (TargetInvocationException e) {
					// As in Unity, the receiver's exception is logged, not passed to the sender.
					Console.Error.WriteLine(e.InnerException);
				}
			}
		}

		internal GameObject cloneTree(Dictionary<object, object> map)
		{
			GameObject clone = new GameObject(name, true);
			clone.layer = layer;
			clone.active = active;
			clone.ownTransform.copyLocal(ownTransform);
			map[this] = clone;
			map[ownTransform] = clone.ownTransform;
			foreach (Component c in components) {
				if (c is Transform || c.destroyed) {
					continue;
				}
				Component copy = clone.AddComponent(c.GetType());
				map[c] = copy;
			}
			foreach (Transform child in ownTransform) {
				GameObject childClone = child.gameObject.cloneTree(map);
				childClone.ownTransform.setParentLocal(clone.ownTransform);
			}
			return clone;
		}
	}

	public class Component : Object
	{
		internal GameObject ownerObject;

		public GameObject gameObject {
			get { return ownerObject; }
			internal set { ownerObject = value; }
		}

		public Transform transform {
			get { return ownerObject.transform; }
		}

		public override string name {
			get { return ownerObject.name; }
			set { ownerObject.name = value; }
		}

		public Component GetComponent(Type type)
		{
			return ownerObject.GetComponent(type);
		}

		public T GetComponent<T>() where T : Component
		{
			return ownerObject.GetComponent<T>();
		}

		public Component GetComponent(string type)
		{
			return ownerObject.GetComponent(type);
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			return ownerObject.GetComponentsInChildren<T>();
		}

		public Renderer renderer {
			get { return ownerObject.renderer; }
		}

		public Camera camera {
			get { return ownerObject.camera; }
		}

		public Animation animation {
			get { return ownerObject.animation; }
		}

		public GUIText guiText {
			get { return ownerObject.guiText; }
		}

		public GUITexture guiTexture {
			get { return ownerObject.guiTexture; }
		}

		// A clone's fields are copied; state that must not be shared is renewed here.
		internal virtual void OnCloned()
		{
		}

		// Built-in components that change over time (animation, audio) step here once a frame.
		internal virtual void OnFrame()
		{
		}
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// A plain field here; in Unity, setting enabled also calls OnEnable or OnDisable.
		/// </summary>
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Host.startCoroutine(this, routine);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo method = Host.findMethod(GetType(), methodName);
			if (method == null) {
				Debug.Log("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object[] args = method.GetParameters().Length == 1 ? new object[] { value } : new object[0];
			Coroutine co = StartCoroutine((IEnumerator)method.Invoke(this, args));
			co.methodName = methodName;
			return co;
		}

		// Stops this behaviour's coroutines that were started by that method name.
		public void StopCoroutine(string methodName)
		{
			Host.stopCoroutines(this, methodName);
		}
	}

	public class Transform : Component, IEnumerable
	{
		private readonly List<Transform> children = new List<Transform>();
		private Transform parentTransform;
		private Vector3 local = Vector3.zero;
		private Vector3 scale = new Vector3(1f, 1f, 1f);

		public Quaternion rotation = Quaternion.identity;

		public Transform parent {
			get { return parentTransform; }
			set {
				// Unity keeps the world position and scale when the parent changes.
				Vector3 world = position;
				Vector3 worldScale = lossyScale;
				setParentLocal(value);
				Vector3 parentScale = parentTransform != null ? parentTransform.lossyScale : new Vector3(1f, 1f, 1f);
				position = world;
				scale = new Vector3(divide(worldScale.x, parentScale.x), divide(worldScale.y, parentScale.y), divide(worldScale.z, parentScale.z));
			}
		}

		internal void setParentLocal(Transform value)
		{
			if (parentTransform != null) {
				parentTransform.children.Remove(this);
			}
			parentTransform = value;
			if (value != null) {
				value.children.Add(this);
			}
		}

		internal void copyLocal(Transform source)
		{
			local = source.local;
			scale = source.scale;
			rotation = source.rotation;
		}

		private static float divide(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		public Vector3 localPosition {
			get { return local; }
			set { local = value; }
		}

		public Vector3 localScale {
			get { return scale; }
			set { scale = value; }
		}

		public Vector3 lossyScale {
			get { return parentTransform == null ? scale : Vector3.Scale(parentTransform.lossyScale, scale); }
		}

		// No rotation is applied to positions: the scenes here are laid out without it.
		public Vector3 position {
			get { return parentTransform == null ? local : parentTransform.position + Vector3.Scale(parentTransform.lossyScale, local); }
			set {
				if (parentTransform == null) {
					local = value;
				} else {
					Vector3 offset = value - parentTransform.position;
					Vector3 s = parentTransform.lossyScale;
					local = new Vector3(divide(offset.x, s.x), divide(offset.y, s.y), divide(offset.z, s.z));
				}
			}
		}

		public int childCount {
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public Transform FindChild(string name)
		{
			foreach (Transform child in children) {
				// Direct children by exact name only; Unity also takes a slash-separated path.
				if (child.name == name) {
					return child;
				}
			}
			return null;
		}

		public IEnumerator GetEnumerator()
		{
			return new List<Transform>(children).GetEnumerator();
		}
	}

	public sealed class Coroutine
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal string methodName;
		internal object waitingFor;
		internal int yieldedFrame;
		internal float resumeTime;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}
}
