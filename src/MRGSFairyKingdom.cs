/*
 * A persistent Unity component that makes SDK setup wait for GDPR consent. Awake either starts
 * MRGS at once or pauses the game and shows the agreement, and the delegate callbacks then resume
 * or quit. provideConsentApi passes the consent choice on to the analytics, attribution and ad
 * SDKs. Static helpers register or authorize an MRGS user, using a PlayerPrefs flag so
 * registration is not repeated. Focus changes forward start and stop to MRGService.
 */
using UnityEngine;
using UnityEngine.UI;
using MRGS;
using MRGS.Purchases;
using MRGS.Concurrency;

public class MRGSFairyKingdom : MonoBehaviour, MRGSDevice.IMRGSUDIDDelegate, MRGSGDPR.IMRGSGDPRDelegate
{
    private const int GDPR_VERSION = 1;

    private const string APP_ID = "YOUR_APP_ID";
    private const string APP_SECRET = "YOUR_APP_SECRET";

	public Button advertisingBannerButton;
    public Button advertisingVideoButton;
	
    private static readonly int TEST_CHECKPOINT_METRIC = 24;

    private void Awake() 
	{	
        MRGSDoOnMainThread.Instance.Execute(() => { });

        // Kept across scene loads so the GDPR and UDID delegates stay alive.
        DontDestroyOnLoad(this);

        MRGSGDPR.getInstance().Delegate = this;
        // The stored "gdpr" value, or GDPR_VERSION when none is stored, is the agreement version
        // checked here and shown below.
        MRGSGDPR.getInstance().setAgreementVersion(PlayerPrefs.GetInt("gdpr", GDPR_VERSION));
        if(MRGSGDPR.getInstance().isUserAgreedWithAgreement()) 
		{
            initMRGS();
            provideConsentApi(true);
        } 
		else 
		{
            Debug.Log("[MRGS] GDPR - show agreement");
            // Game time stays frozen until onUserHasAcceptedGDPR or onGDPRError sets it back to 1.
            Time.timeScale = 0;
            provideConsentApi(false);
            MRGSGDPR.getInstance().showAgreementFromFile(APP_ID, "main.html", PlayerPrefs.GetInt("gdpr", GDPR_VERSION));			
        }
    }

    private void initMRGS() 
	{
        // Reached only after consent, from Awake or onUserHasAcceptedGDPR.
        MRGService.getInstance().init(new 	LoadServerDataDelegate(), APP_ID, APP_SECRET);
    }

	private class LoadServerDataDelegate : IMRGSServerDataDelegate 
	{
		public LoadServerDataDelegate() 
		{
		}

		/// <summary>
		/// The server data JSON arrives here and is ignored.
		/// </summary>
		public void loadServerDataDidFinished(string jsonString) 
		{
		}
	}

    //==================================================================================

    public static void RegisterNewUser(string user_id) 
	{
		try 
		{
			string userId = MRGSUsers.getInstance().registerUserWithId(user_id);
			MRGSLog.getInstance().addLog("MRGS Register user " + userId);			
			// The flag is set before AuthorizeUser is called, and AuthorizeUser registers only
			// when the flag is missing, so the two methods cannot keep calling each other.
			// Exceptions are logged, not rethrown.
			PlayerPrefs.SetInt("mrgs_rgstr", 1);

            var allUsers = MRGSUsers.getInstance().getAllUsers();
            foreach (var user in allUsers) {
                MRGSLog.getInstance().addLog(user.ToString());
            }

            AuthorizeUser(user_id);
		} catch(System.Exception e) {
			MRGSLog.getInstance().addLog(e.ToString());
		}
    }

    public static void AuthorizeUser(string user_id) 
	{
		try 
		{
			var users = MRGSUsers.getInstance().getAllUsers();
			if (users.Count > 0) 
			{
				var user = users[0];
				MRGSLog.getInstance().addLog(user.ToString());

                Debug.LogWarning("[MRGS]: mrgsUserId=" + user.UserId + " user_id=" + user_id);
                {
                    // Authorizes with the passed id whatever the first stored user's id is; the
                    // two ids are only logged side by side.
                    if(MRGSUsers.getInstance().authorizeUserWithId(user_id)) 
					{					
						var currentUser = MRGSUsers.getInstance().getCurrentUser();
						MRGSLog.getInstance().addLog(currentUser.ToString());
						MRGSLog.getInstance().addLog("User authorized successfully");						
					} 
					else 
					{
						MRGSLog.getInstance().addLog("User not authorized");
					}
                }                               
			} 
			else if(!PlayerPrefs.HasKey("mrgs_rgstr")) 
			{                                
                // With no stored users and no flag, this registers the user, and registering in
                // turn authorizes.
                RegisterNewUser(user_id);
			} 
			else 
			{
                MRGSLog.getInstance().addLog("There is no users to authorized");                
            }
		} catch(System.Exception e) {
			MRGSLog.getInstance().addLog(e.ToString());
		}
    }

    //==================================================================================

    public static void AddMetric(int id, int value, int level, int objId) 
	{
		MRGSMetrics.getInstance().AddMetric(id, value, level, objId);
    }

    //==================================================================================

    public void onGetDeviceInfo() 
	{
        MRGSLog.getInstance().addLog("MRGS Country: " + MRGSDevice.getInstance().GetCountry());
        MRGSLog.getInstance().addLog("MRGS Model: " + MRGSDevice.getInstance().GetModel());

        // The result comes back through onOpenUDIDReceived.
        MRGSDevice.getInstance().getOpenUDID(this);
    }
	
	public void InitMCSocial() {
		try {
			AndroidJavaObject currentActivity = MRGS.Android.MRGSHelper.getCurrentActivity();
			
			AndroidJavaClass cls = new AndroidJavaClass("com.my.mcsocial.MCSocial");		
			
			// Passes the current Android activity to the static init of the named Java class; any
			// exception is logged.
			cls.CallStatic("init", currentActivity);
			
			MRGSLog.getInstance().addLog("MCSocial initialized");
		} catch(System.Exception e) {
			MRGSLog.getInstance().addLog(e.ToString());
		}		
	}

	void OnApplicationFocus(bool hasFocus) 
	{
		if(hasFocus) 
		{
			// Both ad buttons are disabled every time focus returns.
			MRGService.getInstance().onStart();

            if(advertisingBannerButton != null) {
                advertisingBannerButton.interactable = false;
            }
            if(advertisingVideoButton != null) {
                advertisingVideoButton.interactable = false;
            }

            if(wasMinimized) {
                // wasMinimized is tracked only here: losing focus sets it and regaining focus
                // clears it.
                wasMinimized = false;
            }

        } 
		else 
		{
            MRGService.getInstance().onStop();

            wasMinimized = true;
        }
	}
	
	public void onOpenUDIDReceived(string uuid) 
	{		
		MRGSLog.getInstance().addLog("MRGS OpenUDID: " + uuid);
	}
	
	private bool wasMinimized = false;

    public void onUserHasAcceptedGDPR(bool withAdvertising)
    {
        Time.timeScale = 1;
        initMRGS();
        provideConsentApi(true);
    }

    public void onGDPRError()
    {
        Time.timeScale = 1;
        // Quits the app when the agreement cannot be handled.
        Application.Quit();
    }

    public void provideConsentApi(bool isAgreed = false)
    {
        Debug.Log("[MRGS] GDPR isAgrees:" + isAgreed);

        // Facebook and Amplitude are started only when consent is given.
        if (isAgreed && !Facebook.Unity.FB.IsInitialized) Facebook.Unity.FB.Init();

        if(isAgreed) {
            SDKManager.amplitudeSDK.InitSDK();
            // First_launch is logged only while no user registration has been recorded.
            if(!PlayerPrefs.HasKey( "mrgs_rgstr" )) {
                SDKManager.amplitudeSDK.LogEvent("First_launch");
            }
        }

        if(isAgreed) {
            // On consent, tracking resumes and the wrapper is initialized; otherwise tracking
            // stops and Android ID collection is turned off.
            AppsFlyer.stopTracking(false);
            GJAppsFlyer.Init();
        } else {
            AppsFlyer.stopTracking(true);
            AppsFlyer.setCollectAndroidID(false);
        }

        if(ChartboostSDK.Chartboost.isInitialized()) {
            // Chartboost is told only if it is already initialized, while IronSource always
            // receives the consent value.
            ChartboostSDK.Chartboost.restrictDataCollection(!isAgreed);
        }

        IronSource.Agent.setConsent(isAgreed);
    }
}
