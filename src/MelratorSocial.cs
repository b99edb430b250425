/*
 * Reads the user's nickname from native code on a worker thread, returning -1 on the main thread.
 */
using UnityEngine;

public static class MelratorSocial
{
    public static int GetNickname(out string buf)
    {
        buf = null;
        if (MelratorUtils.IsMainThread) {
            return -1;
        }

        string unused;

        MelratorUtils.attach();
        int result = MelratorUtils.UnityToNativeOutputMessage("melratorUserNickname", out buf, out unused, null, null);
        MelratorUtils.detach();
        return result;
    }

}
