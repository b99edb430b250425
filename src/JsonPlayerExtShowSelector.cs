/*
 * Shows a set of selectable items, plus optional switch buttons, from a JSON dictionary and
 * reports the first touch on one of them to the JsonPlayer as a "select" event. Load fills in the
 * item and switch settings and sets the ready flag. MelratorUpdate then builds the objects from
 * prefabs on the first ready frame and raycasts each mouse press through the overlay GUI camera.
 * On a valid hit it dims the other choices, sends the event and marks the extension completed.
 * Items and switches are told apart by their object names, and StartPlayer and StartScene destroy
 * the built objects so that a later Load starts fresh.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class JsonPlayerExtShowSelector : JsonPlayerExt {
    /// <summary>
    /// Parent player set in MelratorStart and used for texture lookups and for sending the event;
    /// while it is null, the update methods do nothing.
    /// </summary>
    private JsonPlayer mJsonPlayer;
    /// <summary>
    /// Set once a choice has been sent; it stops further touch handling and lets StartScene clear
    /// the objects.
    /// </summary>
    private bool mCompleted = false;
    /// <summary>
    /// True only after Load; until then updates return early and IsCompleted reports true.
    /// </summary>
    private bool mReady = false;
    /// <summary>
    /// True when Load found a non-empty name among the first mItems names; while it is false,
    /// IsCompleted reports true, so nothing waits on a selector with no usable item.
    /// </summary>
    private bool mFunction = false;

    // settings
    private const string mSelectorItemNamePrefix = "item";
    /// <summary>
    /// Seconds the post-selection countdown runs; MelratorUpdate only counts it down to zero and
    /// nothing else reads it.
    /// </summary>
    private const float mSelectedResetTime = 1.0f;
    private const string mSelectorSwitchNamePrefix = "switch";
    /// <summary>
    /// Added to a switch's index when it is named, so a parsed index of 10000 or more means a
    /// switch: switch 2 is named item10002.
    /// </summary>
    private const int mSelectorSwitchIndexOffset = 10000;
    /// <summary>
    /// Event tag sent with either the chosen item name or the one-based switch path.
    /// </summary>
    private const string mUnityToWebSelected = "select";

    /// <summary>
    /// Layout prefabs indexed by item count minus one, so three items use element 2; the children
    /// item0, item1, ... of that prefab become the items.
    /// </summary>
    public GameObject[] mPrefabSelectorItem = new GameObject[4];

    /// <summary>
    /// Prefab whose children switch0, switch1, ... become the switch buttons and whose child named
    /// exactly "switch" is the frame.
    /// </summary>
    public GameObject mPrefabSelectorSwitch;

    /// <summary>
    /// Item count read from "items", default 3; it picks the prefab and limits the mFunction check.
    /// </summary>
    private int mItems;
    private string[] mItemName = new string[4];
    private string[] mItemImage = new string[4];
    private string[] mItemText = new string[4];

    /// <summary>
    /// Alpha given to the choices not picked, so they appear dimmed after a selection.
    /// </summary>
    private float mSelectedAlpha = 0.5f;
    private float mSelectedTimeLeft;
    
    /// <summary>
    /// One flag per switch image, read from switchActive and 0 when absent; a touched switch whose
    /// flag is 0 is ignored.
    /// </summary>
    private int[] mSwitchActive;
    private string[] mSwitchImage;
    private string mSwitchFrame;

    /// <summary>
    /// Holds the objects built for the current selector; a null array means not yet built, which
    /// setupObjects checks on every frame.
    /// </summary>
    private struct UseGameObject
    {
        public GameObject[] mSelectorItem;
        public GameObject[] mSelectorSwitch;

        public void Initialize()
        {
            // Not released(Item, Switch)
            mSelectorItem = null;
            mSelectorSwitch = null;
        }
        /// <summary>
        /// Reports built only from the item array; switches alone do not count.
        /// </summary>
        public bool IsEnable()
        {
            if (mSelectorItem == null)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Destroys the items and switches that were created; the references stay until Initialize.
        /// </summary>
        public void ItemDestroy()
        {
            if (mSelectorItem != null)
            {
                for (int i = 0; i < mSelectorItem.Length; ++i)
                {
                    GameObject.Destroy(mSelectorItem[i]);
                }
            }
            if (mSelectorSwitch != null)
            {
                for (int i = 0; i < mSelectorSwitch.Length; ++i)
                {
                    GameObject.Destroy(mSelectorSwitch[i]);
                }
            }
        }
    }

    private UseGameObject mGameObject;

	private void Start () {
	}
	
	private void Update () {
	}

    // make adjustment
    private void positionAdjust(GameObject gameObject)
    {
        // Reference layout size passed to MelratorUtils.GetScaling; only the Y position is scaled by
        // the result.
        float WebBaseW = 640;
        float WebBaseH = 920;
        float adjustY = MelratorUtils.GetScaling(WebBaseW, WebBaseH);
        // Keeps x and z and scales only y: a prefab at y 2 with a scaling of 0.5 ends at y 1.
        gameObject.transform.position = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y * adjustY, gameObject.transform.position.z);
    }
    
    // instantiate selector items
    private GameObject[] createSelectorItem(GameObject prefab)
    {
        // A prefab with no children yields null, which leaves the item array null, so setupObjects
        // tries again on the next frame.
        int n = prefab.transform.childCount;
        if (n == 0)
        {
            // Error return
            return null;
        }
        GameObject[] go;
        GameObject goChild;

        // The whole prefab is instantiated, each child is moved under this object, and the emptied
        // container is destroyed; every child must be named item0 up to itemN-1 and have a child
        // named "text".
        GameObject goSelectorItem = (GameObject)GameObject.Instantiate(prefab);
        positionAdjust(goSelectorItem);
        go = new GameObject[n];
        for (int i = 0; i < n; ++i)
        {
            goChild = goSelectorItem.transform.FindChild(mSelectorItemNamePrefix + i).gameObject;
            // Moving the child out before the container is destroyed keeps the child alive.
            goChild.transform.parent = this.transform;
            goChild.transform.name = mSelectorItemNamePrefix + i;

            // updating text
            GameObject goText1 = goChild.transform.FindChild("text").gameObject;
            // The text comes from the four-slot text list at the same index, so the prefab may
            // have at most four item children.
            goText1.GetComponent<TextMesh>().text = mItemText[i];
            
            // end
            go[i] = goChild;
        }
        GameObject.Destroy(goSelectorItem);
        return go;
    }

    // instantiate selector switch
    private GameObject[] createSelectorSwitch(GameObject prefab)
    {
        // confirm max switches
        int n;
        // Without a switch list no switches are built and the result is null.
        if (mSwitchImage == null)
        {
            n = 0;
        }
        else
        {
            n = prefab.transform.childCount;
        }
        if ( n == 0)
        {
            // Error return
            return null;
        }
        GameObject[] go;
        GameObject goChild;

        GameObject goSelectorSwitch = (GameObject)GameObject.Instantiate(prefab);
        positionAdjust(goSelectorSwitch);
        // The last slot is kept for the frame, so the loop builds only n-1 switches: switch0,
        // switch1 and the frame give n of 3 and two switches.
        go = new GameObject[n];
        for (int i = 0; i < n-1; ++i)
        {
            goChild = goSelectorSwitch.transform.FindChild(mSelectorSwitchNamePrefix + i).gameObject;
            goChild.transform.parent = this.transform;
            // Uses the item prefix plus the offset, so the parsing in getTouchedItem can tell
            // switches from items.
            goChild.transform.name = mSelectorItemNamePrefix + (mSelectorSwitchIndexOffset + i); // it is offset, to distinguish from items

            // updating assets image
            if (i < mSwitchImage.Length)
            {
                // An empty image string, or a position past the end of the switch list, hides that
                // switch.
                if (mSwitchImage[i] == string.Empty)
                {
                    goChild.SetActive(false);
                }
                else
                {
                    // Copies the cached texture, together with its scale and offset, onto the
                    // switch's material.
                    JsonPlayer.TextureCacheEntry img = mJsonPlayer.GetTextureCache(mSwitchImage[i]);
                    goChild.renderer.material.mainTexture = img.texture;
                    goChild.renderer.material.mainTextureScale = img.textureScale;
                    goChild.renderer.material.mainTextureOffset = img.textureOffset;
                }
            }
            else
            {
                goChild.SetActive(false);
            }

            // end
            go[i] = goChild;
        }
       
        // updating assets frame
        goChild = goSelectorSwitch.transform.FindChild(mSelectorSwitchNamePrefix).gameObject;
        // A null or empty frame hides the frame child, which is left inside the container
        // destroyed below.
        if (mSwitchFrame == string.Empty || mSwitchFrame == null)
        {
            goChild.SetActive(false);
        }
        else
        {
            goChild.transform.parent = this.transform;
            goChild.transform.name = mSelectorSwitchNamePrefix;

            JsonPlayer.TextureCacheEntry img = mJsonPlayer.GetTextureCache(mSwitchFrame);
            goChild.renderer.material.mainTexture = img.texture;
            goChild.renderer.material.mainTextureScale = img.textureScale;
            goChild.renderer.material.mainTextureOffset = img.textureOffset;
        }
        go[n-1] = goChild;

        GameObject.Destroy(goSelectorSwitch);
        return go;
    }

    // initialize loading functional assets
    private void setupObjects()
    {
        // Instantiate script assets
        if (mGameObject.mSelectorItem == null)
        {
            // Only an item count from 1 to the number of prefabs picks a prefab; any other count
            // leaves the items unbuilt.
            int itemPatternIndex = mItems - 1;
            // Instantiate script assets
            if (0 <= itemPatternIndex && itemPatternIndex < mPrefabSelectorItem.Length)
            {
                mGameObject.mSelectorItem = createSelectorItem(mPrefabSelectorItem[itemPatternIndex]);
            }
        }
        // Switches are built at most once, and only when Load read a switch list.
        if (mSwitchImage != null && mGameObject.mSelectorSwitch == null)
        {
            mGameObject.mSelectorSwitch = createSelectorSwitch(mPrefabSelectorSwitch);
        }
    }

    // determine touched selector item
    private int getTouchedItem()
    {
        // Only the frame in which the left button goes down counts, so holding the button selects
        // just once.
        if (!Input.GetMouseButtonDown(0))
        {
            return -1;
        }
        // Presses outside the screen rectangle are ignored.
        if (Input.mousePosition.x < 0 || Input.mousePosition.y < 0 || Input.mousePosition.x >= Screen.width || Input.mousePosition.y >= Screen.height)
        {
            return -1;
        }

        // Complete with screen touched and determine selection 
        GameObject cameraOverlayGui = GameObject.Find("JsonPlayerOverlayGuiCamera");
        // The camera object is looked up by name on every press.
        Camera cameraSelectorGui = cameraOverlayGui.GetComponent<Camera>();

        // ray cast
        Ray ray = cameraSelectorGui.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        // The first collider hit decides, and its name minus the item prefix is parsed as the
        // index: item2 gives 2 and item10001 gives 10001, so every collider this ray can reach
        // must be named this way.
        if (Physics.Raycast(ray, out hit))
        {
            // object hit
            string itemStr = hit.transform.gameObject.name;
            // character judge
            return Int32.Parse(itemStr.Substring(mSelectorItemNamePrefix.Length));
        }
        else
        {
            return -1;
        }
    }

    //====================================================
    override public void MelratorStart(JsonPlayer parent)
    {
        mJsonPlayer = parent;
    }

    override public void MelratorUpdate(float deltaTime)
    {
        // "reload" error safe
        if (mJsonPlayer == null)
        {
            return;
        }
        if (!mReady)
        {
            // Scene has been changed, during loading JSON
            return;
        }

        // The countdown comes before the completed check, so it keeps running after a choice has
        // been made.
        if(mSelectedTimeLeft > 0)
        {
            mSelectedTimeLeft -= deltaTime;
            if(mSelectedTimeLeft <= 0)
            {
                mSelectedTimeLeft = 0;
            }
        }

        if (mCompleted)
        {
            return;
        }

        //instantiate script assets
        setupObjects();

        // "select" event judgement on touched
        int select = getTouchedItem();
        if (select == -1)
        {
            return;
        }
        // Indices from 10000 up are switches; after the offset is subtracted the path is
        // one-based, so index 0 sends switch1.
        if(select >= mSelectorSwitchIndexOffset)
        {
            // action when switch touched
            select -= mSelectorSwitchIndexOffset;
            string accessPath = mSelectorSwitchNamePrefix + (select + 1);
            MelratorUtils.Log("showSelector switchSelect=" + select + ", " + accessPath);

            // If the switch is effective at first
            if (mSwitchActive[select] != 0)
            {
                // item initialization
                for (int i = 0; i < mGameObject.mSelectorItem.Length; ++i)
                {
                    // A switch choice dims every item that has a name.
                    if (mItemName[i] != string.Empty)
                    {
                            mGameObject.mSelectorItem[i].renderer.material.color = new Color(1, 1, 1, mSelectedAlpha);
                    }
                }
                
                // switch initialization
                for (int i = 0; i < mSwitchActive.Length; ++i)
                {
                    // for except else send
                    if (i != select)
                    {
                        // Every switch except the touched one is dimmed.
                        mGameObject.mSelectorSwitch[i].renderer.material.color = new Color(1, 1, 1, mSelectedAlpha);
                    }
                }
            
                // switch
                mSelectedTimeLeft = mSelectedResetTime;
                mJsonPlayer.EventMessageWithTagAndValue(mUnityToWebSelected, accessPath);

                // Completing here makes later updates return before any touch handling.
                if (!mCompleted)
                {
                    mCompleted = true;
                }
            }
        }
        else
        {
            MelratorUtils.Log("showSelector itemSelect=" + select + ", " + mItemName[select]);

            // An item with an empty name cannot be chosen; the touch is ignored and the selector
            // stays open.
            if (mItemName[select] != string.Empty)
            {
                // item initialization
                if (mItems == 1)
                {
                    // With a single item there is nothing else to dim, so that item itself is
                    // dimmed.
                    mGameObject.mSelectorItem[0].renderer.material.color = new Color(1, 1, 1, mSelectedAlpha);
                }
                else
                {
                    for (int i = 0; i < mGameObject.mSelectorItem.Length; ++i)
                    {
                        // for except else send
                        if (mItemName[i] != string.Empty && i != select)
                        {
                            mGameObject.mSelectorItem[i].renderer.material.color = new Color(1, 1, 1, mSelectedAlpha);
                            // Both the item and its text child are dimmed.
                            mGameObject.mSelectorItem[i].transform.FindChild("text").renderer.material.color = new Color(1, 1, 1, mSelectedAlpha);
                        }
                    }
                }
                
                // switch initialization if available
                if (mGameObject.mSelectorSwitch != null)
                {
                    for (int i = 0; i < mSwitchActive.Length; ++i)
                    {
                        // Only active switches are dimmed; inactive ones are left as they are.
                        if (mSwitchActive[i] != 0)
                        {
                            mGameObject.mSelectorSwitch[i].renderer.material.color = new Color(1, 1, 1, mSelectedAlpha);
                        }
                    }
                }

                // select
                mSelectedTimeLeft = mSelectedResetTime;
                mJsonPlayer.EventMessageWithTagAndValue(mUnityToWebSelected, mItemName[select]);

                if (!mCompleted)
                {
                    mCompleted = true;
                }
            }
        }
        
    }

    // Late Update
    override public void MelratorLateUpdate()
    {
        // "reload" error safe
        if (mJsonPlayer == null)
        {
            return;
        }
        if (mCompleted)
        {
            return;
        }
        if (!mReady)
        {
            // Scene has been changed, during loading JSON
            return;
        }
    }

    override public bool IsCompleted()
    {
        // Reports done when nothing is loaded or no item has a name; otherwise it is done only
        // after a choice.
        if (!mReady || !mFunction)
        {
            return true;
        }
        return mCompleted;
    }

    override public string GetName()
    {
        return "showSelector";
    }

    /// <summary>
    /// Destroys the objects of the previous run and clears their references.
    /// </summary>
    override public void StartPlayer()
    {
        // Clearing mReady keeps updates idle until the next Load.
        mCompleted = false;
        mReady = false;
        mSelectedTimeLeft = 0;

        mGameObject.ItemDestroy();
        mGameObject.Initialize();
    }

    override public void StopPlayer()
    {
    }

    /// <summary>
    /// Destroys the item and switch objects left from a completed choice, so the next selector
    /// creates its own.
    /// </summary>
    override public void StartScene()
    {
        if (mCompleted && mGameObject.IsEnable())
        {
            mGameObject.ItemDestroy();
            mGameObject.Initialize();
        }
    }

    override public bool Load(IDictionary dic)
    {
        string key;

        // "items" (the number of items)
        key = "items";
        if (dic.Contains(key))
        {
            // The cast drops the fraction, so 2.7 gives 2 items.
            mItems = (int)MelratorUtils.GetFloatSafe(dic[key], 3);
        }
        else
        {
            mItems = 3;
        }

        // "name" (Selection value specified when switching)
        key = "name";
        if (dic.Contains(key))
        {
            // Four names are always stored; missing entries become ItemName0 to ItemName3, so a
            // two-name list leaves items 2 and 3 named ItemName2 and ItemName3, and therefore
            // selectable.
            IList list = (IList)dic[key];
            for (int i = 0; i < 4; ++i)
            {
                string strDef = "ItemName" + i;
                if (i < list.Count)
                {
                    mItemName[i] = MelratorUtils.GetStringSafe(list[i], strDef);
                }
                else
                {
                    mItemName[i] = strDef;
                }
            }
        }
        else
        {
            for (int i = 0; i < 4; ++i)
            {
                // default value
                string strDef = "ItemName" + i;
                mItemName[i] = strDef;
            }
        }

        // "image" (Asset path when you switch the selected clicking)
        key = "image";
        string strEmpty = string.Empty;
        if (dic.Contains(key))
        {
            IList list = (IList)dic[key];
            for (int i = 0; i < 4; ++i)
            {
                if (i < list.Count)
                {
                    mItemImage[i] = MelratorUtils.GetStringSafe(list[i], strEmpty);
                }
                else
                {
                    mItemImage[i] = strEmpty;
                }
            }
        }
        else
        {
            for (int i = 0; i < 4; ++i)
            {
                // default value
                mItemImage[i] = strEmpty;
            }
        }

        // "text" (Display text on item)
        key = "text";
        if (dic.Contains(key))
        {
            IList list = (IList)dic[key];
            for (int i = 0; i < 4; ++i)
            {
                if (i < list.Count)
                {
                    mItemText[i] = MelratorUtils.GetStringSafe(list[i], strEmpty);
                }
                else
                {
                    mItemText[i] = strEmpty;
                }
            }
        }
        else
        {
            for (int i = 0; i < 4; ++i)
            {
                // default value
                mItemText[i] = strEmpty;
            }
        }
        
        // "switch" (a switch button arrangement assets)
        key = mSelectorSwitchNamePrefix;
        if (dic.Contains(key))
        {
            IList list = (IList)dic[key];
            // The switch list keeps its own length, unlike the four-slot item lists.
            mSwitchImage = new string[list.Count];
            for (int i = 0; i < list.Count; ++i)
            {
                mSwitchImage[i] = MelratorUtils.GetStringSafe(list[i], strEmpty);
            }
        }
        else
        {
            mSwitchImage = null;
        }

        // "switchFrame" (Show the long-pressed or non-pressed switch)
        key = "switchFrame";
        if (dic.Contains(key))
        {
            mSwitchFrame = MelratorUtils.GetStringSafe(dic[key], strEmpty);
        }
        else
        {
            mSwitchFrame = null;
        }

        if(mSwitchImage != null)
        {
            // "switchActive" (Black button can not be pressed flag)
            key = "switchActive";
            // Sized to the switch list and zero-filled; extra entries are ignored, so a one-entry
            // list with three switches leaves switches 1 and 2 inactive.
            mSwitchActive = new int[mSwitchImage.Length];
            for (int i = 0; i < mSwitchActive.Length; ++i)
            {
                mSwitchActive[i] = 0;
            }
            if (dic.Contains(key))
            {
                IList list = (IList)dic[key];
                int n = list.Count < mSwitchImage.Length ? list.Count : mSwitchImage.Length;
                for (int i = 0; i < n; ++i)
                {
                    mSwitchActive[i] = (int)MelratorUtils.GetFloatSafe(list[i], 0);
                }
            }
        }
        else
        {
            mSwitchActive = null;
        }
        
        // Reset so that each Load starts an open selector.
        mCompleted = false;
        mReady = true;
        mSelectedTimeLeft = 0;

        // Confirm whether the function is enabled
        mFunction = false;
        // For example, with mItems 2 and names "" and "b", mFunction becomes true at index 1.
        for (int i = 0; i < mItems; ++i)
        {
            if (mItemName[i] != string.Empty)
            {
                mFunction = true;
                break;
            }
        }

        return true;
    }

    override public void EnableCustomCamera(bool enableCamera)
    {
    }

    /// <summary>
    /// Always reports false.
    /// </summary>
    override public bool EnableWaitingIndicator(bool enableWaitingIndicator)
    {
        // Do not check if the communication standby probe is started
        return false;
    }



}
