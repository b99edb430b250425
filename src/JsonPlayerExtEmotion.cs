/*
 * Draws an emotion effect over up to three character layers, named layer1 to layer3. Load reads
 * the chara1 to chara3 image paths into objectTexNameArray and restarts one coroutine. For each
 * non-empty path, that coroutine downloads the local file, clones the matching layer without its
 * Animation component or children, and gives the clone the ext_emotion material with the
 * downloaded texture. It then attaches ext_emotionAnime to play the effect. After the downloads,
 * the coroutine compares the three layers' texture names to choose the one-person or many-person
 * layout, and MelratorUpdate keeps pushing the many-person layout to live overlays while
 * isModifyPos is set.
 */
using UnityEngine;
using System;
using System.Collections;

public class JsonPlayerExtEmotion : JsonPlayerExt 
{
	private enum PlayState
	{
		NONE,
		SETUP,
		PLAY
	}
	
	private const string extensionName = "showEmotion";

    private const string object1 = "layer1";
    private const string object2 = "layer2";
    private const string object3 = "layer3";
    /// <summary>
    /// Index i of objectNameArray, objectTexNameArray, emotionAnimeObjArray, oldTextureID and texId
    /// all refer to the same layer. Start allocates these arrays, and it must run before Load
    /// writes into them.
    /// </summary>
    private string[] objectNameArray;
    private string objectTexName1;
    private string objectTexName2;
    private string objectTexName3;
    private string[] objectTexNameArray;


    JsonPlayer jsonPlayer;
    bool customCameraEnable;
    private PlayState state = PlayState.NONE;

    private GameObject[] emotionAnimeObjArray;
    /// <summary>
    /// Instance ID of each layer's texture, taken at the moment its overlay was cloned.
    /// </summary>
    private int[] oldTextureID;

    private bool isFirstFrame;
    private bool isSecondFrame;

    // 再生時間（未実装）
    private float duration;
    private GameObject audioGameObject;
    private AudioSource audioSource;
    private bool isModifyPos;
    /// <summary>
    /// Main texture name of each original layer, or "none" when the layer object is not found. The
    /// people-count check at the end of the coroutine fills it.
    /// </summary>
    private string[] texId;

    private int count;

    /// <summary>
    /// 初期化
    /// </summary>
    private void Start() {
        emotionAnimeObjArray = new GameObject[3];
        for ( int i = 0; i < 3; i++ )
        {
            emotionAnimeObjArray[i] = null;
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
        texId = new string[3];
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

        // StartScene raises isFirstFrame. The first update after it runs removeObjects and raises
        // isSecondFrame, and the update after that clears isSecondFrame again.
        if ( isSecondFrame ) {
            isSecondFrame = false;
        }

        if ( isFirstFrame ){
            removeObjects();
            isFirstFrame = false;
            isSecondFrame = true;
        }

        if (!jsonPlayer.getSkipMode()
                    && jsonPlayer.getAutoMode()) {
        }

        if ( isModifyPos )
        {
            for ( int i = 0; i < 3; i++ )
            {
                // An overlay that destroyed itself at the end of its one-shot animation compares
                // equal to null under Unity's object equality, so it is skipped here.
                if ( emotionAnimeObjArray[i] != null )
                {
                    emotionAnimeObjArray[i].GetComponent<ext_emotionAnime>().modifyPosition();
                }
            }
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
        isSecondFrame = false;

        isModifyPos = false;
    }

    /// <summary>
    /// タグ登録から実行に移る際の対象オブジェクトのJson文字列を生成して渡してくる
    /// </summary>
    /// <param name="dic">Jsonのパース結果</param>
    /// <returns>実行の判定(Jsonの指定に誤りがあればfalse)</returns>
    public override bool Load(IDictionary dic) {

        // Cleared so a new load starts in the one-person layout until the coroutine's check
        // decides otherwise.
        isModifyPos = false;
        string tag1 = "chara1";
        string tag2 = "chara2";
        string tag3 = "chara3";

        // string.Empty is the fallback for each slot, and the coroutine skips any slot holding it.
        objectTexNameArray[0] = MelratorUtils.GetStringSafe (dic [tag1], string.Empty);
        objectTexNameArray[1] = MelratorUtils.GetStringSafe (dic [tag2], string.Empty);
        objectTexNameArray[2] = MelratorUtils.GetStringSafe (dic [tag3], string.Empty);


		setupObjects();
        // Returns before any download finishes; the overlays appear later, when the coroutine
        // reaches them.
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

    private IEnumerator loadAllTextureCoroutine() {
        Debug.Log ("loadAllTextureCoroutine start");
        for ( int i = 0; i < 3; i++ )
        {
            if ( objectTexNameArray[i] == string.Empty )
            {
                continue;
            }
            // A slot being reloaded loses its previous overlay first, so each layer has at most
            // one emotion clone at a time.
            if ( emotionAnimeObjArray[i] != null )
            {
                Destroy(emotionAnimeObjArray[i]);
                emotionAnimeObjArray[i] = null;
            }
    
            string name = objectTexNameArray[i];
            Debug.Log ("loadAllTextureCoroutine get file path");
            string url = "file://" + name;
            Debug.Log ("url = " + url);

            WWW www = new WWW(url);
            yield return www;
            // A failed download ends the whole coroutine. The remaining slots are not loaded, and
            // the layout check below does not run.
            if(null == www || www.error != null) {
                yield break;
            }

            Debug.Log ("www complete");


            GameObject origin = GameObject.Find(objectNameArray[i]);
            // Removing the Animation component and the children keeps the clone from replaying the
            // layer's animation or duplicating its child objects.
            emotionAnimeObjArray[i] = Instantiate(origin) as GameObject;
           
            Component comp = emotionAnimeObjArray[i].GetComponent("Animation");
            if(comp != null){
                Destroy(comp);
            }
            //Destroys all decendants
            foreach(Transform child in emotionAnimeObjArray[i].transform){
                Destroy(child.gameObject);
            }

            emotionAnimeObjArray[i].name = objectNameArray[i] + "_emo";
            emotionAnimeObjArray[i].transform.parent = origin.transform;
            emotionAnimeObjArray[i].transform.localPosition = new Vector3 (0.0f, 1.0f, 0.0f);
            // The world position set last is the one that takes effect. ext_emotionAnime's Start
            // later replaces it from its own position table.
            emotionAnimeObjArray[i].transform.position = new Vector3 (0.0f, 1.0f, 0.0f);


            MeshRenderer r = emotionAnimeObjArray[i].GetComponent<MeshRenderer>();
            // Read before the material is swapped, so it records the layer's own texture.
            oldTextureID[i] = r.material.mainTexture.GetInstanceID();

            Material[] mat = r.materials;
            string resourcesPath = "ext_emotion";
            Material emo_mat = Resources.Load(resourcesPath) as Material;
            mat[0] = emo_mat;
            // Only material slot 0 is replaced. The array must be written back through r.materials
            // because its getter hands out a copy.
            r.materials = mat;

            r.material.mainTexture = www.texture;
            www.Dispose();


            // The added component plays a one-shot animation and then destroys this clone, about 2
            // seconds later.
            emotionAnimeObjArray[i].AddComponent<ext_emotionAnime>();
        }

        // Reads the texture name each original layer shows now; these names decide how many
        // characters are on screen.
        for ( int i = 0; i < 3; i++ )
        {
            GameObject origin1 = GameObject.Find(objectNameArray[i]);
            if ( origin1 != null )
            {
                MeshRenderer r = origin1.GetComponent<MeshRenderer>();

                texId[i] = r.material.mainTexture.name;
            }
            else
            {
                texId[i] = "none";
            }
        }


        // Texture names A, B, B count as one person: layer1 differs, and layers 2 and 3 match. A,
        // A, B or A, B, C go on to the many-person layout. Layer1 present with layers 2 and 3 both
        // "none" also ends here.
        if ( !texId[0].Equals (texId[1]) && texId[1].Equals (texId[2]) && !texId[0].Equals (texId[2]) )
        {
            Debug.Log ("only one person");
            yield break;
        }
        // Set after the check, so MelratorUpdate keeps applying the many-person layout to later
        // frames.
        isModifyPos = true;
        for ( int i = 0; i < 3; i++ )
        {
            if ( emotionAnimeObjArray[i] != null )
            {
                emotionAnimeObjArray[i].GetComponent<ext_emotionAnime>().modifyPosition();
            }
        }


    }

    // 各テキスト、オブジェクト等をセットする
    private void setupObjects() {
        // A load still waiting from an earlier Load is stopped, so one coroutine fills the slots.
        StopCoroutine( "loadAllTextureCoroutine");
        StartCoroutine( "loadAllTextureCoroutine");
    }

    private void removeObjects() {
    }
}
