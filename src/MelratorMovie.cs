/// <summary>
/// Movie bridge stub: every call returns MELRATOR_ERROR_NOT_SUPPORT.
/// </summary>
public static class MelratorMovie {
	// Of display / non-display setting
	public static int SetVisibility(bool visibility) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Layout position adjustment of the movie screen
	public static int SetRect(int x, int y, int w, int h) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Source specifying a source video
	public static int SetPath(string path) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Play the video
	public static int Start() {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// End the movie
	public static int Stop() {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Pause movies
	public static int Pause() {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	public static int Resume() {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Set whether to play the loop
	public static int SetLoop(bool loop) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Specifies the time to start playing the movie
	public static int SeekTo(int msec) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Retrieving the total length of the video
	public static int GetDuration(out int msec) {
		// out values are set to 0 so callers get a defined value along with the error.
		msec = 0;
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Obtain playback position
	public static int GetCurrentPosition(out int msec) {
		msec = 0;
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Audio volume setting movie
	public static int SetVolume(int volume) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Acquisition of movie audio volume setting
	public static int GetVolume(out int volume) {
		volume = 0;
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Movie screen display the movie screen in front or back
	public static int SetLayer(MelratorMovieLayer layer) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	public static int SetLayout(MelratorMovieLayout layout) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Start playback from the beginning of the video of the contents that specified a JSON format
	public static int PlayJSON(string json) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Interrupted to play all videos
	public static int StopAllJSON() {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}
}

public enum MelratorMovieLayer {
}

public enum MelratorMovieLayout {
}
