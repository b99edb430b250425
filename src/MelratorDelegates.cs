/*
 * Receives messages by method name and logs them, switches logging on or off, and splits
 * web-to-native messages into a callback name and a message; Start runs main-thread
 * initialization.
 */
using UnityEngine;

public class MelratorDelegates : MonoBehaviour {
	private void Start() {
		MelratorUtils.Log("Start");
		// Runs MelratorUtils initialization on the main thread when the object starts.
		MelratorUtils.InitializeInMainThread();
	}

	private void Update() {
	}

	private void didLogin(string message) {
		MelratorUtils.Log("didLogin" + message);
	}

	private void didActivated(string message) {
		MelratorUtils.Log("didActivated" + message);
	}

	private void didInactivated(string message) {
		MelratorUtils.Log("didInactivated" + message);
	}

	private void removeSessionData(string message) {
		MelratorUtils.Log("removeSessionData" + message);
	}

	private void logEnable(string enable) {
		// Any non-zero integer turns logging on; a null string turns it off.
		MelratorUtils.EnableLog(enable != null && int.Parse(enable) != 0);
	}

	private void webToNativeMessage(string arg) {
		if (arg == null || arg == string.Empty) {
			return;
		}
		int index = arg.IndexOf(':');
		string callback = null;
		// The callback is taken only when the colon is not the first character: "cb:hi" gives "cb"
		// and "hi", but ":hi" gives no callback and the message ":hi".
		if (index > 0) {
			callback = arg.Substring(0, index);
		} else {
			index = -1;
		}
		string message = arg.Substring(index + 1);
		MelratorUtils.Log("message = " + message);
		if (callback != null) {
			MelratorUtils.Log("callback = " + callback);
		}
	}
}
