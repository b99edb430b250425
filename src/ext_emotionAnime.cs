/*
 * Plays a 5 by 4 sprite-sheet animation once on the emotion overlay made by JsonPlayerExtEmotion,
 * then destroys the overlay. Start sets one-cell tiling, the one-person scale and the first
 * position, then starts oneShotAnime. modifyPosition switches to the smaller scale and the second
 * position. The running animation picks up the new position on its next frame, because it
 * reapplies pos_array[pos_number] at every step.
 */
using UnityEngine;
using System.Collections;

public class ext_emotionAnime : MonoBehaviour {
	private const int tiledX = 5;
	private const int tiledY = 4;
	
	private float param;
	
	private float pos;
	private float y_pos;
	
	private float uSize;
	private float vSize;


    private Vector3[] pos_array = new Vector3[]{
                new Vector3(2.2f, 1.0f, -3.0f),
                new Vector3(1.27f, 1.0f, -3.31f),
                new Vector3(-0.4f, 1.0f, -3.0f),
    };

    private const float one_person_scale = 0.15f;
    private const float many_persons_scale = 0.09f;

    private int pos_number;

	// Use this for initialization
	void Start () {
		param = 0.0f;

		uSize = 0.2f;
		vSize = 0.25f;
		
		renderer.material.SetTextureScale("_MainTex", new Vector2(uSize, vSize));
		renderer.material.SetTextureOffset("_MainTex", new Vector2(0, 0));


        ScaleX = one_person_scale;
        ScaleZ = one_person_scale;
        // Start runs after AddComponent returns, so a modifyPosition call made in that same frame
        // is undone here; callers must reapply it on later frames.
        pos_number = 0;
        LocalPosition = pos_array[pos_number];
		
		StartCoroutine("oneShotAnime");
	}
	
	// Update is called once per frame
	void Update () {
	}

    // ---------------------------------------
    // transformの簡略化：position変形用
    // ---------------------------------------
    protected Vector3 LocalPosition {
        get {
            return transform.localPosition;
        }
        set {
            transform.localPosition = value;
        }
    }

    protected float LocalPositionX {
        get {
            return LocalPosition.x;
        }
        set {
            LocalPosition = new Vector3(value, LocalPosition.y, LocalPosition.z);
        }
    }

    protected float LocalPositionY {
        get {
            return LocalPosition.y;
        }
        set {
            LocalPosition = new Vector3(LocalPosition.x, value, LocalPosition.z);
        }
    }

    protected float LocalPositionZ {
        get {
            return LocalPosition.z;
        }
        set {
            LocalPosition = new Vector3(LocalPosition.x, LocalPosition.y, value);
        }
    }

    // ---------------------------------------
    // transformの簡略化：scale変形用
    // ---------------------------------------
    protected Vector3 Scale {
        get {
            return transform.localScale;
        }
        set {
            transform.localScale = value;
        }
    }

    protected float ScaleX {
        get {
            return Scale.x;
        }
        set {
            Scale = new Vector3(value, Scale.y, Scale.z);
        }
    }

    protected float ScaleY {
        get {
            return Scale.y;
        }
        set {
            Scale = new Vector3(Scale.x, value, Scale.z);
        }
    }

    protected float ScaleZ {
        get {
            return Scale.z;
        }
        set {
            Scale = new Vector3(Scale.x, Scale.y, value);
        }
    }


    public void modifyPosition()
    {
        pos_number = 1;

        ScaleX = many_persons_scale;
        ScaleZ = many_persons_scale;
    }

    /// <summary>
    /// Same stepping as oneShotAnime, but it repeats without end, wrapping param back to 0 after 20
    /// cells.
    /// </summary>
    private IEnumerator loopAnime() {
        float anime_param = 0.1f;
        int u = 0, v = 0;
		while(true) {
			param%=20.0f;
			u = (int)(param % 5.0f);
			v = (int)(param / 5.0f);

            LocalPosition = pos_array[pos_number];

			pos = u * uSize;
			// Rows count down from the top. param 0 gives offset (0, 0.75), the top-left cell;
			// param 7 gives u 2, v 1 and offset (0.4, 0.5).
			y_pos = 1.0f - (vSize + v * vSize);

			renderer.material.SetTextureOffset("_MainTex", new Vector2(pos, y_pos));

			yield return new WaitForSeconds (anime_param);
			param+=1.0f;

        }
    }
	
    private IEnumerator oneShotAnime() {
        float anime_param = 0.1f;
        int u = 0, v = 0;
		while(true) {
			param%=20.0f;
			u = (int)(param % 5.0f);
			v = (int)(param / 5.0f);

            LocalPosition = pos_array[pos_number];

			pos = u * uSize;
			y_pos = 1.0f - (vSize + v * vSize);
			
			renderer.material.SetTextureOffset("_MainTex", new Vector2(pos, y_pos));

			yield return new WaitForSeconds (anime_param);
			param+=1.0f;

			// After the 20th cell, about 2 seconds at 0.1 seconds each, param reaches 20 and the
			// overlay removes itself.
			if(param == 20.0f) {
                //Destroy the FX gameObject
                GameObject.Destroy(gameObject);
                yield break;
            }

        }
    }
}
