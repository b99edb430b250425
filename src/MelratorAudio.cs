/// <summary>
/// Audio bridge stub: every call reports not supported or returns null or zero.
/// </summary>
public static class MelratorAudio {
	// Volume setting of the audio
	public static int SetMasterVolume(float volume) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Start playback from the beginning of audio file
	public static int PlayFile(string path) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Create an instance
	public static MelratorAudioID Create(string path) {
		// Always null here, so callers must handle a null id.
		return null;
	}

	// Play the instance
	public static int Play(MelratorAudioID id, bool loopFlag) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Destroy the instance
	public static void Destroy(MelratorAudioID id) {
	}

	// Destroy all of the instance
	public static void DestroyAll() {
	}

	// Pause playback
	public static int Pause(MelratorAudioID id) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Change the play position
	public static int SetPosition(MelratorAudioID id, float offsetBySecond) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	// Obtaining the current play position
	public static float GetPosition(MelratorAudioID id) {
		// Returns 0 rather than an error code.
		return 0f;
	}

	// Gets the length of the play
	public static float GetLength(MelratorAudioID id) {
		return 0f;
	}

	// Set the volume of play
	public static int SetVolume(MelratorAudioID id, float volume) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}
}
