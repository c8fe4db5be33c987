// Stand-in for the phone's native plug-in (alerts, toasts, e-mail, permissions, media store): the device is the host's,
// so each call is logged, and the answers a person would give come from fields the host or a test sets.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class NativeUtilListeners
{
	public enum OnAlertStatus
	{
		ONALERT1,
		ONALERT2,
		ONALERTCANCEL
	}
}

public static class NativeUtil
{
	/// <summary>The button the user presses on the next option alert.</summary>
	public static NativeUtilListeners.OnAlertStatus AlertAnswer = NativeUtilListeners.OnAlertStatus.ONALERT2;
	/// <summary>Whether the user grants the next permission request.</summary>
	public static bool PermissionAnswer = true;
	/// <summary>Every alert, toast and mail shown, in order.</summary>
	public static readonly List<string> Shown = new List<string>();

	private static void Show(string what)
	{
		Shown.Add(what);
		Debug.Log("NativeUtil " + what);
	}

	public static void ShowSimpleAlert(string title, string message, string button)
	{
		Show("alert: " + title + ": " + message + " [" + button + "]");
	}

	public static void ShowOptionAlert(string title, string message, string button1, string button2, Action<NativeUtilListeners.OnAlertStatus> listener)
	{
		Show("option alert: " + title + ": " + message + " [" + button1 + "|" + button2 + "]");
		if (listener != null)
			listener(AlertAnswer);
	}

	public static void Toast(string message)
	{
		Show("toast: " + message);
	}

	public static void OpenEMailClient(string to, string subject, string body, string attachmentPath)
	{
		Show("mail: " + subject + " <" + attachmentPath + ">");
	}

	public static void RequestPermissions(Action<bool> listener)
	{
		Show("permissions: " + (PermissionAnswer ? "granted" : "denied"));
		listener(PermissionAnswer);
	}

	public static string GetExternalStorageDirectory()
	{
		return System.IO.Path.Combine(Application.persistentDataPath, "ExternalStorage");
	}

	public static void AddImagePathToMediaStore(string path)
	{
		Show("media store: " + path);
	}
}
