/*
 * Runs a scripted, adventure-style message window for a JSON player. Load takes a "list" array of
 * command dictionaries, and parseCommand reads one command into the *OnSetup fields, works out how
 * long it stays on screen and sets the state to SETUP. Each frame, MelratorUpdate slides the
 * window up or down, then in SETUP waits out the delay and builds or tears down the objects, and
 * in PLAY reveals text, scrolls lines and moves to the next command once the duration runs out.
 * The list ends in NONE, which IsCompleted reports. Text and cursor sit on a private layer drawn
 * by a dedicated camera.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// JsonPlayerExtShowMessages_adv.
/// </summary>
public class JsonPlayerExtShowMessages_adv : JsonPlayerExt {

	/// <summary>
	/// Play state for internal use.
	/// </summary>
	private enum PlayState {
		/// <summary>
		/// NONE means idle or finished, SETUP means a parsed command is waiting out its delay
		/// before being applied, and PLAY means its text is on screen and its duration is counting
		/// down.
		/// </summary>
		NONE,
		SETUP,
		PLAY,
	}

	/// <summary>
	/// Const for internal use.
	/// </summary>
	private const string extensionName = "showMessages_adv";
	/// <summary>
	/// Names given to the created GameObjects; each message line gets its index appended to the
	/// prefix, giving names ending in 0, 1 and 2.
	/// </summary>
	private const string textCameraObjectName = "JsonPlayerExtShowMessagesAdvCameraObject";
	private const string textCameraName = "JsonPlayerExtShowMessagesAdvCamera";
	private const string textSpeakerObjectName = "JsonPlayerExtShowMessagesAdvSpeakerText";
	private const string textLineObjectNamePrefix = "JsonPlayerExtShowMessagesAdvText";
	private const string windowObjectName = "JsonPlayerExtShowMessagesAdvWindow";
	private const string waitingCursorObjectName = "JsonPlayerExtShowMessagesAdvWaitingCursor";

	/// <summary>
	/// The text camera's culling mask is 1 &lt;&lt; 27, so it draws only objects put on this layer:
	/// the message lines and the waiting cursor.
	/// </summary>
	private const int textCameraLayer = 27;

	/// <summary>
	/// Sizes every per-line array; once all three lines hold text, any further queued text triggers
	/// a one-line scroll.
	/// </summary>
	private const int numLines = 3;
	/// <summary>
	/// scrollOffset grows by deltaTime * 4, so one line's scroll takes about 0.25 s whatever the
	/// frame rate.
	/// </summary>
	private const float scrollLinePerSec = 4f; // 毎秒 line 送り幅は 4行ぷん

	// デザインのベースは 640x640 の画像です
	private const int settingsScreenSize = 640;

	// メッセージウィンドウのウィンドウサイズ（デフォルト状態）
	private const int settingsWindowWidth = 600;
	/// <summary>
	/// The full window height sizes the background texture, while the smaller message height sizes
	/// the text camera's area.
	/// </summary>
	private const int settingsWindowHeight = 260;
	private const int settingsMessageWindowHeight = 169;

	// 画像フレームサイズ（デフォルト状態）
	private const int settingsFaceFrameWidth = 0;
	/// <summary>
	/// With the face frame height at zero, headerMidOffset in layoutGUIComponents is zero and the
	/// face frame adds no indent.
	/// </summary>
	private const int settingsFaceFrameHeight = 0;
	private const int settingsFaceImageWidth = 0;
	private const int settingsFaceImageMargin = 0;

	// メッセージウィンドウの背景からのオフセット
	private const int settingsMargin = 44;

	// テキストのマージン
	private const int settingsTextMarginWidth = 36;
	/// <summary>
	/// All of these design sizes are in 640-pixel units and are scaled by screenRate in
	/// layoutGUIComponents.
	/// </summary>
	private const int settingsTextMarginHeight = 22;
	private const int settingsFontSize = 26;
	private const int settingsFontOffset = 0;
	
	// 名前テキストのフォントサイズ
	private const int settingsSpeakerFontsize = 26;
	
	// 名前テキストのテキストオフセット
	private const int settingsSpeakerOffset = 107;

	// json のタグ
	private const string jsonTagList = "list";
	/// <summary>
	/// Keys read from each command dictionary in parseCommand; the "list" key is read only by Load.
	/// </summary>
	private const string jsonTagDelay = "delay";
	private const string jsonTagDuration = "duration";
	private const string jsonTagSpeaker = "speaker";
	private const string jsonTagAdd = "add";
	private const string jsonTagSet = "set";
	private const string jsonTagClose = "close";
	private const string jsonTagWinUp  = "WindowUp";
	private const string jsonTagWinDown = "WindowDown";

	/// <summary>
	/// メッセージウィンドウの背景画像
	/// </summary>
	public Texture2D WindowTexture;

	/// <summary>
	/// 待機カーソルのプレハブ
	/// </summary>
	public GameObject WaitingCursorPrefab;

	/// <summary>
	/// Text GameObject のベースとなるフォントです
	/// ちなみにフォントは事前に Unity 内にフォント Asset を保持しなければ
	/// GUI.Text に渡すことができません
	/// </summary>
	public Font Font;

	/// <summary>
	/// オーナーのプレイヤー
	/// </summary>
	JsonPlayer jsonPlayer = null;

	/// <summary>
	/// カスタムカメラの有効設定
	/// </summary>
	private bool customCameraEnable;

	/// <summary>
	/// プレイステート
	/// </summary>
	private PlayState state = PlayState.NONE;

	/// <summary>
	/// Text 用 カメラ
	/// </summary>
	private GameObject textCameraObject = null;
	/// <summary>
	/// The Camera component on textCameraObject, looked up and configured once in setupObjects.
	/// </summary>
	private Camera textCamera = null;

	/// <summary>
	/// 背景用 GameObject
	/// </summary>
	private GameObject windowObject = null;

	/// <summary>
	/// 表示用テキスト GameObject
	/// </summary>
	private GameObject[] textLineObject = new GameObject[numLines];
	/// <summary>
	/// displayText holds the full text of each visible line and displayCurrent holds how many of
	/// its characters are revealed so far; both are indexed by line, with 0 the top line.
	/// </summary>
	private string[] displayText = new string[numLines];
	private int[] displayLength = new int[numLines];
	private int[] displayCurrent = new int[numLines];
	/// <summary>
	/// The speaker name text, parented to this object rather than to the window.
	/// </summary>
	private GameObject textSpeakerObject = null;

	/// <summary>
	/// 待機カーソル用オブジェクト
	/// </summary>
	private GameObject waitingObject = null;

	/// <summary>
	/// Text 表示用フォント
	/// </summary>
	private Font textLineObjectFont = null;

	/// <summary>
	/// レイアウト計算結果
	/// </summary>
	private int layoutTextBaseOffset = 0;
	/// <summary>
	/// Results of layoutGUIComponents: the pixel offset of the top line and the line pitch, which
	/// scrolling reuses to place each line.
	/// </summary>
	private int layoutTextLineHeight = 0;

	/// <summary>
	/// 命令リスト
	/// </summary>
	private IList commandList;

	/// <summary>
	/// コマンド番号
	/// </summary>
	private int commandIndex = 0;
	/// <summary>
	/// True while the display objects are torn down; it disables the text camera and forces the
	/// waiting cursor off.
	/// </summary>
	private bool close = false;
	/// <summary>
	/// The line that queued text is appended to; it can reach 3 (the array length) when every line
	/// is full, which starts a scroll.
	/// </summary>
	private int currentLineIndex = 0;
	private bool scrolling = false;
	/// <summary>
	/// Fraction of one line height, from 0 to 1, by which the lines are raised during a scroll.
	/// </summary>
	private float scrollOffset = 0f;
	/// <summary>
	/// Values from the current command; the delay and close flag are used when SETUP finishes,
	/// while the text and speaker are read again every frame by updateTextOffset.
	/// </summary>
	private float delayOnSetup = 0f;
	private bool closeOnSetup = false;
	private string setTextOnSetup = null;
	private string addTextOnSetup = null;
	private string setSpeakerOnSetup = null;
	/// <summary>
	/// Text still waiting to be placed into lines; null or empty means nothing is pending, and a
	/// newline inside it moves to the next line.
	/// </summary>
	private string queuedText = string.Empty;
	/// <summary>
	/// Seconds left before the next command, counted down only while no scroll is running.
	/// </summary>
	private float duration = 0f;
	
	/// <summary>
	/// windowUp is a slide-up in progress, windowDown is a command's request to hide the window
	/// once its duration ends, and windowDownExec is the slide-down in progress.
	/// </summary>
	private bool windowUp = false;
	private bool windowDown = false;
	private bool windowDownExec = false;

	// Use this for initialization
	private void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// 開始時に呼ばれます
	/// </summary>
	public override void MelratorStart(JsonPlayer owner){
		// Until this owner is set, both MelratorUpdate and MelratorLateUpdate return at once.
		jsonPlayer = owner;
	}

	/// <summary>
	/// 毎フレームごとの更新時によばれます
	/// </summary>
	public override void MelratorUpdate(float deltaTime){
		
		// Nothing runs until MelratorStart has given the owner.
		if(jsonPlayer == null){ return; }

		//
		// 画面アップ
		//
		if(windowObject != null){
			// Slide-up moves the window 0.1 per frame (not scaled by time) from y = -1 and snaps
			// it to exactly 0 once it passes 0; skip or auto mode snaps it into place at once.
			if( windowUp == true ) {
				if(jsonPlayer.getSkipMode() || jsonPlayer.getAutoMode()){
					windowObject.transform.localPosition = Vector3.zero;
					windowUp = false;
				}
				if(windowObject.transform.localPosition.y < 0){
					Vector3 winpos = new Vector3(windowObject.transform.localPosition.x,
					                          windowObject.transform.localPosition.y + 0.1f,
					                          windowObject.transform.localPosition.z);
					windowObject.transform.localPosition = winpos;
				}
				else if(windowObject.transform.localPosition.y > 0){
					windowObject.transform.localPosition = Vector3.zero;
					windowUp = false;
				}
			}

			// While sliding down, the line text is cleared each frame and the window moves 0.1 per
			// frame until it is clamped at y = -1, which ends the slide; skip or auto mode jumps
			// straight to -1.
			if(windowDownExec == true){
				removeText();
				if(jsonPlayer.getSkipMode() || jsonPlayer.getAutoMode()){
					Vector3 windowPos = new Vector3(windowObject.transform.localPosition.x,
					                                 -1,
					                                 windowObject.transform.localPosition.z);
					windowObject.transform.localPosition = windowPos;
					windowDownExec = false;
				}
				if(windowObject.transform.localPosition.y > -1){
					Vector3 winpos = new Vector3(windowObject.transform.localPosition.x,
					                             windowObject.transform.localPosition.y - 0.1f,
					                             windowObject.transform.localPosition.z);
					windowObject.transform.localPosition = winpos;
				}
				else if(windowObject.transform.localPosition.y <= -1){
					Vector3 windowPos = new Vector3(windowObject.transform.localPosition.x,
					                                -1,
					                                windowObject.transform.localPosition.z);
					windowObject.transform.localPosition = windowPos;
					windowDownExec = false;
				}
			}
		}

		//
		// ステートごとの処理
		//
		while( true ){
			
			// The loop lets several state changes happen in one frame: SETUP falls through to
			// PLAY, and a finished PLAY parses the next command and loops to its SETUP. Every wait
			// exits through a return.
			switch( state ){
				case PlayState.NONE:
					return;
				case PlayState.SETUP:
					// ディレイ処理
					if( delayOnSetup > 0f ){
						// The delay is clamped to exactly 0, so setup runs on a later frame once
						// the countdown is used up.
						delayOnSetup -= deltaTime;
						if( delayOnSetup < 0f ){
							delayOnSetup = 0f;
						}
						return;
					}
					// A close command destroys every display object; otherwise any missing objects
					// are created and the command's text is queued.
					if( closeOnSetup ){
						removeObjects();
						close = true;
					}else{
						setupObjects();
						close = false;
					}
					updateCamera();

					// Zeroed so that the time already used for this frame is not counted again in
					// PLAY.
					deltaTime = 0f;
					state = PlayState.PLAY;
					break;

				// The line text is updated before the countdown, so a scroll that starts this
				// frame holds the duration until the scroll ends.
				case PlayState.PLAY:
					// オブジェクトの動きをアップデートするよ
					updateTextOffset( deltaTime );

					// スクロール中じゃなければ
					if( !scrolling ){

						// 秒数を数えるよ
						if( duration > 0f ){
							
							// Clamping to exactly 0 is what lets the equality test below fire.
							duration -= deltaTime;
							if( duration < 0f ){
								duration = 0f;
							}
						}
						
						// With WindowDown set, the expired duration first starts the slide-down
						// and then waits on windowDownExec; the next command is parsed only after
						// the window reaches y = -1.
						if( duration == 0f ){
							
							if(windowDown){
								windowDown = false;
								windowDownExec = true;
								return;
							}
							else if(windowDownExec){
								return;
							}
							
							// すすめる！
							commandIndex++;
							// Either sets SETUP for the next entry or NONE at the end of the list,
							// so the loop may set up the next command in this same frame.
							parseCommand();

						}else{
							return;
						}
					}else{
						return;
					}
					deltaTime = 0f;
					break;
			}
		}
	}

	/// <summary>
	///  こっちは LateUpdate だよ
	/// </summary>
	public override void MelratorLateUpdate(){

		// Only the owner guard; nothing else runs at late update.
		if (jsonPlayer == null) return;
	}

	/// <summary>
	/// 完了しているかをかえします
	/// </summary>
	public override bool IsCompleted(){
		// NONE is reached at the end of the list, on an entry that is not a dictionary, and after
		// StartPlayer, StopPlayer or StartScene.
		return state == PlayState.NONE;
	}
	
	/// <summary>
	/// 拡張の名前をかえします
	/// </summary>
	public override string GetName(){
		return extensionName;
	}

	/// <summary>
	/// シーンの開始時に呼ばれます
	/// </summary>
	public override void StartPlayer(){
		// Tears down all display objects and marks the window closed, so the camera stays off
		// until a command sets up objects again.
		customCameraEnable = true;
		removeObjects();
		close = true;
		updateCamera();
		state = PlayState.NONE;
	}

	/// <summary>
	/// シーンの停止時に呼ばれます
	/// </summary>
	public override void StopPlayer(){
		// Same teardown as StartPlayer, but also turns the custom camera off so a later setup
		// leaves the text camera disabled.
		customCameraEnable = false;
		removeObjects();
		close = true;
		updateCamera();
		state = PlayState.NONE;
	}

	/// <summary>
	/// シーン開始時に呼ばれます
	/// </summary>
	public override void StartScene(){
		// Drops the command list without destroying any objects that are already on screen.
		commandList = null;
		commandIndex = 0;
		state = PlayState.NONE;
		
	}
	
	/// <summary>
	/// 独自の JSON を読み込みます
	/// </summary>
	public override bool Load(IDictionary dic){

		// A null or non-list value makes Load return false and leaves the earlier list in place.
		// Otherwise the first command is parsed at once, so the state becomes SETUP, or NONE for
		// an empty list.
		object obj = dic[jsonTagList];
		if (obj == null || !(obj is IList)) return false;	// ここは文字列とか来ちゃったらダメというルールで
		commandList = (IList)obj;
		commandIndex = 0;
		
		parseCommand();
		return true;
	}

	/// <summary>
	/// カメラのアップデート
	/// </summary>
	public override void EnableCustomCamera(bool enable){
		// The camera is enabled only when the window is also open; see updateCamera.
		customCameraEnable = enable;
		updateCamera();
	}

	/// <summary>
	/// 待機カーソルの有効化関数を実装
	/// </summary>
	public override bool EnableWaitingIndicator(bool enableWaitingIndicator){
		
		// The caller's request is overridden while the window is closed, and the returned value
		// tells the caller whether the cursor is actually shown.
		bool actualEnable = enableWaitingIndicator;
		
		// メッセージが何も表示されていない時は無効。
		if( close ){ actualEnable = false; }

		// 有効ならオブジェクトを用意、無効ならオブジェクトを非表示にする
		if( actualEnable ){

			// たりなきゃ作る
			if( waitingObject == null ){
				// The cursor is made from the prefab once and then kept; removeObjects does not
				// destroy it, so later calls only toggle it.
				waitingObject = (GameObject)Instantiate( WaitingCursorPrefab );
				waitingObject.transform.parent = transform;
				waitingObject.transform.localPosition = new Vector3(-20f, -130f, 280f);
				waitingObject.transform.localScale = new Vector3(12f, 0f, 12f);
				waitingObject.layer = textCameraLayer;
				waitingObject.name = waitingCursorObjectName;
			}

			waitingObject.SetActive(true);

			return actualEnable;

		}else{

			if( waitingObject != null ){
				waitingObject.SetActive(false);
			}
		}

		return actualEnable;
	}

	/// <summary>
	/// オブジェクトのセットアップ
	/// </summary>
	private void setupObjects(){

		// Set whenever any display object is created; layout runs only then, so objects that
		// already exist keep their old layout.
		bool relayoutNeeded = false;

		// Camera
		if( textCameraObject == null ){

			// The GUILayer on the camera object lets the camera draw the GUIText and GUITexture
			// components.
			textCameraObject = new GameObject( textCameraObjectName );
			textCameraObject.AddComponent( typeof(Camera) );
			textCameraObject.AddComponent( typeof(GUILayer) );
			
			relayoutNeeded = true;
		}
		// The pixel rect of 1x1 is a placeholder until layoutGUIComponents sizes it to the text
		// area.
		if( textCamera == null ){

			textCamera = textCameraObject.GetComponent<Camera>();
			textCamera.name = textCameraName;
			textCamera.backgroundColor = Color.clear;
			textCamera.ResetProjectionMatrix();
			textCamera.depth = 1f;
			textCamera.clearFlags = CameraClearFlags.SolidColor;
			textCamera.pixelRect = new Rect( 0f, 0f, 1f, 1f );

			textCamera.cullingMask = 1 << textCameraLayer;

			textCamera.transform.parent = transform;

			relayoutNeeded = true;
		}

		// メッセージ本文をセットアップ
		if( textLineObjectFont == null ){
			
			// フォントの設定が null の時はデフォルトを設定する
			if( Font == null){
				
				// With no inspector font, the owner's default font is used; removeObjects clears
				// only this default, so it is fetched again on the next setup.
				textLineObjectFont = jsonPlayer.GetDefaultFont();
				
			}else{
				
				textLineObjectFont = Font;
			}
		}

		// はなし手
		if( textSpeakerObject == null){
			// The speaker text is parented to this object, so it does not move with the window's
			// slide animation.
			textSpeakerObject = new GameObject( textSpeakerObjectName );
			textSpeakerObject.AddComponent( typeof(GUIText) );
			textSpeakerObject.guiText.text = string.Empty;
			textSpeakerObject.guiText.anchor = TextAnchor.MiddleCenter;
			textSpeakerObject.transform.parent = transform;
			textSpeakerObject.transform.localPosition = new Vector3( 0, 0f, 1f);
			
			// 文字を入れる
			textSpeakerObject.guiText.font = textLineObjectFont;
		}
		
		// ウィンドウ
		// Texture 画像、値がなければ GameObject を作成する
		if( windowObject == null ){

			// 用意して
			windowObject = new GameObject(windowObjectName);
			// The window is created at y = -1 with zero scale, and the pixel inset from layout
			// sizes it. Because it starts off position, updateTextOffset slides it up when text
			// arrives.
			windowObject.AddComponent(typeof(GUITexture));
			windowObject.guiTexture.texture = WindowTexture;
			// 親を登録して
			windowObject.transform.parent = transform;
			// 位置を初期化して
			windowObject.transform.localPosition = Vector3.zero;
			// 見えないところに移動
			windowObject.transform.localPosition = new Vector3(0f, -1f, 0f);
			// 見えないように大きさを 0
			windowObject.transform.localScale = Vector3.zero;
		
			relayoutNeeded = true;
		
		}
		
		// メッセージ本文
		for( int numLine = 0 ; numLine < textLineObject.Length ; numLine++ ){
			// Lines are parented to the window, so they follow its slide; they are put on the text
			// camera's layer so only that camera draws them.
			if( textLineObject[numLine] == null ){
				
				// 用意して
				textLineObject[numLine] = new GameObject( textLineObjectNamePrefix + numLine );
				textLineObject[numLine].AddComponent( typeof(GUIText) );
				// レイヤーを設定して
				textLineObject[numLine].layer = textCameraLayer;
				// 最初は表示しないで
				textLineObject[numLine].guiText.text = string.Empty;
				// 左上に表示するようにして
				textLineObject[numLine].guiText.anchor = TextAnchor.UpperLeft;
				// 親を登録して
				textLineObject[numLine].transform.parent = windowObject.transform;
				// 位置を初期化して
				textLineObject[numLine].transform.localPosition = new Vector3( 0, 0f, 1f);
				
				// 文字を入れる
				textLineObject[numLine].guiText.font = textLineObjectFont;
				textLineObject[numLine].guiText.color = Color.black;
				
				relayoutNeeded = true;
			}
		}

		// キューのセットアップ
		if( setTextOnSetup != null || addTextOnSetup != null ){
			
			// 指定のテキストがあれば旧データを削除して上書き
			if( setTextOnSetup != null ){
				// set replaces everything: the lines are cleared and any pending queue is dropped.
				// add then appends, so set "A\n" with add "B" queues "A\nB". An add on its own
				// appends to a null queue, which acts as empty.
				removeText();
				queuedText = setTextOnSetup;
			}

			// テキスト追記があれば追加
			if( addTextOnSetup != null ){
				queuedText += addTextOnSetup;
			}

			// でセットアップ
			checkTextQueue();
		}
		
		// 表示オブジェクトを用意した場合はレイアウトを更新、しなければ更新しない
		if( relayoutNeeded ){
			// Layout needs the camera, window and line objects that were created above.
			layoutGUIComponents();
		}
	}
	
	// テキストを消去
	private void removeText(){

		// Clears only the stored strings, reveal counts and scroll state; the GUIText contents and
		// queuedText are left as they are.
		currentLineIndex = 0;
		for( int numLine = 0 ; numLine < displayText.Length ; numLine++ ){
			displayText[numLine] = string.Empty;
			displayCurrent[numLine] = 0;
		}
		scrolling = false;
		scrollOffset = 0f;
	}
	
	// オブジェクトの破棄
	private void removeObjects(){
		
		// Destroys the line objects, window, camera and speaker, but not the waiting cursor.
		for( int numLine = 0 ; numLine < textLineObject.Length ; numLine++ ){
			GameObject.DestroyObject( textLineObject[numLine] );
			textLineObject[numLine] = null;
		}
		
		// An inspector font is kept, and only a font taken from the owner is released.
		if( Font == null && textLineObjectFont != null ){
			textLineObjectFont = null;
		}

		if( windowObject != null ){
			GameObject.DestroyObject( windowObject );
			windowObject = null;
		}

		if( textCameraObject != null ){
			GUILayer textLayer = textCameraObject.GetComponent<GUILayer>();
			if( textLayer != null ){
				GameObject.DestroyObject( textLayer );
				textLayer = null;
			}
			GameObject.DestroyObject( textCameraObject );
			textCameraObject = null;
		}
		if( textCamera != null ){
			GameObject.DestroyObject( textCamera );
			textCamera = null;
		}
		
		if(textSpeakerObject != null){
			GameObject.DestroyObject( textSpeakerObject );
			textSpeakerObject = null;
		}
		
		// 消去しておくと保険になるので
		removeText();

	}

	// カメラのアップデート
	private void updateCamera(){

		// The camera is enabled only when the window is open and the custom camera is allowed.
		if( textCamera != null ){
			textCamera.enabled = (!close && customCameraEnable);
		}
	}
	
	// レイアウト再構築
	private void layoutGUIComponents(){
		
		// デザイン上の縦・横サイズを定数にて定義。 640 pixel 基準、で単純に画面サイズから倍率を計算
		float shortSide;
		// Scaling follows the shorter screen side. For 1280x720, screenRate = 720/640 = 1.125,
		// giving a window width of 675, a horizontal offset of (1280-675)/2 = 302, a vertical
		// offset of 49 and a font size of 29.
		if (Screen.width < Screen.height)
		{
			shortSide = Screen.width;
		}else
			shortSide = Screen.height;
		float screenRate = shortSide / settingsScreenSize;

		// フォントの改行サイズ
		float textLineSpaceRate = 1.4f;

		// 各サイズを画面倍率で換算
		int textMarginWidth = (int)(settingsTextMarginWidth * screenRate);
		int textMarginHeight = (int)(settingsTextMarginHeight * screenRate);
		int fontSize = (int)(settingsFontSize * screenRate);
		int faceFrameWidth = (int)(settingsFaceFrameWidth * screenRate);
		int windowWidth = (int)(settingsWindowWidth * screenRate);
		int messageWindowHeight = (int)(settingsMessageWindowHeight * screenRate);
		int windowHorzOffset = (Screen.width - windowWidth) / 2;
		int windowVertOffset = (int)(settingsMargin * screenRate);
		int faceFrameHeight = (int)(settingsFaceFrameHeight * screenRate);
		int headerMidOffset = faceFrameHeight == 0 ? 0 : (messageWindowHeight - faceFrameHeight) / 2;

		// ウィンドウ大きさ
		if( windowObject ){
			// At screenRate 1.125 this is (int)292.5 = 292 pixels tall, drawn from (302, 49).
			int windowHeight = (int)(settingsWindowHeight * screenRate);
			windowObject.guiTexture.pixelInset = new Rect( windowHorzOffset, windowVertOffset, windowWidth, windowHeight );
		}

		// テキストの余白、ヘッダと横
		int headerSize = faceFrameWidth + headerMidOffset + (int)(screenRate * 22);
		
		// テキストの全体の位置
		int textHorzOffset = windowHorzOffset + textMarginWidth + headerSize - (int)(screenRate * 4);
		int textVertOffset = windowVertOffset + textMarginHeight;
		
		// テキストウィンドウの外サイズ
		int textWidth = windowWidth - textMarginWidth * 2;
		int textHeight = messageWindowHeight - textMarginHeight * 2 + (int)(screenRate * 15);
		
		// Always 0 here, so it shifts neither the camera rect nor the base offset.
		int newlineOffset = (int)(0f * screenRate);
		
		// ウィンドウ位置を移動
		if( textCamera ){
			// Continuing the 1.125 example: x = 302+40+24-4 = 362, y = 49+24 = 73, width 675-80 =
			// 595, height 190-48+16 = 158.
			textCamera.pixelRect = new Rect( textHorzOffset, textVertOffset - newlineOffset, textWidth, textHeight );
		}

		layoutTextBaseOffset = textHeight - newlineOffset;
		layoutTextLineHeight = (int)(fontSize * textLineSpaceRate);
		
		// ディスプレイネーム
		if( textSpeakerObject != null ){
			
			// 大きさ指定
			int speakerScaledFontSize = (int)(settingsSpeakerFontsize * screenRate);
			// At 1.125 the vertical offset is 120+31 = 151 above the base offset, and the
			// horizontal offset is 302+40+24+76 = 442.
			int speakerOffset = (int)(settingsSpeakerOffset * screenRate) + (int)(28 * screenRate);
			int textNameHorzOffset = windowHorzOffset + textMarginWidth + headerSize + (int)(68 * screenRate);

			textSpeakerObject.guiText.fontSize = speakerScaledFontSize;
			textSpeakerObject.guiText.pixelOffset = new Vector2( textNameHorzOffset, layoutTextBaseOffset + speakerOffset );
			textSpeakerObject.guiText.color = Color.black;
		}

		// ウィンドウテキストの位置修正
		for( int numLine = 0 ; numLine < textLineObject.Length ; numLine++ ){
			if( textLineObject[numLine] != null ){
				
				//改行サイズ
				textLineObject[numLine].guiText.lineSpacing = textLineSpaceRate;
				
				// 大きさ指定
				textLineObject[numLine].guiText.fontSize = fontSize;
				
				// 指定設定行
				textLineObject[numLine].guiText.pixelOffset = new Vector2(
				    0f,
				    layoutTextBaseOffset - layoutTextLineHeight * numLine
				    );
				
				// 文字色変更
				textSpeakerObject.guiText.color = Color.black;

			}
		}

	}

	// テキスト位置をアップデート	// 1 行送る実装
	private void updateTextOffset( float deltaTime ){

		// ウィンドウが無い（閉じている）場合は何もしない
		if( windowObject == null ){ return; }

		// windowObject のY座標の値が0でない場合は、移動が完了していない間に new メッセージが入ってきたということです
		// textSpeakerObject -> ユーザーネーム
		if(windowUp == false && windowDownExec == false){
			// If the window is off position while no slide is running and the pending set or add
			// text has more than one character, a slide-up starts and this frame shows no text.
			if(!(windowObject.transform.localPosition.y == 0)){
				// add か set のどちらが入ってきても
				if((setTextOnSetup != null && setTextOnSetup.Length > 1) || (addTextOnSetup != null && addTextOnSetup.Length > 1)){
					MelratorUtils.Log("----- Message Window is GONE, but text data is available.");
					windowUp = true;
					return;
				}
			}
		}

		// 0 でないときは文字を消して return する
		// スキップ中か、オート中で、メッセージが移動モーション中でない場合は
		if(jsonPlayer.getSkipMode() || jsonPlayer.getAutoMode()){
			// In skip or auto mode, each filled line is shown whole once the window is in place;
			// while it is moving, the text is blanked and the scroll waits.
			if(windowObject.transform.localPosition.y == 0 ){
				if(setSpeakerOnSetup != null){
					textSpeakerObject.guiText.text = setSpeakerOnSetup;	// 文字列を入れる
				}
				for( int numLine = 0 ; numLine < currentLineIndex + 1 ; numLine++ ){
					if(numLine < numLines){
						textLineObject[numLine].guiText.text = displayText[numLine];
					}
				}
			}
			else{
				for( int numLine = 0 ; numLine < currentLineIndex + 1 && numLine < numLines ; numLine++ ){
					textLineObject[numLine].guiText.text = string.Empty;
				}
				textSpeakerObject.guiText.text = string.Empty;	// 文字列を消す
				return;
			}
		}
		// オートモード以外かつ、オブジェクトが表示位置にいる場合は、テキスト表示アニメーション中
		else{
			// Typewriter reveal adds one character per frame (so it depends on frame rate) and
			// stops at the first unfinished line. For lines "Hi\n" and "Yo", the first frame shows
			// "H", the third shows "Hi\n" and also "Y".
			if(windowObject.transform.localPosition.y == 0){
				if(setSpeakerOnSetup != null){
					textSpeakerObject.guiText.text = setSpeakerOnSetup;	// 文字列を入れる
				}
				for( int numLine = 0 ; numLine < currentLineIndex + 1 && numLine < numLines ; numLine++ ){
					string process 		= displayText[numLine];
					// The count is capped at the line length, so a finished line keeps showing its
					// whole text.
					if( displayCurrent[numLine] < process.Length ){
						displayCurrent[numLine]++;
					}
					textLineObject[numLine].guiText.text = displayText[numLine].Substring( 0, displayCurrent[numLine] );
					if( displayCurrent[numLine] >= process.Length ){
						displayCurrent[numLine] = process.Length;
					}else{
						break;
					}
				}
			}
			else{
				for( int numLine = 0 ; numLine < currentLineIndex + 1 && numLine < numLines ; numLine++ ){
					textLineObject[numLine].guiText.text = string.Empty;
				}
				textSpeakerObject.guiText.text = string.Empty;	// 文字列を消す
				return;
			}
		}

		// スクロール中でない時は中断します
		if( !scrolling ){
			return;
		}

		// When the scroll finishes, every line moves up one, the last line is emptied and becomes
		// current, and the queue is checked again to fill it.
		if( scrollOffset >= 1f ){
			
			// 終了です
			scrolling = false;
			scrollOffset = 0f;

			// Line を進める
			for( int numLine = 0 ; numLine < displayText.Length - 1; numLine++ ){
				displayText[numLine] = displayText[numLine+1];
				if( textLineObject[numLine] != null ){
					textLineObject[numLine].guiText.text = displayText[numLine];
				}
			}
			
			// 最終行を空にして
			currentLineIndex = displayText.Length - 1;
			displayText[currentLineIndex] = string.Empty;

			// もう一度キューのチェックをする
			checkTextQueue();

		}else{
			
			// At 60 fps this adds about 0.067 per frame, so a scroll takes about 15 frames before
			// it is clamped at 1.
			scrollOffset += deltaTime * scrollLinePerSec;
			if( scrollOffset > 1f ){
				scrollOffset = 1f;
			}
		}
		
		// ずらす
		int pixelOffset = (int)(layoutTextBaseOffset + scrollOffset * layoutTextLineHeight);
		{
			for( int numLine = 0 ; numLine < displayText.Length ; numLine++ ){

				if( textLineObject[numLine] != null ){
					textLineObject[numLine].guiText.pixelOffset = new Vector2( 0, pixelOffset - layoutTextLineHeight * numLine );
				}
			}
		}
	}
	
	// テキストキューのチェック
	private void checkTextQueue(){

		// キューがなければ中断します
		if( queuedText == null || queuedText == string.Empty){ return; }

		// Splits the queue at each '\n', appends each piece with its newline to the current line
		// and moves to the next line. For empty lines and the queue "a\nb\nc\nd", it fills "a\n",
		// "b\n" and "c\n", leaves "d" queued and starts a scroll.
		if( currentLineIndex < displayText.Length ){
			
			// Text with no newline stays on the current line without advancing, so a later add
			// continues the same line.
			while( currentLineIndex < displayText.Length && queuedText != null ){
				
				// 改行文字の探索
				int addTextFrom = queuedText.IndexOf( '\n' );
				
				// 改行文字がない場合は、そのまま attach して準備完了です
				if( addTextFrom < 0 ){

					displayText[currentLineIndex] += queuedText;
					queuedText = null;	

				}else{
					
					// 改行文字がある場合は、まず文字を切り出して（改行文字は含める）、スクロールを開始します
					displayText[currentLineIndex] += queuedText.Substring(0,addTextFrom + 1);
					queuedText = queuedText.Substring(addTextFrom + 1);
	
					// スクロールを開始します
					currentLineIndex++;
				}
			}
			
			// リセットしてください
			for( int numLine = 0 ; numLine < textLineObject.Length; numLine++ ){
				// Every line restarts its reveal from the first character; this needs all line
				// objects to exist.
				displayCurrent[numLine] = 0;
				textLineObject[numLine].guiText.text = string.Empty;
			}

			// 表示できたのでスクロールいりません
			if( queuedText == null || queuedText == string.Empty){ return; }
		}

		// スクロール中でなければスクロールを開始します
		if( !scrolling ){
			// Reached only when every line is full and text is still queued.
			scrolling = true;
			scrollOffset = 0f;
		}
	}

	// 命令を解釈
	private void parseCommand(){
		
		// 命令番号が命令リスト行ったら戻ってねってこと
		if( commandIndex >= commandList.Count ){
			// Going past the end of the list, or finding an entry that is not a dictionary, stops
			// the whole sequence in NONE.
			state = PlayState.NONE;
			return;
		}
		
		// Each entry must be a dictionary of the tags read below.
		object commandDataObj = commandList[commandIndex];
		if( commandDataObj == null ||
		    !( commandDataObj is IDictionary ) ){		// ここは IDictionary のはず
			state = PlayState.NONE;
			return;
		}
		IDictionary commandData = (IDictionary)commandDataObj;

		// ディレイは、 Set のためにある
		delayOnSetup = MelratorUtils.GetFloatSafe( commandData[jsonTagDelay], 0f );
		// タグの close は、引数に true のデータがあれば対象になる
		closeOnSetup = MelratorUtils.GetBoolSafe( commandData[jsonTagClose], false );
		// テキスト描写に関するものです
		addTextOnSetup = MelratorUtils.GetStringSafe( commandData[jsonTagAdd], null );
		setTextOnSetup = MelratorUtils.GetStringSafe( commandData[jsonTagSet], null );
		// 画像・名前に関するもの
		setSpeakerOnSetup = MelratorUtils.GetStringSafe( commandData[jsonTagSpeaker], null );
		
		windowUp = MelratorUtils.GetBoolSafe( commandData[jsonTagWinUp], false );
		windowDown = MelratorUtils.GetBoolSafe( commandData[jsonTagWinDown], false );
		
		if (windowDown) {
			MelratorUtils.Log("windowDown!!");
		}
		
		// テキストデータの長さによって、次のテキストの描写へ強制的に移る時間を決めます
		string durationText = setTextOnSetup != null ? setTextOnSetup : string.Empty;
		// Only the set text counts: 0.05 s per character, with a minimum of 1 s, plus 1 s if the
		// window is missing or off position, plus 0.2 s per newline. For "Hello\nWorld", 11
		// characters give 0.55 s, which becomes 1.0 s and then 1.2 s.
		duration = durationText.Length * (0.05f);
		
		// 改行数をカウントする
		int newlineCount = durationText.Length - durationText.Replace("\n", string.Empty).Length;
		// The newline count is the length lost when every "\n" is removed.
		MelratorUtils.Log("newlineCount" + newlineCount);
	
		if( duration < 1f ){
			duration = 1f;	// 1 秒以上は表示する
		}
		
		// The extra second covers the window's slide-up before the text can appear.
		if( windowObject == null || windowObject.transform.localPosition.y != 0){
			duration += 1.0f;
		}
		
		duration += 0.2f * newlineCount;
		
		MelratorUtils.Log("duration = " + duration);
		
		// セットアップして
		state = PlayState.SETUP;

	}

}
