/// <summary>
/// Bridge for the social pages; only the navigation requests reach native code.
/// </summary>
public static class MelratorJacket {
	// Redraw of Social
	public static int SetLayout(int v) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Display style and redrawing of Social
	public static int SetType(MelratorJacketType v) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Show / hide of banner
	public static int DrawBanner(bool isDraw) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Banner displayed / not displayed obtain the state of the
	public static int IsDrawBanner() {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Get placement of the banner
	public static int GetBannerRect(out int x, out int y, out int w, out int h) {
		x = 0;
		y = 0;
		w = 0;
		h = 0;
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Obtain the state of the display Social
	public static int GetSocialStatus() {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Transition request to the home screen of Social
	public static int RequestNavigateToTop() {
		MelratorUtils.attach();
		int result = MelratorUtils.UnityToNativeMessage("jacketNavigateToTop", null, null);
		MelratorUtils.detach();
		return result;
	}

	// Transition request to the my page
	public static int RequestNavigateToMypage() {
		MelratorUtils.attach();
		int result = MelratorUtils.UnityToNativeMessage("jacketNavigateToMypage", null, null);
		MelratorUtils.detach();
		return result;
	}

	// Request page transition Social circle
	public static int RequestNavigateToCircle() {
		MelratorUtils.attach();
		int result = MelratorUtils.UnityToNativeMessage("jacketNavigateToCircle", null, null);
		MelratorUtils.detach();
		return result;
	}

	// Transition request to the about page of the app
	public static int RequestNavigateToAppinfo() {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Page transition request to send mail
	public static int RequestNavigateToMinimail(string param) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Page transition request to the circle list search results
	public static int RequestNavigateToHashtag(string param) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Transition request to other users of the top page
	public static int RequestNavigateToUserpage(string param) {
		// param is passed through to native code unchanged.
		MelratorUtils.attach();
		int result = MelratorUtils.UnityToNativeMessage("jacketNavigateToUser", param, null);
		MelratorUtils.detach();
		return result;
	}
}

public enum MelratorJacketType {
}
