using System;
using System.IO;
using com.melrator.game;
using UnityEngine;
using Xunit;

// One engine, one scene: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The example's paths are from the repository's root, as the README's commands run.
public static class SceneFixture
{
	static SceneFixture()
	{
		string dir = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(dir, Program.DataDirectory, "prefabs.json"))) {
			dir = Path.GetDirectoryName(dir);
		}
		Directory.SetCurrentDirectory(dir);
	}

	// The scene as the example builds it, with what native received so far forgotten.
	public static JsonPlayer Build()
	{
		JsonPlayer player = Program.BuildScene();
		UnityActivity.Messages.Clear();
		UnityPluginActivity.Commands.Clear();
		return player;
	}

	public static void Frames(int n)
	{
		for (int i = 0; i < n; i++) {
			Host.RunFrame();
		}
	}

	// As the native app and the example send it.
	public static void Play(string script)
	{
		GameObject.Find("JsonPlayer").SendMessage("Play", "test:" + script);
	}

	public static void Touch(float x, float y)
	{
		Host.Press(x, y);
		Host.RunFrame();
	}

	// How many event messages with that tag native received.
	public static int Sent(string tag)
	{
		return UnityActivity.Messages.FindAll(m => m.Contains("\"tag\":\"" + tag + "\"")).Count;
	}
}
