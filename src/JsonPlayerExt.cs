using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for extensions driven by JsonPlayer: Load takes the parsed JSON dictionary, MelratorStart
/// receives the parent, and update calls pass frame time.
/// </summary>
public abstract class JsonPlayerExt : MonoBehaviour
{
    public abstract bool IsCompleted();
    public abstract string GetName();
    public abstract void StartPlayer();
    public abstract void StopPlayer();
    public abstract void StartScene();
    public abstract bool Load(IDictionary dic);
    public abstract void EnableCustomCamera(bool enableCustomCamera);
    public abstract bool EnableWaitingIndicator(bool enableWaitingIndicator);
    public abstract void MelratorStart(JsonPlayer parent);
    public abstract void MelratorUpdate(float deltaTime);
    public abstract void MelratorLateUpdate();
}
