/*
 * Loops a sprite-sheet animation on its object's material and, once per cycle, moves the object to
 * one of three fixed local positions. Start sets the tiling to one cell of a 6 by 3 grid, scales
 * the object to 0.2 on X and Z, places it at the first position and starts loopAnime. loopAnime
 * steps one cell every 0.05 seconds.
 */
using UnityEngine;
using System.Collections;

public class emotion : MonoBehaviour {
	private float param;
	
	private float pos;
	private float y_pos;

    private Vector3[] pos_array = new Vector3[]{
                new Vector3(1.8f, 1.1f, -3.2f),
                new Vector3(1.8f, 1.1f, -0.67f),
                new Vector3(1.8f, 1.1f, 0.8f),
    };

	// Use this for initialization
	void Start () {
		param = 0.0f;
		
		renderer.material.SetTextureScale("_MainTex", new Vector2(0.1667f, 0.3334f));
		renderer.material.SetTextureOffset("_MainTex", new Vector2(0, 0));


        ScaleX = 0.2f;
        ScaleZ = 0.2f;
        LocalPosition = pos_array[0];

		StartCoroutine("loopAnime");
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

    /// <summary>
    /// Vector3 is a struct, so changing one axis means building a new vector and assigning the
    /// whole value back.
    /// </summary>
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

    private IEnumerator loopAnime() {
        float anime_param = 0.05f;
		while(true) {
			param+=1.0f;
			// param is raised before use, so the first frame is param 1: u is 1, v is 0 and the
			// offset is (0.1667, 0). At param 7, u is 1 and v is 1. When param reaches 18, u and v
			// are taken first, then param wraps to 0 and the object jumps to Random.Range(0, 3),
			// which yields 0, 1 or 2.
			int u = (int)(param % 6.0f);
			int v = (int)(param / 6.0f);
			param %= 18.0f;

            if (param == 0) {
                LocalPosition = pos_array[Random.Range(0, 3)];
            }
			
            pos = u * 0.1667f;

            y_pos = v * 0.3334f;
			
			renderer.material.SetTextureOffset("_MainTex", new Vector2(pos, y_pos));
            // Eighteen steps of 0.05 seconds make each cycle about 0.9 seconds long.
            yield return new WaitForSeconds(anime_param);
        }
    }
}
