// Stand-in for the OneSignal push SDK (OneSignal, its StartInit builder, OSNotification, OSNotificationOpenedResult).
// It records what it is told and answers with defaults: a player id made once per run, no push token, no
// notifications (nothing is ever received or opened).
using System;
using System.Collections.Generic;

public class OSNotificationPayload
{
	public string notificationID, title, body, launchURL;
	public Dictionary<string, object> additionalData;
	public bool contentAvailable;
}

public class OSNotification
{
	public bool isAppInFocus, shown;
	public OSNotificationPayload payload = new OSNotificationPayload();
}

public class OSNotificationOpenedResult
{
	public OSNotification notification = new OSNotification();
}

public static class OneSignal
{
	public delegate void NotificationReceived(OSNotification notification);
	public delegate void NotificationOpened(OSNotificationOpenedResult result);
	public delegate void IdsAvailableCallback(string playerID, string pushToken);

	public class UnityBuilder
	{
		public string appID, googleProjectNumber;
		public NotificationReceived notificationReceivedDelegate;
		public NotificationOpened notificationOpenedDelegate;
		public bool requiresUserPrivacyConsent;
		public UnityBuilder HandleNotificationReceived(NotificationReceived d) { notificationReceivedDelegate = d; return this; }
		public UnityBuilder HandleNotificationOpened(NotificationOpened d) { notificationOpenedDelegate = d; return this; }
		public UnityBuilder SetRequiresUserPrivacyConsent(bool required) { requiresUserPrivacyConsent = required; return this; }
		public void EndInit() { builder = this; }
	}

	public static UnityBuilder builder;
	static bool consent;
	static readonly string playerId = Guid.NewGuid().ToString();
	public static readonly Dictionary<string, string> tags = new Dictionary<string, string>();

	public static UnityBuilder StartInit(string appID, string googleProjectNumber = null) { return new UnityBuilder { appID = appID, googleProjectNumber = googleProjectNumber }; }
	public static bool UserProvidedConsent() { return consent; }
	public static void UserDidProvideConsent(bool granted) { consent = granted; }
	// Ids are known once initialised with consent (or when consent isn't required): the player id, no push token.
	public static void IdsAvailable(IdsAvailableCallback callback)
	{
		if (builder != null && (consent || !builder.requiresUserPrivacyConsent)) callback?.Invoke(playerId, null);
	}
	public static void SendTag(string key, string value) { tags[key] = value; }
}
