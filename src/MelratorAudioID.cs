/// <summary>
/// Holds an integer ID and passes itself to MelratorAudio.Destroy when finalized.
/// </summary>
public class MelratorAudioID {
    public int ID;
    public MelratorAudioID(int id) {
        ID = id;
    }
    ~MelratorAudioID() {
        // Runs on the finalizer thread, at a time the garbage collector chooses.
        MelratorAudio.Destroy(this);
    }
}
