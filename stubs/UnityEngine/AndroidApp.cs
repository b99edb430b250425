// Stand-in for the native Android app that hosts the game, and the store and sign-in behind it.
// Its Java classes are C# classes of the same full names, which AndroidJavaClass finds by name.
// The store answers as one where nothing is paid; the signed-in user is the one the host sets.
using System;
using System.Collections.Generic;

namespace com.unity3d.player
{
	public class UnityPlayer
	{
		public static com.melrator.game.UnityActivity currentActivity = new com.melrator.game.UnityActivity();
	}
}

namespace com.melrator.game
{
	public class UnityActivity
	{
		// Every message the player sent, for tests.
		public static readonly List<string> Messages = new List<string>();
		private static string lastMessage;
		private static int repeats;

		// Prints each message; a run of identical ones is folded into a count.
		public static void resultUnityMessage(UnityActivity activity, string message)
		{
			lock (Messages) {
				Messages.Add(message);
				if (message == lastMessage) {
					repeats++;
					return;
				}
				Flush();
				lastMessage = message;
				Console.WriteLine("native <- " + message);
			}
		}

		public static void Flush()
		{
			lock (Messages) {
				if (repeats > 0) {
					Console.WriteLine("native <- (the same, " + repeats + " more times)");
				}
				repeats = 0;
			}
		}

		// Files are local: the path is the cached path.
		public static string getCachedFilePath(UnityActivity activity, string url)
		{
			return url;
		}
	}

	public class UnityPluginActivity
	{
		// The answer of unityToNativeOutputMessage, a Java object read by field.
		public class Result
		{
			public int result;
			public string resultString1;
			public string resultString2;
		}

		private const int SUCCESS = 0;
		private const int ERROR_SYSTEM = -1;
		private const int ERROR_NOT_SUPPORT = -2;

		// Every command with its parameters, for tests.
		public static readonly List<string[]> Commands = new List<string[]>();
		private static string userId;
		private static string userNickname;
		private static string userAccessToken;

		// The user signed in to the app; a null id signs out.
		public static void SignIn(string id, string nickname, string accessToken)
		{
			lock (Commands) {
				userId = id;
				userNickname = nickname;
				userAccessToken = accessToken;
			}
		}

		public static int unityToNativeMessage(UnityActivity activity, string cmd, string param1, string param2)
		{
			record(cmd, param1, param2, "");
			return SUCCESS;
		}

		public static Result unityToNativeOutputMessage(UnityActivity activity, string[] parameters)
		{
			Result answer = new Result();
			lock (Commands) {
				string cmd = parameters[0];
				bool signedIn = userId != null;
				if (cmd == "melratorUserId" || cmd == "melratorUserNickname" || cmd == "getAccessToken") {
					answer.result = signedIn ? SUCCESS : ERROR_SYSTEM;
					answer.resultString1 = !signedIn ? null : cmd == "melratorUserId" ? userId : cmd == "melratorUserNickname" ? userNickname : userAccessToken;
				} else if (cmd.StartsWith("purchase")) {
					// Nothing is paid: no item, no payment id, no coins, empty lists.
					answer.result = ERROR_SYSTEM;
					if (cmd == "purchaseCoinBalance") {
						answer.resultString1 = "0";
					} else if (cmd == "purchaseGetItemList" || cmd == "purchaseGetUnmarkedHistory") {
						answer.resultString1 = "[]";
					}
				} else {
					answer.result = ERROR_NOT_SUPPORT;
				}
				record(cmd, parameters[1], parameters[2], " = " + answer.result + " " + (answer.resultString1 ?? "null") + " " + (answer.resultString2 ?? "null"));
			}
			return answer;
		}

		private static void record(string cmd, string param1, string param2, string answer)
		{
			lock (Commands) {
				Commands.Add(new string[] { cmd, param1, param2 });
				Console.WriteLine("native <- " + cmd + "(" + (param1 ?? "null") + ", " + (param2 ?? "null") + ")" + answer);
			}
		}
	}
}
