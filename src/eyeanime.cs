/*
 * Alternates a renderer's texture between its left and right halves forever, driven by one
 * coroutine started in Start.
 */
using UnityEngine;
using System.Collections;

public class eyeanime : MonoBehaviour {
	private float param;
	private float pos;

	void Start () {
		param = 0;
		// An x scale of 0.5 shows half the texture width, so an x offset of 0 or 0.5 picks which
		// half.
		renderer.material.SetTextureScale ("_MainTex", new Vector2(0.5f,1)); //テクスチャを1/2サイズで貼る
		renderer.material.SetTextureOffset ("_MainTex", new Vector2 (0, 0)); //テクスチャを左半分
		StartCoroutine ("loopAnime");
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	IEnumerator loopAnime(){
		while (true) {
			renderer.material.SetTextureOffset ("_MainTex", new Vector2 (0, 0)); //テクスチャを左半分
			float eyeclose = Random.Range(0.5f,3.5f);
			Debug.Log("eyeclose = "+eyeclose);
			yield return new WaitForSeconds (eyeclose); //目を閉じている時間
			// The right half shows only briefly, for 0.1 to 0.2 seconds.
			float eyeopen = Random.Range(0.1f,0.2f);
			renderer.material.SetTextureOffset ("_MainTex", new Vector2 (0.5f, 0)); //テクスチャを右半分
			yield return new WaitForSeconds (eyeopen); //目をあけている時間
		}
	}
}
