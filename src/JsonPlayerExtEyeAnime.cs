/*
 * Adds a blinking eye overlay to up to three character layers. Load reads image paths from chara1
 * to chara3 and starts a separate coroutine for each non-empty one. Each coroutine downloads its
 * file, clones the matching layer without its Animation component or children, and gives the clone
 * the slot's eye material with the downloaded texture. It also records the layer's texture ID and
 * attaches ext_eyeAnime to blink the clone. Overlays survive page changes: on the first
 * MelratorUpdate after StartScene, removeObjects destroys only those whose layer now shows a
 * different texture than when the overlay was made.
 */
using UnityEngine;
using System.Collections;

public class JsonPlayerExtEyeAnime : JsonPlayerExt 
{
	private enum PlayState
	{
		NONE,
		SETUP,
		PLAY
	}
	
	private const string extensionName = "showEyeAnime";

    private const string object1 = "layer1";
    private const string object2 = "layer2";
    private const string object3 = "layer3";
    /// <summary>
    /// Index i of objectNameArray, eyeAnimeObjArray and oldTextureID all describe the same layer.
    /// Start allocates these arrays, so it must run before any coroutine or removeObjects touches
    /// them.
    /// </summary>
    private string[] objectNameArray;
    private string objectTexName1;
    private string objectTexName2;
    private string objectTexName3;
    private string[] objectTexNameArray;


    JsonPlayer jsonPlayer;
    bool customCameraEnable;
    private PlayState state = PlayState.NONE;

    private GameObject[] eyeAnimeObjArray;
    /// <summary>
    /// Instance ID of layer i's texture when overlay i was made, or 0 after removeObjects clears
    /// the slot.
    /// </summary>
    private int[] oldTextureID;

    private bool isFirstFrame;


    // 再生時間（未実装）
    private float duration;
    private GameObject audioGameObject;
    private AudioSource audioSource;

    /// <summary>
    /// 初期化
    /// </summary>
    private void Start() {
        eyeAnimeObjArray = new GameObject[3];
        for ( int i = 0; i < 3; i++ )
        {
            eyeAnimeObjArray[i] = null;
        }
        objectNameArray = new string[3];
        objectNameArray[0] = object1;
        objectNameArray[1] = object2;
        objectNameArray[2] = object3;
        objectTexNameArray = new string[3];
        objectTexNameArray[0] = objectTexName1;
        objectTexNameArray[1] = objectTexName2;
        objectTexNameArray[2] = objectTexName3;

        oldTextureID = new int[3];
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

        // Because StartScene raises isFirstFrame, the texture-change cleanup runs once per page,
        // on the first update after the page starts.
        if ( isFirstFrame ){
            removeObjects();
            isFirstFrame = false;
        }



        if (!jsonPlayer.getSkipMode()
                    && jsonPlayer.getAutoMode()) {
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
        // state is only ever assigned NONE in this class, so this reports completion every time.
        return state == PlayState.NONE;
    }

    /// <summary>
    /// Json拡張Tagの実行到達地点で呼ばれる //DoPlayerの前に呼ばれる
    /// Json拡張Tagの後にStartScene()が呼ばれる
    /// </summary>
    /// <returns>拡張子名</returns>
    public override string GetName() {
        return extensionName;
    }

    /// <summary>
    /// WebPlayer起動時 //DoPlayerの後に呼ばれる
    /// </summary>
    public override void StartPlayer() {
    }

    /// <summary>
    /// WebPlayer終了時に呼ばれる
    /// </summary>
    public override void StopPlayer() {
    }

    /// <summary>
    /// 拡張Tag前にPage開始時に呼ばれる
    /// </summary>
    public override void StartScene() {
        state = PlayState.NONE;
        isFirstFrame = true;
    }

    /// <summary>
    /// タグ登録から実行に移る際の対象オブジェクトのJson文字列を生成して渡してくる
    /// </summary>
    /// <param name="dic">Jsonのパース結果</param>
    /// <returns>実行の判定(Jsonの指定に誤りがあればfalse)</returns>
    public override bool Load(IDictionary dic) {
     
        string tag1 = "chara1";
        string tag2 = "chara2";
        string tag3 = "chara3";

        // The names go into the three single fields, and each is passed straight to its own
        // coroutine.
        objectTexName1 = MelratorUtils.GetStringSafe (dic [tag1], string.Empty);
        objectTexName2 = MelratorUtils.GetStringSafe (dic [tag2], string.Empty);
        objectTexName3 = MelratorUtils.GetStringSafe (dic [tag3], string.Empty);
        

        // A slot whose name is empty starts no coroutine, so an overlay kept from an earlier page
        // stays in place.
        if ( objectTexName1 != string.Empty )
        {
            setupObjects(0, objectTexName1);
        }
        if ( objectTexName2 != string.Empty )
        {
            setupObjects(1, objectTexName2);
        }
        if ( objectTexName3 != string.Empty )
        {
            setupObjects(2, objectTexName3);
        }

		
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

    /// <summary>
    /// Coroutines for different slots run independently and can finish in any order. A failed
    /// download leaves that slot's current overlay untouched.
    /// </summary>
    private IEnumerator loadTextureCoroutine(int objectNumber, string name) {
        string url = "file://" + name;

        WWW www = new WWW(url);
        yield return www;
        if(null == www || www.error != null) {
            yield break;
        }

        GameObject origin = GameObject.Find(this.objectNameArray[objectNumber]);
        // An overlay kept from an earlier page in this slot is replaced, not left behind.
        if(this.eyeAnimeObjArray[objectNumber] != null){
            Destroy(this.eyeAnimeObjArray[objectNumber]);
        }
        this.eyeAnimeObjArray[objectNumber] = Instantiate(origin) as GameObject;

        Component comp = this.eyeAnimeObjArray[objectNumber].GetComponent("Animation");
        if(comp != null){
            Destroy(comp);
        }
        //Destroys all decendants
        foreach(Transform child in this.eyeAnimeObjArray[objectNumber].transform){
            Destroy(child.gameObject);
        }

        this.eyeAnimeObjArray[objectNumber].name = this.objectNameArray[objectNumber] + "_eye";
        // As a child of the layer, the overlay moves with it. ext_eyeAnime's Start reads this
        // parent.
        this.eyeAnimeObjArray[objectNumber].transform.parent = origin.transform;
        this.eyeAnimeObjArray[objectNumber].transform.localPosition = new Vector3 (0.0f, 1.0f, 0.0f);
        this.eyeAnimeObjArray[objectNumber].transform.position = new Vector3 (0.0f, 1.0f, 0.0f);


        MeshRenderer r = this.eyeAnimeObjArray[objectNumber].GetComponent<MeshRenderer>();
        // Captured from the clone before its material changes, so it equals the layer's current
        // texture ID. removeObjects compares against it to tell whether the layer's picture
        // changed.
        this.oldTextureID[objectNumber] = r.material.mainTexture.GetInstanceID();

        Material[] mat = r.materials;
        // Slot 0 loads ext_eye_1, slot 1 loads ext_eye_2 and slot 2 loads ext_eye_3 from
        // Resources.
        string resourcesPath = "ext_eye_" + (objectNumber + 1);
        Material eye_mat = Resources.Load(resourcesPath) as Material;
        mat[0] = eye_mat;
        r.materials = mat;

        r.material.mainTexture = www.texture;
        www.Dispose();


        this.eyeAnimeObjArray[objectNumber].AddComponent<ext_eyeAnime>();
    }

    // 各テキスト、オブジェクト等をセットする
    private void setupObjects(int n, string name) {
        StartCoroutine( loadTextureCoroutine(n, name));
    }

    // オブジェクトをJsonページ変更時に削除
    private void removeObjects() {
        for ( int i = 0; i < 3; i++ )
        {
            if ( eyeAnimeObjArray[i] != null )
            {
                // The layer object must still be active and findable for this comparison.
                GameObject origin = GameObject.Find(this.objectNameArray[i]);
                // For example, an overlay made while the layer showed texture ID 5 stays as long
                // as the layer still shows ID 5, and is destroyed once it shows any other texture.
                if ( oldTextureID[i] != origin.GetComponent<MeshRenderer>().material.mainTexture.GetInstanceID () )
                {
                    Destroy (eyeAnimeObjArray[i]);
                    eyeAnimeObjArray[i] = null;
                    oldTextureID[i] = 0;
                }
            }

        }
    }

}
