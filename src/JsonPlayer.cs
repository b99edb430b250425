/*
 * Plays a script of scenes described in JSON. Play splits off an optional name prefix and parses
 * the scene list, then each setupScene call consumes the next entry: loadScene opens the entry's
 * asset bundle, instantiates the prefabs named in its objects list, applies texture and text
 * replacements and reads the flow settings. Update counts down the scene time and, once it has run
 * out and every extension reports completion, advances automatically, on a touch, by auto-advance
 * or while skipping. LateUpdate turns billboards to the scene camera and steps skip mode, which
 * freezes the last frame in a render texture while time runs fast until a cancelSkip entry. Start
 * must run before Play because later code uses the overlay and freeze cameras that it creates, and
 * events reach the native side as JSON strings through the Android Java plugin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;

public class JsonPlayer : MonoBehaviour
{
	public const int OverlayCameraLayer = 30;
	/// <summary>
	/// Layer of the freeze-screen draw object; the freeze camera's culling mask is 1 &lt;&lt; 31,
	/// so it draws only this layer.
	/// </summary>
	public const int FreezeScreenCameraLayer = 31;

	/// <summary>
	/// Text asset that every scene bundle must contain, listing one prefab name per line in the
	/// order to instantiate.
	/// </summary>
	public const string objectsAssetName = "objects";

	/// <summary>
	/// Keys and keyword values read from the script; a lookup that yields null is treated as an
	/// absent key throughout.
	/// </summary>
	private const string tagScenes = "scenes";
	private const string tagSrc = "src";
	private const string tagDuration = "duration";
	private const string tagSetMaterials = "setMaterials";
	private const string tagSetStrings = "setStrings";
	private const string tagSetBillboards = "setBillboards";
	private const string tagNextIfTouch = "nextIfTouch";
	private const string tagSkipIfTouch = "skipIfTouch";
	private const string tagCancelSkip = "cancelSkip";
	private const string tagAutoNext = "autoNext";
	private const string tagAutoNextSpeed = "autoNextSpeed";
	private const string tagStart = "start";
	private const string tagEnd = "end";
	private const string tagNone = "none";
	private const string tagExtension = "ext";
	private const string tagExtensionCmd = "cmd";
	private const string tagEnable = "enable";
	private const string tagDisable = "disable";
	private const string tagTrue = "true";
	private const string tagFalse = "false";
	private const string tagSoundRoot = "soundRoot";
	private const string tagPath = "path";

	/// <summary>
	/// cleanAllGameObjects spares objects whose names start with "JsonPlayer", which is how these
	/// helper cameras and the draw object survive between plays.
	/// </summary>
	private const string overlayCameraObjectName = "JsonPlayerOverlayCameraObject";
	private const string overlayCameraName = "JsonPlayerOverlayCamera";
	private const string overlayGuiCameraObjectName = "JsonPlayerOverlayGuiCameraObject";
	private const string overlayGuiCameraName = "JsonPlayerOverlayGuiCamera";
	private const string overlayAutoNext1ImageName = "jsonPlayerOverlayAutoNext1";

	private const string freezeScreenCameraObjectName = "JsonPlayerFreezeScreenCameraObject";
	private const string freezeScreenCameraName = "JsonPlayerFreezeCamera";
	private const string freezeScreenDrawObjectName = "JsonPlayerFreezeScreenDrawObject";

	/// <summary>
	/// Each value is a bit position in overlayObjects; the overlay camera stays enabled while any
	/// of these bits is set.
	/// </summary>
	private enum OverlayID
	{
		WAIT_TO_TOUCH,
		AUTO_NEXT,
		EXTENSION,
	}

	/// <summary>
	/// Tracks a skip break requested by the following scene's cancelSkip "start": loadScene sets
	/// SKIP, and Update turns it into RESTORE after recomputing the time scale once as if not
	/// skipping.
	/// </summary>
	private enum SkipOnNextMode
	{
		NO_SKIP,	//該当なし
		SKIP,		//スキップ
		RESTORE,	//移除
	}

	/// <summary>
	/// One cached texture padded to power-of-two sizes; textureScale is the fraction of the padded
	/// texture that holds the image, and refCnt is zeroed on each Play and raised by each
	/// reference, with entries left at zero destroyed.
	/// </summary>
	public class TextureCacheEntry {
		public String path;
		public int refCnt;
		public Texture2D texture;
		public Vector2 textureScale;
		public Vector2 textureOffset;
	}

	//状態情報
	public JsonPlayerState State;

	//外部公開情報
	[System.NonSerialized]
	public bool SkipMode = false;
	/// <summary>
	/// Set for every scene that reaches parseAutoNext; setupAutoNext shows the auto-advance button
	/// only while it is true.
	/// </summary>
	[System.NonSerialized]
	public bool ShowAutoNext = false;

	//シーン情報
	private IList sceneList;
	/// <summary>
	/// Index of the next entry to load; loadScene increments it first, so during a scene it points
	/// one past the current entry.
	/// </summary>
	private int sceneIndex;
	/// <summary>
	/// Seconds left in the current scene, reduced by the scaled frame time, so skip and
	/// auto-advance speeds shorten it in real time.
	/// </summary>
	private float sceneLength;
	
	/// <summary>
	/// Resolved path of the open bundle; a scene whose resolved src equals it reuses the bundle
	/// instead of reopening it.
	/// </summary>
	String sceneAssetBundlePath;
	AssetBundle sceneAssetBundle;
	/// <summary>
	/// Camera of the last prefab with one in the most recent scene that loaded assets; kept for
	/// scenes without src.
	/// </summary>
	private Camera sceneCamera;

	/// <summary>
	/// Prefabs instantiated once in Start; null slots are skipped.
	/// </summary>
	[System.NonSerialized] public GameObject[] Extensions = new GameObject[16];

	/// <summary>
	/// Extension components found on those instances, called in array order at each player, scene
	/// and frame stage.
	/// </summary>
	private List<JsonPlayerExt> extensionList = new List<JsonPlayerExt>();

	//ログ情報
	private String jsonName = "undefined";

	//オブジェクト情報
	private Dictionary<String, List<GameObject>> sceneObjects = new Dictionary<String, List<GameObject>>();
	/// <summary>
	/// Instances named in setBillboards; rotated to the camera every LateUpdate and forgotten
	/// whenever the scene objects are cleared.
	/// </summary>
	private List<GameObject> billboardList = new List<GameObject>();

	//オーバーレイ情報
	private GameObject overlayCameraObject;
	private Camera overlayCamera;
	private GameObject overlayGuiCameraObject;
	private Camera overlayGuiCamera;
	/// <summary>
	/// Bit set indexed by OverlayID; enableOverlayCamera keeps the overlay camera enabled while it
	/// is non-zero.
	/// </summary>
	private int overlayObjects;
	private GameObject overlayWaitTouch;
	private GameObject overlayAutoNext;
	/// <summary>
	/// null advances as soon as the scene ends; empty accepts any on-screen click, even one that
	/// hits nothing; otherwise the clicked object's name must match.
	/// </summary>
	private String nextIfTouch;
	/// <summary>
	/// null disables skip by touch; empty starts skip on any click except on the auto button;
	/// otherwise only a click on the named object does.
	/// </summary>
	private String skipIfTouch;
	/// <summary>
	/// Name given to the auto-advance button when it is created; a click on an object of this name
	/// toggles autoNext.
	/// </summary>
	private String autoNextButtonName;
	/// <summary>
	/// Set by cancelSkip "end": skip mode stops when the current scene's time runs out.
	/// </summary>
	private bool cancelSkipOnEnd;
	/// <summary>
	/// Per-scene permission from the autoNext key; when it is turned off, autoNext is forced off as
	/// well.
	/// </summary>
	private bool enableAutoNext;
	/// <summary>
	/// Auto-advance toggle; while on, scenes advance without a touch and the time scale uses
	/// autoNextSpeed.
	/// </summary>
	private bool autoNext;
	private SkipOnNextMode cancelSkipOnNext = SkipOnNextMode.NO_SKIP;
	/// <summary>
	/// [0] holds the button's original texture and [1] the image for the active state, indexed by
	/// autoNext.
	/// </summary>
	private Texture2D[] overlayAutoNextTexture = new Texture2D[2];
	public GameObject OverlayCameraPrefab;
	public GameObject OverlayGuiCameraPrefab;
	public GameObject OverlayWaitTouchPrefab;
	public GameObject OverlayAutoNextPrefab;

	//アスペクト比
	[System.NonSerialized]
	public float AspectRatio = 1.0f;

	//デフォルトフォント
	public Font DefaultFont;

	//再生速度
	private float defaultPlaySpeed = 1.0f;
	/// <summary>
	/// Time scale used only in the STATIC skip state; at the 20 fps target set in Start, one frame
	/// advances about 0.05 × 99 ≈ 5 seconds of scene time.
	/// </summary>
	private float skipPlaySpeed = 99.0f;
	/// <summary>
	/// Time scale while auto-advancing and not skipping.
	/// </summary>
	private float autoNextSpeed = 3.0f;

	//スキップ
	private int skipModeLastSrc = -1;
	private float audioVolume = 0.0f;

	/// <summary>
	/// Advanced by one step per LateUpdate: CAPTURE points cameras at a render texture, TRANSFER
	/// detaches it so the texture keeps that frame, STATIC runs scenes fast beneath the frozen
	/// image.
	/// </summary>
	private enum SkipState
	{
		NO_SKIP, //非スキップ
		CAPTURE, //スキップ中 LateUpdate待ち
		TRANSFER, //スキップ中 遷移中
		STATIC, //スキップ中 静止状態
	}

	private SkipState skipState = SkipState.NO_SKIP;

	//画面キャプチャ
	private GameObject freezeScreenCameraObject;
	private Camera freezeScreenCamera;
	private GameObject freezeScreenDrawObject;
	/// <summary>
	/// Screen-sized capture created on each skip start and destroyed when skip stops.
	/// </summary>
	private RenderTexture freezeScreenRenderTexture;


	/// <summary>
	/// Prefix taken from the script's soundRoot key and placed before sound names in GetSoundUrl; a
	/// script without the key keeps the previous script's value.
	/// </summary>
	private String soundRoot = String.Empty;
	/// <summary>
	/// Prefix from the script's path key for src and texture paths that do not start with "/"; kept
	/// across scripts when the key is absent.
	/// </summary>
	private String assetsPath = String.Empty;

	/// <summary>
	/// Keyed by the resolved path, that is with assetsPath already prepended for relative paths.
	/// </summary>
	private Dictionary<String, TextureCacheEntry> textureCache = new Dictionary<string, TextureCacheEntry>();
	private Dictionary<String, Font> fontCache = new Dictionary<string, Font>();

#region java plugin
	/// <summary>
	/// Java handles created on first use by setupAndroidPlugin and shared across instances.
	/// </summary>
	private static AndroidJavaClass androidPlugin = null;
	private static AndroidJavaObject androidActivity = null;
#endregion

	/// <summary>
	/// Creates the helper cameras, draw object and extension instances before any Play, then frames
	/// the camera state and reports startup to the native side.
	/// </summary>
	void Start()
	{
		//フレームレート制御
		Application.targetFrameRate = 20;

		//画面サイズ
		MelratorUtils.Log("unityScreen=" + Screen.width + "," + Screen.height);

		createOverlayObjects();
		createFreezeScreenObjects();
		extensionsInitialize();
		updateCamera();

		//起動情報
		melratorUnityToNativeMessage("{ \"command\":\"startup\",  \"value\":true }");
	}

	/// <summary>
	/// Only PLAYING advances scenes; COMPLETED just keeps reporting, and WAITING and LOADING do
	/// nothing.
	/// </summary>
	void Update()
	{
		switch(State) {
		case JsonPlayerState.WAITING:
			break;
		case JsonPlayerState.LOADING:
			break;
		case JsonPlayerState.PLAYING:
			// Time.deltaTime is already multiplied by Time.timeScale, so a scale of 0 while
			// capturing a skip frame stops this countdown.
			sceneLength -= Time.deltaTime;

			bool waitForTouch = false;

			// Extensions get this frame's time before the end test, so an extension that finishes
			// now lets the scene end on this same frame.
			extensionsUpdate(Time.deltaTime);

			// Read once per frame: null without a click, empty for an on-screen click that hits no
			// collider.
			String touchObjName = getTouchedObject();

			// A scene ends only when its time is used up and every extension reports completion;
			// with no extensions only the timer counts.
			if (sceneLength <= 0.0f && extensionsIsCompleted()) {
				// Stopping skip here means the advance test below sees SkipMode false, so a scene
				// that requires a touch waits for one again.
				if (this.cancelSkipOnEnd) {
					stopSkipMode();
					this.cancelSkipOnEnd = false;
				}
				// This frame only recomputes the time scale as if not skipping and marks RESTORE;
				// on the next frame the timer is still expired, the SkipMode branch below loads
				// the scene, and that scene's own cancelSkip "start" stops skipping.
				if (this.SkipMode && cancelSkipOnNext == SkipOnNextMode.SKIP) {
					// 現スキップモードを終了
					this.SkipMode = false;
					updateTimeScale();
					// スキップモードを再開
					this.SkipMode = true;
					cancelSkipOnNext = SkipOnNextMode.RESTORE;
				} else if (autoNextButtonName != null && autoNextButtonName == touchObjName) {
					autoNext = !autoNext;
					updateAutoNext();
				} else if (nextIfTouch == null || SkipMode || autoNext || (touchObjName != null && (nextIfTouch == String.Empty || nextIfTouch == touchObjName))) {
					setupScene();
				} else {
					// Only this branch shows the tap indicator; every other outcome hides it
					// through the call below.
					waitForTouch = true;
				}
			} else if (!SkipMode && touchObjName != null) {
				if (skipIfTouch != null && skipIfTouch == touchObjName) {
					startSkipMode();
				} else if (autoNextButtonName != null && autoNextButtonName == touchObjName) {
					autoNext = !autoNext;
					updateAutoNext();
				} else if (skipIfTouch == String.Empty) {
					startSkipMode();
				}
			}
			enableWaitingIndicator(waitForTouch);

			// The update event's visible field is false while skipping; the name is the one taken
			// from the Play argument.
			if (State != JsonPlayerState.WAITING)
			{
				melratorUnityToNativeMessage("{ \"command\":\"event\",  \"tag\":\"update\",  \"visible\":" + (!SkipMode ? JsonPlayer.tagTrue : JsonPlayer.tagFalse) + ",  \"name\":\"" + jsonName + "\" }");
			}
			break;
		// A finished script keeps sending update events every frame until Stop or another Play.
		case JsonPlayerState.COMPLETED:
			melratorUnityToNativeMessage("{ \"command\":\"event\",  \"tag\":\"update\",  \"visible\":" + (!SkipMode ? JsonPlayer.tagTrue : JsonPlayer.tagFalse) + ",  \"name\":\"" + jsonName + "\" }");
			break;
		}
	}

	/// <summary>
	/// Runs after Update and animation, so billboards copy the camera's final rotation and the skip
	/// capture changes cameras just before rendering.
	/// </summary>
	void LateUpdate()
	{
		switch(State) {
		case JsonPlayerState.WAITING:
			break;
		case JsonPlayerState.LOADING:
			break;
		case JsonPlayerState.PLAYING:
		case JsonPlayerState.COMPLETED:
			lateUpdateBillboards();
			extensionsLateUpdate();
			lateUpdateSkipState();
			break;
		}
	}

	//ストップ
	public void Stop()
	{
		// Ignored unless a script is playing or finished.
		if(State != JsonPlayerState.PLAYING && State != JsonPlayerState.COMPLETED)  {
			return;
		}

		// Unlike a Play that interrupts playback, Stop also destroys every cached texture, so the
		// next Play reloads them from disk.
		extensionsStopPlayer();
		cleanAllGameObjects();
		cleanTextureCache();
		JsonPlayerObject.CleanAudioSources();
		Resources.UnloadUnusedAssets();

		State = JsonPlayerState.WAITING;
	}

	//再生
	public void Play(String nameAndjsonData)
	{
		// Interrupting playback tears down objects and extensions but keeps the texture cache, so
		// textures shared with the new script are reused.
		if(State == JsonPlayerState.PLAYING || State == JsonPlayerState.COMPLETED) {
			extensionsStopPlayer();
			cleanAllGameObjects();
			JsonPlayerObject.CleanAudioSources();
			State = JsonPlayerState.WAITING;
		}
		// Only WAITING goes on from here; a call in any other state returns.
		if(State != JsonPlayerState.WAITING) {
			return;
		}

		//ファイルから取得
		resetCounterTextureCache();

		//ログ設定
		int colonPos = nameAndjsonData.IndexOf(':');
		int bracePos = nameAndjsonData.IndexOf('{');
		String jsonData;
		// The prefix is taken only when a colon comes before the first brace: "intro:{...}" gives
		// name "intro" and data "{...}", ":{...}" gives an empty name, while "{"a":1}" (brace
		// first) or text with no brace (IndexOf gives -1) keeps the whole string under the name
		// "unknown".
		if(colonPos < 0 || bracePos < colonPos) {
			jsonName = "unknown";
			jsonData = nameAndjsonData;
		} else {
			if(colonPos == 0) {
				jsonName = String.Empty;
			} else {
				jsonName = nameAndjsonData.Substring(0, colonPos);
			}
			jsonData = nameAndjsonData.Substring(colonPos+1);
		}

		//再生初期化
		stopSkipMode();
		// Skip and auto-advance are reset and the time scale recomputed before the old objects go,
		// so the new script starts at defaultPlaySpeed.
		this.autoNext = false;
		this.SkipMode = false;
		updateTimeScale();
		cleanAllGameObjects();
		// Extensions are told a new script is starting only after the previous objects have been
		// cleared.
		extensionsStartPlayer();
		State = JsonPlayerState.LOADING;
		MelratorUtils.Log(jsonData);

		//スキップ設定
		this.nextIfTouch = null;
		// Flow settings are cleared so nothing from the previous script applies to the first
		// scene.
		this.skipIfTouch = null;
		this.cancelSkipOnEnd = false;
		this.cancelSkipOnNext = SkipOnNextMode.NO_SKIP;
		ShowAutoNext = false;

		//サウンド再生を抑止解除
		JsonPlayerObject.AudioDisable = false;

		//json解析
		EventMessageWithTagAndValue("result", "1");//定義ファイル受理をコールバック
		// A script that fails to parse goes straight to COMPLETED with a complete event; the error
		// event is sent only when a scene fails to load.
		if(parseJson(jsonData)) {
			// PLAYING is set before setupScene because setupScene may itself switch to COMPLETED.
			State = JsonPlayerState.PLAYING;
			setupScene();
		} else {
			completePlaying();
		}

		//画像キャッシュのクリーンアップ
		addRefTextureCache();
		// Runs after the first scene has loaded: counts were zeroed at the start of Play, the
		// first scene's texture lookups and the reference pass over all scenes raise them,
		// zero-count entries are destroyed, and then every setMaterials texture of the script is
		// loaded ahead of use.
		cleanUnusedTextureCache();
		prefetchTextureCache();

		// Frees assets left unreferenced after the teardown and cache cleanup above.
		Resources.UnloadUnusedAssets();
	}

	//速度反映
	public void SetSpeed(float v)
	{
		// Takes effect only while neither skipping nor auto-advancing, since updateTimeScale gives
		// those modes priority.
		defaultPlaySpeed = v;
		updateTimeScale();
	}
	//Audio音量設定
	public void SetAudioVolume(String stringVolume)
	{
		// double.Parse throws for text that is not a number, before either volume is set.
		JsonPlayerObject.SetAudioVolume((float)double.Parse(stringVolume));
		audioVolume = (float)double.Parse(stringVolume);
	}
	//Audio音量返却
	public float GetAudioVolume()
	{
		return audioVolume;
	}

	/// <summary>
	/// Resolves a dotted path: the first segment picks every instance registered under that name by
	/// loadScene, and later segments walk child names one level at a time; "panel.label" yields the
	/// first direct child "label" of each "panel" instance. Returns null rather than an empty array
	/// when nothing matches.
	/// </summary>
	public GameObject[] GetSceneObjectArray(String name)
	{
		if(name == null) {
			return null;
		}

		//シーングラフを遡る
		String[] pathName = name.Split(new char[] {'.'});
		if(!sceneObjects.ContainsKey(pathName[0])) {
			return null;
		}
		List<GameObject> goList = sceneObjects[pathName[0]];
		List<GameObject> findList = new  List<GameObject>();
		foreach (GameObject go in goList) {
			GameObject findObj = getSceneObjectHierarchy(pathName, go);
			if(findObj != null) {
				findList.Add(findObj);
			}
		}
		if(findList.Count == 0) {
			return null;
		}
		return findList.ToArray();
	}

	/// <summary>
	/// Starts at segment 1 because segment 0 already chose go; only the first child with a matching
	/// name is followed at each level, and a one-segment path returns go itself.
	/// </summary>
	private GameObject getSceneObjectHierarchy(String[] name, GameObject go)
	{
		for(int i = 1; i < name.Length; i++) {
			bool found = false;
			for(int child = 0; child < go.transform.childCount; child++) {
				GameObject goChild = go.transform.GetChild(child).gameObject;
				if(goChild.name == name[i])	{
					go = goChild;
					found = true;
					break;
				}
			}
			if(!found) {
				return null;
			}
		}
		
		return go;
	}

	public Camera GetSceneCamera()
	{
		return sceneCamera;
	}
	
	public void gameObjectEvent(GameObject gameObject, String funcName, String arg)
	{
		MelratorUtils.Log("gameObjectEvent: " + gameObject.name + "/" + funcName + (arg != null ? "/" + arg : String.Empty));
	}

	/// <summary>
	/// Joins soundRoot, the name and ".wav" (root "se/" and name "click" give "se/click.wav"), asks
	/// the Java side for the cached file path and prefixes "file:".
	/// </summary>
	public String GetSoundUrl(String name)
	{
		return "file:" + melratorUnityGetCachedFilePath(soundRoot + name + getAudioExtension());
	}

	/// <summary>
	/// Uses the name as a full path, with no root or extension added.
	/// </summary>
	public String GetVoiceUrl(String name)
	{
		Debug.Log("name = " + name);
		return "file://" + name;
	}

	/// <summary>
	/// Returns null when button 0 was not pressed this frame or the press lies outside the screen.
	/// </summary>
	private String getTouchedObject()
	{
		if(!Input.GetMouseButtonDown(0)) {
			return null;
		}

		if(Input.mousePosition.x < 0.0f || Input.mousePosition.y < 0.0f || Input.mousePosition.x >= Screen.width || Input.mousePosition.y >= Screen.height) {
			//画面外部
			return null;
		}
		
		// The overlay camera is tried first, so overlay buttons take precedence over scene objects
		// behind them; only colliders can be hit.
		if(overlayCamera != null && overlayCamera.enabled) {
			Ray ray = overlayCamera.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit = new RaycastHit();
			if(Physics.Raycast(ray, out hit)) {
				return hit.transform.gameObject.name;
			}
		}

		if(sceneCamera != null) {
			Ray ray = sceneCamera.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit = new RaycastHit();
			if(Physics.Raycast(ray, out hit)) {
				return hit.transform.gameObject.name;
			}
		}

		//target not found
		return String.Empty;
	}

	//////////
	//オーバレイ
	private void createOverlayObjects()
	{
		// Each step is guarded by a null check so a repeat call reuses existing objects; the
		// overlay camera starts disabled and is switched on by enableOverlayCamera.
		if(overlayCameraObject == null) {
			overlayCameraObject = (GameObject)Instantiate(OverlayCameraPrefab);
			overlayCameraObject.name = overlayCameraObjectName;
		}
		if(overlayCamera == null) {
			overlayCamera = overlayCameraObject.GetComponent<Camera>();
			overlayCamera.name = overlayCameraName;
			overlayCamera.transform.parent = transform;
		}
		overlayCamera.enabled = false;

		if(overlayGuiCameraObject == null) {
			overlayGuiCameraObject = (GameObject)Instantiate(OverlayGuiCameraPrefab);
			overlayGuiCameraObject.name = overlayGuiCameraObjectName;
		}
		if(overlayGuiCamera == null) {
			overlayGuiCamera = overlayGuiCameraObject.GetComponent<Camera>();
			overlayGuiCamera.name = overlayGuiCameraName;
			overlayGuiCamera.transform.parent = transform;
		}

		layoutOverlayObjects();
	}

	/// <summary>
	/// Both sizes use the same factor for a 640×920 base layout; with a factor of 1.2 the overlay
	/// camera gets 768 and the GUI camera 120.
	/// </summary>
	private void layoutOverlayObjects()
	{
		if(overlayCamera != null) {
			float base_w = 640.0f;
			float base_h = 920.0f;
			float scale = MelratorUtils.GetScaling(base_w , base_h);
			overlayCamera.orthographicSize = 640.0f * scale;
		}
		if(overlayGuiCamera != null) {
			float base_w = 640.0f;
			float base_h = 920.0f;
			float scale = MelratorUtils.GetScaling(base_w, base_h);
			overlayGuiCamera.orthographicSize = 100.0f * scale;
		}
	}

	//オーバレイカメラの表示
	private void enableOverlayCamera(bool enable, OverlayID oid)
	{
		// WAIT_TO_TOUCH is flag 1, AUTO_NEXT 2 and EXTENSION 4. Enabling switches the camera on
		// only when the set was empty; disabling switches it off only when this flag was the only
		// one set. With overlayObjects 3, disabling 1 leaves 2 and the camera on; disabling 2 next
		// leaves 0 and turns it off.
		int flag = (1 << (int)oid);
		if(enable) {
			if(overlayObjects == 0) {
				overlayCamera.enabled = true;
			}
			overlayObjects |= flag;
		} else {
			if(overlayObjects == flag) {
				overlayCamera.enabled = false;
			}
			overlayObjects &= ~flag;
		}
	}

	//タッチ待ち表示
	private void enableWaitingIndicator(bool enabled)
	{
		//拡張の表示
		bool extOwnIndicator = extensionsEnableWaitingIndicator(enabled);
		// The built-in tap indicator appears only when waiting and no extension has drawn its own.
		bool waitTouchEnabled = enabled && !extOwnIndicator;

		enableOverlayCamera(waitTouchEnabled, OverlayID.WAIT_TO_TOUCH);
		enableOverlayCamera(extOwnIndicator, OverlayID.EXTENSION);

		// Created on first need and parented to the player, so it survives cleanAllGameObjects as
		// a child of the player's object.
		if(waitTouchEnabled && overlayWaitTouch == null) {
			overlayWaitTouch = (GameObject)Instantiate(OverlayWaitTouchPrefab);
			overlayWaitTouch.name = OverlayWaitTouchPrefab.name;
			overlayWaitTouch.transform.parent = transform;

			setupShader(overlayWaitTouch);
			float base_w = 640.0f;
			float base_h = 920.0f;
			float scale = MelratorUtils.GetScaling(base_w , base_h);
			// Only y is multiplied, once at creation, by the same factor used for the overlay
			// camera size.
			overlayWaitTouch.transform.position = new Vector3(overlayWaitTouch.transform.position.x,overlayWaitTouch.transform.position.y*scale,overlayWaitTouch.transform.position.z);
		}
		if(overlayWaitTouch != null) {
			overlayWaitTouch.SetActive(waitTouchEnabled);
		}
	}

	//自動送りゲーム情報
	private void setupAutoNext()
	{
		// Called by setupScene for each scene after parseAutoNext has set ShowAutoNext.
		enableOverlayCamera(ShowAutoNext, OverlayID.AUTO_NEXT);

		if(ShowAutoNext) {
			if(overlayAutoNext == null) {
				overlayAutoNext = (GameObject)Instantiate(OverlayAutoNextPrefab);
				overlayAutoNext.name = OverlayAutoNextPrefab.name;
				overlayAutoNext.transform.parent = transform;

				setupShader(overlayAutoNext);
				float base_w = 640.0f;
				float base_h = 920.0f;
				float scale = MelratorUtils.GetScaling(base_w , base_h);
				overlayAutoNext.transform.position = new Vector3(overlayAutoNext.transform.position.x,overlayAutoNext.transform.position.y*scale,overlayAutoNext.transform.position.z);

				Renderer renderer = overlayAutoNext.GetComponent<Renderer>();
				overlayAutoNextTexture[0] = (Texture2D)renderer.material.mainTexture;
				overlayAutoNextTexture[1] = (Texture2D)Resources.Load(overlayAutoNext1ImageName, typeof(Texture2D));
				Debug.Log("scale = " + scale);
				// The instance name matches what getTouchedObject returns for a hit on this
				// button.
				autoNextButtonName = overlayAutoNext.name;
			}
			if(enableAutoNext) {
				overlayAutoNext.GetComponent<Renderer>().material.mainTexture = overlayAutoNextTexture[autoNext ? 1 : 0];
			}
		}
		if(overlayAutoNext != null) {
			overlayAutoNext.SetActive(ShowAutoNext);
		}

		updateAutoNext();
	}
	/// <summary>
	/// Swaps the button texture and, for each clip of its Animation, restarts it from time 0 at
	/// speed 1 when auto-advance is on or holds it at time 0 with speed 0 when off; clips already
	/// at the target speed are left alone, so repeated calls do not restart them. Ends by
	/// recomputing the time scale, which depends on autoNext.
	/// </summary>
	private void updateAutoNext()
	{
		if(overlayAutoNext != null) {
			overlayAutoNext.GetComponent<Renderer>().material.mainTexture = overlayAutoNextTexture[autoNext ? 1 : 0];
			if(autoNext) {
				foreach (AnimationState clip in overlayAutoNext.animation) {
					if(clip.speed != 1.0f) {
						clip.time = 0.0f;
						clip.speed = 1.0f;
					}
				}
			} else {
				foreach (AnimationState clip in overlayAutoNext.animation) {
					if(clip.speed != 0.0f) {
						clip.time = 0.0f;
						clip.speed = 0.0f;
					}
				}
			}
		}
		updateTimeScale();
	}

	//再生速度
	private void updateTimeScale() {
		if(SkipMode) {
			switch(skipState) {
			case SkipState.NO_SKIP:
			case SkipState.CAPTURE:
			case SkipState.TRANSFER:
				Time.timeScale = 0;
				break;
			case SkipState.STATIC:
				Time.timeScale = skipPlaySpeed;
				break;
			}
		} else if(autoNext) {
			Time.timeScale = autoNextSpeed;
		} else {
			Time.timeScale = defaultPlaySpeed;
		}
	}

	/// <summary>
	/// Relative paths get assetsPath, and the result is the cache key; a hit only adds a reference,
	/// and a missing file gives null.
	/// </summary>
	public TextureCacheEntry GetTextureCache(String path)
	{
		if(!path.StartsWith("/"))	{
			path = assetsPath + path;
		}

		if(!textureCache.ContainsKey(path)) {
			//テクスチャに格納
			Byte[] imageBytes = loadBytes(path);
			if(imageBytes == null) {
				MelratorUtils.Log("load failure texture: " + path);
				return null;
			}
			// The 0×0 size is only a placeholder; LoadImage resizes the texture to the decoded
			// image.
			Texture2D tex = new Texture2D(0, 0);
			tex.LoadImage(imageBytes);

			int texW = tex.width;
			int texH = tex.height;
			Vector2 texScale = new Vector2(1.0f, 1.0f);
			Vector2 texOffset = new Vector2(0.0f, 0.0f);

			int tPoTW = getPoTSlow(texW);
			int tPoTH = getPoTSlow(texH);	
			// Pixel rows run from the bottom, and each row is copied to the start of a padded row,
			// so padding sits on the right and top; a 300×200 image goes into 512×256 with scale
			// (0.5859, 0.78125) and offset 0.
			Color32 [] colors = tex.GetPixels32(0);
			if (tPoTW != texW || tPoTH != texH) {
				Color32 [] pixels = new Color32 [ tPoTW * tPoTH ];
				for (int y = 0; y < texH; ++y) {
					System.Array.Copy(colors, y * texW, pixels, y * tPoTW, texW);
				}
				texScale.x = (float)texW / tPoTW;
				texScale.y = (float)texH / tPoTH;
				colors = pixels;
				texW = tPoTW;
				texH = tPoTH;
			}
			// The padded pixels go into a fresh ARGB32 texture without mipmaps, and the decoded
			// texture is destroyed.
			Texture2D tex2 = new Texture2D(texW, texH, TextureFormat.ARGB32, false);
			tex2.SetPixels32(colors, 0);
			tex2.Apply(false);
			UnityEngine.Object.Destroy(tex);
			tex = tex2;

			tex.filterMode = FilterMode.Bilinear;
			tex.wrapMode = TextureWrapMode.Repeat;
			tex.GetNativeTexturePtr();

			TextureCacheEntry newEntry = new TextureCacheEntry();
			newEntry.path = path;
			newEntry.refCnt = 1;
			newEntry.texture = tex;
			newEntry.textureScale = texScale;
			newEntry.textureOffset = texOffset;

			textureCache[path] = newEntry;
			return newEntry;
		} else {
			TextureCacheEntry ent = textureCache[path];
			ent.refCnt++;
			return ent;
		}
	}

	/// <summary>
	/// Destroys every cached texture regardless of its count; used by Stop.
	/// </summary>
	private void cleanTextureCache()
	{
		foreach (KeyValuePair<String, TextureCacheEntry> kvp in textureCache)
		{
			UnityEngine.Object.DestroyObject(kvp.Value.texture);
		}
		textureCache.Clear();
	}

	/// <summary>
	/// Zeroes all counts at the start of Play so only references made by the new script keep
	/// entries alive.
	/// </summary>
	private void resetCounterTextureCache()
	{
		foreach (KeyValuePair<String, TextureCacheEntry> kvp in textureCache)
		{
			kvp.Value.refCnt = 0;
		}
	}
	/// <summary>
	/// Rebuilds the dictionary from entries with a non-zero count and destroys the textures of the
	/// rest.
	/// </summary>
	private void cleanUnusedTextureCache()
	{
		Dictionary<String, TextureCacheEntry> activeTextureCache = new Dictionary<string, TextureCacheEntry>();
		foreach (KeyValuePair<String, TextureCacheEntry> kvp in textureCache)
		{
			if(kvp.Value.refCnt == 0) {
				UnityEngine.Object.DestroyObject(kvp.Value.texture);
			} else {
				activeTextureCache[kvp.Key] = kvp.Value;
			}
		}
		textureCache.Clear();
		textureCache = activeTextureCache;
	}

	/// <summary>
	/// Adds one reference for each setMaterials value of every scene whose text is already a cache
	/// key; values are compared as written, without the assetsPath prefix that GetTextureCache
	/// adds.
	/// </summary>
	private void addRefTextureCache()
	{
		if(this.sceneList == null) {
			return;
		}
		foreach (object sceneObj in this.sceneList) {
			if(sceneObj is IDictionary) {
				IDictionary sceneDic = (IDictionary)sceneObj;
				if(sceneDic == null) {
					continue;
				}
				//setMaterial
				object materialObj = sceneDic[JsonPlayer.tagSetMaterials];
				if(materialObj == null) {
					continue;
				}
				if(!(materialObj is IDictionary)) {
					continue;
				}
				IDictionary materialDic = (IDictionary)materialObj;
				foreach (String materialKey in materialDic.Keys) {
					String materialPath = (String)materialDic[materialKey];
					if(textureCache.ContainsKey(materialPath)) {
						JsonPlayer.TextureCacheEntry tc = textureCache[materialPath];
						tc.refCnt++;
					}
				}
			}
		}
	}

	/// <summary>
	/// Loads every setMaterials texture now so later scenes mostly hit the cache; each call also
	/// adds a reference.
	/// </summary>
	private void prefetchTextureCache()
	{
		if(this.sceneList == null) {
			return;
		}
		foreach (object sceneObj in this.sceneList) {
			if(sceneObj is IDictionary) {
				IDictionary sceneDic = (IDictionary)sceneObj;
				if(sceneDic == null) {
					continue;
				}
				//setMaterial
				object materialObj = sceneDic[JsonPlayer.tagSetMaterials];
				if(materialObj == null) {
					continue;
				}
				if(!(materialObj is IDictionary)) {
					continue;
				}
				IDictionary materialDic = (IDictionary)materialObj;
				foreach (String materialKey in materialDic.Keys) {
					String materialPath = (String)materialDic[materialKey];
					GetTextureCache(materialPath);
				}
			}
		}
	}

	/// <summary>
	/// Null or empty names give DefaultFont; otherwise the font is loaded from Resources on each
	/// call, stored in fontCache when found and replaced by DefaultFont when loading fails.
	/// </summary>
	public Font GetFontCache(String fontName)
	{
		if(fontName == null || fontName == String.Empty) {
			return GetDefaultFont();
		}

		Font font = null;
		if(font == null) {
			font = (Font) Resources.Load(fontName, typeof(Font));
			MelratorUtils.Log("font load: " + fontName + " - " + (font ? "success" : "failed"));
			if(font != null) {
				fontCache[fontName] = font;
			}
		} else {
			font = fontCache[fontName];
		}

		if(font == null) {
			return GetDefaultFont();
		}
		return font;
	}

	private void cleanFontCache()
	{
		foreach (KeyValuePair<String, Font> kvp in fontCache)
		{
			UnityEngine.Object.DestroyObject(kvp.Value);
		}
		fontCache.Clear();
	}

	public Font GetDefaultFont()
	{
		if(DefaultFont == null) {
			return null;
		}
		return DefaultFont;
	}

	//スキップ情報獲得
	public bool getSkipMode()
	{
		return SkipMode;
	}

	/// <summary>
	/// Scans from sceneIndex, the entry after the current scene, up to and including the first
	/// scene with cancelSkip, keeping the last one with src; with no cancelSkip ahead, skipping
	/// simply completes the script.
	/// </summary>
	private void startSkipMode()
	{
		if(SkipMode) {
			return;
		}

		//最終Srcインデックスを求める
		//Setting系タグインデックスを求める
		bool cancelSkipChecked = false;
		// Example: current scene 2, so the scan starts at 3; scenes 3 and 5 have src and scene 6
		// has cancelSkip, giving 5, or 6 if scene 6 also has src because src is checked before the
		// break.
		skipModeLastSrc = -1;
		for(int i = sceneIndex ; i < sceneList.Count; i++) {
			IDictionary sceneDic = (IDictionary)sceneList[i];
			if(sceneDic is IDictionary) {
				//スキップ先を求める
				string src = (string)sceneDic[JsonPlayer.tagSrc];
				if(src != null && src is string)
				{
					skipModeLastSrc = i;
				}
				//取り消し定義
				string cancelSkip = (string)sceneDic[JsonPlayer.tagCancelSkip];
				if(cancelSkip != null && cancelSkip is string)
				{
					cancelSkipChecked = true;
					break;
				}
			}
		}
		if(cancelSkipChecked == false)
		{
			//取り消し定義が無い場合は再開しない
			this.completePlaying();
			return;
		}

		//スキップモード開始
		SkipMode = true;
		// Skipping begins in CAPTURE with time scale 0; LateUpdate then takes the frozen frame,
		// and sound stays muted until skip stops.
		skipState = SkipState.CAPTURE;

		//サウンド再生を抑止
		JsonPlayerObject.AudioDisable = true;

		updateTimeScale();
		updateCamera();
	}

	/// <summary>
	/// Undoes startSkipMode: state NO_SKIP, sound allowed again, time scale restored, capture
	/// detached and destroyed, cameras re-enabled and the freeze camera switched off.
	/// </summary>
	private void stopSkipMode()
	{
		if(!SkipMode)
		{
			return;
		}
		//スキップモード解除
		this.SkipMode = false;
		skipState = SkipState.NO_SKIP;

		//サウンド再生の抑止を解除
		JsonPlayerObject.AudioDisable = false;

		updateTimeScale();
		cleanFreezeScreenObjects();
		updateCamera();
	}

	/// <summary>
	/// TRANSFER only detaches the render texture, which keeps the last frame for the draw object to
	/// show.
	/// </summary>
	private void lateUpdateSkipState() {
		switch(skipState) {
		case SkipState.NO_SKIP:
			break;
		case SkipState.CAPTURE:
			createFreezeScreenTarget();
			skipState = SkipState.TRANSFER;
			break;
		case SkipState.TRANSFER:
			removeFreezeScreenFromCamera();
			skipState = SkipState.STATIC;
			updateCamera();
			updateTimeScale();
			break;
		case SkipState.STATIC:
			break;
		}
	}

	/// <summary>
	/// The freeze camera clears only depth and draws only layer 31 at depth 100, so the frozen
	/// image is painted over lower-depth cameras; the GUILayer lets it draw the GUITexture, whose
	/// zero scale leaves its size to pixelInset.
	/// </summary>
	private void createFreezeScreenObjects()
	{
		freezeScreenCameraObject = new GameObject(freezeScreenCameraObjectName);
		freezeScreenCameraObject.AddComponent(typeof(Camera));
		freezeScreenCameraObject.AddComponent(typeof(GUILayer));
		freezeScreenCamera = freezeScreenCameraObject.GetComponent<Camera>();
		freezeScreenCamera.name = freezeScreenCameraName;
		freezeScreenCamera.clearFlags = CameraClearFlags.Depth;
		freezeScreenCamera.cullingMask = 1 << JsonPlayer.FreezeScreenCameraLayer;
		freezeScreenCamera.depth = 100.0f;
		freezeScreenCamera.transform.parent = transform;

		freezeScreenDrawObject = new GameObject(freezeScreenDrawObjectName);
		freezeScreenDrawObject.AddComponent(typeof(GUITexture));
		freezeScreenDrawObject.transform.parent = transform;
		freezeScreenDrawObject.transform.localScale = Vector3.zero;
		freezeScreenDrawObject.layer = JsonPlayer.FreezeScreenCameraLayer;
	}

	/// <summary>
	/// Builds a screen-sized RGB565 texture with a 24-bit depth buffer and points every camera that
	/// renders to the screen, except the freeze camera, at it, so this frame's rendering lands
	/// there instead of on screen.
	/// </summary>
	private void createFreezeScreenTarget() {
		//現場面を画像化
		int width  = Screen.width;
		int height = Screen.height;
		int depth = 24;
		RenderTextureFormat format = RenderTextureFormat.RGB565;
		freezeScreenRenderTexture = new RenderTexture(width, height, depth, format);

		//描画対象をRenderTextureに変更
		Camera[] cameraList = Camera.allCameras;
		if(cameraList != null && cameraList.Length > 0) {
			foreach (Camera camera in cameraList) {
				if(camera.targetTexture == null && camera != freezeScreenCamera) {
					camera.targetTexture = freezeScreenRenderTexture;
				}
			}
		}
		freezeScreenDrawObject.guiTexture.pixelInset = new Rect (0f, 0f, freezeScreenRenderTexture.width, freezeScreenRenderTexture.height);
		freezeScreenDrawObject.guiTexture.texture = freezeScreenRenderTexture;
		updateCamera();
	}

	private void cleanFreezeScreenObjects()
	{
		removeFreezeScreenFromCamera();

		if(freezeScreenRenderTexture != null) {
			DestroyObject(freezeScreenRenderTexture);
			freezeScreenRenderTexture = null;
		}
	}

	private void removeFreezeScreenFromCamera()
	{
		//描画対象をRenderTextureから解除
		Camera[] cameraList = Camera.allCameras;
		if(cameraList != null && cameraList.Length > 0) {
			foreach (Camera camera in cameraList) {
				if(camera.targetTexture == freezeScreenRenderTexture) {
					camera.targetTexture = null;
				}
			}
		}
	}

	public bool getAutoMode()
	{
		return autoNext;
	}

	private bool parseJson(String jsonData)
	{
		// Requires a top-level object whose scenes key is a list, as in {"scenes":[{"src":"a"}]};
		// soundRoot and path are optional strings, and a wrong type for any of them fails the
		// whole parse.
		object json = MiniJSON.Json.Deserialize(jsonData);
		if(!(json is IDictionary)) {
			MelratorUtils.Log("invalid json definition");
			return false;
		}

		object soundBaseObj = ((IDictionary)json)[JsonPlayer.tagSoundRoot];
		if(soundBaseObj != null) {
			if(!(soundBaseObj is String)) {
				MelratorUtils.Log("invalid sound base definition");
				return false;
			}
			soundRoot = (String)soundBaseObj;
		}

		object pathObj = ((IDictionary)json)[JsonPlayer.tagPath];
		if(pathObj != null) {
			if(!(pathObj is String)) {
				MelratorUtils.Log("invalid path definition");
				return false;
			}
			assetsPath = (String)pathObj;
		}

		object scenes = ((IDictionary)json)[JsonPlayer.tagScenes];
		if(!(scenes is IList)) {
			MelratorUtils.Log("invalid scenes definition");
			return false;
		}
		this.sceneList = (IList)scenes;
		this.sceneIndex = 0;

		return true;
	}

	//再生完了
	private void completePlaying()
	{
		// Both endings land in COMPLETED, where Update keeps sending update events; only the event
		// tag tells the native side whether the script ended normally or with an error.
		State = JsonPlayerState.COMPLETED;
		EventMessageWithTag("complete");
	}

	//再生エラー
	private void errorPlaying()
	{
		State = JsonPlayerState.COMPLETED;
		EventMessageWithTag("error");
	}

	//再生オブジェクトの消去
	private void cleanGameObjects()
	{
		//現在のオブジェクトを消去
		foreach (KeyValuePair<String, List<GameObject>> kvp in sceneObjects) {
			// Destroy takes effect at the end of the frame, so old and new instances exist
			// together briefly while the next scene instantiates.
			List<GameObject> goList = kvp.Value;
			if(goList != null) {
				foreach (GameObject go in goList) {
					GameObject.Destroy(go);
				}
			}
		}
		sceneObjects.Clear();

		billboardList.Clear();
	}

	private void cleanAllGameObjects()
	{
		// Besides the scene instances, unloads the open bundle with its loaded assets and destroys
		// every active GameObject whose name passes neither check below, including this
		// component's own object and its children.
		cleanGameObjects();

		//アセットバンドル廃棄
		if(sceneAssetBundle) {
			sceneAssetBundle.Unload(true);
			sceneAssetBundle = null;
			sceneAssetBundlePath = null;
		}
		//直下のゲームオブジェクトを消去
		List<GameObject> rootGameObject = new List<GameObject>();
		// FindObjectsOfType returns active objects only, so inactive ones are left in place.
		GameObject[] allGameObject = (GameObject[])GameObject.FindObjectsOfType(typeof(GameObject));
		foreach(GameObject go in allGameObject)
		{
			if(go.name.StartsWith("JsonPlayer"))
			{
				continue;
			}
			if(go.name == "MelratorDelegates")
			{
				continue;
			}
			rootGameObject.Add(go);
		}
		foreach(GameObject go in rootGameObject)
		{
			DestroyObject(go);
		}
	}

	//カット解析
	private void setupScene()
	{
		// Runs for the first scene from Play and for later ones from Update: forces a collection,
		// completes the script once the index passes the last entry, reports an error when
		// loadScene fails, and otherwise refreshes the auto button and gives extensions a
		// zero-time update so they match the new scene before its first frame.
		MelratorUtils.Log("System.GC.Collect");
		System.GC.Collect();

		//解析対象チェック
		if(sceneIndex >= sceneList.Count) {
			MelratorUtils.Log("play complete");
			completePlaying();
			return;
		}

		//カット読み込み
		if(!loadScene()) {
			errorPlaying();
			return;
		}

		//自動送りオーバレイ設定
		setupAutoNext();

		//拡張状態の設定
		extensionsUpdate(0.0f);
	}

	//シェーダ設定
	private void setupShader(GameObject o)
	{
		// Reads renderer.material, which gives each object its own material instance, and
		// reassigns the shader found by the same name, recursing through all children.
		if(o.renderer) {
			//オブジェクト毎に自分自身のシェーダに上書きして使用し続ける
			Shader s = o.renderer.material.shader;
			o.renderer.material.shader = Shader.Find(s.name);
		}
		for(int i = 0; i < o.transform.childCount; i++) {
			setupShader(o.transform.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// シーン作成
	/// 
	/// Assetbundleがまれにはずれ、クラッシュする問題へのパッチ変更
	/// 
	/// 古い情報が残る場合がある
	/// </summary>
	/// <returns></returns>
	private bool loadScene()
	{
		//シーン定義取得
		object scene = sceneList[this.sceneIndex++];
		// The index has already moved past this entry even if it is rejected, so sceneIndex now
		// names the following scene, read below for its cancelSkip.
		if(!(scene is IDictionary)) {
			MelratorUtils.Log("invalid scene object");
			return false;
		}
		IDictionary sceneDic = (IDictionary)scene;

		//スキップ情報
		IDictionary skipSceneDic = null;
		// The following scene's dictionary, or null at the end of the list or when that entry is
		// not a dictionary.
		if(sceneIndex < sceneList.Count)
		{
			object sceneObj = sceneList[this.sceneIndex];
			if(sceneObj != null && sceneObj is IDictionary)
			{
				skipSceneDic = (IDictionary)sceneObj;
			}
		}

		//アセット情報
		bool loadAsset = false;
		// Assets, materials and strings are applied when not skipping or from the last src scene
		// of the skip onward: with skipModeLastSrc 5, scene 4 gives sceneIndex 5 and is only
		// cleared, while scene 5 gives 6 and loads.
		if(!this.SkipMode || this.skipModeLastSrc < this.sceneIndex)
		{
			//通常時またはスキップ終了位置まではアセットロード
			object src = sceneDic[JsonPlayer.tagSrc];
			// A scene with src first destroys the previous scene's instances; a scene without src
			// keeps them on screen.
			if(src != null) {
				if(!(src is String)) {
					MelratorUtils.Log("invalid src object");
					return false;
				}
				//Srcは各シーンがそれぞれに持つため、タイミングに依存せずクリーンアップする
				cleanGameObjects();

				String scenePath = (String)src;
				MelratorUtils.Log("getAssetBundle: " + scenePath);
				// A path not starting with "/" is resolved against assetsPath before comparing it
				// with the open bundle.
				if(!scenePath.StartsWith("/"))	{
					scenePath = assetsPath + scenePath;
				}
				// Only a different resolved path reopens; the same bundle twice in a row reuses
				// the open one.
				if(scenePath != sceneAssetBundlePath) {//キャッシュと異なったらロード
					//ア破棄
					if(sceneAssetBundle != null) {
						// Unload(true) also destroys every asset already loaded from the old
						// bundle.
						sceneAssetBundle.Unload(true);
						sceneAssetBundle = null;
					}
					sceneAssetBundle = AssetBundle.CreateFromFile(scenePath);
					sceneAssetBundlePath = scenePath;
				}
				if(sceneAssetBundle == null) {
					MelratorUtils.Log("invalid src path or assetbundle format");
					File.Delete(scenePath);
					return false;
				}
				//アセットバンドルの取得に成功
				loadAsset = true;
			}
		}
		else
		{
			//スキップ終了位置以降はクリーンアップ
			cleanGameObjects();
		}

		//拡張の再生情報を初期化
		extensionsStartScene();

		//読み込みとAnimation準備
		float seqLength = 0.0f;
		// tmpCamera ends as the camera of the last listed prefab with one, and seqLength as the
		// longest default clip among all Animation components.
		Camera tmpCamera = null;
		if(loadAsset && sceneAssetBundle != null) {
			//BillBoard？
			HashSet<String> billboardSet = new HashSet<string>();
			object billboardObj = sceneDic[JsonPlayer.tagSetBillboards];
			if(billboardObj != null) {
				if(!(billboardObj is IList)) {
					MelratorUtils.Log("invalid setBillboards ojbect");
					return false;
				}
				IList billboardList = (IList)billboardObj;
				foreach (String bb in billboardList) {
					billboardSet.Add(bb);
				}
			}

			//GameObject読み込み
			//Unity5対応/オブジェクト一覧ファイルの存在確認
			TextAsset objectsAsset = (TextAsset)sceneAssetBundle.Load(objectsAssetName);
			// Without the objects list no prefab can be found, so the whole scene fails.
			if(!objectsAsset) {
				MelratorUtils.Log("cannot load objects.txt");
				return false;
			}
			//Unity5対応/オブジェクト一覧を取得
			String objectListTextData = objectsAsset.text;
			//Unity5対応/文字列から行ごとの名前を取得
			String[] objectList = objectListTextData.Split(char.Parse("\n"));
			//Unity5対応/取得した名前からGameObjectを読み込んでAssetbundle内アセットの読み込み処理続行
			int objectListPos = 0;
			// Each non-empty line is the asset name in the bundle, and a four-digit counter prefix
			// is stripped for the instance name; the counter counts only non-empty lines, so
			// "0000bg" and "0001chara" become "bg" and "chara", while a third line "title" has no
			// "0002" and keeps its name.
			foreach (String name in objectList)
			{
				if(name.Length == 0)
				{
					continue;
				}
				//Unity5対応/名前の先頭に"所定の桁数で記載されているソート順名"が付与されているため除去する
				String sortKeyText = string.Format("{0:0000}", objectListPos);
				objectListPos++;
				String objectName;
				if(name.StartsWith(sortKeyText)) {
					objectName = name.Substring(sortKeyText.Length);
				} else {
					objectName = name;
				}

				//このオブジェクトをBillBoard化
				bool billboard = false;
				// Billboard names are matched against the stripped name.
				if(billboardSet.Contains(objectName) ) {
					billboard = true;
				}
				//オブジェクト検索とインスタンス化とカメラ検索
				UnityEngine.Object prefabObj = sceneAssetBundle.Load(name, typeof(GameObject));
				if(prefabObj == null) {
					MelratorUtils.Log("cannot load " + name);
					return false;
				}
				// The stripped name is what raycasts, GetSceneObjectArray and setMaterials paths
				// see.
				GameObject o = (GameObject)Instantiate(prefabObj);
				setupShader(o);
				o.name = objectName;
				//オブジェクトの保持（stopで開放）
				List<GameObject> goList = null;
				// Several instances may share a name; all are kept in one list and destroyed
				// together by cleanGameObjects.
				if (!sceneObjects.ContainsKey(objectName)) {
					goList = new List<GameObject>();
					sceneObjects[objectName] = goList;
				} else {
					goList = sceneObjects[objectName];
				}
				goList.Add(o);
				if(billboard) {
					billboardList.Add(o);
				}
				// Only a camera on the prefab's root object counts.
				if(o.camera) {
					tmpCamera = o.camera;
				}

				//Animation準備
				IList<Animation> animeList = o.GetComponentsInChildren<Animation>();
				// With clips of 2.5 and 4.0 seconds and no duration key, the scene lasts 4
				// seconds.
				foreach (Animation anime in animeList) {
					AnimationClip animeClip = anime.clip;
					if(animeClip && seqLength < animeClip.length) {
						seqLength = animeClip.length;
					}
				}

				//Text設定
				IList<TextMesh> textList = o.GetComponentsInChildren<TextMesh>();
				// Every TextMesh in the prefab gets the "font" font and material from Resources in
				// place of the bundle's own.
				foreach (TextMesh tm in textList) {
					MeshRenderer rend = tm.GetComponent<MeshRenderer>();
					tm.font = (Font) Resources.Load("font", typeof(Font));
					rend.material = (Material) Resources.Load("font", typeof(Material));
				}

				//WAVE再生
				JsonPlayerObject jobj = o.GetComponent<JsonPlayerObject>();
				// Every instance carries a JsonPlayerObject linked back to this player, added when
				// the prefab lacks one.
				if(jobj == null) {
					jobj = (JsonPlayerObject)o.AddComponent(typeof(JsonPlayerObject));
				}
				jobj.SetJsonPlayer(this);
			}
		}

		//継続情報
		float duration = -1.0f;
		// The parser may give an integer (long), float or double; any other type fails the scene,
		// and a missing or negative value falls back to seqLength.
		object durationObj = sceneDic[JsonPlayer.tagDuration];
		if(durationObj != null) {
			if(durationObj is long) {
				duration = (long)durationObj;
			} else if(durationObj is float) {
				duration = (float)durationObj;
			} else if(durationObj is double) {
				duration = (float)(double)durationObj;
			} else {
				MelratorUtils.Log("invalid duration format");
				return false;
			}
		}
		if(duration < 0.0f) {
			duration = seqLength;
		}
		sceneLength = duration;
		
		//素材を設定
		if(!this.SkipMode || this.skipModeLastSrc < this.sceneIndex)
		{
			//通常時またはスキップ終了位置まで
			if(!parseSetMaterials(sceneDic)) {
				return false;
			}
		}
		//文字列を設定
		if(!this.SkipMode || this.skipModeLastSrc < this.sceneIndex)
		{
			//通常時またはスキップ終了位置まで
			if(!parseSetStrings(sceneDic)) {
				return false;
			}
		}

		//進行制御
		if(!parseNextIfTouch(sceneDic)) {
			return false;
		}

		//スキップモード
		if(!parseSkipIfTouch(sceneDic)) {
			return false;
		}

		//スキップモード解除条件
		if(!parseCancelSkip(sceneDic)) {
			return false;
		}
		//スキップモード解除条件
		if(!parseNextCancelSkip(skipSceneDic)) {
			return false;
		}

		//オート送り
		if(!parseAutoNext(sceneDic)) {
			return false;
		}

		//拡張定義
		if(!parseExtensions(sceneDic)) {
			return false;
		}

		//カメラ
		if(tmpCamera) {
			this.sceneCamera = tmpCamera;
			// Masking with 0x00FFFFFF clears layers 24–31, so the scene camera never draws the
			// overlay (30) or freeze (31) layers.
			this.sceneCamera.cullingMask &= 0x00FFFFFF;
			this.sceneCamera.backgroundColor = new Color(0.0f, 0.0f, 0.0f, 1.0f);

			float base_w = 640.0f;
			float base_h = 964.0f;

			if(sceneCamera.isOrthoGraphic) {
				float scale = MelratorUtils.GetScaling(base_w , base_h);
				this.sceneCamera.orthographicSize = tmpCamera.orthographicSize * scale;
			} else {
				// Treats the authored angle as the horizontal span and converts it to a vertical
				// one for the camera's aspect: 60° at aspect 0.5625 gives tan 30° ÷ 0.5625 ≈
				// 1.026, atan ≈ 45.7°, so about 91.5°.
				float fovHalf = tmpCamera.fieldOfView / 2.0f;
				float fov = Mathf.Atan(Mathf.Tan(fovHalf * Mathf.Deg2Rad) / tmpCamera.aspect) * 2.0f;
				this.sceneCamera.fieldOfView = fov * Mathf.Rad2Deg;
			}
		}
		updateCamera();
		return true;
	}

	//Billboard更新
	private void lateUpdateBillboards()
	{
		// Each billboard copies the camera's rotation, so it stays parallel to the view plane.
		if(sceneCamera == null) {
			return;
		}
		foreach (GameObject go in billboardList) {
			go.transform.rotation =  sceneCamera.transform.rotation;
		}
	}

	//カメラ設定
	private void updateCamera()
	{
		//拡張への通知
		bool enableCamera = true;
		// Scene and extension cameras run in NO_SKIP and CAPTURE and stop in TRANSFER and STATIC,
		// where the frozen image covers the screen; the freeze camera runs in every skip state.
		switch (skipState)
		{
			case SkipState.NO_SKIP:
				enableCamera = true;
				break;
			case SkipState.CAPTURE:
				enableCamera = true;
				break;
			case SkipState.TRANSFER:
				enableCamera = false;
				break;
			case SkipState.STATIC:
				enableCamera = false;
				break;
		}
		extensionsEnableCamera(enableCamera);

		//スキップ進行状態によりカメラの有効化状態を決定
		if(this.sceneCamera != null) {
			this.sceneCamera.enabled = enableCamera;
		}
		this.freezeScreenCamera.enabled = (skipState != SkipState.NO_SKIP);
	}

	//素材差し替え
	private bool parseSetMaterials(IDictionary sceneDic)
	{
		// Keys are dotted object paths and values are texture paths; every match must have a
		// MeshRenderer and the texture must load, or the scene fails. The cache's offset and scale
		// are applied so only the image area shows, and the name is set on the shared cached
		// texture.
		object setMaterialsObj = sceneDic[JsonPlayer.tagSetMaterials];
		if(setMaterialsObj == null) {
			return true;
		}

		if(!(setMaterialsObj is IDictionary)) {
			MelratorUtils.Log("invalid setMaterials object");
			return false;
		}
		IDictionary setMaterialsDic = (IDictionary)setMaterialsObj;
		foreach (string setMaterialsKey in setMaterialsDic.Keys) {
			GameObject[] gameObjectArray = GetSceneObjectArray(setMaterialsKey);
			if(gameObjectArray == null) {
				MelratorUtils.Log("invalid setMaterials target key:" + setMaterialsKey);
				return false;
			}
			foreach (GameObject gameObject in gameObjectArray) {
				MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();
				if(mr == null) {
					MelratorUtils.Log("invalid setMaterials target object");
					return false;
				}
				TextureCacheEntry textureCache = GetTextureCache((String)setMaterialsDic[setMaterialsKey]);
				if(textureCache == null) {
					MelratorUtils.Log("invalid setMaterials replacement");
					return false;
				}
				mr.material.mainTexture = textureCache.texture;
				mr.material.mainTextureOffset = textureCache.textureOffset;
				mr.material.mainTextureScale = textureCache.textureScale;
				mr.material.mainTexture.name = (String)setMaterialsDic[setMaterialsKey];
				if(mr.material.mainTexture == null) {
					MelratorUtils.Log("invalid setMaterials replacement");
					return false;
				}
			}
		}

		return true;
	}

	//テキスト差し替え
	private bool parseSetStrings(IDictionary sceneDic)
	{
		// Same path rule as setMaterials; every match needs a TextMesh, whose text is replaced by
		// the value.
		object setStringsObj = sceneDic[JsonPlayer.tagSetStrings];
		if(setStringsObj == null) {
			return true;
		}

		if(!(setStringsObj is IDictionary)) {
			MelratorUtils.Log("invalid setStrings object");
			return false;
		}
		IDictionary setStringsDic = (IDictionary)setStringsObj;
		foreach (string setStringsKey in setStringsDic.Keys) {
			GameObject[] gameObjectArray = GetSceneObjectArray(setStringsKey);
			if(gameObjectArray == null) {
				MelratorUtils.Log("invalid setStrings target key:" + setStringsKey);
				return false;
			}
			foreach (GameObject tmpGo in gameObjectArray) {
				if(tmpGo == null) {
					MelratorUtils.Log("invalid setStrings target [" + setStringsKey + "]");
					return false;
				}
				
				TextMesh tm = tmpGo.GetComponent<TextMesh>();
				if(tm == null) {
					MelratorUtils.Log("invalid setStrings target object [" + setStringsKey + "]");
					return false;
				}
				tm.text = (String)setStringsDic[setStringsKey];
			}
		}
		
		return true;
	}

	//ノードタッチで次に行く
	private bool parseNextIfTouch(IDictionary sceneDic)
	{
		object nextIfTouchObj = sceneDic[JsonPlayer.tagNextIfTouch];

		// Reset for every scene, so a scene without the key advances as soon as it ends.
		this.nextIfTouch = null;

		if(nextIfTouchObj == null) {
			return true;
		}

		if(!(nextIfTouchObj is String)) {
			MelratorUtils.Log("invalid nextIfTouch object");
			return false;
		}

		this.nextIfTouch = (string)nextIfTouchObj;
		return true;
	}

	//ノードタッチでスキップさせる
	private bool parseSkipIfTouch(IDictionary sceneDic)
	{
		object skipIfTouchObj = sceneDic[JsonPlayer.tagSkipIfTouch];
		// An absent key keeps the previous scene's value; "disable" clears it.
		if(skipIfTouchObj == null) {
			return true;
		}

		if(!(skipIfTouchObj is String)) {
			MelratorUtils.Log("invalid jsonTagSkipIfTouch object");
			return false;
		}

		this.skipIfTouch = (string)skipIfTouchObj;
		if(this.skipIfTouch == JsonPlayer.tagDisable)
		{
			this.skipIfTouch = null;
		}
		return true;
	}
	
	//スキップ押下で有効化した場合の解除
	private bool parseCancelSkip(IDictionary sceneDic)
	{
		object cancelSkipObj = sceneDic[JsonPlayer.tagCancelSkip];
		// "start" stops skipping as this scene loads, "end" stops it when the scene ends, any
		// other string fails, and an absent key clears the end request.
		cancelSkipOnEnd = false;
		if(cancelSkipObj == null) {
			return true;
		}

		if(!(cancelSkipObj is String)) {
			MelratorUtils.Log("invalid jsonTagCancelSkip object");
			return false;
		}

		String cancelSkipString = (string)cancelSkipObj;
		if(cancelSkipString == JsonPlayer.tagStart) {
			cancelSkipOnEnd = false;
			stopSkipMode();
		} else if(cancelSkipString == JsonPlayer.tagEnd) {
			cancelSkipOnEnd = true;
		} else {
			MelratorUtils.Log("invalid jsonTagCancelSkip object");
			return false;
		}

		return true;
	}
	
	//スキップ押下で有効化した場合の解除
	private bool parseNextCancelSkip(IDictionary sceneDic)
	{
		// Reads the following scene's cancelSkip; SKIP is set only when it is "start" and this
		// scene has no "end", which parseCancelSkip has just set for this scene.
		cancelSkipOnNext = SkipOnNextMode.NO_SKIP;
		
		if(cancelSkipOnEnd) {
			return true;
		}
		
		if(sceneDic == null) {
			return true;
		}
		
		object cancelSkipObj = sceneDic[JsonPlayer.tagCancelSkip];
		if(cancelSkipObj == null) {
			return true;
		}

		if(!(cancelSkipObj is String)) {
			MelratorUtils.Log("invalid jsonTagCancelSkip object");
			return false;
		}

		String cancelSkipString = (string)cancelSkipObj;
		if(cancelSkipString == JsonPlayer.tagStart) {
			cancelSkipOnNext = SkipOnNextMode.SKIP;
		}

		return true;
	}

	//自動送り
	private bool parseAutoNext(IDictionary sceneDic)
	{
		// The button is shown for every scene that reaches here; "enable" and "true" allow
		// auto-advance, while "disable", "false" and "none" all forbid it, and an absent key keeps
		// the previous permission.
		ShowAutoNext = true;

		object autoNextObj = sceneDic[JsonPlayer.tagAutoNext];
		if(autoNextObj == null) {
			return true;
		}

		String autoNextString = MelratorUtils.GetStringSafe(autoNextObj, null);
		if(autoNextString == JsonPlayer.tagEnable  || autoNextString == JsonPlayer.tagTrue ) {
			enableAutoNext = true;
		} else if(autoNextString == JsonPlayer.tagDisable || autoNextString == JsonPlayer.tagFalse) {
			enableAutoNext = false;
		} else if(autoNextString == JsonPlayer.tagNone) {
			enableAutoNext = false;
		} else {
			MelratorUtils.Log("invalid jsonTagAutoNext object");
			return false;
		}

		if(!enableAutoNext) {
			autoNext = false;
		}

		return true;
	}

	private bool parseExtensions(IDictionary sceneDic)
	{
		// Only the entry types are checked here; each dictionary is handed to extensionsLoadScene.
		object extsObj = sceneDic[JsonPlayer.tagExtension];
		if(extsObj == null) {
			return true;
		}

		if(!(extsObj is IList)) {
			MelratorUtils.Log("invalid ext object array");
			return false;
		}
		IList extsList = (IList)extsObj;
		foreach (object extObj in extsList) {
			if(!(extObj is IDictionary)) {
				MelratorUtils.Log("invalid ext object");
				return false;
			}

			extensionsLoadScene((IDictionary)extObj);
		}
		return true;
	}

	//拡張初期化
	private void extensionsInitialize()
	{
		//拡張のロード
		foreach (GameObject go in Extensions) {
			// Instances keep the prefab's name and are parented to the player; only those carrying
			// a JsonPlayerExt are registered and started with this player.
			if(go == null) {
				continue;
			}
			MelratorUtils.Log("create extension - " + go.name);

			//拡張処理を登録
			GameObject ext = (GameObject)Instantiate(go);
			ext.transform.parent = transform;
			ext.name = go.name;

			JsonPlayerExt jpExt = ext.GetComponent<JsonPlayerExt>();
			if(jpExt) {
				extensionList.Add(jpExt);
				jpExt.MelratorStart(this);
			}
		}
	}

	private void extensionsStartPlayer()
	{
		foreach(JsonPlayerExt ext in extensionList) {
			ext.StartPlayer();
		}
	}

	private void extensionsStopPlayer()
	{
		foreach(JsonPlayerExt ext in extensionList) {
			ext.StopPlayer();
		}
	}

	private void extensionsStartScene()
	{
		foreach(JsonPlayerExt ext in extensionList) {
			ext.StartScene();
		}
	}

	private bool extensionsLoadScene(IDictionary dic)
	{
		// The first extension whose GetName equals cmd receives the dictionary; a missing,
		// non-string or unmatched cmd gives false.
		object cmdObj = dic[JsonPlayer.tagExtensionCmd];
		if(cmdObj == null || !(cmdObj is String)) {
			MelratorUtils.Log("no valid cmd definition on ext");
			return false;
		}

		String cmdText = (String)cmdObj;
		bool extFound = false;
		bool result = false;
		foreach(JsonPlayerExt ext in extensionList) {
			if(cmdText == ext.GetName()) {
				result = ext.Load(dic);
				extFound = true;
				break;
			}
		}
		if(!extFound) {
			MelratorUtils.Log("unknown cmd [" + cmdText  + "] on ext");
			return result;
		}

		return result;
	}

	private void extensionsUpdate(float deltaTime)
	{
		foreach(JsonPlayerExt ext in extensionList) {
			ext.MelratorUpdate(deltaTime);
		}
	}
	private void extensionsLateUpdate()
	{
		foreach(JsonPlayerExt ext in extensionList) {
			ext.MelratorLateUpdate();
		}
	}
	private bool extensionsEnableWaitingIndicator(bool enabled)
	{
		// True if any extension draws its own indicator; every extension is still called.
		bool result = false;
		foreach(JsonPlayerExt ext in extensionList) {
			if(ext.EnableWaitingIndicator(enabled)) {
				result = true;
			}
		}
		return result;
	}
	private bool extensionsIsCompleted()
	{
		// Stops at the first incomplete extension; an empty list counts as complete.
		foreach(JsonPlayerExt ext in extensionList) {
			if(!ext.IsCompleted()) {
				return false;
			}
		}
		return true;
	}
	private void extensionsEnableCamera(bool enableCamera)
	{
		foreach(JsonPlayerExt ext in extensionList) {
			ext.EnableCustomCamera(enableCamera);
		}
	}

	//イベント通知
	public void EventMessageWithTag(String tag)
	{
		// Builds the JSON by concatenation; tag "complete" and name "intro" give {
		// "command":"event",  "tag":"complete",  "name":"intro" }.
		melratorUnityToNativeMessage("{ \"command\":\"event\",  \"tag\":\"" + tag + "\",  \"name\":\"" + jsonName + "\" }");
	}

	public void EventMessageWithTagAndValue(String tag, String value)
	{
		melratorUnityToNativeMessage("{ \"command\":\"event\",  \"tag\":\"" + tag + "\",  \"value\":\"" + value + "\",  \"name\":\"" + jsonName + "\" }");
	}
	public void EventMessageLoadBgm(double value)
	{
		// The value is formatted with double's default ToString and placed in quotes, and no name
		// field is sent.
		melratorUnityToNativeMessage("{ \"command\":\"event\",  \"tag\":\"LoadBGM\", \"value\":\"" + value + "\" }");
		Debug.Log("EventMessageLoadBgm!!");
	}

	//test code for editor
	public static String GetTestSoundUrl(String name)
	{
		// Resolves "TestSound/" plus the name and ".wav" against the process working directory.
		return "file:" + Path.GetFullPath("TestSound/" + name + getAudioExtension());
	}

	public static String GetTestVoiceUrl(String name)
	{
		return "file:" + Path.GetFullPath(name);
	}

	//////////
	//java plugin
	private static String getAudioExtension()
	{
		return ".wav";
	}

	private static String getVoiceExtension()
	{
		return ".mp3";
	}

	private static void setupAndroidPlugin()
	{
		// The first call creates the plugin class and caches the current activity from the Unity
		// player class; later calls reuse both.
		if(androidPlugin == null) {
			androidPlugin = new AndroidJavaClass("com.melrator.game.UnityActivity");
			AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			androidActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
		}
	}
	
	//ファイル保存パス取得
	private String melratorUnityGetCachedFilePath(String url)
	{
		setupAndroidPlugin();
		// Calls the static Java method getCachedFilePath with the activity and the relative name
		// and returns its string.
		return androidPlugin.CallStatic<String>("getCachedFilePath",androidActivity, url);
	}
	
	//Nativeへメッセージをコール
	private static void melratorUnityToNativeMessage(String message)
	{
		setupAndroidPlugin();
		// Every event and update message goes through this one static Java call, with the activity
		// as first argument.
		androidPlugin.CallStatic("resultUnityMessage", androidActivity, message);
	}

	private static int getPoTSlow(int w)
	{
		// Smallest power of two not below w, starting at 1: 300 gives 512, 256 stays 256, and 0 or
		// 1 give 1.
		for (int s = 1; ; s <<= 1) {
			if (s >= w) return s;
		}
	}
	private Byte[] loadBytes(String path)
	{
		// Returns null for a missing file; otherwise reads the whole file in one call and closes
		// the reader.
		if(!File.Exists(path)) {
			return null;
		}
		//from filepath
		FileStream fs = new FileStream (path, System.IO.FileMode.Open, FileAccess.Read);
		BinaryReader r = new BinaryReader (fs);
		Byte[] imageBytes = r.ReadBytes ((int)r.BaseStream.Length);
		r.Close();
		return imageBytes;
	}
}
