/*
 * Three Android permissions each get a Check and a Request wrapper over two private helpers. Both
 * helpers create a new AndroidJavaClass on the native helper class for each call and call one of
 * its static Java methods with the permission string.
 */
using System;
using UnityEngine;

/// <summary>
/// Android run-time permissions, asked of the native helper. A request reports the permission's state
/// after the system dialog through the matching On* callback.
/// </summary>
public class PermissionHelper
{
	private const string HELPER = "com.valnelin.utils.PermissionHelper";
	private const string GET_ACCOUNTS = "android.permission.GET_ACCOUNTS";
	private const string WRITE_STORAGE = "android.permission.WRITE_EXTERNAL_STORAGE";
	private const string READ_PHONE_STATE = "android.permission.READ_PHONE_STATE";

	/// <summary>
	/// These are read when each request is made; a null callback means the result is not reported.
	/// </summary>
	public static Action<bool> OnGetAccounts;
	public static Action<bool> OnWriteStorage;
	public static Action<bool> OnReadPhoneState;

	public static bool CheckGetAccounts() { return Check(GET_ACCOUNTS); }
	public static bool CheckWriteStorage() { return Check(WRITE_STORAGE); }
	public static bool CheckReadPhoneState() { return Check(READ_PHONE_STATE); }

	public static void RequestGetAccounts() { Request(GET_ACCOUNTS, OnGetAccounts); }
	public static void RequestWriteStorage() { Request(WRITE_STORAGE, OnWriteStorage); }
	public static void RequestReadPhoneState() { Request(READ_PHONE_STATE, OnReadPhoneState); }

	private static bool Check(string permission)
	{
		return new AndroidJavaClass(HELPER).CallStatic<bool>("checkPermission", permission);
	}

	private static void Request(string permission, Action<bool> answer)
	{
		new AndroidJavaClass(HELPER).CallStatic("requestPermission", permission);
		// The answer comes from a fresh Check made as soon as requestPermission returns, within
		// the same call.
		if (answer != null)
			answer(Check(permission));
	}
}
