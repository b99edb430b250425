/*
 * Shared helpers for the native bridge, parsed JSON values and rendering. InitializeInMainThread
 * must run on the Unity main thread before the bridge methods are used. It records that thread's
 * id for IsMainThread and for the attach/detach check, and creates the Java plugin class and
 * current activity handles that both native message methods call through. The Safe getters turn
 * loosely typed values from a parsed JSON dictionary into typed ones, falling back to a default,
 * null, white or zero when the type does not match.
 */
using System.Text;
using System;
using System.Threading;
using UnityEngine;
using System.Collections;

public static class MelratorUtils
{
    private static int mainThreadId;
    public static void InitializeInMainThread()
    {
        mainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        SetupAndroidPlugin();
    }
    public static bool IsMainThread
    {
        get { return System.Threading.Thread.CurrentThread.ManagedThreadId == mainThreadId; }
    }
    
    /// <summary>
    /// Logging is on by default in development builds and off otherwise, until EnableLog changes
    /// it.
    /// </summary>
    private static bool logEnabled = Debug.isDebugBuild;   
    public static void EnableLog(bool flag)
    {
        logEnabled = flag;
    }
    public static void Log(string str)
    {
        if (logEnabled) {
            Debug.Log(str);
        }
    }
    
    // UTF-16 -> UTF-8
    public static byte[] StringToUTF8bytes(string str)
    {
        if (str == null) {
            return null;
        }

        // A terminating NUL is appended unless the string already ends with one. So "ab" gives
        // bytes 61 62 00, and an empty string gives a single zero byte; null stays null.
        char[] chars = str.ToCharArray();
        int len = chars.Length;
        if (len == 0 || chars[len-1] != 0) {
            str += '\0';
        }

        return Encoding.UTF8.GetBytes(str);
    }

    // UTF-8 -> UTF-16
    public static string UTF8bytesToString(byte[] sz)
    {
        // The text ends at the first zero byte; a buffer with no zero byte yields an empty string,
        // not its whole contents.
        int len = Array.IndexOf(sz, (byte)0);
        if (len < 0) {
            return string.Empty;
        }

        return Encoding.UTF8.GetString(sz, 0, len);
    }
    
    public static float GetScaling(float virtualWidth, float virtualHeight)
    {
        float screenWidth = Screen.width;
        float screenHeight = Screen.height;
        
        // This is the screen aspect divided by the virtual aspect, both taken as height over
        // width. A 1080x1920 screen with a 640x960 virtual size gives 1.7778 / 1.5, about 1.185; a
        // screen matching the virtual aspect gives 1.
        float scaling = screenHeight / screenWidth / (virtualHeight / virtualWidth);
        
        return scaling;
    }
    
    public static void SetCutoff(GameObject gameObject, float param)
    {
        float min = 0.01f;
        float max = 0.99f;

        // The cutoff is the inverse of param, then kept at exactly 0 or 1 or inside 0.01 to 0.99.
        // Param 0.995 gives 0.005, raised to 0.01; param 1.5 gives -0.5, set to 0; param 0 gives
        // 1.
        float new_cutoff = 1.0f - param;
        if (new_cutoff <= 0.0f) {
            new_cutoff = 0.0f;
        } else if (new_cutoff < min) {
            new_cutoff = min;
        }
        if (new_cutoff >= 1.0f) {
            new_cutoff = 1.0f;
        } else if (new_cutoff > max) {
            new_cutoff = max;
        }
        
        gameObject.renderer.material.SetFloat("_Cutoff", new_cutoff);
    }
    
    // json utility    
    public static string GetStringSafe(object value, string defaultValue)
    {
        if (value is string) {
            return (string)value;
        } else {
            return defaultValue;
        }
    }
    public static float GetFloatSafe(object value, float defaultValue)
    {
        // Only boxed float, long and double are accepted, so a boxed int returns the default. A
        // long converts to float with possible loss of precision.
        if (value is float) {
            return (float)value;
        } else if (value is long) {
            return (long)value;
        } else if (value is double) {
            return (float)((double)value);
        } else {
            return defaultValue;
        }
    }
    public static double GetDoubleSafe(object value, double defaultValue)
    {
        if (value is float) {
            return (float)value;
        } else if (value is long) {
            return (long)value;
        } else if (value is double) {
            return (double)value;
        } else {
            return defaultValue;
        }
    }
    public static bool GetBoolSafe(object value, bool defaultValue)
    {
        if (value is bool) {
            return (bool)value;
        } else {
            return defaultValue;
        }
    }

    public static IDictionary GetDictionarySafe(object value)
    {
        if (value is IDictionary) {
            return (IDictionary)value;
        } else {
            return null;
        }
    }
    public static IList GetListSafe(object value)
    {
        if (value is IList) {
            return (IList)value;
        } else {
            return null;
        }
    }

    public static Color GetColorSafe(object value)
    {
        if (!(value is string)) {
            return Color.white;
        }

        string str = (string)value;
        // The leading '#' is optional; an empty string throws on this index.
        if (str[0] == '#') {
            str = str.Substring(1);
        }

        // The hex is read as RRGGBBAA, with each byte divided by 255: "#FF800080" gives r 1, g and
        // a about 0.502, and b 0. A six-digit "FF8000" is read as 0x00FF8000, giving r 0, g 1, b
        // 0.502 and a 0. Text that is not hex throws from Convert.ToUInt32.
        UInt32 color = Convert.ToUInt32(str, 16);
        
        float r = (float)((color & 0xff000000) >> 24) / 255.0f;
        float g = (float)((color & 0xff0000) >> 16) / 255.0f;
        float b = (float)((color & 0xff00) >> 8) / 255.0f;
        float a = (float)((color & 0xff) >> 0) / 255.0f;

        return new Color(r, g, b, a);
    }

    public static Vector3 GetVector3Safe(object value)
    {
        if (!(value is string)) {
            return Vector3.zero;
        }

        string str = (string)value;
        // Exactly three comma-separated numbers are expected, so "1,2.5,3" gives (1, 2.5, 3) and
        // any other count gives zero. float.Parse throws on text it cannot read under the current
        // culture.
        string[] vstr = str.Split(',');
        if (vstr.Length != 3) {
            return Vector3.zero;
        }

        return new Vector3(float.Parse(vstr[0]), float.Parse(vstr[1]), float.Parse(vstr[2]));
    }

    /// <summary>
    /// Thread id checked by attach and detach, kept apart from mainThreadId; 0 means not yet
    /// recorded.
    /// </summary>
    private static int mMainThreadId = 0;

    //Android
    private static AndroidJavaClass androidPlugin = null;
    private static AndroidJavaObject androidActivity = null;
    private static void SetupAndroidPlugin()
    {
        // The thread is recorded only on the first call, so later setup calls keep the first id.
        if (mMainThreadId == 0) {
            mMainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }

        // The plugin and activity handles are created only while none exist yet and no GameObject
        // named JsonPlayer is found.
        if (androidPlugin == null && !GameObject.Find("JsonPlayer")) {
            androidPlugin = new AndroidJavaClass("com.melrator.game.UnityPluginActivity");

            AndroidJavaClass jclsActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            if (jclsActivity != null) {
                androidActivity = jclsActivity.GetStatic<AndroidJavaObject>("currentActivity");
            }
        }
    }

    private static bool isMainThread()
    {
        if (System.Threading.Thread.CurrentThread.ManagedThreadId == mMainThreadId ) {
            return  true;
        } else {
            return  false;
        }
    }

    public static int UnityToNativeMessage(string cmd, string param1, string param2) {
        int result = androidPlugin.CallStatic<int>("unityToNativeMessage", androidActivity, cmd, param1, param2);
        return result;
    }

    public static int UnityToNativeOutputMessage(string cmd, out string output1, out string output2, string param1, string param2) {
        // The command and both parameters travel as one string array. The reply object's result,
        // resultString1 and resultString2 fields are copied out before it is disposed.
        string[] params_ = new string[3] { cmd, param1, param2 };
        AndroidJavaObject resultObject = androidPlugin.CallStatic<AndroidJavaObject>("unityToNativeOutputMessage", androidActivity, params_);
        int result = resultObject.Get<int>("result");
            
        output1 = resultObject.Get<string>("resultString1");
        output2 = resultObject.Get<string>("resultString2");
        resultObject.Dispose();

        return result;
    }

    public static void attach()
    {
        // The main thread is skipped; any other thread is attached to the JVM before making JNI
        // calls, and detach undoes this for that same thread.
        if (!isMainThread()) {
            AndroidJNI.AttachCurrentThread();
        }
    }

    public static void detach()
    {
        if (!isMainThread()) {
            AndroidJNI.DetachCurrentThread();
        }
    }
}
