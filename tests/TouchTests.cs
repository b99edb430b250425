using UnityEngine;
using Xunit;

// Touch to advance, skip, auto-next and the selector. Screen points are those of
// example/data's objects on the example's 640x960 screen.
public class TouchTests
{
	/// <summary>
	/// The literal is left open so each test can append more first-scene keys and the following
	/// scenes.
	/// </summary>
	private const string sceneWithButtons = """{"path": "example/data/", "scenes": [{"src": "scene1.json", "duration": 0.1""";

	[Fact]
	public void NextIfTouchWaitsForTheNamedObject()
	{
		SceneFixture.Build();
		SceneFixture.Play(sceneWithButtons + """, "nextIfTouch": "next"}, {"duration": 5}]}""");
		SceneFixture.Frames(4);
		Assert.True(GameObject.Find("JsonPlayerOverlayWaitTouch").activeSelf);

		// Neither 10,10 nor the skip button's point at 119,882 ends the wait. Only 320,179 on
		// "next" does.
		SceneFixture.Touch(10, 10);
		SceneFixture.Touch(119, 882);
		Assert.NotNull(GameObject.Find("JsonPlayerOverlayWaitTouch"));

		SceneFixture.Touch(320, 179);
		Assert.Null(GameObject.Find("JsonPlayerOverlayWaitTouch"));
	}

	[Fact]
	public void SkipModeRunsFastWithoutSoundUntilCancelSkip()
	{
		JsonPlayer player = SceneFixture.Build();
		SceneFixture.Play(sceneWithButtons + """, "skipIfTouch": "skip"}, {"duration": 60}, {"cancelSkip": "start", "duration": 60}]}""");
		// Skip starts within the touch call, with time scale 0 at once and 99 two frames later. It
		// returns to 1 once the scene with cancelSkip "start" is reached.
		SceneFixture.Touch(119, 882);
		Assert.True(player.SkipMode);
		Assert.True(JsonPlayerObject.AudioDisable);
		Assert.Equal(0f, Time.timeScale);

		SceneFixture.Frames(2);
		Assert.Equal(99f, Time.timeScale);
		// Twenty frames reach the third scene even though the second scene's duration is 60,
		// because skip runs at time scale 99.
		SceneFixture.Frames(20);

		Assert.False(player.SkipMode);
		Assert.False(JsonPlayerObject.AudioDisable);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(0, SceneFixture.Sent("complete"));
	}

	[Fact]
	public void SkipWithNoLaterCancelSkipCompletes()
	{
		JsonPlayer player = SceneFixture.Build();
		SceneFixture.Play(sceneWithButtons + """, "skipIfTouch": "skip"}, {"duration": 60}]}""");
		// With no later cancelSkip, skipping runs to the end inside the touch call, before any
		// frame.
		SceneFixture.Touch(119, 882);

		Assert.Equal(1, SceneFixture.Sent("complete"));
		Assert.False(player.SkipMode);
	}

	[Fact]
	public void AutoNextButtonTogglesAutoModeAndItsTexture()
	{
		JsonPlayer player = SceneFixture.Build();
		SceneFixture.Play(sceneWithButtons + """, "autoNext": "enable", "nextIfTouch": "next"}, {"duration": 60}]}""");
		Renderer button = GameObject.Find("JsonPlayerOverlayAutoNext").renderer;
		Assert.Equal("autonext0", button.material.mainTexture.name);

		// 572,892 is the auto-next button. Each touch toggles auto mode, the button texture and
		// the time scale between 3 and 1.
		SceneFixture.Touch(572, 892);
		Assert.True(player.getAutoMode());
		Assert.Equal("jsonPlayerOverlayAutoNext1", button.material.mainTexture.name);
		Assert.Equal(3f, Time.timeScale);

		SceneFixture.Touch(572, 892);
		Assert.False(player.getAutoMode());
		Assert.Equal("autonext0", button.material.mainTexture.name);
		Assert.Equal(1f, Time.timeScale);
	}

	/// <summary>
	/// Each test replaces NAMES with its item names. This is a raw string, so the placeholder is
	/// plain text.
	/// </summary>
	private const string selector = """
		{"path": "example/data/", "scenes": [{"duration": 60, "ext": [{"cmd": "showSelector", "items": 2, "name": [NAMES], "text": ["Yes", "No"],
		 "switch": ["switch1.png", "switch2.png"], "switchFrame": "frame.png", "switchActive": [1, 1]}]}]}
		""";

	[Fact]
	public void SelectorSendsTheTouchedItemAndDimsTheOthers()
	{
		SceneFixture.Build();
		SceneFixture.Play(selector.Replace("NAMES", "\"yes\", \"no\""));
		SceneFixture.Frames(1);
		Assert.Equal("No", GameObject.Find("item1").transform.FindChild("text").GetComponent<TextMesh>().text);

		// 320,549 lands on item1 ("no"). The picked item keeps full alpha and the others drop to
		// 0.5.
		SceneFixture.Touch(320, 549);

		Assert.Contains(com.melrator.game.UnityActivity.Messages, m => m.Contains("\"tag\":\"select\",  \"value\":\"no\""));
		Assert.Equal(0.5f, GameObject.Find("item0").renderer.material.color.a);
		Assert.Equal(1f, GameObject.Find("item1").renderer.material.color.a);
	}

	[Fact]
	public void SelectorSwitchSendsItsOneBasedNumber()
	{
		SceneFixture.Build();
		SceneFixture.Play(selector.Replace("NAMES", "\"yes\", \"no\""));
		SceneFixture.Frames(1);

		// 136,112 lands on the first switch, and the value sent counts switches from 1.
		SceneFixture.Touch(136, 112);

		Assert.Contains(com.melrator.game.UnityActivity.Messages, m => m.Contains("\"tag\":\"select\",  \"value\":\"switch1\""));
	}

	[Fact]
	public void SelectorItemWithAnEmptyNameCannotBePicked()
	{
		SceneFixture.Build();
		SceneFixture.Play(selector.Replace("NAMES", "\"\", \"no\""));
		SceneFixture.Frames(1);

		// 320,687 is expected to hit item0, whose name is empty. Nothing is sent and item1 keeps
		// full alpha.
		SceneFixture.Touch(320, 687);
		SceneFixture.Frames(2);

		Assert.Equal(0, SceneFixture.Sent("select"));
		Assert.Equal(1f, GameObject.Find("item1").renderer.material.color.a);
	}

	[Fact]
	public void SelectorOfANextSceneShowsItsOwnItemsAndCompletesWithNoNames()
	{
		SceneFixture.Build();
		SceneFixture.Play("""
			{"scenes": [{"duration": 0.1, "ext": [{"cmd": "showSelector", "items": 2, "name": ["yes", "no"], "text": ["Yes", "No"]}]},
			 {"duration": 0.1, "ext": [{"cmd": "showSelector", "items": 2, "name": ["", ""], "text": ["A", "B"]}]}]}
			""");
		SceneFixture.Frames(1);
		// Picking an item ends the first scene. The second selector then shows its own texts, and
		// with both names empty it completes after its duration.
		SceneFixture.Touch(320, 549);
		SceneFixture.Frames(2);

		Assert.Equal("A", GameObject.Find("item0").transform.FindChild("text").GetComponent<TextMesh>().text);
		SceneFixture.Frames(3);
		Assert.Equal(1, SceneFixture.Sent("complete"));
	}

	[Fact]
	public void SelectorObjectsAreNotLeftBehindByARestart()
	{
		SceneFixture.Build();
		string script = selector.Replace("NAMES", "\"yes\", \"no\"");
		SceneFixture.Play(script);
		SceneFixture.Frames(1);
		Transform selectorObject = GameObject.Find("JsonPlayerExtShowSelector").transform;
		int shown = selectorObject.childCount;

		// Playing again must replace the earlier selector's children rather than add to them.
		SceneFixture.Play(script);
		SceneFixture.Frames(1);

		Assert.Equal(shown, selectorObject.childCount);
	}
}
