/*
 * Wraps Android native purchase calls behind int status codes. Every call that reaches native code
 * must run off the Unity main thread. Each such method first clears its out values and returns -1
 * when MelratorUtils.IsMainThread is true. Otherwise it sends one command through MelratorUtils,
 * wrapped between attach and detach, and passes the native result code back unchanged; its string
 * outputs come from the two result strings of the native reply. Entry points without a native
 * command return -2 after the thread check, and the two background image setters return -2 at
 * once.
 */
using UnityEngine;

public static class MelratorPurchase
{
    public static int Start(string iconDir, out string paymentId, out string itemCode)
    {
        // Outputs are cleared first, so a -1 or -2 return leaves them null.
        paymentId = null;
        itemCode = null;

        if (MelratorUtils.IsMainThread) {
            return -1;
        }

        // attach has to come before the native call and detach after the reply is read, because a
        // worker thread must be attached to the JVM for the JNI call to work.
        MelratorUtils.attach();
        // The outputs are in reverse order: the reply's first string goes to itemCode and the
        // second to paymentId. iconDir is sent as the first command parameter and the second is
        // null.
        int result = MelratorUtils.UnityToNativeOutputMessage("purchaseList", out itemCode, out paymentId, iconDir, null);
        MelratorUtils.detach();
        return result;
    }

    public static int StartSetItemList(string itemList, string iconDir, out string paymentId, out string itemCode)
    {
        paymentId = null;
        itemCode = null;
        if (MelratorUtils.IsMainThread) {
            return -1;
        }

        return -2;
    }

    public static int StartSetItemId(string itemCode, string iconDir, out string paymentId)
    {
        paymentId = null;
        if (MelratorUtils.IsMainThread) {
            return -1;
        }

        // The reply's first string is not needed here; only the second, the payment id, is
        // returned. itemCode travels as the second command parameter.
        string unused;

        MelratorUtils.attach();
        int result = MelratorUtils.UnityToNativeOutputMessage("purchaseItem", out unused, out paymentId, iconDir, itemCode);
        MelratorUtils.detach();
        return result;
    }

    public static int IsPurchased(string paymentId, out int purchased, out string orderDate, out string itemCode)
    {
        purchased = 0;
        orderDate = null;
        itemCode = null;
        if (MelratorUtils.IsMainThread) {
            return -1;
        }

        return -2;
    }

    public static int GetPurchaseHistory(string itemCode, string orderDateFrom, int onlyPurchasedItem, out string output)
    {
        output = null;
        if (MelratorUtils.IsMainThread) {
            return -1;
        }

        return -2;
    }

    public static int SetBackgroundImageFile(string filename, int mode)
    {
        return -2;
    }

    public static int SetBackgroundImage(byte[] image, int mode)
    {
        return -2;
    }

    public static int GetItemList(out string output)
    {
        output = null;
        if (MelratorUtils.IsMainThread) {
            return -1;
        }

        string unused;

        MelratorUtils.attach();
        // Both command parameters are null; the item list comes back in the reply's first string
        // and the second string is dropped.
        int result = MelratorUtils.UnityToNativeOutputMessage("purchaseGetItemList", out output, out unused, null, null);
        MelratorUtils.detach();
        return result;
    }

    public static int GetItemInfo(string itemCode, out string output)
    {
        output = null;
        if (MelratorUtils.IsMainThread) {
            return -1;
        }

        return -2;
    }

    public static int GetUserCoinBalance(out string coinBalance)
    {
        coinBalance = null;
        if (MelratorUtils.IsMainThread) {
            return -1;
        }

        string unused;

        MelratorUtils.attach();
        // The balance is returned as text from the reply's first string.
        int result = MelratorUtils.UnityToNativeOutputMessage("purchaseCoinBalance", out coinBalance, out unused, null, null);
        MelratorUtils.detach();
        return result;
    }

    public static int StartItemPurchase(string itemCode, out int coinStatus)
    {
        coinStatus = 0;

        if (MelratorUtils.IsMainThread) {
            return -1;
        }

        return -2;
    }

    public static int GetPaymentId(string itemCode, out string paymentId)
    {
        paymentId = null;
        if (MelratorUtils.IsMainThread) {
            return -1;
        }

        return -2;
    }

    public static int CompleteItemPurchase(string itemCode, string paymentId, out int stat)
    {
        stat = 0;
        if (MelratorUtils.IsMainThread) {
            return -1;
        }

        return -2;
    }

    public static int Option(out string output)
    {
        output = null;
        if (MelratorUtils.IsMainThread) {
            return -1;
        }

        return -2;
    }

    public static int GetCoinList(string itemCode, string purchaseOption, out string output)
    {
        output = null;
        if (MelratorUtils.IsMainThread) {
            return -1;
        }

        return -2;
    }

    public static int StartCoinSelect(string itemCode)
    {
        if (MelratorUtils.IsMainThread) {
            return -1;
        }

        return -2;
    }

    public static int StartCoinCharge(string purchaseOption, int coinId)
    {
        if (MelratorUtils.IsMainThread) {
            return -1;
        }

        return -2;
    }

    public static void ShowTerms()
    {
        // Unlike the int-returning methods, a main-thread call gives no signal; it simply returns
        // without reaching native code.
        if (MelratorUtils.IsMainThread) {
            return;
        }

        MelratorUtils.attach();
        // The native result code is discarded here.
        MelratorUtils.UnityToNativeMessage("purchaseTerms", null, null);
        MelratorUtils.detach();
    }

    public static int StartSetItemIdDirect(string itemCode, out string paymentIdResult)
    {
        paymentIdResult = null;
        if (MelratorUtils.IsMainThread) {
            return -1;
        }

        return -2;
    }

    public static int StartCoinChargeByString(string purchaseOption, string coinId)
    {
        if (MelratorUtils.IsMainThread) {
            return -1;
        }

        return -2;
    }

    public static void ShowPurchaseBar(bool enable)
    {
    }

    public static int GetUnmarkedHistory(int count, out string output)
    {
        output = null;
        if (MelratorUtils.IsMainThread) {
            return -1;
        }

        string unused;
        MelratorUtils.attach();
        // The history text is read from the reply's first string.
        int result = MelratorUtils.UnityToNativeOutputMessage("purchaseGetUnmarkedHistory", out output, out unused, null, null);
        MelratorUtils.detach();
        return result;
    }

    public static int MarkHistory(string paymentId)
    {
        if (MelratorUtils.IsMainThread) {
            return -1;
        }

        MelratorUtils.attach();
        // Uses the plain message path, which returns only the native result code and no output
        // strings.
        int result = MelratorUtils.UnityToNativeMessage("purchaseMarkHistory", null, null);
        MelratorUtils.detach();
        return result;
    }

}
