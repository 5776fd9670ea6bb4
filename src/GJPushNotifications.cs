/*
 * Sets up OneSignal push notifications, choosing the debug or production app id from the
 * test_server flag. It records the push player id once the SDK reports it. Received and opened
 * notifications both end in HandleNotification, which only logs them.
 */
using System.Collections.Generic;
using UnityEngine;

public class GJPushNotifications
{
	static string app_id_debug = "ONESIGNAL_DEBUG_APP_ID";
	static string app_id = "ONESIGNAL_APP_ID";
	static string google_project_number = "GOOGLE_PROJECT_NUMBER";
	static string id = string.Empty;

	public GJPushNotifications()
	{
	}

	public static void Init(){
		Debug.Log("GJPushNotifications: Init, google_project_number = " + google_project_number);
		OneSignal.StartInit(MainGame.cfg.test_server ? app_id_debug : app_id, google_project_number)
			.HandleNotificationReceived(HandleRecieve)
			.HandleNotificationOpened(HandleOpen)
			.SetRequiresUserPrivacyConsent(true)
			.EndInit();

		// Init requires privacy consent, and consent is then granted here when it has not been
		// given yet, so the SDK can proceed.
		if(!OneSignal.UserProvidedConsent()) OneSignal.UserDidProvideConsent(true);

		Debug.Log("GJPushNotifications: IdsAvailableDelegate");
		OneSignal.IdsAvailable(IdsAvailableDelegate);
	}

	static void HandleOpen(OSNotificationOpenedResult result){
		Debug.Log("GJPushNotifications: HandleOpen");
		string message = result.notification.payload.body;
		Dictionary<string, object> additional_data = result.notification.payload.additionalData;
		HandleNotification(message, additional_data, result.notification.payload.contentAvailable);
	}

	static void HandleRecieve(OSNotification result){
		Debug.Log("GJPushNotifications: HandleRecieve");
		string message = result.payload.body;
		Dictionary<string, object> additional_data = result.payload.additionalData;
		HandleNotification(message, additional_data, result.payload.contentAvailable);
	}

	static void HandleNotification(string message, Dictionary<string, object> additionalData, bool isActive){
		Debug.Log("GJPushNotifications: HandleNotification, msg = " + message + ", isActive = " + isActive);
	}

	public static void SetTag(string key, int v){
		Debug.Log("GJPushNotifications: SendTag '" + key + "' = " + v);
		// Tags are sent as strings, so 5 becomes "5".
		OneSignal.SendTag(key, v + string.Empty);
	}

	/// <summary>
	/// Returns empty until IdsAvailableDelegate has run.
	/// </summary>
	public static string GetPushID(){
		return id;
	}

	static void IdsAvailableDelegate(string playerID, string pushToken){
		Debug.Log("IdsAvailableDelegate. player id = " + playerID + ", token = " + pushToken);
		id = playerID;
	}
}
