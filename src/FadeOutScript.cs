/*
 * Runs a repeating alpha fade on this object's renderer material, with every setting fixed in
 * Start: four repeats, mode 3, white, and a set alpha step per frame. Start works out the step and
 * the starting color. Update then moves alpha toward a target each frame and resets to the
 * starting color between repeats. After the last repeat it destroys the scene object named
 * "flash". The fade_1 and fade_2 flags split modes 2 and 3 into two legs within one repeat.
 */
using UnityEngine;

public class FadeOutScript : MonoBehaviour {

    /// <summary>
    /// Only the alpha channel is non-zero, so adding it to the material color or subtracting it
    /// changes opacity and leaves r, g and b as they are.
    /// </summary>
    private Color alpha;
    private Color default_color;

    /// <summary>
    /// Counts the fade cycles still to run; Update does nothing once it reaches zero.
    /// </summary>
    private int repeat_num;
    private float fadeout_speed;
    private bool fadeout;
    /// <summary>
    /// Selects the pattern in Update: 0 rises, 1 falls, 2 falls then rises, 3 rises then falls; any
    /// other value leaves the material as Start set it.
    /// </summary>
    private int fademode;

    // flushもどきで使う
    private bool fade_1;
    private bool fade_2;
    private float r;
    private float g;
    private float b;
    private float from_a;
    private float to_a;

    // Use this for initialization
    void Start()
    {
        // バグ解消用のデバッグルーチン
        repeat_num = 4;
        fadeout_speed = 1.0f;
        fadeout = false;
        fademode = 3;
        r = 1f;
        g = 1f;
        b = 1f;
        from_a = 1.0f;
        to_a = 0.0f;
        
        // Alpha step per frame: with from_a 1 and speed 1 this is 1/30, about 0.033. Mode 3
        // doubles it to about 0.067, so each leg of a cycle takes about 15 frames.
        float tmp = from_a / (30.0f * fadeout_speed);
        if (fademode > 1) {
            tmp *= 2.0f;
        }
        Debug.Log("tmp = " + tmp);
        alpha = new Color(0f, 0f, 0f, tmp);
        // Falling modes start opaque and rising modes start transparent; Update also resets to
        // this color before each new repeat.
        if (fademode == 1 ||
            fademode == 2) {
            default_color = new Color(r, g, b, from_a);
        } else if (fademode == 0 ||
            fademode == 3) {
                default_color = new Color(r, g, b, to_a);
        }
        renderer.material.color = default_color;
        fade_1 = false;
        fade_2 = false;
    }
	
    // Update is called once per frame
    void Update()
    {
        if (repeat_num > 0) { 
            switch (fademode) {
                case 0:
                    if (renderer.material.color.a < from_a) {
                        renderer.material.color += (alpha);
                    } else {
                        repeat_num--;
                        if (repeat_num > 0) {
                            renderer.material.color = default_color;
                        } else {
                            Destroy(GameObject.Find("flash"));
                        }
                    }
                    break;
                case 1:
                    // Because of >=, subtraction goes on until alpha has dropped below to_a before
                    // the repeat counts as done.
                    if (renderer.material.color.a >= to_a) {
                        renderer.material.color -= (alpha);
                    } else {
                        repeat_num--;
                        if (repeat_num > 0) {
                            renderer.material.color = default_color;
                        } else {
                            Destroy(GameObject.Find("flash"));
                        }
                    }
                    break;
                case 2:
                    if (fade_1 == false) {
                        if (renderer.material.color.a >  to_a) {
                            renderer.material.color -= (alpha);
                        } else {
                            fade_1 = true;
                            // Snaps alpha to exactly to_a, since the last subtraction can
                            // overshoot, so the rising leg starts from a clean value.
                            renderer.material.color = new Color(renderer.material.color.r, renderer.material.color.g, renderer.material.color.b, to_a);
                        }
                    } else if (fade_2 == false) {
                        if (renderer.material.color.a < from_a) {
                            renderer.material.color += alpha;
                        } else {
                            fade_2 = true;
                            repeat_num--;
                            // Between repeats the color and both flags are reset, so the next
                            // cycle starts again at its first leg.
                            if (repeat_num > 0) {
                                renderer.material.color = default_color;
                                fade_1 = false;
                                fade_2 = false;
                            } else {
                                Destroy(GameObject.Find("flash"));
                            }
                        }
                    }
                    break;
                case 3:
                    if (fade_1 == false) {
                        if (renderer.material.color.a < from_a) {
                            renderer.material.color += alpha;
                        } else {
                            fade_1 = true;
                            // Snaps alpha to from_a after a possible overshoot so the falling leg
                            // starts fully opaque.
                            renderer.material.color = new Color(renderer.material.color.r, renderer.material.color.g, renderer.material.color.b, from_a);
                        }
                    } else if (fade_2 == false) {
                        if (renderer.material.color.a > to_a) {
                            renderer.material.color -= alpha;
                        } else {
                            fade_2 = true;
                            repeat_num--;
                            if (repeat_num > 0) {
                                renderer.material.color = default_color;
                                fade_1 = false;
                                fade_2 = false;
                            } else {
                                Destroy(GameObject.Find("flash"));
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
