using System;
using System.IO;
using System.Linq;
using System.Threading;
using com.melrator.game;
using UnityEngine;
using Xunit;

// Melrator, MelratorJacket and MelratorPurchase calls through the native app, with their main-thread rule.
public class MelratorCallTests
{
	/// <summary>
	/// Waits for the thread, so the calls run off the main thread and finish before the asserts.
	/// </summary>
	private static void onWorker(ThreadStart calls)
	{
		Thread worker = new Thread(calls);
		worker.Start();
		worker.Join();
	}

	private static int commandCount(string cmd)
	{
		return UnityPluginActivity.Commands.Count(c => c[0] == cmd);
	}

	[Theory]
	[InlineData("1001")]
	[InlineData(null)]
	public void GetUserNumberOnWorkerGivesSignedInIdOrRefusal(string id)
	{
		SceneFixture.Build();
		// A null id signs out, with no nick or token.
		UnityPluginActivity.SignIn(id, id == null ? null : "nick", id == null ? null : "token");
		// "stale" shows the out value is written even on refusal.
		string number = "stale";
		int result = 0;
		onWorker(() => result = Melrator.GetUserNumber(out number));
		Assert.Equal(id, number);
		if (id != null) {
			Assert.Equal(Melrator.MELRATOR_SUCCESS, result);
		} else {
			Assert.NotEqual(Melrator.MELRATOR_SUCCESS, result);
		}
	}

	[Fact]
	public void GetAccessTokenAsksNativeAtMostOnceThenKeepsToken()
	{
		SceneFixture.Build();
		Bridge.Login("1001", "nick", "token1");
		string first = Melrator.GetAccessToken();
		string second = Melrator.GetAccessToken();
		// An earlier test may already have cached a token; either way this pair sends at most one command.
		int asked = commandCount("getAccessToken");
		Assert.True(asked <= 1);
		if (asked == 1) {
			Assert.Equal("token1", first);
		}
		Assert.NotNull(first);
		Assert.Equal(first, second);
	}

	[Fact]
	public void PurchaseOnMainThreadGivesMinusOneWithoutNative()
	{
		SceneFixture.Build();
		string paymentId;
		string itemCode;
		// On the main thread the call is refused with -1 before anything is sent to native.
		Assert.Equal(-1, MelratorPurchase.Start("icons", out paymentId, out itemCode));
		Assert.Null(paymentId);
		Assert.Null(itemCode);
		Assert.Empty(UnityPluginActivity.Commands);
	}

	[Fact]
	public void PurchaseOnWorkerReportsStoreRefusal()
	{
		SceneFixture.Build();
		string paymentId = "stale";
		string itemCode = "stale";
		int result = 0;
		onWorker(() => result = MelratorPurchase.Start("icons", out paymentId, out itemCode));
		// The store refuses with the same -1 as the main-thread rule, but only after asking native.
		Assert.NotEqual(Melrator.MELRATOR_SUCCESS, result);
		Assert.Null(paymentId);
		Assert.Null(itemCode);
		// Exactly one purchaseList command reaches native.
		Assert.Equal(1, commandCount("purchaseList"));
	}

	[Fact]
	public void LaunchStoreAndNavigationsSendTheirCommands()
	{
		SceneFixture.Build();
		Melrator.LaunchStore("app1");
		MelratorJacket.RequestNavigateToUserpage("1002");
		MelratorJacket.RequestNavigateToMypage();
		Assert.Equal(new string[][] {
			new string[] { "launchStore", "app1", null },
			new string[] { "jacketNavigateToUser", "1002", null },
			new string[] { "jacketNavigateToMypage", null, null },
		}, UnityPluginActivity.Commands);
	}
}

// Native messages sent to the MelratorDelegates object.
public class MelratorDelegatesTests
{
	// What MelratorUtils logs while send runs; logging is left off.
	private static string logged(Action send)
	{
		// Console.Error is swapped to capture the log; the finally turns logging off and restores
		// it even when send throws, so later tests start with logging off.
		TextWriter saved = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetError(log);
		try {
			send();
		} finally {
			GameObject.Find("MelratorDelegates").SendMessage("logEnable", "0");
			Console.SetError(saved);
		}
		return log.ToString();
	}

	[Fact]
	public void LogEnableSwitchesLogging()
	{
		SceneFixture.Build();
		GameObject delegates = GameObject.Find("MelratorDelegates");
		string log = logged(() => {
			delegates.SendMessage("logEnable", "1");
			MelratorUtils.Log("on");
			delegates.SendMessage("logEnable", "0");
			MelratorUtils.Log("off");
		});
		Assert.Equal("on" + Environment.NewLine, log);
	}

	[Theory]
	[InlineData("cb:hello:x", "message = hello:x", "cb")]
	[InlineData(":hello", "message = :hello", null)]
	public void WebToNativeMessageSplitsAtFirstColonPastStart(string arg, string message, string callback)
	{
		SceneFixture.Build();
		GameObject delegates = GameObject.Find("MelratorDelegates");
		string log = logged(() => {
			delegates.SendMessage("logEnable", "1");
			delegates.SendMessage("webToNativeMessage", arg);
		});
		string expected = message + Environment.NewLine + (callback == null ? "" : "callback = " + callback + Environment.NewLine);
		Assert.Equal(expected, log);
	}
}
