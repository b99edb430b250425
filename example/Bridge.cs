// The native app's side of the Melrator bridge: sign-in, and this library's short example of its
// calls, made on a worker thread as they require.
using System;
using System.Threading;
using com.melrator.game;
using UnityEngine;

public static class Bridge
{
	// As the native app does after a sign-in.
	public static void Login(string id, string nickname, string token)
	{
		UnityPluginActivity.SignIn(id, nickname, token);
		GameObject.Find("MelratorDelegates").SendMessage("didLogin", id);
	}

	public static void Run()
	{
		// Join blocks the caller until every call in calls has printed, so the worker's lines all
		// come before the main thread's line below.
		Thread worker = new Thread(calls);
		worker.Start();
		worker.Join();
		string paymentId;
		string itemCode;
		// This is the same purchase call as in calls, made this time on the calling thread after
		// the worker has ended; a null out value is printed as the word null.
		print("main thread: MelratorPurchase.Start", MelratorPurchase.Start("icons", out paymentId, out itemCode), "paymentId=" + (paymentId ?? "null") + " itemCode=" + (itemCode ?? "null"));
	}

	private static void calls()
	{
		// text and other are reused as the out slots of every call, and each is printed right
		// after the call that filled it.
		string text;
		string other;
		int number;
		print("Melrator.GetUserNumber", Melrator.GetUserNumber(out text), text ?? "null");
		print("MelratorSocial.GetNickname", MelratorSocial.GetNickname(out text), text ?? "null");
		// GetAccessToken returns the token itself, with no status code, so it is written directly
		// and not through print.
		Console.WriteLine("Melrator.GetAccessToken -> " + (Melrator.GetAccessToken() ?? "null"));
		print("Melrator.LaunchStore", Melrator.LaunchStore("app1"), null);
		print("Melrator.LaunchAppReview", Melrator.LaunchAppReview("app1"), null);
		print("Melrator.GetAppVersion", Melrator.GetAppVersion(out text), text ?? "null");
		print("MelratorJacket.RequestNavigateToTop", MelratorJacket.RequestNavigateToTop(), null);
		print("MelratorJacket.RequestNavigateToMypage", MelratorJacket.RequestNavigateToMypage(), null);
		print("MelratorJacket.RequestNavigateToCircle", MelratorJacket.RequestNavigateToCircle(), null);
		print("MelratorJacket.RequestNavigateToUserpage", MelratorJacket.RequestNavigateToUserpage("1002"), null);
		print("MelratorJacket.RequestNavigateToAppinfo", MelratorJacket.RequestNavigateToAppinfo(), null);
		print("MelratorPurchase.Start", MelratorPurchase.Start("icons", out text, out other), "paymentId=" + (text ?? "null") + " itemCode=" + (other ?? "null"));
		print("MelratorPurchase.StartSetItemId", MelratorPurchase.StartSetItemId("item1", "icons", out text), "paymentId=" + (text ?? "null"));
		print("MelratorPurchase.GetItemList", MelratorPurchase.GetItemList(out text), text ?? "null");
		print("MelratorPurchase.GetUserCoinBalance", MelratorPurchase.GetUserCoinBalance(out text), text ?? "null");
		print("MelratorPurchase.GetUnmarkedHistory", MelratorPurchase.GetUnmarkedHistory(10, out text), text ?? "null");
		print("MelratorPurchase.MarkHistory", MelratorPurchase.MarkHistory("pay1"), null);
		// The coin status comes back as a number in an out parameter and is printed after
		// coinStatus=.
		print("MelratorPurchase.StartItemPurchase", MelratorPurchase.StartItemPurchase("item1", out number), "coinStatus=" + number);
		// ShowTerms returns nothing, so there is no result to print.
		MelratorPurchase.ShowTerms();
	}

	private static void print(string call, int result, string output)
	{
		// A null output drops the tail: print("Melrator.LaunchStore", 0, null) writes
		// Melrator.LaunchStore -> 0, while an output of abc adds a space and abc.
		Console.WriteLine(call + " -> " + result + (output != null ? " " + output : string.Empty));
	}
}
