/*
 * Holds a web-view handle with its button callback and user pointer, and offers a static API whose
 * calls mostly return not-supported. SetButtonCallback stores the callback and pointer on the
 * handle and reports success. The handle's finalizer passes the handle to Destroy, which does
 * nothing.
 */
using System;

public class MelratorFrameWebViewHandle {
	public uint Handle;
	public IntPtr User;
	public MelratorFrameWebViewButtonCallback Callback;

	public MelratorFrameWebViewHandle(uint handle) {
		Handle = handle;
	}

	/// <summary>
	/// Runs when the garbage collector finalizes the handle.
	/// </summary>
	~MelratorFrameWebViewHandle() {
		MelratorFrameWebView.Destroy(this);
	}
}

public static class MelratorFrameWebView {
	public static int Create(string json, out MelratorFrameWebViewHandle handle) {
		handle = null;
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	public static void Destroy(MelratorFrameWebViewHandle handle) {
	}

	public static int Show(MelratorFrameWebViewHandle handle, bool show) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	public static int SetAttribute(MelratorFrameWebViewHandle handle, string ident, string name, string value) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	public static int LoadUrl(MelratorFrameWebViewHandle handle, string url) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	public static int SetStyleJson(MelratorFrameWebViewHandle handle, string json) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}

	/// <summary>
	/// Overwrites any callback and pointer stored earlier on the handle.
	/// </summary>
	public static int SetButtonCallback(MelratorFrameWebViewHandle handle, MelratorFrameWebViewButtonCallback callback, IntPtr user) {
		handle.Callback = callback;
		handle.User = user;
		return Melrator.MELRATOR_SUCCESS;
	}

	public static void OnButtonPressed(uint handle, string buttonId) {
		MelratorFrameWebViewHandle webView = null;
		if (webView == null || webView.Callback == null) {
			return;
		}
		webView.Callback(webView, buttonId, webView.User);
	}

	public static int GetStatus(MelratorFrameWebViewHandle handle) {
		return Melrator.MELRATOR_ERROR_NOT_SUPPORT;
	}
}

/// <summary>
/// Receives the handle, the pressed button's id and the user pointer given at registration.
/// </summary>
public delegate void MelratorFrameWebViewButtonCallback(MelratorFrameWebViewHandle handle, string buttonId, IntPtr user);
