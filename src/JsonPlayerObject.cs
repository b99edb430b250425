using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Added by JsonPlayer to every scene object. Animation events of the object call PlaySound with
/// the sound's name; the WAV at the owner's GetSoundUrl plays on an AudioSource of its own.
/// </summary>
public class JsonPlayerObject : MonoBehaviour
{
	//サウンド再生の抑止（スキップ中）
	public static bool AudioDisable = false;

	private static float audioVolume = 1.0f;
	private static List<AudioSource> audioSources = new List<AudioSource>();

	private JsonPlayer jsonPlayer;

	public static void SetAudioVolume(float volume)
	{
		audioVolume = volume;
		foreach (AudioSource source in audioSources) {
			if(source) {
				source.volume = volume;
			}
		}
	}

	public static void CleanAudioSources()
	{
		foreach (AudioSource source in audioSources) {
			if(source) {
				source.Stop();
				Destroy(source);
			}
		}
		audioSources.Clear();
	}

	public void SetJsonPlayer(JsonPlayer player)
	{
		jsonPlayer = player;
	}

	//アニメーションイベント
	private void PlaySound(String name)
	{
		if(jsonPlayer == null) {
			return;
		}
		jsonPlayer.gameObjectEvent(gameObject, "PlaySound", name);
		if(AudioDisable) {
			return;
		}
		StartCoroutine("playSoundCoroutine", jsonPlayer.GetSoundUrl(name));
	}

	private IEnumerator playSoundCoroutine(String url)
	{
		WWW www = new WWW(url);
		yield return www;

		AudioClip clip = www.GetAudioClip(false);
		if(clip == null) {
			yield break;
		}
		AudioSource source = gameObject.AddComponent<AudioSource>();
		source.clip = clip;
		source.volume = audioVolume;
		source.Play();
		audioSources.Add(source);
	}
}
