/*
 * Lazily created singleton that forwards calls to static methods of a Java helper class through
 * AndroidJavaClass. Every method first tries to load that class. When loading fails, each method
 * returns a fallback: 0, null, false, or the persistent data path for GetGamePath.
 */
using UnityEngine;

public class AndroidGameHelper
{
    //Singleton instance
    private static AndroidGameHelper instance;

    //Reference to Android Class
    private AndroidJavaClass helper;

    //Private constructor
    private AndroidGameHelper()
    {
    }

    //Singleton implementation
    public static AndroidGameHelper Instance
    {
        get
        {
            if (instance == null)
            {
                // Created on first access and reused after that.
                instance = new AndroidGameHelper();
            }
            return instance;
        }
    }


    //Check if native android class has been instatiated
    private void CheckHelper()
    {
        // A failed load leaves helper null, and since every call runs this check, loading is tried
        // again on the next call.
        if (helper == null)
        {
            try
            {
                // Any exception from creating the Java class is swallowed.
                helper = new AndroidJavaClass("com.valnelin.utils.GameHelper");
            }
            catch
            {
            }
        }
    }

    //Get message from native class
    public int GetTimeOffset()
    {
        CheckHelper();

        if (helper != null)
        {
            int result = helper.CallStatic<int>("getOffset");
            return result;
        }

        return 0;
    }
	
	public string GetPathForFile(string filename)
	{
		CheckHelper();
		
		if (helper != null)
		{
			return helper.CallStatic<string>("getPathForFile", new object[] {filename});
		}
		
		return null;
	}

    //Get message from native class
    public string GetAndroidId()
    {
        CheckHelper();

        if (helper != null)
        {
            return helper.CallStatic<string>("getAndroidId");
        }

        return null;
    }
    //Get message from native class
    public string GetWiFiMac()
    {
        CheckHelper();

        if (helper != null)
        {
            return helper.CallStatic<string>("getWiFiMac");
        }

        return null;
    }


    public string GetGCMRegId(string gcSenderId)
    {
        CheckHelper();
        if (helper != null)
        {
            try
            {
                // Exceptions from this call are reported through MainGame.RefFactory.SendException
                // and null is returned; the other calls let exceptions from the Java side
                // propagate.
                return helper.CallStatic<string>("getGcmRegId", gcSenderId);
            }
            catch (System.Exception e)
            {
                MainGame.RefFactory.SendException(e, null);
            }
        }

        return null;

    }

    public string GetAdvertisingId()
    {
        CheckHelper();
        if (helper != null)
        {
            return helper.CallStatic<string>("getAdvertisingId");
        }

        return null;
    }

    public string GetGamePath()
    {
        string folder = null;
        CheckHelper();

        if (helper != null)
        {
            // Three Java getters are tried in order and the first non-empty result wins.
            folder = helper.CallStatic<string>("getGamePath");
            if (string.IsNullOrEmpty(folder))
            {
                folder = helper.CallStatic<string>("getGamePathDyn");
            }
            if (string.IsNullOrEmpty(folder))
            {
                folder = helper.CallStatic<string>("getGamePathDynTot");
            }
        }
        
        // Also reached when the helper could not be loaded, so this method never returns null or
        // empty.
        if (string.IsNullOrEmpty(folder)) {
            folder = Application.persistentDataPath;
        }

        return folder;
    }

    public bool IsNewVersion()
    {
        CheckHelper();
        if (helper != null)
        {
            return helper.CallStatic<bool>("isNewVersion");
        }

        return false;
    }

    public bool ContainsSignature(string sign)
    {
        return true;
    }
}
