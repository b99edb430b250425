/*
 * Plays a character voice for a playVoice tag and shows a voice icon for the page. MelratorStart
 * adds an AudioSource and builds the hidden icon. Load reads the voice name and shows the icon;
 * outside skip and auto mode it also starts a coroutine that gets the voice URL from JsonPlayer,
 * downloads the clip and plays it at the owner's volume. StartScene stops that coroutine and any
 * playing audio and hides the icon, and MelratorUpdate silences the voice once skip or auto mode
 * is on. MelratorStart has to run before StartScene and Load, which use the AudioSource, the icon
 * and the owner.
 */
using UnityEngine;
using System;
using System.Collections;

public class JsonPlayerExtPlayVoice : JsonPlayerExt
{
    private enum PlayState
    {
        NONE,
        SETUP,
        PLAY
    }

    private const string voiceOverObjectName = "JsonPlayerExtPlayVoiceOver";
    // voiceアイコン画像
    public Texture2D VoiceOverTexture;
    // voiceアイコンオブジェクト
    private GameObject voiceOverObject;

    private const string extensionName = "playVoice";

    // GUI画面基準サイズ
    private const int settingsScreenSize = 640;
    // voiceアイコンオブジェクト, メッセージ画像サイズ
    private const int settingsObjectWidth = 76;
    /// <summary>
    /// These sizes are pixels on a 640-pixel reference screen side. layoutGUIComponents multiplies
    /// them by the real shorter side over 640.
    /// </summary>
    private const int settingsObjectHeight = 76;
    private const int settingsMessageWindowHeight = 76;
    private const int settingsMargin = 205;


    JsonPlayer jsonPlayer;
    bool customCameraEnable;
    private PlayState state = PlayState.NONE;

    /// <summary>
    /// Name of the last voice read by Load. It is the fallback when a later tag's value cannot be
    /// read, and JsonPlayer.GetVoiceUrl turns it into a URL.
    /// </summary>
    private string Voice;

    private bool close = false;

    private bool isPlay = false;

    // 再生時間（未実装）
    private float duration;
    private GameObject audioGameObject;
    private AudioSource audioSource;

    /// <summary>
    /// 初期化
    /// </summary>
    private void Start()
    {
    }

    /// <summary>
    /// 毎Update時に呼び出し
    /// </summary>
    private void Update()
    {
    }


    /// <summary>
    /// JsonPlayerによるUpdate開始時に呼ばれる
    /// </summary>
    /// <param name="owner">オーナーとなるJsonPlayer</param>
    public override void MelratorStart(JsonPlayer owner)
    {
        jsonPlayer = owner;

        if (jsonPlayer)
        {
            // The AudioSource goes on the owner's GameObject, or on the main camera when there is
            // no owner. Each MelratorStart call adds one more AudioSource component.
            audioGameObject = jsonPlayer.gameObject;
        }
        else
        {
            audioGameObject = Camera.main.gameObject;
        }
        audioSource = audioGameObject.AddComponent<AudioSource>();
        // setupObjects builds the icon only while voiceOverObject is null, so repeated starts
        // reuse it.
        setupObjects();
    }

    /// <summary>
    /// JsonPlayerによるUpdateが行われた際に呼び出し
    /// </summary>
    /// <param name="deltaTime">Deltatime</param>
    public override void MelratorUpdate(float deltaTime)
    {
        // JsonPlayerのインスタンスが取得出来ていない場合は処理を行わない
        if (jsonPlayer == null) {
            return;
        }

        // This runs every update, so a clip that finishes downloading after skip or auto mode is
        // on starts playing and is stopped on the following update.
        if (jsonPlayer.getSkipMode() || jsonPlayer.getAutoMode()) {
            if (audioSource.isPlaying) {
                MelratorUtils.Log("Voice Stop");
                audioSource.Stop();
            }
        }
    }

    /// <summary>
    /// JsonPlayerによるLateUpdateが行われた際に呼び出し
    /// </summary>
    public override void MelratorLateUpdate()
    {
        // JsonPlayerのインスタンスが取得出来ていない場合は処理を行わない
        if (jsonPlayer == null)
        {
            return;
        }
    }


    /// <summary>
    /// 処理が終了しているか確認(終了していない時は StartPlayer を true で行わない)
    /// </summary>
    /// <returns>終了しているか</returns>
    public override bool IsCompleted()
    {
        return state == PlayState.NONE;
    }

    /// <summary>
    /// Json拡張Tagの実行到達地点で呼ばれる //DoPlayerの前に呼ばれる
    /// Json拡張Tagの後にStartScene()が呼ばれる
    /// </summary>
    /// <returns>拡張子名</returns>
    public override string GetName()
    {
        return extensionName;
    }

    /// <summary>
    /// WebPlayer起動時 //DoPlayerの後に呼ばれる
    /// </summary>
    public override void StartPlayer()
    {
    }

    /// <summary>
    /// WebPlayer終了時に呼ばれる
    /// </summary>
    public override void StopPlayer()
    {
    }

    /// <summary>
    /// 拡張Tag前にPage開始時に呼ばれる
    /// </summary>
    public override void StartScene()
    {
        state = PlayState.NONE;
        // Stops the previous page's voice, and its download, and hides its icon before this
        // page's tags load. voiceOverObject must already exist, so MelratorStart has to run first.
        StopCoroutine("playSoundCoroutine");
        if (audioSource.isPlaying)
        {
            audioSource.Stop();
            MelratorUtils.Log("Voice Stop");
        }
        voiceOverObject.SetActive(false);
        MelratorUtils.Log("StartScene change isPlay false");
    }

    /// <summary>
    /// タグ登録から実行に移る際の対象オブジェクトのJson文字列を生成して渡してくる
    /// </summary>
    /// <param name="dic">Jsonのパース結果</param>
    /// <returns>実行の判定(Jsonの指定に誤りがあればfalse)</returns>
    public override bool Load(IDictionary dic) {
        MelratorUtils.Log("VoiceLoad");
        string VoiceTag = "voice";
        if (dic.Contains(VoiceTag)) {
            Voice = MelratorUtils.GetStringSafe(dic[VoiceTag], Voice);

            // voiceアイコンの表示
            voiceOverObject.SetActive(true);
            // voiceをここで鳴らす
            if (!jsonPlayer.getSkipMode() && !jsonPlayer.getAutoMode()) {
                PlaySound(Voice);
            } // スキップ、オートでなければAudiioの再生
        }
        else {
            MelratorUtils.Log("No Voice");
        }

        MelratorUtils.Log("VoiceLoad End");
        return true;
    }

    /// <summary>
    /// メッセージ後に表示する着きステータスを行うか判定
    /// 着きステータスは、設定でオフにしている場合表示はされないが
    /// 「このメソッドを false にすれば「ずっと待つ」状態は回避可能」
    /// </summary>
    /// <param name="enableWaitingIndicator">着きステータスを行うか</param>
    /// <returns>表示するかどうか 表示されないなら着きステータスは行われない</returns>
    public override bool EnableWaitingIndicator(bool enableWaitingIndicator)
    {
        return false;
    }

    /// <summary>
    /// customCameraを切り替えるためのオーバーライドメソッド
    /// JsonPlayerからTrueが呼ばれたときにカスタムカメラがActiveになり
    /// JsonPlayerからFalseが呼ばれたときにカスタムカメラがNonActiveになる
    /// </summary>
    /// <param name="enable">EnableCustomCamera</param>
    public override void EnableCustomCamera(bool enable)
    {

    }

    // 各テキスト、オブジェクト等をセットする
    private void setupObjects()
    {
        if (voiceOverObject == null)
        {
            voiceOverObject = new GameObject(voiceOverObjectName);
            // With localScale at zero, the legacy GUITexture is drawn at the pixel rectangle given
            // by pixelInset instead of being stretched over the screen.
            voiceOverObject.AddComponent(typeof(GUITexture));
            voiceOverObject.guiTexture.texture = VoiceOverTexture;

            voiceOverObject.transform.parent = this.transform;
            voiceOverObject.transform.localPosition = Vector3.zero;
            voiceOverObject.transform.localPosition = new Vector3(0.0f, 1.0f, 0.0f);

            voiceOverObject.transform.localScale = Vector3.zero;

            voiceOverObject.SetActive(false);

            // The layout is computed once here, from the screen size at the moment the icon is
            // created.
            layoutGUIComponents();
        }
    }

    private void removeObjects()
    {
    }

    // テキスト等をレイアウトする
    private void layoutGUIComponents()
    {
        float screenBaseSize =
            Screen.width < Screen.height
                ? Screen.width
                : Screen.height;

        // On a 1280 by 720 screen the shorter side is 720, so sizeRatio is 1.125. boxWidth and
        // voiceOverHeight are then (int)85.5, which is 85, and the inset's y offset is -118.125
        // pixels.
        float sizeRatio = screenBaseSize / (float)settingsScreenSize;

        int boxWidth = (int)((float)settingsObjectWidth * sizeRatio);
        int boxHeight = (int)((float)settingsObjectHeight * sizeRatio);
        int boxX = ((Screen.width - boxWidth) / 2) - (int)(sizeRatio * 10.0f);
        int margin = (int)( settingsMargin * sizeRatio);

        // フキダシの位置
        if (voiceOverObject)
        {
            int voiceOverHeight = (int)((float)settingsMessageWindowHeight * sizeRatio);

            // The x offset stays at 20 pixels whatever the screen size; only the y offset and the
            // size scale.
            voiceOverObject.guiTexture.pixelInset = new Rect(20.0f, -105.0f * sizeRatio, boxWidth, voiceOverHeight);
        }
    }

    private void updateTextOffset(float deltaTime)
    {
    }

    private void checkTextQueue()
    {
    }

    private void PlaySound(String name)
    {
        MelratorUtils.Log("PlaySound Start");
        // AudioDisable is a static setting on JsonPlayerObject. When it is set, nothing is
        // downloaded or played, but the icon Load already showed stays visible.
        if (JsonPlayerObject.AudioDisable) { // 設定でキャンセルされた場合は処理しない
            return;
        }
        MelratorUtils.Log("PlaySound: " + name);
        // Started by name, so StartScene's StopCoroutine with the same name can cancel it.
        StartCoroutine("playSoundCoroutine", name);
    }

    IEnumerator playSoundCoroutine(String name)
    {
        string audioUrl;
        if (jsonPlayer)
        {
            // Without an owner there is no URL, so the coroutine ends without playing.
            audioUrl = jsonPlayer.GetVoiceUrl(name);
        }
        else
        {
            yield break;
        }

        WWW www = new WWW(audioUrl);
        yield return www;

        if (null == www)
        {
            yield break;
        }

        // false asks for a 2D clip. A clip that is null or not ready after the download is dropped
        // without playing.
        AudioClip ac = www.GetAudioClip(false);

        if (null == ac)
        {
            yield break;
        }

        if (!ac.isReadyToPlay)
        {
            yield break;
        }

        if (audioSource != null)
        {
            audioSource.clip = ac;
            audioSource.playOnAwake = false;
            // Volume is read from the owner at play time, so each voice uses the current setting.
            audioSource.volume = jsonPlayer.GetAudioVolume();
            audioSource.Play();
        }
    }
}
