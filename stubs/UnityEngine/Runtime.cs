// Stand-in for the Unity engine's runtime statics (screen, application, time, log, input) and for
// its physics, as far as the game's scripts use them: a raycast hits the nearest active object
// that has a collider, its box taken from the object's world position and scale.
using System;

namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; internal set; } = 640;
		public static int height { get; internal set; } = 960;
	}

	public static class Application
	{
		public static int targetFrameRate { get; set; } = -1;
	}

	public static class Time
	{
		public static float timeScale { get; set; } = 1f;
		public static float deltaTime { get; private set; }
		public static float time { get; private set; }
		public static int frameCount { get; private set; }

		// The frame time that the target frame rate gives (30 frames a second where none is set).
		internal static float unscaledDeltaTime {
			get { return 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30); }
		}

		internal static void advance()
		{
			frameCount++;
			deltaTime = unscaledDeltaTime * timeScale;
			time += deltaTime;
		}

		internal static void reset()
		{
			timeScale = 1f;
			deltaTime = 0f;
			time = 0f;
			frameCount = 0;
		}
	}

	public static class Debug
	{
		// As in a release player.
		public static bool isDebugBuild {
			get { return false; }
		}

		public static void Log(object message)
		{
			Console.Error.WriteLine(message);
		}
	}

	public static class Input
	{
		internal static bool pressed;
		internal static Vector3 position;

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && pressed;
		}

		public static Vector3 mousePosition {
			get { return position; }
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public sealed class BoxCollider : Collider
	{
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			bool hit = false;
			foreach (Collider c in (Collider[])Object.FindObjectsOfType(typeof(Collider))) {
				float distance;
				if (c.enabled && hitBox(ray, c.transform.position, c.transform.lossyScale, out distance) && (!hit || distance < hitInfo.distance)) {
					hit = true;
					hitInfo.transform = c.transform;
					hitInfo.distance = distance;
				}
			}
			return hit;
		}

		// Slab test of the ray against the box centred at center with the given size.
		private static bool hitBox(Ray ray, Vector3 center, Vector3 size, out float distance)
		{
			float near = 0f;
			float far = float.MaxValue;
			float[] o = { ray.origin.x, ray.origin.y, ray.origin.z };
			float[] d = { ray.direction.x, ray.direction.y, ray.direction.z };
			float[] c = { center.x, center.y, center.z };
			float[] s = { Math.Abs(size.x) / 2f, Math.Abs(size.y) / 2f, Math.Abs(size.z) / 2f };
			distance = 0f;
			for (int i = 0; i < 3; i++) {
				float min = c[i] - s[i];
				float max = c[i] + s[i];
				if (d[i] == 0f) {
					if (o[i] < min || o[i] > max) {
						return false;
					}
					continue;
				}
				float t1 = (min - o[i]) / d[i];
				float t2 = (max - o[i]) / d[i];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
				if (near > far) {
					return false;
				}
			}
			distance = near;
			return true;
		}
	}
}
