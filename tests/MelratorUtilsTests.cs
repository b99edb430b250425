using System;
using System.Collections;
using UnityEngine;
using Xunit;

public class MelratorUtilsTests
{
	// C strings for the native side: a terminator is added once, and none is needed back.
	[Theory]
	[InlineData("ab", new byte[] { 0x61, 0x62, 0x00 })]
	[InlineData("ab\0", new byte[] { 0x61, 0x62, 0x00 })]
	[InlineData("", new byte[] { 0x00 })]
	[InlineData(null, null)]
	public void StringToUTF8bytesEndsWithOneZero(string str, byte[] expected)
	{
		Assert.Equal(expected, MelratorUtils.StringToUTF8bytes(str));
	}

	[Theory]
	[InlineData(new byte[] { 0x61, 0xC3, 0xA9, 0x00, 0x63 }, "a\u00e9")]
	[InlineData(new byte[] { 0x61, 0x62 }, "")]
	public void UTF8bytesToStringStopsAtFirstZero(byte[] sz, string expected)
	{
		Assert.Equal(expected, MelratorUtils.UTF8bytesToString(sz));
	}

	[Fact]
	public void GetScalingComparesScreenAspectWithVirtualAspect()
	{
		try {
			// A 640x960 screen against 640x920 gives 960 / 920, about 1.043; 1080x1920 and
			// 720x1280 are both 16:9, so 1.0. The finally puts the screen size back for later
			// tests.
			Host.SetScreenSize(640, 960);
			Assert.Equal(960.0 / 920.0, MelratorUtils.GetScaling(640f, 920f), 1e-5);
			Host.SetScreenSize(1080, 1920);
			Assert.Equal(1.0, MelratorUtils.GetScaling(720f, 1280f), 1e-5);
		} finally {
			Host.SetScreenSize(640, 960);
		}
	}

	[Fact]
	public void SafeGettersReadMiniJsonValues()
	{
		IDictionary json = (IDictionary)MiniJSON.Json.Deserialize(
			"{\"n\": 3, \"d\": 2.5, \"s\": \"x\", \"b\": true, \"o\": {\"k\": 1}, \"l\": [1, 2]}");

		Assert.Equal(3f, MelratorUtils.GetFloatSafe(json["n"], -1f));
		Assert.Equal(2.5f, MelratorUtils.GetFloatSafe(json["d"], -1f));
		Assert.Equal(3.0, MelratorUtils.GetDoubleSafe(json["n"], -1.0));
		Assert.Equal(2.5, MelratorUtils.GetDoubleSafe(json["d"], -1.0));
		Assert.Equal("x", MelratorUtils.GetStringSafe(json["s"], "default"));
		Assert.True(MelratorUtils.GetBoolSafe(json["b"], false));
		Assert.Same(json["o"], MelratorUtils.GetDictionarySafe(json["o"]));
		Assert.Same(json["l"], MelratorUtils.GetListSafe(json["l"]));
	}

	[Fact]
	public void SafeGettersGiveDefaultForWrongType()
	{
		IDictionary json = (IDictionary)MiniJSON.Json.Deserialize(
			"{\"n\": 3, \"s\": \"4\", \"o\": {}, \"l\": []}");

		Assert.Equal(-1f, MelratorUtils.GetFloatSafe(json["s"], -1f));
		// A boxed int is not one of the types MiniJSON yields, so the default comes back.
		Assert.Equal(-1f, MelratorUtils.GetFloatSafe((object)5, -1f));
		Assert.Equal(-1.0, MelratorUtils.GetDoubleSafe(json["s"], -1.0));
		Assert.Equal(-1.0, MelratorUtils.GetDoubleSafe((object)5, -1.0));
		Assert.Equal("default", MelratorUtils.GetStringSafe(json["n"], "default"));
		// The string "4" is not a bool, so the default true comes back.
		Assert.True(MelratorUtils.GetBoolSafe(json["s"], true));
		Assert.Null(MelratorUtils.GetDictionarySafe(json["l"]));
		Assert.Null(MelratorUtils.GetListSafe(json["o"]));
	}

	// "#RRGGBBAA", the '#' optional.
	[Theory]
	[InlineData("#FF000080")]
	[InlineData("FF000080")]
	public void GetColorSafeReadsHexRgba(string value)
	{
		Color c = MelratorUtils.GetColorSafe(value);
		Assert.Equal(1f, c.r);
		Assert.Equal(0f, c.g);
		Assert.Equal(0f, c.b);
		// Alpha byte 0x80 is 128, so 128 / 255.
		Assert.Equal(128f / 255f, c.a);
	}

	[Fact]
	public void GetColorSafeGivesWhiteForNonString()
	{
		// A number gives white even where its hex digits would make another color.
		Assert.Equal(Color.white, MelratorUtils.GetColorSafe(0xFF000080L));
	}

	[Theory]
	[InlineData("1,2,3", 1f, 2f, 3f)]
	[InlineData("1,2", 0f, 0f, 0f)]
	[InlineData(null, 0f, 0f, 0f)]
	public void GetVector3SafeNeedsThreeComponents(string value, float x, float y, float z)
	{
		Vector3 v = MelratorUtils.GetVector3Safe(value);
		Assert.Equal(x, v.x);
		Assert.Equal(y, v.y);
		Assert.Equal(z, v.z);
	}

	// The cutoff is 1 - param, kept at exactly 0 or 1 or within 0.01..0.99.
	[Theory]
	[InlineData(0.995f, 0.01f)]
	[InlineData(1f, 0f)]
	[InlineData(0.005f, 0.99f)]
	[InlineData(0f, 1f)]
	[InlineData(0.5f, 0.5f)]
	public void SetCutoffClampsOneMinusParam(float param, float expected)
	{
		GameObject go = new GameObject("t");
		go.AddComponent<MeshRenderer>();
		// -1 is set first, so an expected 0 can't pass on an untouched default.
		go.renderer.material.SetFloat("_Cutoff", -1f);

		MelratorUtils.SetCutoff(go, param);

		Assert.Equal(expected, go.renderer.material.GetFloat("_Cutoff"));
	}
}
