using System.Linq;
using UnityEngine;
using Xunit;

// The message window, voice and BGM, flash and the overlays.
public class ExtensionTests
{
	private static string line(int n)
	{
		// Text of message line n of the window, counted from 0.
		return GameObject.Find("JsonPlayerExtShowMessagesAdvText" + n).guiText.text;
	}

	[Fact]
	public void MessageWindowSlidesUpAndTypesACharacterAFrame()
	{
		SceneFixture.Build();
		SceneFixture.Play("""{"scenes": [{"duration": 60, "ext": [{"cmd": "showMessages_adv", "list": [{"set": "Hello", "speaker": "Guide"}]}]}]}""");
		Transform window = GameObject.Find("JsonPlayerExtShowMessagesAdvWindow").transform;
		// The window starts one unit below its shown place.
		Assert.Equal(-1f, window.localPosition.y);

		// Waits up to 30 frames for the first character; by then the slide must be over.
		for (int i = 0; i < 30 && line(0) == string.Empty; i++) {
			SceneFixture.Frames(1);
		}
		Assert.Equal(0f, window.localPosition.y);
		Assert.Equal("H", line(0));
		// One character a frame: "H" plus two frames gives "Hel".
		SceneFixture.Frames(2);
		Assert.Equal("Hel", line(0));
		SceneFixture.Frames(2);
		Assert.Equal("Hello", line(0));
		Assert.Equal("Guide", GameObject.Find("JsonPlayerExtShowMessagesAdvSpeakerText").guiText.text);
	}

	[Fact]
	public void MessageWindowScrollsItsFirstLineAwayForAFourthLine()
	{
		SceneFixture.Build();
		SceneFixture.Play("""{"scenes": [{"duration": 60, "ext": [{"cmd": "showMessages_adv", "list": [{"set": "A\nB\nC\nD"}]}]}]}""");
		SceneFixture.Frames(40);

		// Three lines are kept, so "D" pushes "A" out; every line but the last keeps its newline.
		Assert.Equal("B\n", line(0));
		Assert.Equal("C\n", line(1));
		Assert.Equal("D", line(2));
	}

	[Fact]
	public void MessageWindowEmptiesItsLinesOnAnEmptySet()
	{
		SceneFixture.Build();
		// An empty set after "Hi" clears the window's lines.
		SceneFixture.Play("""{"scenes": [{"duration": 60, "ext": [{"cmd": "showMessages_adv", "list": [{"set": "Hi"}, {"set": ""}]}]}]}""");
		SceneFixture.Frames(80);

		Assert.Equal(string.Empty, line(0));
	}

	[Fact]
	public void MessageWindowGoesOnAfterAWindowDownWhileItIsDown()
	{
		SceneFixture.Build();
		SceneFixture.Play("""{"scenes": [{"duration": 60, "ext": [{"cmd": "showMessages_adv", "list": [{"WindowDown": true}, {"set": "Hi"}]}]}]}""");
		SceneFixture.Frames(100);

		Assert.Equal("Hi", line(0));
	}

	[Fact]
	public void VoicePlaysAtThePlayerVolumeAndSkipModeStopsIt()
	{
		JsonPlayer player = SceneFixture.Build();
		player.SetAudioVolume("0.8");
		// The touch starts skipping through the first scene, and skipping stops the voice.
		SceneFixture.Play("""
			{"scenes": [{"duration": 60, "skipIfTouch": "", "ext": [{"cmd": "playVoice", "voice": "example/data/voice1.wav"}]},
			 {"cancelSkip": "start"}]}
			""");
		SceneFixture.Frames(1);
		AudioSource voice = player.GetComponent<AudioSource>();
		Assert.True(voice.isPlaying);
		Assert.Equal(0.8f, voice.volume);
		Assert.NotNull(GameObject.Find("JsonPlayerExtPlayVoiceOver"));

		SceneFixture.Touch(10, 10);
		SceneFixture.Frames(1);
		Assert.False(voice.isPlaying);
	}

	[Fact]
	public void VoiceOfAPageLeftBeforeItsDownloadIsNotPlayed()
	{
		JsonPlayer player = SceneFixture.Build();
		// A 0.01 s page is left before the voice can download.
		SceneFixture.Play("""{"scenes": [{"duration": 0.01, "ext": [{"cmd": "playVoice", "voice": "example/data/voice1.wav"}]}, {"duration": 60}]}""");
		SceneFixture.Frames(2);

		Assert.False(player.GetComponent<AudioSource>().isPlaying);
	}

	[Fact]
	public void PlayBgmSendsItsNumberToNative()
	{
		SceneFixture.Build();
		SceneFixture.Play("""{"scenes": [{"ext": [{"cmd": "playBGM", "bgm": 3}]}]}""");

		// The message is compared as one exact string, spaces included.
		Assert.Contains("{ \"command\":\"event\",  \"tag\":\"LoadBGM\", \"value\":\"3\" }", com.melrator.game.UnityActivity.Messages);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void FlashFadesOutAndIsGoneUnlessKept(bool keep)
	{
		SceneFixture.Build();
		SceneFixture.Play("{\"scenes\": [{\"duration\": 60, \"ext\": [{\"cmd\": \"showFlash\", \"time\": 0.5, \"type\": 1, \"keep\": " + (keep ? "true" : "false") + "}]}]}");
		SceneFixture.Frames(3);
		// Three frames into a 0.5 s fade the flash is partly faded.
		float alpha = GameObject.Find("JsonPlayerExtFlashObject").renderer.material.color.a;
		Assert.True(alpha > 0f && alpha < 1f);

		SceneFixture.Frames(30);
		Assert.Equal(keep, GameObject.Find("JsonPlayerExtFlashObject") != null);
	}

	[Fact]
	public void EmotionOverlayAppearsUnderLayer1AndGoesAfterItsSteps()
	{
		SceneFixture.Build();
		SceneFixture.Play("""
			{"path": "example/data/", "scenes": [{"src": "scene1.json", "duration": 60,
			 "ext": [{"cmd": "showEmotion", "chara1": "example/data/emotion.png"}]}]}
			""");
		SceneFixture.Frames(2);
		Transform overlay = GameObject.Find("layer1").transform.FindChild("layer1_emo");
		Assert.Equal("emotion", overlay.renderer.material.mainTexture.name);

		// 20 steps of 0.1 s at 20 frames a second.
		SceneFixture.Frames(38);
		Assert.NotNull(GameObject.Find("layer1_emo"));
		// At 40 frames, 2 s, the overlay is still there; 20 frames later it is gone.
		SceneFixture.Frames(20);
		Assert.Null(GameObject.Find("layer1_emo"));
	}

	[Fact]
	public void EyeOverlayGoesWhenLayer1TextureChanges()
	{
		SceneFixture.Build();
		SceneFixture.Play("""
			{"path": "example/data/", "scenes": [
			 {"src": "scene1.json", "duration": 0.5, "ext": [{"cmd": "showEyeAnime", "chara1": "example/data/eye.png"}]},
			 {"duration": 0.5},
			 {"duration": 0.5, "ext": [{"cmd": "showEyeAnime", "chara1": "example/data/eye.png"}]},
			 {"duration": 60, "setMaterials": {"layer1": "bg2.png"}}]}
			""");
		// At 20 frames a second each 0.5 s scene lasts 10 frames: 3 frames is in scene one, 13 in
		// scene two.
		SceneFixture.Frames(3);
		Assert.NotNull(GameObject.Find("layer1").transform.FindChild("layer1_eye"));

		SceneFixture.Frames(10);
		Assert.NotNull(GameObject.Find("layer1_eye"));
		// The same character again: one overlay, not two.
		SceneFixture.Frames(10);
		Assert.Equal(1, GameObject.Find("layer1").transform.Cast<Transform>().Count(t => t.name == "layer1_eye"));
		// 33 frames is in scene four, where layer1 gets a new texture.
		SceneFixture.Frames(10);
		Assert.Null(GameObject.Find("layer1_eye"));
	}

	[Fact]
	public void ScriptsOnSceneObjectsAnimateTheirMaterial()
	{
		SceneFixture.Build();
		SceneFixture.Play("""{"path": "example/data/", "scenes": [{"src": "scene1.json", "duration": 60}]}""");
		SceneFixture.Frames(5);
		float alpha = GameObject.Find("flash").renderer.material.color.a;
		Assert.True(alpha > 0f && alpha < 1f);
		Assert.NotEqual(0f, GameObject.Find("effect").renderer.material.mainTextureOffset.x);

		bool blinked = false;
		// A blink sets the eye offset to 0.5 for a short time, so every frame is checked.
		for (int i = 0; i < 80; i++) {
			SceneFixture.Frames(1);
			blinked |= GameObject.Find("eyes").renderer.material.mainTextureOffset.x == 0.5f;
		}
		Assert.True(blinked);
		SceneFixture.Frames(60);
		Assert.Null(GameObject.Find("flash"));
	}
}
