using System.IO;
using com.melrator.game;
using UnityEngine;
using Xunit;

// Start-up, playing a scene script, scene sound.
public class PlaybackTests
{
	[Fact]
	public void StartupMakesOverlaysAndExtensionsAndTellsNative()
	{
		// Messages is shared static state, so clearing it first keeps earlier tests' messages out
		// of the startup check.
		UnityActivity.Messages.Clear();
		Program.BuildScene();

		Assert.Contains("{ \"command\":\"startup\",  \"value\":true }", UnityActivity.Messages);
		Assert.NotNull(GameObject.Find("JsonPlayerOverlayCamera"));
		Assert.NotNull(GameObject.Find("JsonPlayerOverlayGuiCamera"));
		Assert.NotNull(GameObject.Find("JsonPlayerFreezeCamera"));
		Assert.NotNull(GameObject.Find("JsonPlayerExtShowSelector").GetComponent<JsonPlayerExtShowSelector>());
	}

	[Fact]
	public void TwoScenesPlayToCompleteWithMaterialsAndStrings()
	{
		JsonPlayer player = SceneFixture.Build();
		SceneFixture.Play("""
			{"path": "example/data/", "scenes": [
			 {"src": "scene1.json", "duration": 0.1, "setMaterials": {"layer2": "chara.png"}, "setStrings": {"title": "Hi"}},
			 {"duration": 0.1}]}
			""");

		// Exactly one result message is sent by Play itself, before any frame runs.
		Assert.Equal(1, SceneFixture.Sent("result"));
		Material material = GameObject.Find("layer2").renderer.material;
		Assert.Equal(4, material.mainTexture.width);
		Assert.Equal(8, material.mainTexture.height);
		Assert.Equal(0.75f, material.mainTextureScale.x);
		Assert.Equal(0.625f, material.mainTextureScale.y);
		Assert.Equal("Hi", GameObject.Find("title").GetComponent<TextMesh>().text);

		// Completion only shows after frames run. Three frames send an update each but no
		// complete, and six finish both scenes.
		SceneFixture.Frames(3);
		Assert.Equal(0, SceneFixture.Sent("complete"));
		Assert.Equal(3, SceneFixture.Sent("update"));
		SceneFixture.Frames(3);
		Assert.Equal(1, SceneFixture.Sent("complete"));
		Assert.Equal(JsonPlayerState.COMPLETED, player.State);
	}

	[Fact]
	public void SrcThatIsNoBundleEndsInError()
	{
		JsonPlayer player = SceneFixture.Build();
		// GetTempFileName creates the file. The last assertion expects the player to delete a src
		// that fails to load as a bundle.
		string file = Path.GetTempFileName();
		File.WriteAllText(file, "no bundle");
		SceneFixture.Play("{\"scenes\": [{\"src\": \"" + file + "\"}]}");

		Assert.Equal(1, SceneFixture.Sent("error"));
		Assert.Equal(JsonPlayerState.COMPLETED, player.State);
		Assert.False(File.Exists(file));
	}

	[Fact]
	public void MaterialThatIsNoFileEndsInError()
	{
		JsonPlayer player = SceneFixture.Build();
		SceneFixture.Play("""{"path": "example/data/", "scenes": [{"src": "scene1.json", "setMaterials": {"layer2": "missing.png"}}]}""");

		Assert.Equal(1, SceneFixture.Sent("error"));
		Assert.Equal(JsonPlayerState.COMPLETED, player.State);
	}

	[Fact]
	public void TextThatIsNoJsonObjectCompletesRightAfterResult()
	{
		JsonPlayer player = SceneFixture.Build();
		SceneFixture.Play("[1, 2]");

		// A top-level array is not taken as a script. Only result and then complete are sent, in
		// that order, with no error between them.
		Assert.Equal(2, UnityActivity.Messages.Count);
		Assert.Contains("\"result\"", UnityActivity.Messages[0]);
		Assert.Contains("\"complete\"", UnityActivity.Messages[1]);
		Assert.Equal(JsonPlayerState.COMPLETED, player.State);
	}

	[Fact]
	public void StopReturnsToWaitingAndSpeedSetsTheTimeScale()
	{
		JsonPlayer player = SceneFixture.Build();
		SceneFixture.Play("""{"path": "example/data/", "scenes": [{"src": "scene1.json"}]}""");
		SceneFixture.Frames(1);
		Assert.Equal(JsonPlayerState.PLAYING, player.State);

		player.Stop();
		// Stop removes the scene's objects but keeps the overlay cameras made at start-up.
		SceneFixture.Frames(1);

		Assert.Equal(JsonPlayerState.WAITING, player.State);
		Assert.Null(GameObject.Find("layer1"));
		Assert.NotNull(GameObject.Find("JsonPlayerOverlayCamera"));
		player.SetSpeed(2f);
		Assert.Equal(2f, Time.timeScale);
	}

	[Fact]
	public void SoundEventPlaysAtTheSetVolumeUntilCleaned()
	{
		JsonPlayer player = SceneFixture.Build();
		// The volume is given as a string before Play and is expected on sources made later.
		player.SetAudioVolume("0.5");
		SceneFixture.Play("""{"soundRoot": "example/data/sound/", "path": "example/data/", "scenes": [{"src": "scene1.json"}]}""");
		// Fourteen frames are enough for scene1.json's sound event to have started.
		SceneFixture.Frames(14);

		AudioSource source = GameObject.Find("sound").GetComponent<AudioSource>();
		Assert.True(source.isPlaying);
		Assert.Equal(0.5f, source.volume);
		Assert.Equal(0.5f, player.GetAudioVolume());

		JsonPlayerObject.CleanAudioSources();
		Assert.False(source.isPlaying);
	}

	[Fact]
	public void SoundEventIsSilentInSkipMode()
	{
		SceneFixture.Build();
		SceneFixture.Play("""
			{"soundRoot": "example/data/sound/", "path": "example/data/", "scenes": [
			 {"src": "scene1.json", "skipIfTouch": ""}, {"duration": 5}, {"cancelSkip": "start", "duration": 5}]}
			""");
		// With an empty skipIfTouch name, this touch is expected to start skip mode, so the sound
		// object gets no AudioSource.
		SceneFixture.Touch(10, 10);
		SceneFixture.Frames(3);

		Assert.Null(GameObject.Find("sound").GetComponent<AudioSource>());
	}
}
