/*
 * Unity bridge to an Android web-view plugin that shows a support page. Init must run first: it
 * builds the page url from the language and game id, normalises the language, device, memory and
 * platform strings, and stores optional load callbacks. Any later Init call is ignored. Load, Show
 * and Hide throw until then; they create the Java plugin on first use through ensureInit and
 * forward to it only on Android. CallOnLoadBegin and CallOnLoaded are public instance methods that
 * receive load events, and the game object name is passed to the plugin's init.
 */
using System;
using UnityEngine;

namespace GGSupportNS
{
	public class GGSupport: MonoBehaviour
	{
		public static readonly string VERSION = "0.0.5";

		private static bool _inited = false;
		
		private static string _platform;
		private static string _goName;
		private static string _playerId;
		private static string _deviceInfo;
		private static string _appVersion;
		private static string _appLanguage;
		private static string _memory;
		private static string _serverVersion;
		
		public delegate void LoadBeginDelegate(string loadingUrl);
		public delegate void LoadCompleteDelegate(string loadingUrl, bool success, string errorMessage);
		private static LoadBeginDelegate _onLoadBegin = null;
		private static LoadCompleteDelegate _onLoaded = null;
		
		/// <summary>
		/// The message is a url, optionally followed by "$|$" and an error. "page$|$timeout" gives
		/// success false and error "timeout". Without a callback, a successful load of any page
		/// other than about:blank shows the view, and a failure hides it.
		/// </summary>
		public void CallOnLoaded(string message)
		{
			Debug.Log("[GGSupport] CallOnLoaded received " + message);
			if(!String.IsNullOrEmpty(message))
			{
				string[] splitted = message.Split(new string[]{"$|$"}, StringSplitOptions.None);
				bool success = true;
				String errorMessage = String.Empty;
				if(splitted.Length>1)
				{
					success = false;
					errorMessage = splitted[1];
				}

				if(_onLoaded!=null)
				{
					_onLoaded(splitted[0], success, errorMessage);
				}
				else
					if(success)
				{
					if(!("about:blank".Equals(splitted[0])))
					{
						Show();
					}
				}
				else Hide();
			}
		}
		public void CallOnLoadBegin(string loadingUrl)
		{
			Debug.Log("[GGSupport] CallOnLoadBegin received " + loadingUrl);
			
			if(_onLoadBegin!=null)
			{
				_onLoadBegin(loadingUrl);
			}
		}
		public void CallOnClose(string message)
		{
		}
		
		static void internalInit(GameIdentificator gameId, string gameObjectName, Platform platform, string playerId, string appVersion, string appLanguage, string serverVersion, LoadBeginDelegate onLoadBegin = null, LoadCompleteDelegate onLoaded = null)
		{
			// Once initialised, later calls return at once, even with different arguments.
			if(_inited) return;
			
			Debug.Log("[GGSupport] Init version " + VERSION);
				
			// The url is built before the language is validated. An "RU" language adds the "ru/"
			// prefix and any other adds none.
			url = String.Format(urlFormat, getLang(appLanguage), (int)gameId);
			
			_goName = gameObjectName ?? String.Empty;
			_playerId = playerId ?? String.Empty;
			_appVersion = appVersion ?? String.Empty;
			_serverVersion = serverVersion ?? String.Empty;
			_onLoadBegin = onLoadBegin;
			_onLoaded = onLoaded;

			// Throwing here leaves _inited false, so a later Init runs again from the start.
			if(appLanguage.Length!=2)
			{
				throw new Exception("Language must be ISO 639-1");
			}

			// "ru", "be" and "uk", in any case, map to "ru"; everything else maps to "en". So "BE"
			// becomes "ru".
			switch(appLanguage.ToLower())
			{
				case "ru":
				case "be":
				case "uk":
					_appLanguage = "ru";
					break;
					
				default:
					_appLanguage = "en";
					break;
			}
						
			string deviceInfo = SystemInfo.operatingSystem;
			// The prefix is stripped and only the text before the first '/' is kept. "Android OS 9
			// / API-28" becomes "9 ", including its trailing space.
			if(deviceInfo.IndexOf("Android OS ", StringComparison.Ordinal) != -1)
				deviceInfo = deviceInfo.Replace("Android OS ", String.Empty).Split(new char[]{'/'})[0];
			
			_deviceInfo = deviceInfo + " | " + SystemInfo.deviceModel;
			
			_memory = SystemInfo.systemMemorySize.ToString() + "MB";
			
			switch(platform)
			{
				case Platform.Android:
					_platform = "android";
					break;
				case Platform.Amazon:
					_platform = "amazon";
					break;
				case Platform.IOS:
					_platform = "ios";
					break;
				// Only GameRoom appends query parameters, each escaped with Uri.EscapeDataString.
				// Other platforms leave the url unchanged, and an enum value outside these four
				// cases leaves _platform null.
				case Platform.GameRoom:
					_platform = "gameroom";
					Func<string, string> encode = Uri.EscapeDataString;
					url = String.Format("{0}/request?platform={1}&playerId={2}&deviceInfo={3}&appVersion={4}&appLanguage={5}&memory={6}&serverVersion={7}",
									    url, _platform, encode(_playerId), encode(_deviceInfo), encode(_appVersion), 
									    encode(_appLanguage), encode(_memory), encode(serverVersion));
					break;
			}

			_inited = true;
		}
		
		static string getLang(string lang)
		{
			return lang.ToLower()=="ru" ? "ru/" : String.Empty;
		}
		
		static void ensureInit()
		{
			// The Java object is created once, and only on Android; elsewhere webView stays null
			// and the calls below are skipped.
			if(webView==null && Application.platform==RuntimePlatform.Android)
			{
				webView = new AndroidJavaObject("com.valnelin.ggsupport.GGSupportPlugin");
				webView.Call("init", _goName, _platform, _playerId, _deviceInfo, _appVersion, _appLanguage, _memory, _serverVersion);
			}
		}
		
		public static void Init(GameIdentificator gameId, string gameObjectName, Platform platform, string playerId, string appVersion, string appLanguage, string serverVersion, LoadBeginDelegate onLoadBegin = null, LoadCompleteDelegate onLoaded = null)
		{
			internalInit(gameId, gameObjectName, platform, playerId, appVersion, appLanguage, serverVersion, onLoadBegin, onLoaded);
		}
		
		public static void Load()
		{
			if(!_inited)
			{
				throw new Exception("Call init first!");
			}
			
			Debug.Log("[GGSupport] Load " + url);
			
			ensureInit();
			
			if(Application.platform==RuntimePlatform.Android)
			{
				webView.Call("loadURL", url);
			}
		}
				
		public static void Show()
		{
			if(!_inited)
			{
				throw new Exception("Call init first!");
			}
			
			Debug.Log("[GGSupport] Show");
			
			ensureInit();
			
			if(Application.platform==RuntimePlatform.Android)
			{
				webView.Call("setVisibility", true);
			}
		}
		
		public static void Hide()
		{
			if(!_inited)
			{
				throw new Exception("Call init first!");
			}
			
			Debug.Log("[GGSupport] Hide");
			
			ensureInit();
			
			if(Application.platform==RuntimePlatform.Android)
			{
				webView.Call("setVisibility", false);
			}
		}
			
		/// <summary>
		/// {0} takes the language prefix from getLang and {1} the numeric game id.
		/// </summary>
		private static string urlFormat = "http://support-widget.example/{0}knowledge/{1}";
		private static string url = null;
		private static AndroidJavaObject webView = null;
		
		private static Func<string, string> ka = null;
	}
}
