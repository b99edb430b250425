// The host program. It does Unity's part (builds the scene that Unity would load, wires the
// prefabs into the public fields as the inspector does, runs frames) and the native app's part
// (sends native messages; what the code sends to native is printed by the app stand-in).
// Commands, one a line on standard input:
//   play FILE                  Play with NAME:TEXT, NAME the file's name without extension
//   frames N                   run N frames
//   touch X Y                  press the screen at X Y (origin bottom left) during the next frame
//   send OBJECT METHOD [ARG]   a native message to an object by method name
//   show                       the active scene objects as a tree
//   login ID NICKNAME TOKEN    sign the user in to the app stand-in and send didLogin
//   bridge                     the Melrator calls, on a worker thread as they require
//   quit
using System;
using System.Globalization;
using System.IO;
using System.Text;
using com.melrator.game;
using UnityEngine;

public static class Program
{
	public const string DataDirectory = "example/data";

	// Extension prefabs, each with its script.
	private static readonly string[] extensionNames = {
		"JsonPlayerExtShowMessages_adv",
		"JsonPlayerExtShowSelector",
		"JsonPlayerExtPlayVoice",
		"JsonPlayerExtPlayBGM",
		"JsonPlayerExtShowFlash",
		"JsonPlayerExtEmotion",
		"JsonPlayerExtEyeAnime",
	};

	public static int Main(string[] args)
	{
		BuildScene();
		UnityActivity.Flush();
		string line;
		while ((line = Console.ReadLine()) != null) {
			string[] words = line.Trim().Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) {
				continue;
			}
			if (words[0] == "quit") {
				break;
			}
			try {
				Execute(words);
			} catch (Exception e) {
				Console.WriteLine("error: " + e.Message);
			}
			UnityActivity.Flush();
		}
		return 0;
	}

	private static void Execute(string[] words)
	{
		switch (words[0]) {
		case "play":
			string file = words[1];
			GameObject.Find("JsonPlayer").SendMessage("Play", Path.GetFileNameWithoutExtension(file) + ":" + File.ReadAllText(file));
			break;
		case "frames":
			for (int i = int.Parse(words[1]); i > 0; i--) {
				Host.RunFrame();
			}
			break;
		case "touch":
			Host.Press(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
			break;
		case "send":
			GameObject target = GameObject.Find(words[1]);
			if (target == null) {
				Console.WriteLine("no object " + words[1]);
				break;
			}
			target.SendMessage(words[2], words.Length > 3 ? words[3] : null);
			break;
		case "show":
			Console.Write(Show());
			break;
		case "login":
			Bridge.Login(words[1], words[2], words[3]);
			break;
		case "bridge":
			Bridge.Run();
			break;
		default:
			Console.WriteLine("unknown command " + words[0]);
			break;
		}
	}

	// The scene as the game starts it: MelratorDelegates first, then the player with its
	// prefabs, overlays and extensions wired in.
	public static JsonPlayer BuildScene()
	{
		Host.Reset();
		Host.SetScreenSize(640, 960);
		AssetBundle prefabs = AssetBundle.CreateFromFile(Path.Combine(DataDirectory, "prefabs.json"));

		GameObject delegates = new GameObject("MelratorDelegates");
		delegates.AddComponent<MelratorDelegates>();
		Host.RunFrame();

		JsonPlayer player = new GameObject("JsonPlayer").AddComponent<JsonPlayer>();
		player.OverlayCameraPrefab = prefab(prefabs, "JsonPlayerOverlayCamera");
		player.OverlayGuiCameraPrefab = prefab(prefabs, "JsonPlayerOverlayGuiCamera");
		player.OverlayWaitTouchPrefab = prefab(prefabs, "JsonPlayerOverlayWaitTouch");
		player.OverlayAutoNextPrefab = prefab(prefabs, "JsonPlayerOverlayAutoNext");
		player.DefaultFont = (Font)Resources.Load("font", typeof(Font));

		for (int i = 0; i < extensionNames.Length; i++) {
			player.Extensions[i] = prefab(prefabs, extensionNames[i]);
		}
		JsonPlayerExtShowMessages_adv messages = player.Extensions[0].GetComponent<JsonPlayerExtShowMessages_adv>();
		messages.WindowTexture = texture("window.png");
		messages.WaitingCursorPrefab = prefab(prefabs, "JsonPlayerWaitingCursor");
		JsonPlayerExtShowSelector selector = player.Extensions[1].GetComponent<JsonPlayerExtShowSelector>();
		for (int i = 0; i < selector.mPrefabSelectorItem.Length; i++) {
			selector.mPrefabSelectorItem[i] = prefab(prefabs, "JsonPlayerSelectorItem" + (i + 1));
		}
		selector.mPrefabSelectorSwitch = prefab(prefabs, "JsonPlayerSelectorSwitch");
		player.Extensions[2].GetComponent<JsonPlayerExtPlayVoice>().VoiceOverTexture = texture("voice.png");
		player.Extensions[4].GetComponent<JsonPlayerExtShowFlash>().FlashObjectPrefab = prefab(prefabs, "JsonPlayerFlashObject");

		// Start of the player, then of the extensions it made.
		Host.RunFrame();
		Host.RunFrame();
		return player;
	}

	private static GameObject prefab(AssetBundle bundle, string name)
	{
		return (GameObject)bundle.Load(name, typeof(GameObject));
	}

	private static Texture2D texture(string file)
	{
		Texture2D tex = new Texture2D(0, 0);
		tex.LoadImage(File.ReadAllBytes(Path.Combine(DataDirectory, file)));
		tex.name = Path.GetFileNameWithoutExtension(file);
		return tex;
	}

	// One line an active object: name, position, texture, colour alpha, texts, enabled camera.
	public static string Show()
	{
		StringBuilder text = new StringBuilder();
		foreach (GameObject go in (GameObject[])UnityEngine.Object.FindObjectsOfType(typeof(GameObject))) {
			if (go.transform.parent == null) {
				show(text, go.transform, 0);
			}
		}
		return text.ToString();
	}

	private static void show(StringBuilder text, Transform t, int depth)
	{
		GameObject go = t.gameObject;
		if (!go.activeSelf) {
			return;
		}
		text.Append(new string(' ', depth * 2)).Append(go.name).Append(' ').Append(t.position);
		Renderer renderer = go.renderer;
		if (renderer != null && renderer.sharedMaterial != null) {
			Material material = renderer.sharedMaterial;
			if (material.mainTexture != null) {
				text.Append(" texture=").Append(material.mainTexture.name);
			}
			text.Append(" alpha=").Append(material.color.a.ToString("0.##", CultureInfo.InvariantCulture));
			if (!renderer.enabled) {
				text.Append(" hidden");
			}
		}
		TextMesh mesh = go.GetComponent<TextMesh>();
		if (mesh != null) {
			text.Append(" text=\"").Append(mesh.text).Append('"');
		}
		GUIText guiText = go.guiText;
		if (guiText != null && guiText.text != string.Empty) {
			text.Append(" guiText=\"").Append(guiText.text.Replace("\n", "\\n")).Append('"');
		}
		Camera camera = go.camera;
		if (camera != null && camera.enabled) {
			text.Append(" camera");
		}
		text.AppendLine();
		foreach (Transform child in t) {
			show(text, child, depth + 1);
		}
	}
}
