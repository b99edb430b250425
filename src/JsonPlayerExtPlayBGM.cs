/*
 * Passes a background-music index from a playBGM tag to the owning JsonPlayer. Load reads the bgm
 * number and hands it to the owner's EventMessageLoadBgm; the owner does the actual playback.
 * state starts at NONE, and StartPlayer, StopPlayer and StartScene all reset it to NONE.
 * parseCommand is the only code that moves it to SETUP, and IsCompleted reports false until one of
 * those resets runs.
 */
using UnityEngine;
using System;
using System.Collections;

public class JsonPlayerExtPlayBGM : JsonPlayerExt 
{
	private enum PlayState
	{
		NONE,
		SETUP,
		PLAY
	}
	
	private const string extensionName = "playBGM";

    // パースに用いるタグ
    private const string jsonTagList = "list";
    private const string jsonTagAdd = "add";
    private const string jsonTagSet = "set";
    private const string jsonTagClose = "close";
    private const string jsonTagBgm = "bgm";


    JsonPlayer jsonPlayer;
    private PlayState state = PlayState.NONE;

    private GameObject textCameraObject;
    private Camera textCamera;

    private GameObject windowObject;


    /// <summary>
    /// Kept between loads and starting at 0. Load passes the previous index as the fallback when
    /// reading a new bgm value.
    /// </summary>
    private double bgmIndex = 0;

    // スクリプトパース用に使用
    private IList commandList;
    private int commandIndex = 0;

    private bool close = false;

    // 再生時間（未実装）
    private float duration;
    private GameObject audioGameObject;
    private AudioSource audioSource;

    /// <summary>
    /// 初期化
    /// </summary>
    private void Start() {
    }

    /// <summary>
    /// 毎Update時に呼び出し
    /// </summary>
    private void Update() {
    }

    /// <summary>
    /// JsonPlayerによるUpdate開始時に呼ばれる
    /// </summary>
    /// <param name="owner">オーナーとなるJsonPlayer</param>
    public override void MelratorStart(JsonPlayer owner) {
        jsonPlayer = owner;
    }

    /// <summary>
    /// JsonPlayerによるUpdateが行われた際に呼び出し
    /// </summary>
    /// <param name="deltaTime">Deltatime</param>
    public override void MelratorUpdate(float deltaTime) {
        if (jsonPlayer == null) {
            return;
        }

        switch (state) {
        case PlayState.NONE:
            break;

        case PlayState.SETUP:
            break;

        case PlayState.PLAY:
            break;
        }
    }

    /// <summary>
    /// JsonPlayerによるLateUpdateが行われた際に呼び出し
    /// </summary>
    public override void MelratorLateUpdate() {
        if (jsonPlayer == null) {
            return;
        }
    }

    /// <summary>
    /// 処理が終了しているか確認(終了していない時は StartPlayer を true で行わない)
    /// </summary>
    /// <returns>終了しているか</returns>
    public override bool IsCompleted() {
        return state == PlayState.NONE;
    }

    /// <summary>
    /// Json拡張Tagの実行到達地点で呼ばれる //DoPlayerの前に呼ばれる
    /// Json拡張Tagの後にStartScene()が呼ばれる
    /// </summary>
    /// <returns>拡張子名</returns>
    public override string GetName() {
        Debug.Log("extensionName = playBGM");
        return extensionName;
    }

    /// <summary>
    /// WebPlayer起動時 //DoPlayerの後に呼ばれる
    /// </summary>
    public override void StartPlayer() {
        state = PlayState.NONE;
    }

    /// <summary>
    /// WebPlayer終了時に呼ばれる
    /// </summary>
    public override void StopPlayer() {
        state = PlayState.NONE;
    }

    /// <summary>
    /// 拡張Tag前にPage開始時に呼ばれる
    /// </summary>
    public override void StartScene() {
        // With commandList cleared, parseCommand cannot run until a list is assigned again.
        commandList = null;
        commandIndex = 0;
        state = PlayState.NONE;

    }

    public override bool Load(System.Collections.IDictionary dic) {
        Debug.Log("BgmLoad");
        // A tag without a bgm key changes nothing and still returns true.
        if(dic.Contains(jsonTagBgm))
        {
            bgmIndex = MelratorUtils.GetDoubleSafe (dic[jsonTagBgm], bgmIndex);
            // jsonPlayer is assigned only in MelratorStart, so this requires MelratorStart to have run
            // before Load.
            jsonPlayer.EventMessageLoadBgm(bgmIndex);
        }
        else
        {
        }


        Debug.Log("BgmLoad End");
        return true;
    }



    /// <summary>
    /// メッセージ後に表示する着きステータスを行うか判定
    /// 着きステータスは、設定でオフにしている場合表示はされないが
    /// 「このメソッドを false にすれば「ずっと待つ」状態は回避可能」
    /// </summary>
    /// <param name="enableWaitingIndicator">着きステータスを行うか</param>
    /// <returns>表示するかどうか 表示されないなら着きステータスは行われない</returns>
    public override bool EnableWaitingIndicator(bool enableWaitingIndicator){

        // Returns false whatever the argument is, so this extension never asks for the waiting
        // indicator.
        return false;
    }

    /// <summary>
    /// customCameraを切り替えるためのオーバーライドメソッド
    /// JsonPlayerからTrueが呼ばれたときにカスタムカメラがActiveになり
    /// JsonPlayerからFalseが呼ばれたときにカスタムカメラがNonActiveになる
    /// </summary>
    /// <param name="enable">EnableCustomCamera</param>
    public override void EnableCustomCamera(bool enable) {
    }

    private void setupObjects() {
    }

    private void removeText() {
    }

    private void removeObjects() {
    }

    private void layoutGUIComponents() {
    }

    private void updateTextOffset(float deltaTime) {
    }

    private void checkTextQueue() {
    }

    void parseCommand() {

        // Needs commandList to be set and commandIndex to lie inside it. The entry must be a
        // dictionary, or the cast below throws InvalidCastException.
        object obj = commandList[commandIndex];
        Debug.Log("msg = " + obj);
        IDictionary dic = (IDictionary)obj;
        Debug.Log("EXTPLAYBGM = " + dic[jsonTagBgm]);


        state = PlayState.SETUP;
    }
}
