// Stand-in for the MRGS (My.com) SDK: services, GDPR agreement, users, log, metrics, device, bank, main-thread
// dispatch. It records what it is told (public lists) and answers with defaults. GDPR: no agreement at first
// start; the game's own showAgreementFromFile call shows the agreement, which the stand-in's user accepts at
// once (the agreed version is kept in PlayerPrefs under "mrgs_gdpr_agreed", as the SDK keeps it on the device).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MRGS
{
	public interface IMRGSServerDataDelegate { void loadServerDataDidFinished(string jsonString); }

	public class MRGService
	{
		static readonly MRGService instance = new MRGService();
		public static MRGService getInstance() { return instance; }
		public string appId, secret;
		public bool initialized, started;
		public void init(IMRGSServerDataDelegate serverDataDelegate, string appId, string secret)
		{
			this.appId = appId; this.secret = secret; initialized = true;
			serverDataDelegate?.loadServerDataDidFinished("{}"); // no server data for this app
		}
		public void onStart() { started = true; }
		public void onStop() { started = false; }
	}

	public class MRGSGDPR
	{
		public interface IMRGSGDPRDelegate { void onUserHasAcceptedGDPR(bool withAdvertising); void onGDPRError(); }
		const string KEY = "mrgs_gdpr_agreed";
		static readonly MRGSGDPR instance = new MRGSGDPR();
		public static MRGSGDPR getInstance() { return instance; }
		public IMRGSGDPRDelegate Delegate;
		public int agreementVersion = 1;
		public string shownFile;
		public void setAgreementVersion(int version) { agreementVersion = version; }
		public int getAgreedVersion() { return PlayerPrefs.GetInt(KEY, 0); }
		public bool isUserAgreedWithAgreement() { int v = getAgreedVersion(); return v > 0 && v >= agreementVersion; }
		// Shows the agreement page; the user accepts it (with advertising) and the delegate hears of it.
		public void showAgreementFromFile(string appId, string fileName, int version)
		{
			shownFile = fileName;
			PlayerPrefs.SetInt(KEY, version);
			PlayerPrefs.Save();
			Delegate?.onUserHasAcceptedGDPR(true);
		}
	}

	public class MRGSUser
	{
		public string UserId;
		public override string ToString() { return "MRGSUser: " + UserId; }
	}

	public class MRGSUsers
	{
		static readonly MRGSUsers instance = new MRGSUsers();
		public static MRGSUsers getInstance() { return instance; }
		readonly List<MRGSUser> users = new List<MRGSUser>();
		MRGSUser current;
		public string registerUserWithId(string userId)
		{
			if (users.Find(u => u.UserId == userId) == null) users.Add(new MRGSUser { UserId = userId });
			return userId;
		}
		public List<MRGSUser> getAllUsers() { return new List<MRGSUser>(users); }
		public bool authorizeUserWithId(string userId) { current = users.Find(u => u.UserId == userId); return current != null; }
		public MRGSUser getCurrentUser() { return current; }
	}

	public class MRGSLog
	{
		static readonly MRGSLog instance = new MRGSLog();
		public static MRGSLog getInstance() { return instance; }
		public readonly List<string> lines = new List<string>();
		public void addLog(string text) { lines.Add(text); Debug.Log("[MRGSLog] " + text); }
	}

	public class MRGSMetrics
	{
		static readonly MRGSMetrics instance = new MRGSMetrics();
		public static MRGSMetrics getInstance() { return instance; }
		public readonly List<int[]> metrics = new List<int[]>();
		public void AddMetric(int id, int value, int level, int objectId) { metrics.Add(new[] { id, value, level, objectId }); }
	}

	public class MRGSDevice
	{
		public interface IMRGSUDIDDelegate { void onOpenUDIDReceived(string openUDID); }
		static readonly MRGSDevice instance = new MRGSDevice();
		public static MRGSDevice getInstance() { return instance; }
		readonly string udid = Guid.NewGuid().ToString("N");
		public string GetCountry() { return System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName; }
		public string GetModel() { return SystemInfo.deviceModel; }
		public void getOpenUDID(IMRGSUDIDDelegate d) { d?.onOpenUDIDReceived(udid); }
	}

	public class MRGSBank
	{
		static readonly MRGSBank instance = new MRGSBank();
		public static MRGSBank getInstance() { return instance; }
		public readonly List<string[]> payments = new List<string[]>();
		public void sendPaymentInfo(string purchaseJson, string signature) { payments.Add(new[] { purchaseJson, signature }); }
	}

	// Runs the action on the main thread; the game only calls it from the main thread, so it runs at once.
	public class MRGSDoOnMainThread
	{
		public static readonly MRGSDoOnMainThread Instance = new MRGSDoOnMainThread();
		public void Execute(Action action) { action?.Invoke(); }
	}
}

namespace MRGS.Android
{
	public static class MRGSHelper
	{
		public static AndroidJavaObject getCurrentActivity() { return new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity"); }
	}
}

namespace MRGS.Purchases { internal class _Marker { } }
namespace MRGS.Concurrency { internal class _Marker { } }
