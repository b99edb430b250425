/*
 * Handles the showFlash script tag for JsonPlayer. Load reads the tag's time, type, repeat, black
 * and keep values. Unless the player is in skip or auto mode, it spawns a flash object from
 * FlashObjectPrefab under this transform and hands those values to the object's
 * ext_showFlashObject component, which then runs the fade on its own. MelratorUpdate removes the
 * spawned object whenever skip or auto mode is on, and StartScene removes it when a scene begins.
 * Only one flash object is tracked, and each new Load replaces the previous one.
 */
using System.Collections;
using System.Collections.Generic;

public class JsonPlayerExtShowFlash : JsonPlayerExt
{
    // オブジェクトのひな形
    public UnityEngine.GameObject FlashObjectPrefab;

    // 音声センター付け用
    private UnityEngine.GameObject voiceOverObject;
    // 実際動く奴
    private const string flashObjectName = "JsonPlayerExtFlashObject";
    // 動く奴にセットするスクリプト
    private const string flashObjectComponentName = "ext_showFlashObject";

    // タグ名
    private const string extensionName = "showFlash";
    //設定値

    //背景のサイズ。変えないでください
    private const int settingsScreenSize = 640;
    //立ち絵の横幅。一応変えられますが推奨はしません
    private const int settingsObjectWidth = 64;
    //立ち絵の高さ。一応変えられますが推奨はしません
    private const int settingsObjectHeight = 64;
    //メッセージウィンドウの高さ。一応変えられますが推奨しません
    private const int settingsMessageWindowHeight = 64;
    //立ち絵と画面端の隙間。一応変えられますが推奨しません
    private const int settingsMargin = 205;

    private JsonPlayer jsonPlayer;
    bool customCameraEnable = false;

    private enum PlayState
    {
        NONE,
        SETUP,
        PLAY,
    }
    /// <summary>
    /// Only ever set to NONE in this class, so IsCompleted reports the tag as finished at once and
    /// the player is not held for the length of the fade.
    /// </summary>
    private PlayState state;

    float playTime;  //演出を実行する時間
    double playType; //実行する演出の種類
    double playNum;  //その演出の繰り返し数
    bool isKeep;     //演出後、エフェクトを消すかどうか
    bool isBlack;
    private float duration;

    UnityEngine.GameObject flashObject; //演出を実行するオブジェクト

    void Start()
    {

    }

    void Update()
    {
    }

    /// <summary>
    /// Stores the owning player. Both update methods return early until this has run, and Load
    /// relies on it for its skip and auto checks.
    /// </summary>
    public override void MelratorStart(JsonPlayer owner)
    {
        jsonPlayer = owner;
    }

    public override void MelratorUpdate(float deltaTime)
    {
        if (jsonPlayer == null)
        {
            return;
        }
        // Checked every frame, so switching to skip or auto mode partway through a fade removes
        // the flash at once.
        if (jsonPlayer.getSkipMode() || jsonPlayer.getAutoMode())
        {
            if (flashObject != null) UnityEngine.Object.Destroy(flashObject);
        }
    }

    public override void MelratorLateUpdate()
    {
        if (jsonPlayer == null)
        {
            return;
        }

    }

    public override bool IsCompleted()
    {
        return (state == PlayState.NONE);
    }

    public override string GetName()
    {
        return extensionName;
    }

    public override void StartPlayer()
    {
    }

    public override void StopPlayer()
    {
    }

    public override void StartScene()
    {
        // Also clears a flash left over from the previous scene, including one kept by keep=true,
        // which otherwise stays after its last repeat.
        state = PlayState.NONE;


        if (flashObject != null)
        {
            UnityEngine.Object.Destroy(flashObject);
            flashObject = null;
        }

    }

    //jsonのコードを受けて、各データに書き出し（渡しているように設定する）
    //実際に読んでみて、情報を振り分けてみる
    //<background file="himawari_oldgrv" />
    //自由に設定して、Unityが解釈するタグを指定する
    // @showExt name="showFlash" time="6.0" type="3" repeat="1"@
    // type0 だんだんと現れていく色 type1 消えていく色 type2 まぶたしてから消えていく色 type3 だんだん現れて消えていく色

    // dicにはjsonのタグの情報が入っている
    // @showExt name="showFlash" time="6.0" type="3" repeat="1"@
    //  ↓ loadされると
    // dic[0] name = showFlash
    // dic[1] time = 6.0
    // dic[2] type = 3
    // dic[3] repeat = 1
    // 任意の数データ入れることができる
    // なんでもいいので定義しておく
    public override bool Load(System.Collections.IDictionary dic)
    {
        
        // Values are read only when the tag has a time key. Without it nothing is stored or
        // spawned, yet true is still returned. Each getter is given a default: 1.0 for time, 0 for
        // type, 1 for repeat, false for black and keep.
        MelratorUtils.Log("FlashLoad");
        
        string playTimeKey = "time";
        string playTypeKey = "type";
        string playNumKey = "repeat";
        string isBlackKey = "black";
        string isKeepKey = "keep";

        // タグの情報がタグに合致しているか確認
        if (dic.Contains(playTimeKey))
        {
            playTime = MelratorUtils.GetFloatSafe(dic[playTimeKey], 1.0f); //演出を実行する時間
                                                                       //演出の番号指定
            playType = MelratorUtils.GetDoubleSafe(dic[playTypeKey], 0); //実行する演出の種類
                                                                     //演出の繰り返し数
            playNum = MelratorUtils.GetDoubleSafe(dic[playNumKey], 1); //繰り返し回数
                                                                   //黒・白指定
            isBlack = MelratorUtils.GetBoolSafe(dic[isBlackKey], false);
            // isBlack and isKeep are stored in fields instead of being passed as arguments, so
            // they must be set before setupObjects reads them.
            isKeep = MelratorUtils.GetBoolSafe(dic[isKeepKey], false);

            if (!jsonPlayer.getSkipMode() && !jsonPlayer.getAutoMode())
            {
                // In skip or auto mode no object is created, so the tag has no visible effect
                // there.
                setupObjects(playTime, playType, playNum);
            }

        }

        MelratorUtils.Log("FlashLoad End");
        return true;
    }

    /// <summary>
    /// 音声センター付けのONOFFを切り替える
    /// </summary>
    /// <param name="enableWaitingIndicator">ONOFF切り替え</param>
    /// <returns>ブール型で帰ってきます判別はお任せ</returns>
    public override bool EnableWaitingIndicator(bool enableWaitingIndicator)
    {
        // Always returns false and changes nothing.
        return false;
    }

    /// <summary>
    /// カスタムカメラの使用設定
    /// </summary>
    /// <param name="enable">ここに設定を入れます</param>
    public override void EnableCustomCamera(bool enable)
    {
    }


    /// <summary>
    /// タグを解析し、演出を作成する
    /// </summary>
    /// <param name="time">実行する時間</param>
    /// <param name="type">実行する演出の種類</param>
    /// <param name="playNum">演出の繰り返し数</param>
    private void setupObjects(float time, double type, double playNum)
    {
        //もし、演出オブジェクトが表示されていたら削除する。
        if (flashObject != null)
        {
            // Unity defers Destroy to the end of the frame, so the old object can still exist
            // during this frame while the new one is created.
            UnityEngine.Object.Destroy(flashObject);
        }

        //演出用のオブジェクトをひな形から作成する事で、インスタンスを作成します。
        flashObject = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(FlashObjectPrefab);
        //演出オブジェクトを親オブジェクトの子オブジェクトとして登録します。
        //これを行うと以降、親オブジェクトが移動したときに演出オブジェクトも一緒に移動します。
        flashObject.transform.parent = this.transform;
        //演出オブジェクトの名前を登録しました。子オブジェクトを管理しやすくするためです。
        flashObject.name = flashObjectName;

        //オブジェクトに演出実行の時間と種類を設定する
        flashObject.GetComponent<ext_showFlashObject>().SetPlayState(time, type, playNum, isBlack, isKeep);
    }

    //演出オブジェクトを破棄する
    private void removeObjects()
    {
        //とりあえず破棄して終わり
        UnityEngine.Object.Destroy(flashObject);
    }
}
