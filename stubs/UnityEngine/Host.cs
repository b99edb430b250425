// Stand-in for the Unity player loop: the host (the example program or a test) runs one frame a
// call, presses the screen and sets its size. A frame runs Start of scripts new to the scene,
// Update, the built-in components, coroutines, LateUpdate, then the deferred destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Host
	{
		private static readonly List<GameObject> scene = new List<GameObject>();
		private static readonly List<Object> pendingDestroy = new List<Object>();
		private static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		private static bool pressPending;
		private static Vector3 pressPosition;

		public static void SetScreenSize(int width, int height)
		{
			Screen.width = width;
			Screen.height = height;
		}

		// A press at a screen point (origin bottom left, as Unity's) during the next frame.
		public static void Press(float x, float y)
		{
			pressPending = true;
			pressPosition = new Vector3(x, y, 0f);
		}

		// Empties the scene, as loading a new level does, and starts time again.
		public static void Reset()
		{
			foreach (GameObject go in scene) {
				markDestroyed(go);
			}
			scene.Clear();
			pendingDestroy.Clear();
			coroutines.Clear();
			pressPending = false;
			Time.reset();
			Application.targetFrameRate = -1;
		}

		public static void RunFrame()
		{
			Time.advance();
			Input.pressed = pressPending;
			Input.position = pressPosition;
			pressPending = false;

			List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
			foreach (GameObject go in sceneObjectsSnapshot()) {
				if (!go.activeInHierarchy) {
					continue;
				}
				foreach (Component c in go.components) {
					MonoBehaviour b = c as MonoBehaviour;
					if (b != null && !b.destroyed && b.enabled) {
						behaviours.Add(b);
					}
				}
			}
			foreach (MonoBehaviour b in behaviours) {
				if (!b.started && isLive(b)) {
					b.started = true;
					call(b, "Start");
				}
			}
			foreach (MonoBehaviour b in behaviours) {
				if (isLive(b)) {
					call(b, "Update");
				}
			}
			// Built-in components such as Animation and AudioSource step here, before coroutines
			// resume. Unity resumes coroutines after Update and runs its internal animation update
			// after them, so here an animation event comes before a coroutine's step in the same
			// frame.
			foreach (GameObject go in sceneObjectsSnapshot()) {
				if (!go.activeInHierarchy) {
					continue;
				}
				foreach (Component c in go.components.ToArray()) {
					if (!c.destroyed) {
						c.OnFrame();
					}
				}
			}
			stepCoroutines();
			foreach (MonoBehaviour b in behaviours) {
				if (isLive(b)) {
					call(b, "LateUpdate");
				}
			}
			processDestroys();
			Input.pressed = false;
		}

		private static bool isLive(MonoBehaviour b)
		{
			return b && b.enabled && b.gameObject.activeInHierarchy;
		}

		private static void call(MonoBehaviour b, string name)
		{
			MethodInfo method = findMethod(b.GetType(), name);
			if (method == null || method.GetParameters().Length != 0) {
				return;
			}
			try {
				method.Invoke(b, null);
			} catch (TargetInvocationException e) {
				// As in Unity, an exception ends this call only; the frame goes on.
				Console.Error.WriteLine(e.InnerException);
			}
		}

		// Instance methods by name, private ones of base classes included.
		internal static MethodInfo findMethod(Type type, string name)
		{
			string key = type.FullName + "." + name;
			MethodInfo found;
			if (methods.TryGetValue(key, out found)) {
				return found;
			}
			for (Type t = type; t != null && found == null; t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name == name && m.GetParameters().Length <= 1) {
						found = m;
						break;
					}
				}
			}
			methods[key] = found;
			return found;
		}

		internal static void addToScene(GameObject go)
		{
			scene.Add(go);
		}

		internal static List<GameObject> sceneObjectsSnapshot()
		{
			List<GameObject> live = new List<GameObject>();
			foreach (GameObject go in scene) {
				if (!go.destroyed) {
					live.Add(go);
				}
			}
			return live;
		}

		internal static void destroyLater(Object obj)
		{
			if (obj == null || pendingDestroy.Contains(obj)) {
				return;
			}
			pendingDestroy.Add(obj);
		}

		private static void processDestroys()
		{
			List<Object> list = new List<Object>(pendingDestroy);
			pendingDestroy.Clear();
			foreach (Object obj in list) {
				if (obj.destroyed) {
					continue;
				}
				GameObject go = obj as GameObject;
				Component c = obj as Component;
				if (go != null) {
					go.transform.setParentLocal(null);
					markDestroyed(go);
					scene.RemoveAll(o => o.destroyed);
				} else if (c != null && !(c is Transform)) {
					c.gameObject.components.Remove(c);
					c.destroyed = true;
				} else if (c == null) {
					obj.destroyed = true;
				}
			}
		}

		private static void markDestroyed(GameObject go)
		{
			foreach (Transform child in go.transform) {
				markDestroyed(child.gameObject);
			}
			foreach (Component c in go.components) {
				c.destroyed = true;
			}
			go.destroyed = true;
		}

		internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine(owner, routine);
			step(co);
			if (!co.done) {
				coroutines.Add(co);
			}
			return co;
		}

		internal static void stopCoroutines(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine co in coroutines) {
				if (co.owner == owner && co.methodName == methodName) {
					co.done = true;
				}
			}
		}

		private static void step(Coroutine co)
		{
			if (!co.routine.MoveNext()) {
				co.done = true;
				return;
			}
			co.waitingFor = co.routine.Current;
			co.yieldedFrame = Time.frameCount;
			WaitForSeconds wait = co.waitingFor as WaitForSeconds;
			if (wait != null) {
				co.resumeTime = Time.time + wait.seconds;
			}
		}

		private static void stepCoroutines()
		{
			foreach (Coroutine co in coroutines.ToArray()) {
				if (!co.owner) {
					co.done = true;
				}
				if (co.done || co.yieldedFrame >= Time.frameCount) {
					continue;
				}
				if (co.waitingFor is WaitForSeconds && Time.time < co.resumeTime) {
					continue;
				}
				WWW www = co.waitingFor as WWW;
				if (www != null && !www.isDone) {
					continue;
				}
				try {
					step(co);
				} catch (Exception e) {
					co.done = true;
					Console.Error.WriteLine(e);
				}
			}
			coroutines.RemoveAll(c => c.done);
		}
	}
}
