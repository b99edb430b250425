/*
 * Runs one flash effect on the renderer material of the object it is attached to. SetPlayState is
 * called once after the object is spawned; it works out an alpha step per frame from the duration,
 * picks white or black, and sets the starting color. Each Update then moves alpha by that step in
 * the pattern chosen by type and counts down repeats. After the last repeat it destroys its own
 * GameObject unless keep was set. The fade_1 and fade_2 flags split modes 2 and 3 into two legs
 * per repeat.
 */
using UnityEngine;

public class ext_showFlashObject : MonoBehaviour {

    /// <summary>
    /// show演出用コード
    /// 演出の時間・種類・繰り返し回数・色・残すかどうかを設定する
    /// </summary>
    /// <param name="time">演出を実行する時間</param>
    /// <param name="type">実行する演出の種類</param>
    /// <param name="num">演出の繰り返し回数</param>
    /// <param name="black">黒で演出するかどうか</param>
    /// <param name="keep">演出後、エフェクトを残すかどうか</param>
    public void SetPlayState(float time,double type =0,double num=1,bool black=false,bool keep =false)
    {
        Debug.Log("time = " + time+" type = " + type + ",black= "+black+",keep="+keep);
        setParameter(time,type,num,black,keep);
    }

    void Start()
    {
    }

    void Update()
    {
        // Runs every frame; until SetPlayState has been called repeat_num is zero and nothing
        // happens.
        flashEffectExec();

    }


    /// <summary>
    /// Only the alpha channel is non-zero, so adding it to the material color changes opacity
    /// alone.
    /// </summary>
    Color alpha;
    Color default_color;

    int repeat_num;
    float fadeout_speed;
    bool fadeout;
    int fademode;
    bool isBlack;
    bool isKeep;

    // flushもどきで使う
    bool fade_1;
    bool fade_2;
    float r;
    float g;
    float b;
    float from_a;
    float to_a;



    void setParameter(float time,double type,double num,bool black,bool keep)
    {
        // バグ解消用のデバッグルーチン
        repeat_num = (int)num;
        fadeout_speed = time;
        fadeout = false;
        // Type is truncated too. Any value outside 0 to 3 leaves default_color at its zero value,
        // which is transparent black, and Update then does nothing.
        fademode = (int)type;
        isBlack = black;
        isKeep = keep;
        Debug.Log("repeat = " + repeat_num + ",fadeout_speed = " + fadeout_speed + ",mode=" + fademode);

        if (isBlack)
        {
            r = 0f;
            g = 0f;
            b = 0f;
        }
        else
        {
            r = 1f;
            g = 1f;
            b = 1f;
        }
        from_a = 1.0f;
        to_a = 0.0f;
        float tmp;
        // With time 6 the step is 1/(30*6), about 0.0056 per frame. A time of zero or less makes
        // the step the whole of from_a, so each leg finishes in one frame.
        if (fadeout_speed > 0)
        {
            tmp = from_a / (30.0f * fadeout_speed);
        }
        else
        {
            tmp = from_a;
        }
        //Unityの処理落ち対策
        if (fademode > 1)
        {
            tmp *= 2.0f;
        }
        Debug.Log("tmp = " + tmp);
        alpha = new Color(0f, 0f, 0f, tmp);
        if (fademode == 1 ||
            fademode == 2)
        {
            default_color = new Color(r, g, b, from_a);
        }
        else if (fademode == 0 ||
            fademode == 3)
        {
            default_color = new Color(r, g, b, to_a);
        }
        renderer.material.color = default_color;
        fade_1 = false;
        fade_2 = false;
    }

    void flashEffectExec()
    {
        if (repeat_num > 0)
        {
            switch (fademode)
            {
                //元の色から白色に変化していく
                case 0:

                    // Alpha can overshoot from_a on the last step, but the next repeat resets to
                    // default_color anyway.
                    if (renderer.material.color.a < from_a)
                    {
                        renderer.material.color += (alpha);
                    }
                    else
                    {
                        repeat_num--;
                        if (repeat_num > 0)
                        {

                            renderer.material.color = default_color;
                        }
                        else
                        {
                            // With keep set, the object stays at its final alpha. Because
                            // repeat_num is now zero, it no longer changes until something else
                            // destroys it.
                            if (!isKeep) Destroy(this.gameObject);
                        }
                    }
                    break;
                //白色から元の色に戻っていく
                case 1:
                    // Because of >=, the fall goes on until alpha is below to_a, one step past
                    // zero, before the repeat ends.
                    if (renderer.material.color.a >= to_a)
                    {
                        renderer.material.color -= (alpha);
                    }
                    else
                    {
                        repeat_num--;
                        if (repeat_num > 0)
                        {
                            renderer.material.color = default_color;
                        }
                        else
                        {
                            if (!isKeep) Destroy(this.gameObject);
                        }
                    }
                    break;
                //白色から元の色に変化してから、再度元の色から白色に戻ってくる
                //（まぶたのように）
                case 2:
                    if (fade_1 == false)
                    {
                        if (renderer.material.color.a > to_a)
                        {
                            renderer.material.color -= (alpha);
                        }
                        else
                        {
                            fade_1 = true;
                            // Snaps alpha to to_a exactly so the rising leg starts from zero and
                            // not from an overshoot.
                            renderer.material.color = new Color(renderer.material.color.r, renderer.material.color.g, renderer.material.color.b, to_a);
                        }
                    }
                    else if (fade_2 == false)
                    {

                        if (renderer.material.color.a < from_a)
                        {
                            renderer.material.color += alpha;
                        }
                        else
                        {
                            fade_2 = true;
                            repeat_num--;
                            if (repeat_num > 0)
                            {
                                // Resetting the color and clearing both flags sends the next
                                // repeat back to the falling leg.
                                renderer.material.color = default_color;
                                fade_1 = false;
                                fade_2 = false;
                            }
                            else
                            {
                                if (!isKeep) Destroy(this.gameObject);

                            }
                        }
                    }
                    break;
                //元の色から白色に変化してから、再度白色から元の色に戻ってくる
                //（白色透明になったら元に戻る）
                case 3:
                    if (fade_1 == false)
                    {
                        if (renderer.material.color.a < from_a)
                        {
                            renderer.material.color += (alpha);
                        }
                        else
                        {
                            fade_1 = true;
                            // Snaps to from_a so the falling leg starts fully opaque, whatever the
                            // last addition overshot.
                            renderer.material.color = new Color(renderer.material.color.r, renderer.material.color.g, renderer.material.color.b, from_a);
                        }
                    }
                    else if (fade_2 == false)
                    {
                        if (renderer.material.color.a > to_a)
                        {
                            renderer.material.color -= alpha;
                        }
                        else
                        {
                            fade_2 = true;
                            repeat_num--;
                            if (repeat_num > 0)
                            {
                                // For repeats still to come, both flags are cleared so the cycle
                                // restarts with the rising leg from default_color.
                                renderer.material.color = default_color;
                                fade_1 = false;
                                fade_2 = false;
                            }
                            else
                            {
                                if (!isKeep) Destroy(this.gameObject);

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
