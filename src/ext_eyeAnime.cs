/*
 * Blinks the eye overlay made by JsonPlayerExtEyeAnime. loopAnime keeps it hidden for 0.5 to 3.5
 * seconds, then flags it visible for 0.1 to 0.2 seconds, and repeats.
 */
using UnityEngine;
using System.Collections;

public class ext_eyeAnime : MonoBehaviour {
	private float pos;
    private GameObject parent;

    private bool disp;

	// Use this for initialization
	void Start () {
		renderer.material.SetTextureScale("_MainTex", new Vector2(1, 1));
		renderer.material.SetTextureOffset("_MainTex", new Vector2(0, 0));
        parent = transform.parent.gameObject;

        disp = false;
        renderer.enabled = false;

		StartCoroutine("loopAnime");
	}
	
	// Update is called once per frame
	void Update () {
        transform.localPosition = new Vector3 (0.0f, 1.0f, 0.0f);
        // The overlay is drawn only while disp is set and the parent's material alpha is at least
        // 1, so it stays hidden while the layer is translucent.
        if ( parent.renderer.material.color.a >= 1.0f && disp == true)
        {
            renderer.enabled = true;
        }
        else
        {
            renderer.enabled = false;
        }
	}

    private IEnumerator loopAnime() {
		while(true) {

            float eyeclose;

            eyeclose = Random.Range(0.5f, 3.5f);
            disp = false;
			yield return new WaitForSeconds (eyeclose);

            float eyeopen;
            eyeopen = Random.Range(0.1f, 0.2f);
            disp = true;
			yield return new WaitForSeconds (eyeopen);

        }
    }
}
