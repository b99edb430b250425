// Stand-in for the Unity engine's assets, loading and sound. An asset bundle here is a JSON file:
// a string value is a TextAsset; an object value is a GameObject asset with position, scale,
// camera {orthographic, size, fieldOfView}, renderer {texture: a PNG beside the bundle, color},
// text (a TextMesh), collider, animation {length, events: [{time, function, arg}]}, scripts (script
// type names) and children (named, same form). Resources.Load reads the Resources folder beside
// the program. WWW reads file: URLs. Sound is not heard: an AudioSource plays for its clip's length.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public sealed class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public sealed class AssetBundle : Object
	{
		private readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		private readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
		private JsonElement root;
		private string directory;

		// Null where the file is missing or is no bundle.
		public static AssetBundle CreateFromFile(string path)
		{
			try {
				using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(path))) {
					if (document.RootElement.ValueKind != JsonValueKind.Object) {
						return null;
					}
					AssetBundle bundle = new AssetBundle();
					bundle.root = document.RootElement.Clone();
					bundle.directory = Path.GetDirectoryName(Path.GetFullPath(path));
					bundle.name = Path.GetFileNameWithoutExtension(path);
					return bundle;
				}
			} catch (Exception) {
				return null;
			}
		}

		public Object Load(string name)
		{
			return Load(name, typeof(Object));
		}

		public Object Load(string name, Type type)
		{
			Object asset;
			if (!loaded.TryGetValue(name, out asset)) {
				JsonElement element;
				if (destroyed || !root.TryGetProperty(name, out element)) {
					return null;
				}
				if (element.ValueKind == JsonValueKind.String) {
					TextAsset textAsset = new TextAsset();
					textAsset.name = name;
					textAsset.text = element.GetString();
					asset = textAsset;
				} else {
					asset = build(name, element);
				}
				loaded[name] = asset;
			}
			return type.IsInstanceOfType(asset) ? asset : null;
		}

		/// <summary>
		/// The argument is ignored, and objects already handed out are neither destroyed nor
		/// tracked; Unity's Unload(true) destroys them.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			loaded.Clear();
			destroyed = true;
		}

		private GameObject build(string name, JsonElement e)
		{
			GameObject go = new GameObject(name, false);
			JsonElement v;
			if (e.TryGetProperty("position", out v)) {
				go.transform.localPosition = vector(v);
			}
			if (e.TryGetProperty("scale", out v)) {
				go.transform.localScale = vector(v);
			}
			if (e.TryGetProperty("camera", out v)) {
				Camera camera = go.AddComponent<Camera>();
				camera.orthographic = v.TryGetProperty("orthographic", out JsonElement o) && o.GetBoolean();
				if (v.TryGetProperty("size", out o)) {
					camera.orthographicSize = o.GetSingle();
				}
				if (v.TryGetProperty("fieldOfView", out o)) {
					camera.fieldOfView = o.GetSingle();
				}
			}
			if (e.TryGetProperty("renderer", out v)) {
				Material material = go.AddComponent<MeshRenderer>().sharedMaterial;
				material.name = name;
				if (v.TryGetProperty("texture", out JsonElement t)) {
					material.mainTexture = texture(t.GetString());
				}
				if (v.TryGetProperty("color", out JsonElement c)) {
					material.color = new Color(c[0].GetSingle(), c[1].GetSingle(), c[2].GetSingle(), c[3].GetSingle());
				}
			}
			if (e.TryGetProperty("text", out v)) {
				go.AddComponent<TextMesh>().text = v.GetString();
				if (go.GetComponent<MeshRenderer>() == null) {
					go.AddComponent<MeshRenderer>();
				}
			}
			if (e.TryGetProperty("collider", out v) && v.GetBoolean()) {
				go.AddComponent<BoxCollider>();
			}
			if (e.TryGetProperty("animation", out v)) {
				AnimationClip clip = new AnimationClip();
				clip.name = name;
				clip.length = v.GetProperty("length").GetSingle();
				if (v.TryGetProperty("events", out JsonElement events)) {
					foreach (JsonElement ev in events.EnumerateArray()) {
						clip.events.Add(new AnimationEvent(ev.GetProperty("time").GetSingle(), ev.GetProperty("function").GetString(),
							ev.TryGetProperty("arg", out JsonElement arg) ? arg.GetString() : null));
					}
				}
				go.AddComponent<Animation>().clip = clip;
			}
			if (e.TryGetProperty("scripts", out v)) {
				foreach (JsonElement script in v.EnumerateArray()) {
					go.AddComponent(scriptType(script.GetString()));
				}
			}
			if (e.TryGetProperty("children", out v)) {
				foreach (JsonProperty child in v.EnumerateObject()) {
					build(child.Name, child.Value).transform.setParentLocal(go.transform);
				}
			}
			return go;
		}

		private static Vector3 vector(JsonElement v)
		{
			return new Vector3(v[0].GetSingle(), v[1].GetSingle(), v[2].GetSingle());
		}

		private Texture2D texture(string file)
		{
			Texture2D tex;
			if (!textures.TryGetValue(file, out tex)) {
				tex = new Texture2D(0, 0);
				tex.LoadImage(File.ReadAllBytes(Path.Combine(directory, file)));
				tex.name = Path.GetFileNameWithoutExtension(file);
				textures[file] = tex;
			}
			return tex;
		}

		// The game's scripts are in Assembly-CSharp.
		private static Type scriptType(string name)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
				Type type = assembly.GetType(name);
				if (type != null && typeof(Component).IsAssignableFrom(type)) {
					return type;
				}
			}
			Type script = Assembly.Load("Assembly-CSharp").GetType(name);
			if (script == null) {
				throw new TypeLoadException("no script " + name);
			}
			return script;
		}
	}

	public static class Resources
	{
		private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		// PNG for Texture2D, .mat for Material, .ttf for Font.
		public static Object Load(string path, Type type)
		{
			string directory = Path.Combine(AppContext.BaseDirectory, "Resources");
			foreach (KeyValuePair<string, Type> kind in new[] {
					new KeyValuePair<string, Type>(".png", typeof(Texture2D)),
					new KeyValuePair<string, Type>(".mat", typeof(Material)),
					new KeyValuePair<string, Type>(".ttf", typeof(Font)) }) {
				string file = Path.Combine(directory, path + kind.Key);
				if (!type.IsAssignableFrom(kind.Value) || !File.Exists(file)) {
					continue;
				}
				Object asset;
				if (!loaded.TryGetValue(file, out asset) || !asset) {
					if (kind.Value == typeof(Texture2D)) {
						Texture2D tex = new Texture2D(0, 0);
						tex.LoadImage(File.ReadAllBytes(file));
						asset = tex;
					} else if (kind.Value == typeof(Material)) {
						// The .mat file is only checked for existence and is not read, so every
						// material comes back with the Diffuse shader, unlike Unity, which loads
						// the saved material.
						asset = new Material(Shader.Find("Diffuse"));
					} else {
						// The .ttf file is not read either; the Font is an empty one named after
						// the path.
						asset = new Font();
					}
					asset.name = Path.GetFileName(path);
					loaded[file] = asset;
				}
				return asset;
			}
			return null;
		}

		/// <summary>
		/// This does nothing here; Unity's call frees unreferenced assets and returns an
		/// AsyncOperation, while this one returns void.
		/// </summary>
		public static void UnloadUnusedAssets()
		{
		}
	}

	public sealed class WWW : IDisposable
	{
		private readonly string url;
		private readonly byte[] data;

		// Only local files, file:PATH and file://PATH; no data where there is no such file.
		public WWW(string url)
		{
			// The file is read at once in the constructor, whereas Unity fetches in the
			// background. So isDone is true from the start, and a coroutine that yields this WWW
			// goes on at its next step.
			this.url = url;
			// Any other scheme, http included, reads nothing and leaves error set, where Unity
			// would download the data.
			string path = url.StartsWith("file://") ? url.Substring(7) : url.StartsWith("file:") ? url.Substring(5) : null;
			if (path != null && File.Exists(path)) {
				data = File.ReadAllBytes(path);
			}
		}

		public bool isDone {
			get { return true; }
		}

		// Null once the file was read.
		public string error {
			get { return data == null ? "Couldn't open file " + url : null; }
		}

		public Texture2D texture {
			get {
				Texture2D tex = new Texture2D(0, 0);
				if (data != null) {
					tex.LoadImage(data);
				}
				tex.name = Path.GetFileNameWithoutExtension(url);
				return tex;
			}
		}

		public AudioClip GetAudioClip(bool threeD)
		{
			return data == null ? null : AudioClip.fromWav(data, Path.GetFileNameWithoutExtension(url));
		}

		public void Dispose()
		{
		}
	}

	public sealed class AudioClip : Object
	{
		public float length { get; private set; }

		/// <summary>
		/// This is a fixed true here; in Unity it reports whether the clip's data has finished
		/// loading.
		/// </summary>
		public bool isReadyToPlay {
			get { return true; }
		}

		// The length from a WAV header; null where the data is no WAV.
		internal static AudioClip fromWav(byte[] data, string name)
		{
			if (data.Length < 12 || System.Text.Encoding.ASCII.GetString(data, 0, 4) != "RIFF" || System.Text.Encoding.ASCII.GetString(data, 8, 4) != "WAVE") {
				return null;
			}
			int bytesPerSecond = 0;
			for (int pos = 12; pos + 8 <= data.Length; ) {
				string id = System.Text.Encoding.ASCII.GetString(data, pos, 4);
				int size = BitConverter.ToInt32(data, pos + 4);
				if (id == "fmt ") {
					bytesPerSecond = BitConverter.ToInt32(data, pos + 16);
				} else if (id == "data" && bytesPerSecond > 0) {
					AudioClip clip = new AudioClip();
					clip.name = name;
					clip.length = (float)size / bytesPerSecond;
					return clip;
				}
				pos += 8 + size + (size & 1);
			}
			return null;
		}
	}

	public sealed class AudioSource : Behaviour
	{
		private float playedTime;

		public AudioClip clip;
		public float volume = 1f;
		public bool playOnAwake = true;

		public bool isPlaying { get; private set; }

		/// <summary>
		/// Nothing is heard: Play only starts a timer that OnFrame runs up to the clip length, and
		/// a missing clip leaves isPlaying false.
		/// </summary>
		public void Play()
		{
			playedTime = 0f;
			isPlaying = clip != null;
		}

		public void Stop()
		{
			isPlaying = false;
		}

		// Sound plays in real time, whatever the time scale.
		internal override void OnFrame()
		{
			if (isPlaying && enabled) {
				playedTime += Time.unscaledDeltaTime;
				if (playedTime >= clip.length) {
					isPlaying = false;
				}
			}
		}
	}

	public sealed class AnimationEvent
	{
		public float time;
		public string functionName;
		public string stringParameter;

		public AnimationEvent(float time, string functionName, string stringParameter)
		{
			this.time = time;
			this.functionName = functionName;
			this.stringParameter = stringParameter;
		}
	}

	public sealed class AnimationClip : Object
	{
		internal readonly List<AnimationEvent> events = new List<AnimationEvent>();

		public float length { get; internal set; }
	}

	public sealed class AnimationState
	{
		public float time;
		public float speed = 1f;
	}

	// Plays its clip once from the object's first frame in the scene, calling the clip's events
	// through SendMessage as their time passes.
	public sealed class Animation : Behaviour, IEnumerable
	{
		private AnimationState state;
		private float lastTime = -1f;

		public AnimationClip clip;

		internal override void OnCloned()
		{
			state = null;
			lastTime = -1f;
		}

		private AnimationState current {
			get {
				if (state == null && clip != null) {
					state = new AnimationState();
				}
				return state;
			}
		}

		public IEnumerator GetEnumerator()
		{
			List<AnimationState> states = new List<AnimationState>();
			if (current != null) {
				states.Add(current);
			}
			return states.GetEnumerator();
		}

		internal override void OnFrame()
		{
			AnimationState s = current;
			if (s == null || !enabled) {
				return;
			}
			if (s.time < lastTime) {
				lastTime = s.time - 1e-6f;
			}
			if (lastTime >= clip.length) {
				return;
			}
			float now = lastTime < 0f ? 0f : Math.Min(s.time + Time.deltaTime * s.speed, clip.length);
			foreach (AnimationEvent e in clip.events.ToArray()) {
				if (e.time > lastTime && e.time <= now) {
					gameObject.SendMessage(e.functionName, e.stringParameter);
				}
			}
			s.time = now;
			lastTime = now;
		}
	}
}
