// Stand-in for the Unity engine's rendering types. Nothing is drawn: cameras, renderers,
// materials, textures and GUI elements hold their values. Texture2D decodes PNG and JPEG through
// StbImageSharp and keeps its pixels bottom row first, as Unity does.
using System;
using System.Collections.Generic;
using StbImageSharp;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		SolidColor,
		Depth,
	}

	public enum TextureFormat
	{
		ARGB32,
	}

	public enum RenderTextureFormat
	{
		RGB565,
	}

	public enum FilterMode
	{
		Bilinear,
	}

	public enum TextureWrapMode
	{
		Repeat,
	}

	public enum TextAnchor
	{
		UpperLeft,
		MiddleCenter,
	}

	public sealed class Camera : Behaviour
	{
		private Rect? rect;

		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float depth;
		public int cullingMask = -1;
		public Color backgroundColor;
		public CameraClearFlags clearFlags;
		public RenderTexture targetTexture;

		public bool isOrthoGraphic {
			get { return orthographic; }
			set { orthographic = value; }
		}

		// The whole screen unless set.
		public Rect pixelRect {
			get { return rect ?? new Rect(0f, 0f, Screen.width, Screen.height); }
			set { rect = value; }
		}

		public float aspect {
			get { return pixelRect.width / pixelRect.height; }
		}

		/// <summary>
		/// Does nothing; Unity restores the projection computed from the camera's settings.
		/// </summary>
		public void ResetProjectionMatrix()
		{
		}

		// The camera looks along +z; a screen point in its pixel rect maps onto its view.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Rect r = pixelRect;
			float vx = (position.x - r.x) / r.width * 2f - 1f;
			float vy = (position.y - r.y) / r.height * 2f - 1f;
			Vector3 eye = transform.position;
			if (orthographic) {
				return new Ray(eye + new Vector3(vx * orthographicSize * aspect, vy * orthographicSize, 0f), new Vector3(0f, 0f, 1f));
			}
			float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Ray(eye, new Vector3(vx * t * aspect, vy * t, 1f));
		}

		public static Camera[] allCameras {
			get {
				List<Camera> cameras = new List<Camera>();
				foreach (Camera c in (Camera[])FindObjectsOfType(typeof(Camera))) {
					if (c.enabled) {
						cameras.Add(c);
					}
				}
				return cameras.ToArray();
			}
		}

		public static Camera main {
			get {
				// The first enabled camera of any tag; Unity's main is the first enabled camera
				// tagged MainCamera.
				Camera[] cameras = allCameras;
				return cameras.Length > 0 ? cameras[0] : null;
			}
		}
	}

	public class Renderer : Component
	{
		private Material[] shared = new Material[] { new Material(Shader.Find("Diffuse")) };
		private bool[] owned = new bool[] { false };

		public bool enabled = true;

		internal override void OnCloned()
		{
			shared = (Material[])shared.Clone();
			owned = new bool[shared.Length];
		}

		public Material sharedMaterial {
			get { return shared.Length > 0 ? shared[0] : null; }
			set { materials = new Material[] { value }; }
		}

		// The renderer's own copy of its material, made on first use, as in Unity.
		public Material material {
			get {
				if (shared.Length == 0) {
					return null;
				}
				own(0);
				return shared[0];
			}
			set {
				shared[0] = value;
				owned[0] = false;
			}
		}

		public Material[] materials {
			get {
				for (int i = 0; i < shared.Length; i++) {
					own(i);
				}
				return (Material[])shared.Clone();
			}
			set {
				shared = (Material[])value.Clone();
				owned = new bool[shared.Length];
			}
		}

		private void own(int i)
		{
			if (!owned[i] && shared[i] != null) {
				shared[i] = new Material(shared[i]);
				shared[i].name += " (Instance)";
			}
			owned[i] = true;
		}
	}

	public sealed class MeshRenderer : Renderer
	{
	}

	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		public static Shader Find(string name)
		{
			Shader shader;
			if (!shaders.TryGetValue(name, out shader)) {
				shader = new Shader();
				shader.name = name;
				shaders[name] = shader;
			}
			return shader;
		}
	}

	public sealed class Material : Object
	{
		private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		public Shader shader;
		public Color color = Color.white;
		public Texture mainTexture;
		public Vector2 mainTextureOffset = new Vector2(0f, 0f);
		public Vector2 mainTextureScale = new Vector2(1f, 1f);

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			color = source.color;
			mainTexture = source.mainTexture;
			mainTextureOffset = source.mainTextureOffset;
			mainTextureScale = source.mainTextureScale;
			floats = new Dictionary<string, float>(source.floats);
		}

		public void SetFloat(string propertyName, float value)
		{
			floats[propertyName] = value;
		}

		public float GetFloat(string propertyName)
		{
			float value;
			return floats.TryGetValue(propertyName, out value) ? value : 0f;
		}

		public void SetTextureOffset(string propertyName, Vector2 offset)
		{
			// Only the main texture keeps an offset or scale, and other names are ignored; Unity
			// stores them for any texture property.
			if (propertyName == "_MainTex") {
				mainTextureOffset = offset;
			}
		}

		public void SetTextureScale(string propertyName, Vector2 scale)
		{
			if (propertyName == "_MainTex") {
				mainTextureScale = scale;
			}
		}
	}

	public class Texture : Object
	{
		public FilterMode filterMode;
		public TextureWrapMode wrapMode;

		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }

		public IntPtr GetNativeTexturePtr()
		{
			// Always zero; Unity returns the graphics API's handle for the texture.
			return IntPtr.Zero;
		}
	}

	public sealed class Texture2D : Texture
	{
		private Color32[] pixels;

		public Texture2D(int width, int height)
		{
			resize(width, height);
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			// Format and mipmap are ignored; Unity uses them to lay out the texture's storage.
			resize(width, height);
		}

		private void resize(int w, int h)
		{
			width = w;
			height = h;
			pixels = new Color32[w * h];
		}

		// Decodes a PNG or JPEG into the texture; false where the data is neither.
		public bool LoadImage(byte[] data)
		{
			ImageResult image;
			try {
				image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
			} catch (Exception) {
				return false;
			}
			resize(image.Width, image.Height);
			for (int y = 0; y < image.Height; y++) {
				int row = (image.Height - 1 - y) * image.Width * 4;
				for (int x = 0; x < image.Width; x++) {
					int i = row + x * 4;
					pixels[y * image.Width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
				}
			}
			return true;
		}

		public Color32[] GetPixels32(int miplevel)
		{
			return (Color32[])pixels.Clone();
		}

		public void SetPixels32(Color32[] colors, int miplevel)
		{
			if (colors.Length != pixels.Length) {
				throw new ArgumentException("Array size must be at least width*height");
			}
			pixels = (Color32[])colors.Clone();
		}

		public void Apply(bool updateMipmaps)
		{
		}
	}

	public sealed class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
		}
	}

	public sealed class Font : Object
	{
	}

	public sealed class TextMesh : Component
	{
		public string text = string.Empty;
		public Font font;
	}

	public class GUIElement : Behaviour
	{
	}

	public sealed class GUIText : GUIElement
	{
		public string text = string.Empty;
		public Font font;
		public int fontSize;
		public float lineSpacing = 1f;
		public TextAnchor anchor;
		public Color color = Color.white;
		public Vector2 pixelOffset;
	}

	public sealed class GUITexture : GUIElement
	{
		public Texture texture;
		public Rect pixelInset;
	}

	public sealed class GUILayer : Behaviour
	{
	}
}
