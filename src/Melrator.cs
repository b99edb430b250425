/// <summary>
/// Native bridge whose calls mostly return MELRATOR_ERROR_NOT_SUPPORT; a few forward to native code
/// through MelratorUtils.
/// </summary>
public static class Melrator {
	/// <summary>
	/// Token cached by GetAccessToken and reused while it is non-null.
	/// </summary>
	private static string accessToken = null;
	
	// Layout Object Outer flit for overlay
	public const int MELRATOR_LAYOUT_ALIGN_TOP			= 0x0001;
	/// <summary>
	/// Each layout value is a single bit, so values can be combined with OR: TOP with LEFT gives
	/// 0x0003.
	/// </summary>
	public const int MELRATOR_LAYOUT_ALIGN_LEFT		= 0x0002;
	public const int MELRATOR_LAYOUT_ALIGN_RIGHT		= 0x0004;
	public const int MELRATOR_LAYOUT_ALIGN_BOTTOM	    = 0x0008;
	public const int MELRATOR_LAYOUT_CENTER_VERTICAL	= 0x0010;
	public const int MELRATOR_LAYOUT_CENTER_HORIZONTAL= 0x0020;

	public const int MELRATOR_DURATION_SHORT		 = 0;
	public const int MELRATOR_DURATION_LONG		 = 1;

	public const int MELRATOR_FACEBOOK_FLG_ACTIVITY_CON	 = 0x0001;
	
	// Return value
	public const int MELRATOR_SUCCESS					=     0;
	/// <summary>
	/// Success is zero and every error is negative, so callers can test for a result below 0.
	/// </summary>
	public const int MELRATOR_ERROR_SYSTEM				=    -1;
	public const int MELRATOR_ERROR_NOT_SUPPORT			=    -2;
	public const int MELRATOR_ERROR_OUTOFMEMORY			=    -3;
	public const int MELRATOR_ERROR_FILE_IO				=    -4;
	public const int MELRATOR_ERROR_BAD_ARGUMENT			=    -5;
	public const int MELRATOR_ERROR_NETWORK				=    -6;
	public const int MELRATOR_ERROR_NO_MEMBERSHIP		=    -7;
	public const int MELRATOR_ERROR_NO_DEFINED			=    -8;
	public const int MELRATOR_ERROR_CANCEL           	=    -9;
	public const int MELRATOR_ERROR_UNKNOWN				= -32768;
	
	// Return of error of IAP
	public const int MELRATOR_ERROE_PURCHASE_BASE		= -100;
	/// <summary>
	/// Purchase errors count down from -100 for P63 to -120 for P83; the base value is also -100.
	/// </summary>
	public const int MELRATOR_ERROR_PURCHASE_JSON_P63	= -100;
	public const int MELRATOR_ERROR_PURCHASE_JSON_P64	= -101;
	public const int MELRATOR_ERROR_PURCHASE_JSON_P65	= -102;
	public const int MELRATOR_ERROR_PURCHASE_JSON_P66	= -103;
	public const int MELRATOR_ERROR_PURCHASE_JSON_P67	= -104;
	public const int MELRATOR_ERROR_PURCHASE_JSON_P68	= -105;
	public const int MELRATOR_ERROR_PURCHASE_JSON_P69	= -106;
	public const int MELRATOR_ERROR_PURCHASE_JSON_P70	= -107;
	public const int MELRATOR_ERROR_PURCHASE_JSON_P71	= -108;
	public const int MELRATOR_ERROR_PURCHASE_JSON_P72	= -109;
	public const int MELRATOR_ERROR_PURCHASE_JSON_P73	= -110;
	public const int MELRATOR_ERROR_PURCHASE_JSON_P74	= -111;
	public const int MELRATOR_ERROR_PURCHASE_JSON_P75	= -112;
	public const int MELRATOR_ERROR_PURCHASE_JSON_P76	= -113;
	public const int MELRATOR_ERROR_PURCHASE_JSON_P77	= -114;
	public const int MELRATOR_ERROR_PURCHASE_JSON_P78	= -115;
	public const int MELRATOR_ERROR_PURCHASE_JSON_P79	= -116;
	public const int MELRATOR_ERROR_PURCHASE_JSON_P80	= -117;
	public const int MELRATOR_ERROR_PURCHASE_JSON_P81	= -118;
	public const int MELRATOR_ERROR_PURCHASE_JSON_P82	= -119;
	public const int MELRATOR_ERROR_PURCHASE_JSON_P83	= -120;
	public const int MELRATOR_ERROR_PURCHASE_JSON_UNKNOWN = -199;

	public enum ServiceID {
		ERROR = -1,
		GAMECENTER = 0,
		TICKET_JAPAN = 1,
		TICKET_GLOBAL = 2,
		TICKET_AMAZON = 3,
		GAMEBOX = 4,
		TICKET_SAMSUNG = 5,
		TICKET_OPENSOCIAL = 6,
		APPSTORE_CONSOLE = 7,
		APPSTORE_OPENSOCIAL = 8,
		WEB = 9,
		TICKET_KOREA = 10,
		TICKET_JAPAN_AMAZON = 11,
		TICKET_JAPAN_AMAZON_OPENSOCIAL = 12,
	}
		
	/// <summary>
	/// Both web callbacks accept their arguments and do nothing.
	/// </summary>
	public static void melratorWebAppNativeToWebCallback(string callback, string message) {
	}

	public static void melratorWebAppNativeToWebMessage(string message) {
	}
	
	public enum SocialCode {
		SOCIAL_Success,
		SOCIAL_ERROR_NoData,
		SOCIAL_ERROR_OutOfMemory,
		SOCIAL_ERROR_Network,
		SOCIAL_ERROR_BadArgument,
		SOCIAL_ERROR_Unauthorized,
		SOCIAL_ERROR_Forbidden,
	}

	/// <summary>
	/// Each getter of this kind sets its output to null and returns not-supported.
	/// </summary>
	public static int GetAppBuildNumber(out string buf) {
		buf = null;
		return MELRATOR_ERROR_NOT_SUPPORT;
	}
	
	public static int GetAppId(out string buf) {
		buf = null;
		return MELRATOR_ERROR_NOT_SUPPORT;
	}

	public static int GetAppVersion(out string buf) {
		buf = null;
		return MELRATOR_ERROR_NOT_SUPPORT;
	}

	/// <summary>
	/// Always returns ERROR.
	/// </summary>
	public static ServiceID GetServiceId() {
		return ServiceID.ERROR;
	}

	/// <summary>
	/// Asks native code for "melratorUserId" between attach and detach; the error string is thrown
	/// away.
	/// </summary>
	public static int GetUserNumber(out string buf) {
		buf = null;
		// Native requests are wrapped in attach and detach, and the native result code is returned
		// unchanged.
		MelratorUtils.attach();
		string error;
		int result = MelratorUtils.UnityToNativeOutputMessage("melratorUserId", out buf, out error, null, null);
		MelratorUtils.detach();
		return result;
	}

	public static int SetProgressVisibility(bool isVisible) {
		return MELRATOR_ERROR_NOT_SUPPORT;
	}

	public static void SetProgressLayout(int layout) {
	}

	public static int SetProgressAnimation(string filepath) {
		return MELRATOR_ERROR_NOT_SUPPORT;
	}

	public static int GalleryAddFile(string filepath) {
		return MELRATOR_ERROR_NOT_SUPPORT;
	}

	public static int SetClipboardText(string text) {
		return MELRATOR_ERROR_NOT_SUPPORT;
	}

	public static int ShowToast(string msg, int duration) {
		return MELRATOR_ERROR_NOT_SUPPORT;
	}

	public static int FacebookFeedMe(string json, bool isDialog) {
		return MELRATOR_ERROR_NOT_SUPPORT;
	}

	public static int AlarmSet(int time, int id,
			AlarmActionType atype, AlarmLaunchType ltype,
			string msg) {
		return MELRATOR_ERROR_NOT_SUPPORT;
	}

	public static int AlarmCancel(int id) {
		return MELRATOR_ERROR_NOT_SUPPORT;
	}

	public static int LaunchStore(string appId) {
		MelratorUtils.attach();
		// Sends "launchStore" with the app id as its argument.
		int result = MelratorUtils.UnityToNativeMessage("launchStore", appId, null);
		MelratorUtils.detach();
		return result;
	}

	public static int LaunchAppReview(string appId) {
		MelratorUtils.attach();
		// Sends the same "launchStore" message as LaunchStore.
		int result = MelratorUtils.UnityToNativeMessage("launchStore", appId, null);
		MelratorUtils.detach();
		return result;
	}

	public static int LaunchApp(string appId) {
		return MELRATOR_ERROR_NOT_SUPPORT;
	}

	public static int SendTextTwitter(string text) {
		return MELRATOR_ERROR_NOT_SUPPORT;
	}

	public static int SendTextTwitterIsAvailable() {
		return MELRATOR_ERROR_NOT_SUPPORT;
	}

	public static int PicturesShowJSON(string json) {
		return MELRATOR_ERROR_NOT_SUPPORT;
	}

	public static int ImagePicker(string savePath,
			ImagePickerType sourceType) {
		return MELRATOR_ERROR_NOT_SUPPORT;
	}

	public static string GetAccessToken() {
		// The native request runs only while the token is null; any value it returns, even an
		// empty one, is cached, and if it leaves the token null the next call asks again.
		if (accessToken == null) {
			string error = string.Empty;
			MelratorUtils.attach();
			MelratorUtils.UnityToNativeOutputMessage("getAccessToken", out accessToken, out error, null, null);
			MelratorUtils.detach();
		}
		return accessToken;
	}

	public enum ImagePickerType {
		GALLERY, CAMERA
	}

	public enum AlarmActionType {
		NOTIFICATION, DIALOG
	}

	public enum AlarmLaunchType {
		SNS, GAME
	}
}
