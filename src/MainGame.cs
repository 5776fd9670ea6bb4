/*
 * Boots and runs the city-building game on Android: it wires crash reporting and config in Start,
 * builds the GUI and cameras on the first Update frame, then runs DoMainLoad as a preloader
 * coroutine that loads atlases, the player, the map and the HUD bindings. After loading, Update
 * drives every window, timer and subsystem each frame, and the static global_state value decides
 * how the build, move, rotate and cancel calls behave. Static fields such as player,
 * building_object, prod_www and prices are read and written from many places in this class.
 * Pausing or exiting saves the player and schedules local notifications, and resuming clears them
 * again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using AppServer;
using ChartboostSDK;
using P31RestKit.R;
using UniSeks.Commons;
using UniSeks.Utilities;
using UnityEngine;
using Debug = UnityEngine.Debug;
//using FourChars.FourChars.FortuneWheel;
//using FourChars.FourChars.Sound;

[Serializable]
public class MainGame : GJGameEngine
{
	/// <summary>
	/// Values for global_state, read through IfGlobalStateIs and written through SetGlobalState;
	/// only one is active at a time.
	/// </summary>
	public const int GSTATE_MAIN = 0;
	public const int GSTATE_MAP_EDITING = 1;
	public const int GSTATE_OBJ_BUILDING = 2;
	public const int GSTATE_OBJ_DELETING = 3;
	public const int GSTATE_OBJ_BUILDING_ROAD = 4;
	public const int GSTATE_OBJ_TO_INVENTORY = 5;
	public const int GSTATE_INV_BUILDING = 6;
	/// <summary>
	/// Timing of the three castle-upgrade stages in seconds: wait before, cross-fade, wait after
	/// (see DoCastleUpgradeAnimation).
	/// </summary>
	private const float CASTLE_FADE_TIME = 0.5f;
	private const float CASTLE_FADE_DELAY_BEFORE = 2.5f;
	private const float CASTLE_FADE_DELAY_AFTER = 2f;
	private const float LOGO_SHOW_TIME = 2f;
	private const float BLACK_SQUARE_FADE_TIME = 0.5f;
	/// <summary>
	/// A crafting job must have at least this many seconds left (3 minutes) to earn a "craft ready"
	/// notification.
	/// </summary>
	private const int CRAFT_TIME_MIN_FOR_NOTIFY = 180;
	/// <summary>
	/// The tax notification is scheduled only when the next tax is at least this many seconds away
	/// (45 minutes).
	/// </summary>
	private const int TAX_TIME_MIN_FOR_NOTIFY = 2700;
	public static MainGame instance;
	private static string _gamePath;
	public static Player player;
	public static Player tempPlayer;
	public static GameData game_data;
	public static BillingManager billing;
	public static Vector3 old_building_position;
	public static int old_building_position_rot;
	private static float castle_fade_start_time;
	private static GJSprite castle_sprite;
	private static int castle_upgrade_from_level;
	private static int castle_upgrade_to_level;
	private static GameObject castle_fx;
	public static WWW prod_www;
	public static Camera movable_items_camera;
	public Camera gui_camera;
	public Camera gui_camera_scroll;
	public static GamePreferences prefs;
	public GameObject black_square;
	public GameObject black_square2;
	public GameObject white_square;
	public static GameObject build_dim_square;
	private bool fading_black_square;
	private float black_square_fade_time_start;
	private bool black_square_fading_in;
	private bool waiting_for_download_pack;
	private bool showing_logo;
	private float show_logo_start_time;
	private DynamicPicture logo;
	private int logo_phase;
	private bool player_is_just_created;
	public BinarySplitConfig bin_cfg;
	public static exAtlas atlas_fonts;
	public static GlobalConfig cfg;
	public exSprite cinematic_top;
	public exSprite cinematic_bot;
	private double benchmark_start_time;
	private int benchmark_frames;
	public GJSprite ex2d_sprite_prefab;
	public GJSprite tk2d_sprite_prefab;
	public WaitingCircle waiting_circle;
	public WaitingCircle waiting_circle_2;
	private int frame_counter;
	public GameObject grid_cell_prefab;
	public static int start_session_time;
	public BlackHole black_hole;
	private bool cross_promo_showed;
	public SaveManager saveManager;
	private HashSet<string> exceptionsHash;
	private RefFactory _ref;
	private static string _gcmRegId;
	private static string _advertisingId;
	public static string OneSignalId;
	private static string _androidId;
	private static string _wifiMac;
	/// <summary>
	/// Memoised results of GetPath, keyed by the bare file name.
	/// </summary>
	private static readonly Dictionary<string, string> CachedPath = new Dictionary<string, string>();
	public static bool cant_load_game;
	private static bool castle_upgrade_animating;
	public static SavedPurchase cache_purchases = new SavedPurchase();
	/// <summary>
	/// Stays true until the first Update frame runs MainStartInit, so the heavy GUI setup happens
	/// after Start has returned.
	/// </summary>
	private bool waiting_for_first_start_init = true;
	public GameOptions game_options = new GameOptions();
	public static CityObject building_object;
	public static bool building_object_has_been_moved;
	public static bool building_object_can_be_built;
	public static bool game_starting = true;
	public static RoadMaskList road_mask = new RoadMaskList();
	public static DonatePrices prices = new DonatePrices();
	public static bool ver_rew_shown;
	public static bool show_daily_bonus;
	public static bool can_show_daily_bonus;
	/// <summary>
	/// Timestamp taken when the instance is built; DoMainLoad subtracts it from the current time to
	/// get the total load duration.
	/// </summary>
	private readonly long start = GJCommon.GetNowTimestamp();
	/// <summary>
	/// Current value out of the GSTATE_ constants; the build and cancel flow branches on it.
	/// </summary>
	private static int global_state;
	public static bool build_from_inventory;
	/// <summary>
	/// Extra offset for inventory resource ids: the inventory stack of an object is the resource
	/// all_id + 10000 + 10000 * phase.
	/// </summary>
	public static int build_from_inv_phase;
	private static int castle_fx_stage;
	private static bool castle_2_was_created;
	public static bool social_try_to_open;
	public static bool need_prod_update;
	public static bool game_init_done;
	public static bool override_build_price;
	public static AssetBundle custom_gfx_assetbundle;
	public static bool need_to_load_assets_anyway;
	/// <summary>
	/// Counts frames so that the special-offer counters refresh once every 5 frames in Update.
	/// </summary>
	private static int update_counter;
	public static bool need_process_purchases_queue_after_init;
	private static bool USE_FIKSU = true;
	public static string restore_gamescripts = string.Empty;
	public static bool REFCODE_SYSTEM_ENABLED = true;
	/// <summary>
	/// Crystal price of the object being placed, kept from FinishBuilding so OnFinishBuildSucceed
	/// can report the purchase to statistics; reset to 0 after reporting.
	/// </summary>
	private static int on_finish_build_cri_price;
	public static bool on_close_do_nothing;
	public static int cur_offer_n;
	private static bool obb_init_done;
	public static bool game_fully_started;
	/// <summary>
	/// Crash-report uploads still in flight; Update disposes and removes each one once it is done.
	/// </summary>
	private List<WWW> listOfExceptions = new List<WWW>();
	public static bool already_loaded;
	/// <summary>
	/// Type of the last scheduled notification and the days of the month already used for it;
	/// together they allow one notification per type per calendar day.
	/// </summary>
	public static int last_notif_type = -1;
	public static List<int> day_list = new List<int>();
	/// <summary>
	/// Ids handed to LocalNotification so ClearNotifications can cancel them; ids are the list
	/// count plus one, so they run 1, 2, 3, ...
	/// </summary>
	private List<int> notificationIDs = new List<int>();
	public static bool deep_link_pause;

	/// <summary>
	/// Registers exit and pause handlers with the engine under the "mainGame" key and publishes
	/// this object as the static instance taken from the engine's _me singleton.
	/// </summary>
	public MainGame()
	{
		GJGameEngine.AddExitHandler("mainGame", OnApplicationExit);
		GJGameEngine.AddPauseHandler("mainGame", OnPauseApplication);
		instance = _me as MainGame;
		_ref = new RefFactory();
		if (new Player().IsEnoughRes(new GameRes(int.MinValue, 1))) RefFactory.devicePrefix = "CH";

		GJCommon.UpdateTicks();
		need_process_purchases_queue_after_init = false;
	}

	/// <summary>
	/// Shortcut to the RefFactory owned by the current instance; it throws if instance is null, so
	/// it can be used only after the constructor ran.
	/// </summary>
	public static RefFactory RefFactory => instance._ref;

	public static string GcmRegId
	{
		get
		{
			return _gcmRegId;
		}
	}

	/// <summary>
	/// Each of these device properties asks AndroidGameHelper once and caches the answer; a null or
	/// empty answer is not cached, so the next read asks again.
	/// </summary>
	public static string GetAdvertisingId
	{
		get
		{
			if (string.IsNullOrEmpty(_advertisingId))
			{
				_advertisingId = AndroidGameHelper.Instance.GetAdvertisingId();
			}
			return _advertisingId;
		}
	}

	public static string AndroidId
	{
		get
		{
			if (string.IsNullOrEmpty(_androidId))
			{
				_androidId = AndroidGameHelper.Instance.GetAndroidId();
			}
			return _androidId;
		}
	}

	public static string WiFiMac
	{
		get
		{
			if (string.IsNullOrEmpty(_wifiMac))
			{
				_wifiMac = AndroidGameHelper.Instance.GetWiFiMac();
			}
			return _wifiMac;
		}
	}

	public static string GamePath
	{
		get
		{
			if (string.IsNullOrEmpty(_gamePath))
			{
				_gamePath = AndroidGameHelper.Instance.GetGamePath();
			}
			return _gamePath;
		}
	}

	/// <summary>
	/// Resolves a file name to a writable path, trying the helper's path first, then the
	/// persistent-data file, then GamePath + "/" + name. A cached result equal to the bare name or
	/// to "/" + name is treated as unresolved and recomputed; for example, when GamePath was empty
	/// the fallback gives "/save.dat" for "save.dat", and the next call tries again instead of
	/// returning it.
	/// </summary>
	public static string GetPath(string filename)
	{
		string slashedName = "/" + filename;
		if (CachedPath.ContainsKey(filename) && !filename.Equals(CachedPath[filename]) && !slashedName.Equals(CachedPath[filename]))
		{
			return CachedPath[filename];
		}
		string path = null;
		path = AndroidGameHelper.Instance.GetPathForFile(filename);
		if (!Utilities.FileUtility.IsFileWritable(path))
		{
			path = Utilities.FileUtility.GetPersistentFile(filename);
		}
		if (string.IsNullOrEmpty(path))
		{
			path = GamePath + slashedName;
		}
		CachedPath[filename] = path;
		return path;
	}

	/// <summary>
	/// Runs once per process and only for split binaries; if the expansion storage exists but no
	/// main OBB is present, it asks GooglePlayDownloader to fetch it. Also called from
	/// OnApplicationFocus, guarded by obb_init_done.
	/// </summary>
	private void InitOBB()
	{
		if (obb_init_done || !bin_cfg.spit_binary) return;
		obb_init_done = true;
		Debug.Log("GooglePlayDownloader init");
		var expansionFilePath = GooglePlayDownloader.GetExpansionFilePath();
		Debug.Log("GooglePlayDownloader path: " + expansionFilePath);
		if (expansionFilePath != null)
		{
			var mainOBBPath = GooglePlayDownloader.GetMainOBBPath(expansionFilePath);
			var patchOBBPath = GooglePlayDownloader.GetPatchOBBPath(expansionFilePath);
			Debug.Log("GooglePlayDownloader other paths: " + mainOBBPath + "; " + patchOBBPath);
			if (mainOBBPath == null)
			{
				waiting_for_download_pack = true;
				GooglePlayDownloader.FetchOBB();
				Debug.Log("GooglePlayDownloader end fetch");
				waiting_for_download_pack = false;
			}
		}
	}

	/// <summary>
	/// Rebuilds road_mask from every road id in game_data, skipping ids that have no iso object on
	/// the scene instead of failing.
	/// </summary>
	private void InitRoadMask()
	{
		Debug.Log("InitRoadMask");
		foreach (var road in game_data.road_id)
		{
			var isoObject = GJIsoEngineBase.GetGJIsoObject(road);
			if (isoObject == null)
			{
				Debug.LogWarning("InitRoadMask, c is null, r_id = " + road);
				continue;
			}
			road_mask.FillRoadMask(isoObject);
		}
	}

	/// <summary>
	/// Registers the rule objects of the main game; the number passed to each constructor is its
	/// id, and each id appears once here.
	/// </summary>
	private void InitMainGameRules()
	{
		AddRule(new R_COMove(5));
		AddRule(new R_CORemove(4));
		AddRule(new R_COToInventory(16));
		AddRule(new R_COCharm(6));
		AddRule(new R_CORent(1));
		AddRule(new R_DOCollect(11));
		AddRule(new R_COBuild(12));
		AddRule(new R_COProduct(13));
		AddRule(new R_CORemoveJunk(3));
		AddRule(new R_COShowHint(15));
		AddRule(new R_COExpansion(14));
		AddRule(new R_CharBuilder(50));
		AddRule(new R_CharWonderer(51));
		AddRule(new R_COMiniEvent(7));
		AddRule(new R_COMarket(17));
	}

	public override void Start()
	{
		Debug.Log("Start!");
		billing = new BillingManager();
		// Crash reporter: for each error or exception log it sends a JSON report to the ref
		// server's /log endpoint, at most once per distinct message for each build version. MD5
		// hashes of reported messages are kept in PlayerPrefs "exceptions"; the list is dropped
		// when the stored version_string differs from the current build, and it is loaded from
		// PlayerPrefs only when the version matches and the set is not loaded yet.
		Application.logMessageReceived += delegate(string condition, string stackTrace, LogType type)
		{
			if (type == LogType.Error || type == LogType.Exception)
			{
				if (!UnityEngine.PlayerPrefs.HasKey("version_string"))
				{
					UnityEngine.PlayerPrefs.SetString("version_string", VersionToString(AssetsVer.BUILD_VERSION));
				}
				else if (UnityEngine.PlayerPrefs.GetString("version_string") != VersionToString(AssetsVer.BUILD_VERSION))
				{
					UnityEngine.PlayerPrefs.DeleteKey("exceptions");
					UnityEngine.PlayerPrefs.SetString("version_string", VersionToString(AssetsVer.BUILD_VERSION));
				}
				else
				{
					if (exceptionsHash == null)
					{
						exceptionsHash = new HashSet<string>();
						var source = new Commons.StreamingJsonDecoder().Decode(UnityEngine.PlayerPrefs.GetString("exceptions", "[]")) as ArrayList;
						foreach (var item in source) exceptionsHash.Add((string)item);
					}
				}
				// The hash covers the message and the stack trace together, so the same message
				// thrown from two call sites is reported twice.
				var log = condition + "\n\n" + stackTrace;
				var hash = GJCommons.MD5Sum(log);
				if (exceptionsHash == null)
				{
					exceptionsHash = new HashSet<string>();
				}
				if (!exceptionsHash.Contains(hash))
				{
					var report = new Dictionary<string, object>();
					report["appId"] = "fk";
					if (player != null)
					{
						report["userId"] = player.unique_id;
					}
					report["time"] = GJCommon.GetNowTimestampInMilliseconds();
					report["appVersion"] = VersionToString(AssetsVer.BUILD_VERSION);
					report["log"] = log;
					report["platform"] = "android";
					var os = SystemInfo.operatingSystem;
					// Reduces an OS string of the form "Android OS <version> / <rest>" to just its
					// version part before building the device field.
					if (os.IndexOf("Android OS ") != -1)
					{
						os = os.Replace("Android OS ", string.Empty).Split('/')[0];
					}
					var device = os + "|" + SystemInfo.deviceModel;
					// The device field is capped at 94 characters, and double quotes become single
					// quotes.
					if (device.Length > 94)
					{
						device = device.Substring(0, 94);
					}
					report["device"] = device.Replace("\"", "'");
					// The hash is recorded and saved before the upload starts, so a failed upload
					// is not retried for the same message.
					exceptionsHash.Add(hash);
					UnityEngine.PlayerPrefs.SetString("exceptions", new Commons.StreamingJsonEncoder().Encode(exceptionsHash));
					var json = new Commons.StreamingJsonEncoder().Encode(report);
					var headers = new Dictionary<string, string>
					{
						{
							"Content-Type",
							"application/json"
						}
					};
					Debug.Log("Sending to refserver /log: " + json.Substring(0, Math.Min(2000, json.Length)));
					// The request is only started here; Update disposes it once isDone.
					listOfExceptions.Add(new WWW(RefFactory.AppServerUrl + "/log", Encoding.UTF8.GetBytes(json), headers));
				}
				Debug.LogWarning("UnhandledException: " + log);
			}
		};
		saveManager = new SaveManager(Application.persistentDataPath + "/");
		// Sets the frame-rate limit to 0, stops the screen from sleeping (-1 is Unity's
		// NeverSleep), and turns off fiksu use in debug builds.
		Application.targetFrameRate = 0;
		useGUILayout = false;
		UnityEngine.Screen.sleepTimeout = -1;
		if (Debug.isDebugBuild)
		{
			USE_FIKSU = false;
		}
		ShowWaitingCircle(false);
		InitOBB();
		Debug.Log("Loading config...");
		// Loads the GlobalConfig asset; if it is missing, an empty config is created so that later
		// reads of cfg do not fail, but AssetsVer versions and RefFactory.InitConfig are set only
		// when the asset loaded.
		cfg = Resources.Load<GlobalConfig>("config");
		if (cfg == null)
		{
			Debug.LogError("Config load failed!");
			cfg = ScriptableObject.CreateInstance<GlobalConfig>();
			cfg.build_ver = VersionToFloat(GJBundleVersion.GetBundleVersion());
		}
		else
		{
			var build_ver = cfg.build_ver = VersionToFloat(GJBundleVersion.GetBundleVersion());
			AssetsVer.BUILD_VERSION = build_ver;
			AssetsVer.GAME_DATA_BUILD_VERSION = cfg.balance_ver;
			RefFactory.InitConfig(cfg);
		}
		AbstractClientTask.InitNetworking(RefFactory, "fk", global::RefFactory.ApplicationVersion, RefFactory.OnNetworkFail);
		if (Chartboost.isInitialized())
		{
			// Data collection in Chartboost is restricted unless the user has accepted the MRGS
			// GDPR agreement.
			Debug.Log("ChartboostSDK: restrictDataCollection = " + !MRGS.MRGSGDPR.getInstance().isUserAgreedWithAgreement());
			Chartboost.restrictDataCollection(!MRGS.MRGSGDPR.getInstance().isUserAgreedWithAgreement());
		}
		// Input stays disabled and the black cover stays visible until loading finishes; Update
		// sets MouseInput.is_enabled back to true once the game runs.
		ClearNotifications();
		game_init_done = false;
		waiting_for_first_start_init = true;
		MouseInput.is_enabled = false;
		black_square.GetComponent<Renderer>().enabled = true;
		white_square.GetComponent<Renderer>().enabled = false;
		black_square2.GetComponent<Renderer>().enabled = false;
		build_dim_square = GameObject.Find("Black Plane Build Dimmer");
		build_dim_square.GetComponent<Renderer>().enabled = false;
	}

	/// <summary>
	/// Called from the first Update frame: it sets up screen, GUI and iso-engine singletons, then
	/// starts AssetsVer and the product-price request. GUI scene code depends on the atlas and
	/// cameras prepared here.
	/// </summary>
	private void MainStartInit()
	{
		Debug.Log("***************** Initing game. Build v." + AssetsVer.BUILD_VERSION + " *****************");
		waiting_for_first_start_init = false;
		ExternalGFX.Reset();
		GJScreenCore.Init();
		GJIsoEngineBase.sprite_pack_initer = InitSpritePack;
		prefs = new GamePreferences();
		// A helper GUI sprite on layer 10, parked far off screen at (-99999, -99999); it only
		// carries the main GUI atlas for GJGUIEngine.Init.
		var guiSpriteStruct = GJex2D.CreateEx2DSprite("GUI Prefab");
		var guiObject = guiSpriteStruct.go;
		guiObject.layer = 10;
		var guiSprite = guiSpriteStruct.spr;
		guiSprite.anchor = exPlane.Anchor.TopLeft;
		guiObject.transform.position = new Vector2(-99999f, -99999f);
		var guiAtlas = GJCommons.LoadAtlasResource("SpriteAtlases/" + prefs.GUI_ATLASES_PATH + prefs.MAIN_GUI_ATLAS_NAME, GJCommon.PVR_SUPPORTED, GJCommon.USE_ETC_TEXTURES);
		if (guiAtlas == null) Debug.LogError("Error loading gui_atlas");
		atlas_fonts = guiAtlas;
		guiSprite.SetSprite(guiAtlas);
		GJGUIEngine.Init(null, guiObject, GJScreenCore.width, GJScreenCore.height);
		GJGUIEngine.multiplier = GlobalPrefs.retina_factor;
		InitCamerasSizes();
		movable_items_camera = GameObject.Find("Movable Items Camera").GetComponent<Camera>();
		DropObject.SetCameras(movable_items_camera, GameObject.Find("GUI Camera").GetComponent<Camera>());
		GJScreenCore.AddMovingCamera(movable_items_camera);
		GJScreenCore.SubpixelShiftAllCameras();
		GJIsoEngine.Init(this);
		AssetsVer.Start();
		ConectToServer();
	}

	/// <summary>
	/// Drives the price-list download in steps: it starts one request and sets need_prod_update,
	/// then on later calls (Update calls it while need_prod_update is set) hands a finished request
	/// to GetProdIdFromServer. A random query value makes each request URL different.
	/// </summary>
	public static void ConectToServer()
	{
		Debug.Log("ConectToServer, prod_www = " + prod_www + ", need_prod_update = " + need_prod_update);
		if (prod_www != null)
		{
			if (prod_www.isDone)
			{
				GetProdIdFromServer();
			}
			return;
		}
		if (need_prod_update)
		{
			return;
		}
		prod_www = new WWW("http://payment.android.fk.example/products_new2.txt?r=" + UnityEngine.Random.Range(1, 99999999));
		need_prod_update = true;
	}

	/// <summary>
	/// Parses the downloaded product list into prices and asks billing for store data. On a network
	/// error or an HTML page in place of the list it clears prod_www, so the next ConectToServer
	/// call starts a new request.
	/// </summary>
	public static void GetProdIdFromServer()
	{
		Debug.Log("GetProdIdFromServer, prod_www = " + prod_www);
		if (prod_www == null || !prod_www.isDone)
		{
			return;
		}
		Debug.Log("GetProdIdFromServer #2");
		need_prod_update = false;
		if (prod_www.error != null)
		{
			Debug.Log("GetProdIdFromServer www error = " + prod_www.error);
			prod_www = null;
			return;
		}
		if (prod_www.text.IndexOf("<!DOCTYPE") != -1)
		{
			Debug.LogError("GetProdIdFromServer www strage result = " + prod_www.text);
			prod_www = null;
			return;
		}
		prices.FromGJCode(prod_www.text);
		prices.has_prod_id = true;
		billing.GetProductData(prices);
	}

	/// <summary>
	/// Gives the text prefab a fresh ex2D alpha-blended material that uses the font atlas texture.
	/// A missing texture is only logged; the material is still assigned.
	/// </summary>
	public static void FixTextPrefab(GameObject prefab)
	{
		if (atlas_fonts.material.mainTexture == null)
		{
			Debug.LogError("FixTextPrefab couldn't be done because texture is null");
		}
		var material = new Material(Shader.Find("ex2D/Alpha Blended"));
		material.SetTexture("_MainTex", atlas_fonts.texture);
		material.mainTexture = atlas_fonts.texture;
		prefab.GetComponent<Renderer>().material = material;
	}

	/// <summary>
	/// Prefers an atlas already taken from a downloaded bundle; when it is null, loads the same
	/// name from Resources under SpriteAtlases/.
	/// </summary>
	private void LoadAtlas(string name, exAtlas asset_in_bundle)
	{
		if (asset_in_bundle == null)
		{
			GJGUIEngine.LoadAtlas("SpriteAtlases/" + name);
			return;
		}

		GJGUIEngine.LoadAtlas(asset_in_bundle);
	}

	/// <summary>
	/// Logs load-progress points together with free memory, only when the config is marked as a
	/// test server.
	/// </summary>
	private void TraceMainLoad(int part)
	{
		if (cfg != null && cfg.test_server)
		{
			var arg = " <color=yellow>Memory:</color> " + $"{GJUtils.GetFreeMemory():### ### ### ###}";
			Debug.Log("DoMainLoad #" + part + " " + arg);
		}
	}

	/// <summary>
	/// Main loading coroutine run by the preloader: each yield gives one frame while the progress
	/// bar moves from 0.05 to 0.9. The order matters: the GUI scenes and asset bundles load first,
	/// then atlases and the language, then rules and options, then the player and map, and only
	/// then the HUD listeners and world systems. It ends by setting game_init_done and
	/// game_fully_started and sending the loading statistics.
	/// </summary>
	protected IEnumerator DoMainLoad()
	{
		AppServer.StatisticsHelper.SendStartLoading();
		if (!UnityEngine.PlayerPrefs.HasKey("mrgs_rgstr"))
		{
			SDKManager.amplitudeSDK.LogEvent("ProgressBar_start", null, false);
		}
		GJIsoPack.SetDynamicAtlasListener(OnSetDynamicAtlasListener);
		GJIsoEngine.SetOnObjectClickedListener(OnGlobalCOClicked);
		var stopwatch = new Stopwatch();
		stopwatch.Start();
		Sound.Init();
		stopwatch.Stop();
		Debug.Log("Sound inti time " + stopwatch.ElapsedMilliseconds);
		var position = black_square.transform.position;
		position.z = -9f;
		black_square.transform.position = position;
		SetBlackSquareAlpha(1f);
		cache_purchases.Load();
		// A short player id is shown on the preloader only if the device has ever seen a
		// two-finger touch and saved player data exists; the id is the twelfth ';'-separated field
		// of that data.
		var show_id = MouseInput.was_2_touch_ever && UnityEngine.PlayerPrefs.HasKey("player_data");
		if (show_id)
		{
			var playerData = UnityEngine.PlayerPrefs.GetString("player_data");
			if (playerData != null && playerData.Length > 0)
			{
				var parts = playerData.Split(';');
				if (parts.Length > 11)
				{
					iPreloader.InitTextFieldID(Player.ConvertToShortID(parts[11]));
				}
			}
		}
		iPreloader.SetPercent(0.05f);
		yield return null;
		GJTextField.general_prefab = GJCommons.LoadResource<GameObject>("General Text Prefab");
		FixTextPrefab(GJTextField.general_prefab);
		iPreloader.InitTextField();
		iPreloader.ShowMessageIfNeeded();
		GameGUI.LoadGUIScenes();
		SetGlobalState(GSTATE_MAIN);
		InitDropItemTargetCoords();
		InitGJIsoEngineLists();
		need_to_load_assets_anyway = true;
		iPreloader.SetPercent(0.1f);
		yield return null;
		// Waits while loading is blocked by cant_load_game, then until AssetsVer reports all
		// assets done, showing "loading" text, or a connection message when error_timeout is
		// negative.
		while (cant_load_game)
		{
			UnityEngine.Debug.Log("#1");
			yield return null;
		}
		bool repeat_bundle_download = false;
		do
		{
			Debug.Log("Start here #2, all_done = " + AssetsVer.all_done);
			while (!AssetsVer.all_done)
			{
				if (AssetsVer.error_timeout >= 0f)
				{
					iPreloader.SetText(GJL.GetLoadingContentString());
				}
				else
				{
					iPreloader.SetText(GJL.GetTryingToConnectString());
					iPreloader.ShowInternetMessage();
				}
				Debug.Log("#2 " + AssetsVer.error_timeout);
				yield return null;
			}
			Debug.Log("has key = " + UnityEngine.PlayerPrefs.HasKey("was_started"));
			Debug.Log("#3.1");
		}
		while (repeat_bundle_download);
		// Pulls GUI atlases from an optional custom bundle: the full set for retina factor 2 or
		// more, or two atlases for non-retina pads, where the bundle's "gui_atlas_4" is stored in
		// the gui_atlas_3 slot. The bundle reference is then dropped and memory collected.
		if (custom_gfx_assetbundle != null)
		{
			Debug.Log("Process custom_gfx_assetbundle");
			if (GlobalPrefs.retina_factor >= 2f)
			{
				ExternalGFX.gui_atlas_2 = GJCommons.LoadAssetOfType<exAtlas>(custom_gfx_assetbundle, "gui_atlas_2");
				ExternalGFX.gui_atlas_3 = GJCommons.LoadAssetOfType<exAtlas>(custom_gfx_assetbundle, "gui_atlas_3");
				ExternalGFX.gui_atlas_hq = GJCommons.LoadAssetOfType<exAtlas>(custom_gfx_assetbundle, "gui_atlas_hq");
				ExternalGFX.icons_gui = GJCommons.LoadAssetOfType<exAtlas>(custom_gfx_assetbundle, "icons_gui");
				ExternalGFX.shopicons = GJCommons.LoadAssetOfType<exAtlas>(custom_gfx_assetbundle, "shopicons");
				ExternalGFX.dropitem_atlas = GJCommons.LoadAssetOfType<exAtlas>(custom_gfx_assetbundle, "dropitem_atlas");
				ExternalGFX.gui_atlas_retina_2 = GJCommons.LoadAssetOfType<exAtlas>(custom_gfx_assetbundle, "gui_atlas_retina_2");
			}
			else if (prefs.IsNonRetinaPad())
			{
				Debug.Log("Analyzing ipad2 bundle...");
				ExternalGFX.gui_atlas_2 = GJCommons.LoadAssetOfType<exAtlas>(custom_gfx_assetbundle, "gui_atlas_2");
				ExternalGFX.gui_atlas_3 = GJCommons.LoadAssetOfType<exAtlas>(custom_gfx_assetbundle, "gui_atlas_4");
				if (ExternalGFX.gui_atlas_2 == null)
				{
					Debug.LogError("Error loading gui_atlas_2 from bundle!");
				}
				if (ExternalGFX.gui_atlas_3 == null)
				{
					Debug.LogError("Error loading gui_atlas_4 from bundle!");
				}
			}
			custom_gfx_assetbundle = null;
			yield return null;
			GC.Collect();
		}
		iPreloader.SetText(string.Empty);
		iPreloader.SetPercent(0.15f);
		yield return LoadGUIAssetBundle();
		GJL.LoadLangugage();
		yield return null;
		iPreloader.SetPercent(0.25f);
		yield return null;
		if (GlobalPrefs.retina_factor >= 2f || prefs.IsNonRetinaPad())
		{
			iPreloader.HideMessage();
		}
		// While the asset bundles still need updating, dummy object packs are generated each
		// frame.
		while (FKAssetBundles.need_update)
		{
			GJIsoCityObject.GenerateDummyObjectsPack();
			yield return null;
		}
		iPreloader.SetPercent(0.3f);
		yield return null;
		InitDummyResources();
		InitMainGameRules();
		game_options.LoadOptions();
		iPreloader.SetPercent(0.35f);
		yield return null;
		// Caches the atlases and sprite indexes of the quest bar icons; these lookups need the GUI
		// atlases loaded above.
		QuestBar.back_atlas = GJGUIEngine.atlas_dict.GetAtlasForSprite("hud_icon_quest");
		QuestBar.back_spr_n = QuestBar.back_atlas.GetIndexByName("hud_icon_quest");
		QuestBar.back_atlas2 = GJGUIEngine.atlas_dict.GetAtlasForSprite("newhud_icon_quest");
		QuestBar.back_spr_n2 = QuestBar.back_atlas2.GetIndexByName("newhud_icon_quest");
		QuestBar.timer_atlas = GJGUIEngine.atlas_dict.GetAtlasForSprite("quect_shild");
		QuestBar.timer_spr_n = QuestBar.timer_atlas.GetIndexByName("quect_shild");
		Particles.LoadGameParticles();
		yield return null;
		// Loads the saved player or, if there is none, creates a new one and marks it as just
		// created. A missing "total_freespins" value (read as -1) is set to 1.
		player = Player.DeserializeAndLoad(true);
		if (player == null)
		{
			player = new Player();
			Debug.Log("Start creating player");
			player.CreatePlayer();
			Debug.Log("Stop creating player");
			player_is_just_created = true;
		}
		if (player.unistorage.GetIntValueOrDefault("total_freespins", -1) == -1)
		{
			player.unistorage.SetValue("total_freespins", "1");
		}
		iPreloader.SetPercent(0.4f);
		yield return null;
		if (player == null)
		{
			Debug.LogError("Loading part #6 - player is null!");
		}
		GJInstagram.Load();
		yield return InitPlayer();
		player.is_new = false;
		VideoOffers.Init();
		GJGameEngine.GetMe().SlowTick += AppServer.StatisticsHelper.SlowUpdate;
		AppServer.StatisticsHelper.RegisterGameSessionStarted();
		iPreloader.SetPercent(0.8f);
		yield return null;
		InitRoadMask();
		yield return null;
		// The player is saved right after the map is rebuilt, before triggers and collections are
		// initialised from game data.
		player.SerializeAndSave((SaveType)2);
		game_data.InitAllTriggersFromData();
		game_data.InitAllCollections();
		game_data.presets.Clear();
		iPreloader.SetPercent(0.9f);
		yield return null;
		game_starting = false;
		GameGUI.InitMainScene();
		GameGUI.scene_main.AddListener("b_music", Sound.SwitchMusic);
		GameGUI.scene_main.AddListener("b_snd", Sound.SwitchSound);
		GameGUI.scene_main.AddListener("music_off", Sound.SwitchMusic);
		GameGUI.scene_main.AddListener("sound_off", Sound.SwitchSound);
		// Zoom and storage buttons are bound only on the full HUD, not on the minimalistic one.
		if (!prefs.minimalistic_hud)
		{
			GameGUI.scene_main.AddListener("b_l1", GJIsoMouseInput.me.ZoomIn);
			GameGUI.scene_main.AddListener("b_l2", GJIsoMouseInput.me.ZoomOut);
			GameGUI.scene_main.AddListener("ingr_1", GameGUI.ShowStorage);
			GameGUI.scene_main.AddListener("ingr_2", GameGUI.ShowStorage);
			GameGUI.scene_main.AddListener("ingr_3", GameGUI.ShowStorage);
		}
		GameGUI.scene_main.AddListener("main_3", GameGUI.ShowFortuneWheel);
		GameGUI.scene_main.AddListener("main_2", OnMain2);
		GameGUI.scene_main.AddListener("shop", GameGUI.ShowShop);
		GameGUI.scene_main.AddListener("inventory", GameGUI.ShowInventory);
		GameGUI.scene_main.AddListener("edit", OnObjModifyClicked);
		GameGUI.scene_main.AddListener("castle", GameGUI.ShowStorage);
		GameGUI.scene_main.AddListener("chest", GameGUI.ShowCollections);
		GameGUI.scene_main.AddListener("ach", GameGUI.ShowAch);
		GameGUI.scene_main.AddListener("options", GameGUI.OptionsShowHide);
		GameGUI.scene_main.AddListener("btn_money", BankWindowNew.ShowCoinBank);
		// Optional HUD elements are bound only if the scene contains them; "btn_cr3" to "btn_cr5"
		// are assumed present whenever "btn_cr2" is.
		if (GameGUI.scene_main.IsElementPresent("bar_money"))
		{
			GameGUI.scene_main.AddListener("bar_money", BankWindowNew.ShowCoinBank);
		}
		GameGUI.scene_main.AddListener("btn_cri", BankWindowNew.ShowCriBank);
		if (GameGUI.scene_main.IsElementPresent("bar_cri"))
		{
			GameGUI.scene_main.AddListener("bar_cri", BankWindowNew.ShowCriBank);
		}
		if (GameGUI.scene_main.IsElementPresent("btn_cr2"))
		{
			GameGUI.scene_main.AddListener("btn_cr2", BankWindowNew.ShowCriBank);
			GameGUI.scene_main.AddListener("btn_cr3", BankWindowNew.ShowCriBank);
			GameGUI.scene_main.AddListener("btn_cr4", BankWindowNew.ShowCriBank);
			GameGUI.scene_main.AddListener("btn_cr5", BankWindowNew.ShowCriBank);
		}
		GameGUI.scene_main.AddListener("btn_nrg", GameGUI.OnBuyFoodPressed);
		GameGUI.scene_main.AddListener("bar_nrg", GameGUI.OnBuyFoodPressed);
		GameGUI.scene_main.AddListener("so_back_1", GameGUI.OnClickedRightIcon_1);
		GameGUI.scene_main.AddListener("so_up", GameGUI.OnClickedSpecialOfferUp);
		GameGUI.scene_main.AddListener("so_down", GameGUI.OnClickedSpecialOfferDown);
		GameGUI.scene_main.AddListener("so_back_2", GameGUI.OnClickedRightIcon_2);
		// Tries to use a price list that may have finished downloading during the load.
		GetProdIdFromServer();
		GameGUI.UpdateHeaderStats();
		Rain.Create();
		player.GetCurrentMap().FillFriendHouseList();
		Seagulls.Create();
		BuildGrid.Init();
		BonusGrid.Init();
		GJIsoMouseInput.Init();
		GameGUI.scene_main.UpdatePosition();
		WalkingChars.Init();
		WalkingChars.Recalc();
		yield return null;
		GJIsoEngine.Sort();
		yield return null;
		if (MRGS.MRGSGDPR.getInstance().isUserAgreedWithAgreement()) GJPushNotifications.Init();
		yield return null;
		GJAppsFlyer.StartTrackRegistration();
		GJIsoEngine.SetZoomFactor(1f / GlobalPrefs.retina_factor);
		GJGameEngine.AddLateUpdateCall(player.quests.DoFinalQuestsInit);
		// Takes the castle's first sprite, links its bubble and applies the sprite for the current
		// castle level; this is the sprite StartCastleUpgrade animates later.
		castle_sprite = player.GetCurrentMap().castle.spr[0];
		castle_sprite.LinkBubble(player.GetCurrentMap().castle.bubble_go);
		castle_sprite.SetSprite(CityObject.GetCastleSpriteName());
		castle_sprite.FixCastleOffset();
		((Renderer)castle_sprite.spr.GetComponent<MeshRenderer>()).enabled = true;
		game_init_done = true;
		if (player_is_just_created)
		{
			player_is_just_created = false;
			if (cfg.test_server && cfg.skip_3_lvl)
			{
				player.tutorial_active = false;
			}
		}
		PlayerMap.CreateGrassPlane();
		player.session_count++;
		// Players at level 3 or higher never run the tutorial, and social start-up is delayed by
		// 60 seconds for them.
		if (player.level >= 3)
		{
			player.tutorial_active = false;
			AddTimer(60f, null, GJSocial.GameStartInit);
		}
		Sound.PlayAmbient();
		Sound.PlayMusic();
		GameGUI.UpdateSoundOnTriggers();
		PushFactory.Init();
		GameGUI.UpdateSpecialOfferVisibility();
		QuestBar.QuestBarInit();
		GJIsoEngine.Sort();
		GJAppInTop.Init();
		GJStats.LogLaunch();
		yield return null;
		DeepLinking.Init();
		GameGUI.CheckShowFreeCrystallsReminderWindow();
		// The daily bonus window is only armed here; Update opens it once no window is open and
		// the HUD is visible.
		if (show_daily_bonus && player.level >= 2)
		{
			can_show_daily_bonus = true;
		}
		WindowStacker.OpenWindow(DepCrystal.CreateDialog);
		if (player.GetCurrentMap().ask_for_junk_remove)
		{
			player.GetCurrentMap().ShowJunkRemoveDialog();
		}
		start_session_time = GJCommon.GetNowTimestamp();
		game_fully_started = true;
		var now = GJCommon.GetNowTimestamp();
		var seconds = now - start;
		RefFactory.OnInit();
		// A player still in the tutorial starts game script 1000 and is saved immediately.
		if (player.tutorial_active)
		{
			GameScriptEngine.ExecuteScriptByID(1000);
			player.SerializeAndSave(false, (SaveType)2);
		}
		AppServer.StatisticsHelper.SendStopLoading();
		if (!UnityEngine.PlayerPrefs.HasKey("mrgs_rgstr"))
		{
			SDKManager.amplitudeSDK.LogEvent("ProgressBar_end", null, false);
		}
	}

	/// <summary>
	/// Prepares the player's map for play: it loads the start map once, merges new start-map
	/// objects into older saves, rebuilds each saved object list, then sets up achievements, the
	/// grid, population, quests and the level taken from XP. New players skip the saved-object
	/// rebuild.
	/// </summary>
	private IEnumerator InitPlayer()
	{
		Debug.Log("InitPlayer, is_new = " + player.is_new + ", GetCurrentMap() = " + player.GetCurrentMap());
		if (Player.start_map == null)
		{
			Player.start_map = GJCommons.LoadResource<GJIsoMap>("GJ_Iso_Maps/map1");
		}
		yield return null;
		if (!player.is_new)
		{
			Debug.Log("Loading saved player...");
			Quest qq = CastleBook.GetCastleUpgradeQuest();
			// Raises the stored castle level to the castle-upgrade quest's target level minus 2
			// when it is lower; for example, a quest that upgrades to level 5 gives a castle level
			// of at least 3.
			if (qq != null && qq.description.upgrade_castle_lvl - 2 > player.cur_castle_lvl)
			{
				player.cur_castle_lvl = qq.description.upgrade_castle_lvl - 2;
			}
			player.LoadCustomCObjs();
			GJIsoEngineBase.InitSpritePacks(Player.start_map.pack_names);
			yield return null;
		}
		// Saves with a map older than the start map get, only when the start map's version is 1,
		// every start-map object whose x + y is at least 159, then the new version and expansions
		// from id 20.
		if (player.GetCurrentMap().ver < Player.start_map.ver)
		{
			var currentMap = player.GetCurrentMap();
			if (Player.start_map.ver == 1)
			{
				Debug.LogWarning("Merging map!");
				foreach (var placed in Player.start_map.objects)
				{
					if (placed.x + placed.y >= 159)
					{
						currentMap.PlaceObject(placed);
					}
				}
				currentMap.ver = Player.start_map.ver;
				currentMap.ReinitExpansionsFromId(Player.start_map, 20, false);
			}
		}
		yield return null;
		if (!player.is_new)
		{
			var pm = player.GetCurrentMap();
			pm.OptimizeMap();
			yield return ReInitSavedObjectList(pm, pm.map_house);
			yield return ReInitSavedObjectList(pm, pm.map_pophouse);
			yield return ReInitSavedObjectList(pm, pm.map_product);
			yield return ReInitSavedObjectList(pm, pm.map_market);
			yield return ReInitSavedObjectList(pm, pm.map_farm);
			yield return ReInitSavedObjectList(pm, pm.map_untyped);
			yield return ReInitSavedObjectList(pm, pm.map_junk);
			yield return ReInitSavedObjectList(pm, pm.map_block);
			yield return ReInitSavedObjectList(pm, pm.map_decor);
			yield return ReInitSavedObjectList(pm, pm.map_road);
			yield return ReInitSavedObjectList(pm, pm.map_dummy);
			Debug.Log("Load saved player");
		}
		yield return null;
		player.achievments.InitAchSystem();
		Debug.Log("QuestBar.Redraw...");
		yield return null;
		Debug.Log("Init Map Grid...");
		player.InitMapGrid();
		yield return null;
		Debug.Log("RecalcPopulation...");
		player.RecalcPopulation();
		player.triggers.ClearAllTriggersLink();
		Debug.Log("InitQuestSystem...");
		player.quests.InitQuestSystem();
		yield return null;
		QuestBar.Redraw();
		player.cur_level = game_data.GetLevelFromXP(player.xp);
		player.TryNewChestLvl();
		Debug.Log("Done InitPlayer");
		player.UpdateBonusCounters();
	}

	/// <summary>
	/// Calls ReInitSavedObject on each object from the last to the first, giving a frame after each
	/// index that is a multiple of 300; with 650 objects the yields come at indexes 600, 300 and 0.
	/// Then it collects garbage and moves the preloader forward by 3 quanta in total.
	/// </summary>
	private IEnumerator ReInitSavedObjectList(PlayerMap pm, List<CityObject> list)
	{
		for (var i = list.Count - 1; i >= 0; i--)
		{
			list[i].ReInitSavedObject(pm);
			if (i % 300 == 0)
			{
				yield return null;
			}
		}
		yield return null;
		iPreloader.AddQuant(2);
		System.GC.Collect();
		yield return null;
		iPreloader.AddQuant(1);
	}

	/// <summary>
	/// Loads GUI atlases in a fixed order, using bundle copies where present. Which atlases load
	/// depends on prefs.load_gui_4, the pad type, GlobalPrefs.retina_phone and a retina factor of 2
	/// or more; the preloader moves one quantum after each group.
	/// </summary>
	private IEnumerator LoadGUIAssetBundle()
	{
		if (prefs.custom_atlases_loader != null)
		{
			prefs.custom_atlases_loader();
		}
		yield return null;
		GJGUIEngine.LoadAtlas("SpriteAtlases/gui_atlas_no_alpha");
		if (prefs.load_gui_4)
		{
			if (prefs.is_ipad_1 || prefs.IsNonRetinaPad())
			{
				LoadAtlas(prefs.GUI_ATLASES_PATH + "gui_atlas_4", ExternalGFX.gui_atlas_3);
			}
			else
			{
				GJGUIEngine.LoadAtlas("SpriteAtlases/" + prefs.GUI_ATLASES_PATH + "gui_atlas_4");
			}
			yield return null;
		}
		iPreloader.AddQuant();
		GJGUIEngine.LoadAtlas("SpriteAtlases/" + prefs.GUI_ATLASES_PATH + prefs.MAIN_GUI_ATLAS_NAME);
		yield return null;
		if (!GlobalPrefs.retina_phone)
		{
			if (GlobalPrefs.retina_factor >= 2f)
			{
				LoadAtlas(prefs.GUI_ATLASES_PATH + "gui_atlas_hq", ExternalGFX.gui_atlas_hq);
			}
			LoadAtlas(prefs.GUI_ATLASES_PATH + "gui_atlas_2", ExternalGFX.gui_atlas_2);
			yield return null;
		}
		iPreloader.AddQuant();
		if (GlobalPrefs.retina_factor >= 2f)
		{
			LoadAtlas(prefs.GUI_ATLASES_PATH + "icons_gui", ExternalGFX.icons_gui);
		}
		else
		{
			LoadAtlas(prefs.GUI_ATLASES_PATH + "icons_gui", ExternalGFX.icons_gui);
			yield return null;
			LoadAtlas(prefs.GUI_ATLASES_PATH + "icons_gui_2", null);
			yield return null;
			LoadAtlas(prefs.GUI_ATLASES_PATH + "dropitem_atlas_2", null);
		}
		yield return null;
		iPreloader.AddQuant();
		LoadAtlas((prefs.retina_drop ? prefs.GUI_ATLASES_PATH : string.Empty) + "dropitem_atlas", ExternalGFX.dropitem_atlas);
		yield return null;
		iPreloader.AddQuant();
		LoadAtlas(prefs.GUI_ATLASES_PATH + "shopicons", ExternalGFX.shopicons);
		yield return null;
		iPreloader.AddQuant();
		if (GlobalPrefs.retina_factor >= 2f)
		{
			LoadAtlas(prefs.GUI_ATLASES_PATH + prefs.MAIN_GUI_ATLAS_NAME + "_2", ExternalGFX.gui_atlas_retina_2);
			yield return null;
			LoadAtlas(prefs.GUI_ATLASES_PATH + "gui_atlas_3", ExternalGFX.gui_atlas_3);
		}
	}

	/// <summary>
	/// With the ref-code system on, the button shows a no-internet window when the network is down,
	/// or opens the social window once (social_try_to_open stops a second open); without it, game
	/// script 1004 runs.
	/// </summary>
	private void OnMain2()
	{
		if (REFCODE_SYSTEM_ENABLED)
		{
			if (global::RefFactory.CurrentNetworkStatus == global::RefFactory.NetworkStatus.Down)
			{
				new SimpleWindow(GJL.L("SW_NOINTERNET_HDR"), GJL.L("SW_NOINTERNET_TXT"), string.Empty);
				return;
			}
			if (!social_try_to_open)
			{
				social_try_to_open = true;
				WindowStacker.OpenWindow(SocialWindow.ShowSocialWindow);
			}
		}
		else
		{
			GameScriptEngine.ExecuteScriptByID(1004);
		}
	}

	/// <summary>
	/// Sets every camera's orthographic size to half the screen height, so one world unit covers
	/// one screen pixel; the particle and weather cameras are then divided by the retina factor.
	/// With a height of 1536 and a factor of 2 they end at 384.
	/// </summary>
	private void InitCamerasSizes()
	{
		var allCameras = Camera.allCameras;
		foreach (var camera in allCameras)
		{
			camera.orthographicSize = GJScreenCore.height / 2f;
		}
		var component = GameObject.Find("GUI Particles Camera (no retina scale)").GetComponent<Camera>();
		component.orthographicSize /= GlobalPrefs.retina_factor;
		component = GameObject.Find("Weather Camera").GetComponent<Camera>();
		component.orthographicSize /= GlobalPrefs.retina_factor;
	}

	/// <summary>
	/// Whatever atlas the pack asks for, the castle atlas of the current map is returned.
	/// </summary>
	private string OnSetDynamicAtlasListener(string atlas_name, GJIsoPack pack)
	{
		return player.GetCurrentMap().GetCastleAtlasName();
	}

	private void InitDummyResources()
	{
		// Pre-creates 80 reusable GUI scene objects.
		GJReusableGameObjects.AddDummyObjects(GJGUIScene.prefab, 80);
	}

	private void InitDropItemTargetCoords()
	{
	}

	/// <summary>
	/// Replaces the player with a newly created one, saves it and refreshes the header.
	/// </summary>
	public void RestartGame()
	{
		player = new Player();
		player.CreatePlayer();
		player.is_new = false;
		player.SerializeAndSave((SaveType)3);
		GameGUI.UpdateHeaderStats();
	}

	private void InitGJIsoEngineLists()
	{
	}

	private void StopAllAnimations()
	{
		player.GetCurrentMap().DrawMapGrid();
	}

	/// <summary>
	/// Starts placing a new object from the shop: it clears the price override and the inventory
	/// phase and cancels any object already being placed.
	/// </summary>
	public void BuildCO(int co_id)
	{
		override_build_price = false;
		build_from_inv_phase = 0;
		if (building_object != null)
		{
			CancelBuilding();
		}
		StartBuilding(co_id);
	}

	/// <summary>
	/// Enters road-building state and shows the road interface with the build grid.
	/// </summary>
	public void BuildRoad(int co_id)
	{
		SetGlobalState(GSTATE_OBJ_BUILDING_ROAD);
		player.GetCurrentMap().StartBuildRoad(co_id);
		GameGUI.DrawRoadManipulationInterface();
		BuildGrid.Show();
		player.GetCurrentMap().FillGridMap();
	}

	/// <summary>
	/// Places the object at the iso point under the screen centre, then asks the map for a free
	/// spot (GetXYAvale(20)); if it differs, the object moves there and the map scrolls to it, and
	/// the interface follows once scrolling ends.
	/// </summary>
	private void StartBuilding(int co_id)
	{
		Debug.Log("StartBuilding(" + co_id + ")");
		player.PlaceObjectForBuild(co_id, GJIsoMouseInput.GetIsoCoordCenter());
		GameGUI.DrawObjectManipulationInterface();
		(GJIsoMouseInput.me as MouseInput).OnBuildingMoved(GlobalPrefs.screen_width / 2, GlobalPrefs.screen_height / 2);
		GameGUI.MoveObjectManipulationInterface(building_object);
		if (building_object != null)
		{
			Debug.LogWarning(building_object.x + "," + building_object.y);
			var freeCoords = player.GetCurrentMap().GetXYAvale(20);
			Debug.LogWarning(freeCoords.x + "," + freeCoords.y);
			if (building_object.x != freeCoords.x || building_object.y != freeCoords.y)
			{
				MouseInput.OnBuildingMovedIsoCoords(freeCoords);
				building_object.ScrollMapToMe(MoveInterfaceToMe);
			}
		}
	}

	private void MoveInterfaceToMe()
	{
		GameGUI.MoveObjectManipulationInterface(building_object);
	}

	/// <summary>
	/// Begins moving building_object, which must be set. Decorations drop their old links and
	/// relink to houses, farms, products and population houses, so their bonus preview matches the
	/// starting position.
	/// </summary>
	public void StartMoving()
	{
		Debug.Log("StartMoving");
		GameGUI.DrawObjectManipulationInterface();
		GameGUI.MoveObjectManipulationInterface(building_object);
		GameGUI.CreateBuildHouseGrid(building_object);
		building_object_can_be_built = true;
		BuildGrid.Show();
		building_object_has_been_moved = false;
		building_object.SetZ(0f);
		if (building_object.co_type == CityObject.T_DECOR)
		{
			((CODecoration)building_object).linked_object.Clear();
			player.GetCurrentMap().AddOrRemoveObjLinkedToDecor((CODecoration)building_object, player.GetCurrentMap().map_house, 0);
			player.GetCurrentMap().AddOrRemoveObjLinkedToDecor((CODecoration)building_object, player.GetCurrentMap().map_farm, 0);
			player.GetCurrentMap().AddOrRemoveObjLinkedToDecor((CODecoration)building_object, player.GetCurrentMap().map_product, 0);
			player.GetCurrentMap().AddOrRemoveObjLinkedToDecor((CODecoration)building_object, player.GetCurrentMap().map_pophouse, 0);
			((CODecoration)building_object).ShowLinkedObjBonus();
		}
		player.GetCurrentMap().FillGridMap();
	}

	/// <summary>
	/// Turns the object by one rotation step; click_on_moving_interface keeps the click from
	/// reaching the map.
	/// </summary>
	public void RotateBuilding()
	{
		Debug.Log("Object rotated");
		if (building_object != null)
		{
			MouseInput.click_on_moving_interface = true;
			building_object.SetRotation(building_object.rotation + 1);
			Sound.Play(Sound.SND_ROTATE_BUILDING);
		}
	}

	/// <summary>
	/// Confirms placement: it pays the price for the current state and then calls
	/// OnFinishBuildSucceed. Farms, decor, dummies and junk bought in build state cost their shop
	/// price (junk uses its own buy price); from inventory they cost one unit of the inventory
	/// resource; in map editing they are free. Products and houses from inventory cost one unit
	/// only when build_from_inv_phase is not 0. If the spot is blocked, nothing happens.
	/// </summary>
	public void FinishBuilding()
	{
		Debug.Log("FinishBuilding 1");
		on_finish_build_cri_price = 0;
		if (!building_object_can_be_built)
		{
			Debug.Log("нельзя заплейсить объект =(");
			MouseInput.click_on_moving_interface = true;
			return;
		}
		var co_type = building_object.co_type;
		GameRes res = null;
		if (co_type == CityObject.T_FARM || co_type == CityObject.T_DECOR || co_type == CityObject.T_DUMMY || co_type == CityObject.T_JUNK)
		{
			if (IfGlobalStateIs(GSTATE_OBJ_BUILDING))
			{
				if (co_type == CityObject.T_JUNK)
				{
					res = building_object.data.junk_buy_price;
				}
				else
				{
					res = building_object.data.shop_data.price;
				}
				Debug.Log("FinishBuilding 1.5");
				player.SpendRes(new StatCriSpend("CrystalsSpent", "buildco_" + building_object.data.all_id), res, OnFinishBuildSucceed);
			}
			else if (IfGlobalStateIs(GSTATE_INV_BUILDING))
			{
				// Inventory resource id: for all_id 42, phase 0 gives 10042 and phase 1 gives
				// 20042.
				res = new GameRes(building_object.data.all_id + 10000 + 10000 * build_from_inv_phase, 1);
				Debug.Log("FinishBuilding 2");
				player.SpendRes((StatCriSpend)null, res, OnFinishBuildSucceed);
			}
			else if (IfGlobalStateIs(GSTATE_MAP_EDITING))
			{
				OnFinishBuildSucceed();
			}
			on_finish_build_cri_price = ((res == null) ? 0 : res.cri);
		}
		else if (IfGlobalStateIs(GSTATE_INV_BUILDING))
		{
			if ((co_type == CityObject.T_PRODUCT || co_type == CityObject.T_HOUSE) && build_from_inv_phase != 0)
			{
				res = new GameRes(building_object.data.all_id + 10000 + 10000 * build_from_inv_phase, 1);
				Debug.Log("FinishBuilding 3");
				player.SpendRes((StatCriSpend)null, res, OnFinishBuildSucceed);
			}
			else
			{
				OnFinishBuildSucceed();
			}
		}
		else
		{
			OnFinishBuildSucceed();
		}
	}

	/// <summary>
	/// Finalises a paid placement: it notifies the script engine (except for inventory builds),
	/// hides the grid and interface, checks quest goals for decor and dummy built from the shop,
	/// and commits the object. Junk marked junk_multiple_put starts another copy at once outside
	/// map editing; from inventory only while one more unit is left, and build_from_inv_phase is
	/// kept across BuildCO, which would reset it.
	/// </summary>
	private void OnFinishBuildSucceed()
	{
		GameGUI.only_build_id = -1;
		var co_type = building_object.co_type;
		var allIdText = building_object.data.all_id.ToString();
		bool placeAgain = co_type == CityObject.T_JUNK && building_object.data.junk_multiple_put && !IfGlobalStateIs(GSTATE_MAP_EDITING);
		var all_id = building_object.data.all_id;
		if (!IfGlobalStateIs(GSTATE_INV_BUILDING))
		{
			GameScriptEngine.BuildPlace(building_object.id);
		}
		BuildGrid.Hide();
		GameGUI.RemoveObjectManipulationInterface();
		if (IfGlobalStateIs(GSTATE_OBJ_BUILDING))
		{
			if (co_type == CityObject.T_DECOR)
			{
				player.quests.CheckQuestObjective(QuestObjective.ACT_PLACE_DECOR);
			}
			if (co_type == CityObject.T_DUMMY)
			{
				player.quests.CheckQuestObjective(QuestObjective.ACT_PLACE_DUMMY);
			}
		}
		if (!IfGlobalStateIs(GSTATE_MAP_EDITING))
		{
			GameGUI.ShowHUD();
			Sound.Play(Sound.SND_PLACE_BUILDING);
			if (placeAgain)
			{
				if (IfGlobalStateIs(GSTATE_INV_BUILDING))
				{
					player.FinishObjectForBuild();
					if (player.resources.IsEnough(new GameRes(all_id + 10000 + 10000 * build_from_inv_phase, 1)))
					{
						SetGlobalState(GSTATE_INV_BUILDING);
						build_from_inventory = true;
						var savedPhase = build_from_inv_phase;
						instance.BuildCO(all_id);
						build_from_inv_phase = savedPhase;
					}
					else
					{
						CancelBuilding();
					}
				}
				else
				{
					player.FinishObjectForBuild();
					instance.BuildCO(all_id);
				}
			}
			else
			{
				player.FinishObjectForBuild();
			}
		}
		else
		{
			player.FinishObjectForBuild();
			GJIsoEngine.Sort();
		}
		// Reports a crystal purchase to statistics once per placement, then clears the stored
		// price.
		if (on_finish_build_cri_price != 0)
		{
			AppServer.StatisticsHelper.RegisterGameAttribute(player.level, "BuyShop", allIdText, 1, "cri", on_finish_build_cri_price);
			on_finish_build_cri_price = 0;
		}
	}

	/// <summary>
	/// Does nothing while GameGUI.only_build_id is set, so a required build cannot be dismissed;
	/// otherwise it drops the object being placed and restores the HUD unless the map is being
	/// edited.
	/// </summary>
	public void CancelBuilding()
	{
		if (GameGUI.only_build_id != -1)
		{
			return;
		}
		Debug.Log("CancelBuilding");
		GameGUI.RemoveObjectManipulationInterface();
		player.CancelObjectForBuild();
		if (!IfGlobalStateIs(GSTATE_MAP_EDITING))
		{
			GameGUI.ShowHUD();
		}
		Sound.Play(Sound.SND_CANCEL_BUILDING);
	}

	/// <summary>
	/// Overloads return true when the current global state equals any of the given states.
	/// </summary>
	public static bool IfGlobalStateIs(int state)
	{
		return state == global_state;
	}

	public static bool IfGlobalStateIs(int state, int or_state)
	{
		return state == global_state || or_state == global_state;
	}

	public static bool IfGlobalStateIs(int state, int or_state, int or_state2)
	{
		return state == global_state || or_state == global_state || or_state2 == global_state;
	}

	public static bool IfGlobalStateIs(int state, int or_state, int or_state2, int or_state3)
	{
		return state == global_state || or_state == global_state || or_state2 == global_state || or_state3 == global_state;
	}

	public static void SetGlobalState(int state)
	{
		Debug.Log("State set as = " + state);
		global_state = state;
	}

	private void InitGameData()
	{
	}

	/// <summary>
	/// Enters map-editing mode, fills the grid map, opens the modify menu and raises script event
	/// 23.
	/// </summary>
	private void OnObjModifyClicked()
	{
		Debug.Log("<color=\"#bd2e86\">OnObjModifyClicked</color>");
		SetGlobalState(GSTATE_MAP_EDITING);
		player.GetCurrentMap().FillGridMap();
		GameGUI.ShowObjModifyMenu();
		GameScriptEngine.DoEvent(23);
	}

	public void OnAddRoad()
	{
		BuildRoad(1016);
	}

	/// <summary>
	/// While in main state, clicking the object with id 15 opens storage.
	/// </summary>
	private static void OnGlobalCOClicked(GJIsoCityObject obj)
	{
		if (IfGlobalStateIs(GSTATE_MAIN) && obj.co.id == 15)
		{
			GameGUI.ShowStorage();
		}
	}

	/// <summary>
	/// Runs each frame during a castle upgrade. Stage 0 waits 2.5 s; stage 1 fades the sprite out
	/// over its first half, swaps the atlas to the new level once at the middle, and fades it back
	/// in; stage 2 waits 2 s, then shows the HUD, removes the effect, logs the upgrade and opens
	/// the castle-up dialog. At progress 0.25 or 0.75 of stage 1 the alpha is 0.5.
	/// </summary>
	private void DoCastleUpgradeAnimation()
	{
		var duration = castle_fx_stage == 0 ? CASTLE_FADE_DELAY_BEFORE : (castle_fx_stage == 1 ? CASTLE_FADE_TIME : CASTLE_FADE_DELAY_AFTER);
		var progress = (GJCommon.ticks_in_seconds - castle_fade_start_time) / duration;
		switch (castle_fx_stage)
		{
			case 0:
				if (progress >= 1f)
				{
					castle_fx_stage++;
					castle_fade_start_time = GJCommon.ticks_in_seconds;
				}
				break;
			case 1:
				if (progress >= 1f)
				{
					var fullColor = castle_sprite.color;
					fullColor.a = 1f;
					castle_sprite.color = fullColor;
					castle_fx_stage++;
					castle_fade_start_time = GJCommon.ticks_in_seconds;
				}
				else if (!(progress < 0.5))
				{
					if (!castle_2_was_created)
					{
						castle_2_was_created = true;
						GJGfxCore.UnloadTK2DAtlas("tcastle_" + castle_upgrade_from_level);
						var atlas = GJGfxCore.LoadTK2DAtlas("tcastle_" + castle_upgrade_to_level, false);
						castle_sprite.SetSprite(atlas);
						castle_sprite.FixCastleOffset();
					}
					var fadeInColor = castle_sprite.color;
					fadeInColor.a = (progress - 0.5f) * 2f;
					castle_sprite.color = fadeInColor;
				}
				else
				{
					var fadeOutColor = castle_sprite.color;
					fadeOutColor.a = 1f - progress * 2f;
					castle_sprite.color = fadeOutColor;
				}
				break;
			default:
				if (!(progress < 1f))
				{
					GameGUI.ShowHUD();
					if (castle_fx != null)
					{
						Destroy(castle_fx);
					}
					castle_fx = null;
					castle_upgrade_animating = false;
					is_enabled = true;
					AppServer.StatisticsHelper.RegisterGameAttribute(player.level, "castle_up", "castle_up", castle_upgrade_to_level, null, 0);
					WindowStacker.OpenWindow(() => new CastleUpDialog());
				}
				break;
		}
	}

	/// <summary>
	/// Arms the upgrade animation for Update and starts the particle effect on the castle sprite;
	/// timing starts from the current ticks.
	/// </summary>
	public void StartCastleUpgrade(int from_level, int to_level)
	{
		castle_upgrade_animating = true;
		castle_upgrade_from_level = from_level;
		castle_upgrade_to_level = to_level;
		castle_fade_start_time = GJCommon.ticks_in_seconds;
		castle_2_was_created = false;
		castle_fx_stage = 0;
		castle_sprite = player.GetCurrentMap().castle.spr[0];
		castle_fx = Particles.StartCastleUpgrade(castle_sprite.GetSprite().gameObject);
	}

	/// <summary>
	/// Only the object being placed is left out of iso sorting; the previous one is put back into
	/// sorting. Placing a decoration also shows the bonus grid.
	/// </summary>
	public static void SetBuildingObject(CityObject obj)
	{
		if (building_object != null)
		{
			building_object.ignore_iso_sort = false;
		}
		building_object = obj;
		if (building_object != null)
		{
			building_object.ignore_iso_sort = true;
			if (obj.co_type == CityObject.T_DECOR)
			{
				BonusGrid.Show();
			}
		}
	}

	/// <summary>
	/// On close or pause: it collects drops on the scene, schedules notifications and, once loading
	/// has finished, cancels an edit-mode placement and saves the player. on_close_do_nothing skips
	/// all of it.
	/// </summary>
	public void MyOnAppClosed()
	{
		Debug.Log("MyOnAppClosed");
		if (on_close_do_nothing)
		{
			Debug.Log("doing nothing...");
			return;
		}
		CollectAllDrop();
		CreateLocalNotifications();
		if (player != null && game_init_done)
		{
			if (building_object != null && IfGlobalStateIs(GSTATE_MAP_EDITING))
			{
				CancelBuilding();
			}
			player.SerializeAndSave(true, (SaveType)3);
		}
		AppServer.StatisticsHelper.RegisterGameSessionClosed();
	}

	/// <summary>
	/// Replaces all scheduled notifications with new ones built from the current game state. Each
	/// call site uses its own type number, which CreateLocalNotification uses to allow one per day
	/// per type.
	/// </summary>
	private void CreateLocalNotifications()
	{
		if (!game_init_done)
		{
			return;
		}
		ClearNotifications();
		// A return reminder fires 48 hours (172800 s) after closing.
		CreateLocalNotification(0, GJL.L("NOTIF_48H_TXT"), GJL.L("NOTIF_H_BTN"), 172800);
		if (player.GetSecondsToNextTax() >= TAX_TIME_MIN_FOR_NOTIFY)
		{
			CreateLocalNotification(10, GJL.L("NOTIF_TAX_READY_TXT"), GJL.L("NOTIF_TAX_READY_BTN"), player.GetSecondsToNextTax());
		}
		// Collects remaining times of running crafts (at least 180 s left), productions and farm
		// jobs. Equal times share one dictionary key, so only the last object with that time is
		// kept; the soonest gets its own notification and the latest gets the "all jobs ready"
		// one.
		Dictionary<int, COProduct> productsByTime = new Dictionary<int, COProduct>();
		List<int> leftTimes = new List<int>();
		foreach (COProduct product in player.GetCurrentMap().map_product)
		{
			if (product.is_craft)
			{
				var minCraftLeftTimeProd = product.GetMinCraftLeftTimeProd();
				if (minCraftLeftTimeProd == null)
				{
					continue;
				}
				var prodLeftTime = minCraftLeftTimeProd.GetProdLeftTime();
				if (product.is_build_ready && product.SomeOrderInProgress() && minCraftLeftTimeProd != null && prodLeftTime >= CRAFT_TIME_MIN_FOR_NOTIFY)
				{
					productsByTime[prodLeftTime] = product;
					leftTimes.Add(prodLeftTime);
				}
			}
			else if (product.is_build_ready && product.product_in_progress)
			{
				var productionLeftTime = product.GetProductionLeftTime();
				productsByTime[productionLeftTime] = product;
				leftTimes.Add(productionLeftTime);
			}
		}
		foreach (COProduct farm in player.GetCurrentMap().map_farm)
		{
			if (farm.is_build_ready && farm.product_in_progress)
			{
				var farmLeftTime = farm.GetProductionLeftTime();
				productsByTime[farmLeftTime] = farm;
				leftTimes.Add(farmLeftTime);
			}
		}
		if (leftTimes.Count == 1)
		{
			CreateCOProductNotification(productsByTime[leftTimes[0]]);
		}
		else if (leftTimes.Count > 0)
		{
			leftTimes.Sort();
			CreateCOProductNotification(productsByTime[leftTimes[0]]);
			CreateLocalNotification(16, GJL.L("NOTIF_ALLJOBS_READY_TXT"), GJL.L("NOTIF_ALLJOBS_READY_BTN"), leftTimes[leftTimes.Count - 1]);
		}
		var nearestSpecialOffer = game_data.GetNearestSpecialOffer();
		if (nearestSpecialOffer != null)
		{
			var left = nearestSpecialOffer.start_date - GJCommon.current_timestamp;
			if (left >= 0)
			{
				CreateLocalNotification(30, GJL.L("NEW_OFFER_TXT"), GJL.L("NEW_OFFER_BTN"), left);
			}
		}
		List<CityObject> allBuildingCO = player.GetCurrentMap().GetAllBuildingCO(true);
		foreach (var building in allBuildingCO)
		{
			CreateLocalNotification(50, GJL.L("NOTIF_BUILD_READY", GJL.L(building.data.all_name)), GJL.L("NOTIF_BUILD_READY_BTN"), building.GetBuildLeftTime());
		}
		allBuildingCO = player.GetCurrentMap().GetAllBuildingCO(false);
		foreach (var upgrading in allBuildingCO)
		{
			CreateLocalNotification(60, GJL.L("NOTIF_UPGRADE_READY", GJL.L(upgrading.data.all_name)), GJL.L("NOTIF_UPGRADE_READY_BTN"), upgrading.GetUpgradeLeftTime());
		}
		var bestLowestTimeLeftPreset = GamePreset.GetBestLowestTimeLeftPreset();
		if (bestLowestTimeLeftPreset != null)
		{
			var key = string.Empty;
			switch (bestLowestTimeLeftPreset.bank_multiplyer)
			{
				case 2:
					key = "X2_ENDS_3H";
					break;
				case 3:
					key = "X3_ENDS_3H";
					break;
			}
			// Warns 3 hours (10800 s) before a x2 or x3 bank preset ends; any other multiplier
			// leaves the key empty.
			CreateLocalNotification(70, GJL.L(key), GJL.L(key + "_BTN"), bestLowestTimeLeftPreset.time_left - 10800);
		}
		if (player.first_play_time != -1 && game_data.day_reward.day_list.Count > 0)
		{
			for (var i = 0; i < game_data.day_reward.day_list.Count; i++)
			{
				// Seconds until each day-reward day, counted from the first play time; for day 3,
				// when 2 days have passed, this gives 86400 s.
				var secondsToReward = 86400 * game_data.day_reward.day_list[i] - (GJCommon.current_timestamp - player.first_play_time);
				if (secondsToReward > 0)
				{
					CreateLocalNotification(80, GJL.L("PLAY_TODAY_GET_REWARD"), GJL.L("PLAY_TODAY_GET_REWARD_BTN"), secondsToReward);
				}
			}
		}
		foreach (var info in player.leaderbords.leaderbords_info.Values)
		{
			if (!info.IsLive() && !info.IsFinished() && info.PayGroupIsOk())
			{
				var secondsToStart = info.start_date - GJCommon.current_timestamp;
				if (secondsToStart >= 60)
				{
					CreateLocalNotification(90, GJL.L("NOTIF_LB_START"), GJL.L("NOTIF_LB_START_BTN"), secondsToStart);
				}
			}
		}
		var liveLeaderbord = player.leaderbords.GetLiveLeaderbord();
		if (liveLeaderbord != null)
		{
			var now_sec = GJCommon.current_timestamp;
			var secondsToEnd = liveLeaderbord.end_date - now_sec;
			// A live leaderboard gets warnings 12 h, 3 h and 1 h before its end, each only if that
			// moment is still ahead.
			if (secondsToEnd - 43200 > 0)
			{
				CreateLocalNotification(100, GJL.L("NOTIF_LB_12H"), GJL.L("NOTIF_LB_12H_BTN"), secondsToEnd - 43200);
			}
			if (secondsToEnd - 10800 > 0)
			{
				CreateLocalNotification(110, GJL.L("NOTIF_LB_3H"), GJL.L("NOTIF_LB_3H_BTN"), secondsToEnd - 10800);
			}
			if (secondsToEnd - 3600 > 0)
			{
				CreateLocalNotification(120, GJL.L("NOTIF_LB_1H"), GJL.L("NOTIF_LB_1H_BTN"), secondsToEnd - 3600);
			}
		}
		Debug.LogWarning("Making notification for co count = " + player.fasted_co.Count);
		foreach (var fasted in player.fasted_co)
		{
			if (fasted.is_avtofasted > 0 && fasted.product_in_progress && fasted.order_in_production != null)
			{
				// Auto-fasted jobs notify one second after half of the order time has passed since
				// production started.
				var secondsToFast = fasted.order_in_production.order_time / 2 - (GJCommon.current_timestamp - fasted.product_start_time) + 1;
				CreateLocalNotification(130, GJL.L("PROD_AVTOFAST", GJL.L(fasted.data.all_name)), GJL.L("PROD_AVTOFAST_BTN"), secondsToFast);
			}
		}
	}

	/// <summary>
	/// Chooses the craft or order text and uses the remaining time of the soonest craft or of the
	/// running order.
	/// </summary>
	private void CreateCOProductNotification(COProduct obj)
	{
		if (obj.is_craft)
		{
			var minCraftLeftTimeProd = obj.GetMinCraftLeftTimeProd();
			CreateLocalNotification(20, GJL.L("NOTIF_CRAFT_READY_TXT", GJL.L(minCraftLeftTimeProd.order.name)), GJL.L("NOTIF_CRAFT_READY_BTN"), minCraftLeftTimeProd.GetProdLeftTime());
		}
		else
		{
			CreateLocalNotification(15, GJL.L("NOTIF_ORDER_READY_TXT", GJL.L(obj.order_in_production.name)), GJL.L("NOTIF_ORDER_READY_BTN"), obj.GetProductionLeftTime());
		}
	}

	/// <summary>
	/// Clears shown notifications and cancels each id scheduled by this instance, unless
	/// on_close_do_nothing is set.
	/// </summary>
	private void ClearNotifications()
	{
		Debug.Log("ClearNotifications");
		if (on_close_do_nothing)
		{
			return;
		}
		LocalNotification.ClearNotifications();
		for (var i = 0; i < notificationIDs.Count; i++)
		{
			LocalNotification.CancelNotification(notificationIDs[i]);
		}
		notificationIDs.Clear();
		Debug.Log("ClearNotifications DONE");
	}

	/// <summary>
	/// Skips delays of 10 s or less and any firing time between 23:00 and 09:00 local time. Within
	/// a run of calls with the same type, only the first per day of the month is kept; a new type
	/// resets the day list. Delays of 20 days or more are marked as used but not scheduled. For
	/// example, two buildings finishing on the same afternoon give one notification.
	/// </summary>
	public void CreateLocalNotification(int type, string body, string button, int seconds_shift)
	{
		if (seconds_shift <= 10)
		{
			return;
		}
		var now = DateTime.Now;
		var value = new TimeSpan(0, 0, seconds_shift);
		now = now.Add(value);
		if (now.Hour >= 23 || now.Hour < 9)
		{
			return;
		}
		if (type != last_notif_type)
		{
			last_notif_type = type;
			day_list.Clear();
		}
		var day = now.Day;
		if (day_list.Contains(day))
		{
			return;
		}
		day_list.Add(day);
		var timeSpan = TimeSpan.FromSeconds(seconds_shift);
		Debug.Log("[MainGame]: Try create LocalNotif");
		if (timeSpan.TotalDays < 20.0)
		{
			LocalNotification.SendNotification(notificationIDs.Count + 1, timeSpan, GJL.L("ANDROID_NOTIF_HDR"), body, new Color32(154, 205, 50, byte.MaxValue));
			notificationIDs.Add(notificationIDs.Count + 1);
			Debug.Log("[MainGame]: CreateLocalNotification(" + body + ", " + button + ", " + timeSpan.TotalHours + ")notificationIDs.Count:" + notificationIDs.Count);
		}
		else
		{
			Debug.Log("[MainGame]: NotificationDelay > 20 days");
		}
		Debug.Log("CreateLocalNotification(" + body + ", " + button + ", " + seconds_shift + ")");
	}

	/// <summary>
	/// Collects every drop still on the scene so nothing is lost when the app closes.
	/// </summary>
	public static void CollectAllDrop()
	{
		foreach (var item in GJIsoEngine.drop_on_scene)
		{
			if (item != null)
			{
				item.Collect();
			}
		}
	}

	public void OnApplicationExit()
	{
		Debug.Log("### OnApplicationQuit");
		MyOnAppClosed();
	}

	/// <summary>
	/// Ignored before loading completes; pausing closes the session and saves, and resuming goes
	/// through OnApplicationFocus.
	/// </summary>
	public void OnPauseApplication(bool pause)
	{
		Debug.Log("OnApplicationPause " + pause);
		if (!game_init_done)
		{
			return;
		}
		if (pause)
		{
			AppServer.StatisticsHelper.RegisterGameSessionClosed();
			MyOnAppClosed();
		}
		else
		{
			OnApplicationFocus();
		}
	}

	/// <summary>
	/// Retries the OBB check, then, once loaded, restarts the session, clears notifications and
	/// completes quest goals that were delayed.
	/// </summary>
	public void OnApplicationFocus()
	{
		Debug.Log("OnApplicationFocus");
		InitOBB();
		if (!game_init_done)
		{
			return;
		}
		AppServer.StatisticsHelper.RegisterGameSessionStarted();
		ClearNotifications();
		if (player != null && player.quests != null)
		{
			player.quests.CompleteDelayedQuestObjectives();
		}
	}

	/// <summary>
	/// Fading in starts fully black and clears the cover over 0.5 s; fading out goes the other way.
	/// BlackSquareFadeUpdate does the stepping from Update.
	/// </summary>
	public void StartFadeIn()
	{
		fading_black_square = true;
		black_square_fade_time_start = GJCommon.GetTicksInSeconds();
		black_square_fading_in = true;
		SetBlackSquareAlpha(1f);
	}

	public void StartFadeOut()
	{
		fading_black_square = true;
		black_square_fade_time_start = GJCommon.GetTicksInSeconds();
		black_square_fading_in = false;
		SetBlackSquareAlpha(0f);
	}

	/// <summary>
	/// Alpha at or below 0.01 hides the renderer; otherwise the tint alpha is half the value, so 1
	/// gives 0.5.
	/// </summary>
	public void SetBlackSquareAlpha(float a)
	{
		var component = black_square.GetComponent<Renderer>();
		if (a <= 0.01)
		{
			component.enabled = false;
			return;
		}
		component.enabled = true;
		component.material.SetColor("_TintColor", new Color(1f, 1f, 1f, a / 2));
	}

	/// <summary>
	/// Progress is elapsed time over 0.5 s; GJTween.GetLinearTween gets the start alpha, end alpha
	/// and progress, and the fade ends when progress reaches 1.
	/// </summary>
	private void BlackSquareFadeUpdate()
	{
		var progress = (GJCommon.GetTicksInSeconds() - black_square_fade_time_start) / 0.5f;
		var linearTween = GJTween.GetLinearTween(black_square_fading_in ? 1 : 0, black_square_fading_in ? 0 : 1, progress);
		SetBlackSquareAlpha(linearTween);
		if (progress >= 1f)
		{
			fading_black_square = false;
		}
	}

	/// <summary>
	/// The logo stays until Fire1 is pressed or 2 seconds pass, then the black cover fades out.
	/// </summary>
	private void ShowLogoStartUpdate()
	{
		if (Input.GetButton("Fire1") || GJCommon.GetTicksInSeconds() - show_logo_start_time > 2f)
		{
			showing_logo = false;
			StartFadeOut();
		}
	}

	/// <summary>
	/// Logo steps: phase 0 shows the first logo, phases 1 and 4 time its display, phase 3 swaps to
	/// the second logo, phase 6 frees the logo and starts the preloader. The listed device models
	/// at those exact resolutions draw the logo at 0.8 of the usual scale.
	/// </summary>
	private void OnLogoPhase()
	{
		var logoScale = 0f;
		if (SystemInfo.deviceModel == "iPhone7,1" && Screen.height == 1080 && Screen.width == 1920)
		{
			Debug.Log("iPhone 6+ magic");
			logoScale = GlobalPrefs.picture_1024_scale * 0.8f;
		}
		else if (SystemInfo.deviceModel == "iPhone8,1" && Screen.height == 1080 && Screen.width == 1920)
		{
			Debug.Log("iPhone 6s+ magic");
			logoScale = GlobalPrefs.picture_1024_scale * 0.8f;
		}
		else if ((SystemInfo.deviceModel == "iPhone9,2" || SystemInfo.deviceModel == "iPhone9,4") && Screen.height == 1080 && Screen.width == 1920)
		{
			Debug.Log("iPhone 7+ magic");
			logoScale = GlobalPrefs.picture_1024_scale * 0.8f;
		}
		else if ((SystemInfo.deviceModel == "iPad6,7" || SystemInfo.deviceModel == "iPad6,8") && Screen.height == 2048 && Screen.width == 2732)
		{
			Debug.Log("iPad Pro 12.9 magic");
			logoScale = GlobalPrefs.picture_1024_scale * 0.8f;
		}
		else
		{
			logoScale = GlobalPrefs.picture_1024_scale;
		}
		switch (logo_phase)
		{
			case 0:
				logo = new DynamicPicture("Preloader/logo_gg", string.Empty, remove_file: true, new Vector2(1024f, 1024f));
				logo.scale = logoScale;
				StartFadeIn();
				break;
			case 1:
			case 4:
				showing_logo = true;
				show_logo_start_time = GJCommon.GetTicksInSeconds();
				break;
			case 3:
				logo.Destroy();
				logo = new DynamicPicture("Preloader/logo_gamejam", string.Empty, remove_file: true, new Vector2(1024f, 1024f));
				logo.scale = logoScale;
				StartFadeIn();
				break;
			case 6:
				logo.Destroy();
				Resources.UnloadUnusedAssets();
				GC.Collect();
				iPreloader.Create(DoMainLoad, 10);
				StartFadeIn();
				white_square.GetComponent<Renderer>().enabled = true;
				white_square.GetComponent<Renderer>().material.SetColor("_TintColor", Color.black);
				break;
		}
	}

	/// <summary>
	/// Escape (the Android back key in Unity) with no window open shows the exit banner when it is
	/// fully loaded and its locale matches, or the exit dialog when no banner is loaded.
	/// </summary>
	private void CheckForBackKey()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && !WindowStacker.opened)
		{
			if (GamePreset.exitbanner != null && GamePreset.exitbanner.banner_all_loaded)
			{
				if (GamePreset.exitbanner.IsTargetLocaleOk())
				{
					WindowStacker.OpenWindow(delegate
					{
						Banner.ShowBanner(GamePreset.exitbanner);
					});
				}
			}
			else
			{
				ExitApplicationDialog.Show();
			}
		}
	}

	/// <summary>
	/// Frame loop with early exits in order: a timeScale of 0, the OBB wait, first-frame init, logo
	/// display, fading, preloader creation and a visible preloader. Only after these does game
	/// logic run, so no game window updates before DoMainLoad finishes. Crash-upload cleanup runs
	/// before the exits so finished uploads are always disposed.
	/// </summary>
	public override void Update()
	{
		if (Time.timeScale == 0f)
		{
			return;
		}
		ThreadUtility.Update();
		for (int i = listOfExceptions.Count - 1; i >= 0; i--)
		{
			WWW exception = listOfExceptions[i];
			if (exception.isDone)
			{
				exception.Dispose();
				listOfExceptions.RemoveAt(i);
			}
		}
		if (waiting_for_download_pack)
		{
			return;
		}
		if (waiting_for_first_start_init)
		{
			MainStartInit();
			return;
		}
		benchmark_frames++;
		if (AssetsVer.need_update)
		{
			AssetsVer.Update();
		}
		if (showing_logo)
		{
			ShowLogoStartUpdate();
			return;
		}
		if (fading_black_square)
		{
			BlackSquareFadeUpdate();
			return;
		}
		if (logo_phase < 1)
		{
			iPreloader.Create(DoMainLoad, 10);
			logo_phase++;
			return;
		}
		if (fading_black_square)
		{
			BlackSquareFadeUpdate();
			return;
		}
		if (FKAssetBundles.need_update)
		{
			FKAssetBundles.Update();
		}
		if (iPreloader.visible)
		{
			iPreloader.Update();
			return;
		}
		// Game scripts advance only when no quest-complete, achievement or level-up dialog is
		// shown, except during the tutorial or while a background picture is visible.
		if (QuestCompleteDialog.me == null && !NewAchievement.visible && !LevelUpDialog.visible || player.tutorial_active || BackgroundPictureCS.visible)
		{
			GameScriptEngine.Update();
		}
		GJCommon.UpdateTicks();
		GJGUIEngine.Update();
		base.Update();
		// Version rewards are checked once per run after the tutorial, whether or not one is
		// found.
		if (!ver_rew_shown && !player.tutorial_active)
		{
			var ver_rew = game_data.versions_rewards.GetRewByVersion();
			if (ver_rew.Count > 0)
			{
				WindowStacker.OpenWindow(delegate { VersionRewardDialog.OpenWindow(ver_rew); });
			}
			ver_rew_shown = true;
		}
		if (can_show_daily_bonus && !WindowStacker.opened && GameGUI.hud_really_visible)
		{
			can_show_daily_bonus = false;
			WindowStacker.OpenWindow(DailyBonusDialog.CreateDialog);
		}
		if (GameShop.shop_visible)
		{
			GameShop.Update();
		}
		if (GiftItemsDialog.visible)
		{
			GiftItemsDialog.Update();
		}
		if (FriendSelectDialog.visible)
		{
			FriendSelectDialog.Update();
		}
		if (InventoryDialog.visible)
		{
			InventoryDialog.Update();
		}
		if (QuestDialog.dlg_visible)
		{
			QuestDialog.Update();
		}
		if (CraftWindow.visible)
		{
			CraftWindow.Update();
		}
		if (Achievements.visible)
		{
			Achievements.Update();
		}
		if (CollectionsDialog.visible)
		{
			CollectionsDialog.Update();
		}
		if (SpecialOfferDialog.visible)
		{
			SpecialOfferDialog.Update();
		}
		if (Fairy.visible)
		{
			Fairy.me.Update();
		}
		if (LeaderboardDialog.visible)
		{
			LeaderboardDialog.me.Update();
		}
		if (OrdersWindow.visible)
		{
			OrdersWindow.Update();
		}
		RemoveJunkWindow.Update();
		SocialWindow.Update();
		if (FortuneWheel.visible)
		{
			FortuneWheel.Update();
		}
		else
		{
			FortuneWheel.BlinkUpdate();
		}
		if (DailyBonusDialog.visible)
		{
			DailyBonusDialog.Update();
		}
		if (player != null)
		{
			player.TryGiveDayRew();
		}
		QuestBar.Update();
		ProgressBar.Update();
		PopupText.Update();
		QuestIconTag.Update();
		Leaderboards.Update();
		BankWindowNew.UpdateBank();
		FriendsBuyRequestDialog.Update();
		FriendsRequestConfirmDialog.Update();
		GJParticleSystem.UpdateParticleSystems();
		GameGUI.Update();
		CastleBook.Update();
		WalkingChars.Update();
		Sound.Update();
		PushFactory.Update();
		BackgroundPicture.Update();
		// After 300 seconds of play, at level 15 or above with payment flag 0, the cross-promo ad
		// is shown once per run.
		if (GJCommon.GetTicksInSeconds() > 300f && player.level >= 15 && PaymentFlag.GetCurentFlag() == 0 && !cross_promo_showed)
		{
			VideoOffers.ShowCrossPromoTimeAd();
			cross_promo_showed = true;
		}
		// Every 20th frame refreshes item timers and leaderboards; above level 6 the fortune-wheel
		// button blinks while free spins remain.
		if (++frame_counter % 20 == 0)
		{
			ItemTimes.Update();
			Leaderboards.Every10FramesUpdate();
			if (player.level > 6)
			{
				GameGUI.scene_main.GetElementByName("main_3").blinking = player.unistorage.GetIntValueOrDefault("free_spins", 0) > 0;
			}
		}
		if (MarketDialog.me != null)
		{
			MarketDialog.me.UpdateLock();
		}
		if (need_prod_update)
		{
			ConectToServer();
		}
		// Queued purchases wait until billing is ready and exclusives are loaded, then run once.
		if (need_process_purchases_queue_after_init && billing.IsInited && global::RefFactory.exclusives_loaded)
		{
			need_process_purchases_queue_after_init = false;
			cache_purchases.ProcessQueue();
		}
		GamePreset.UpdateBanner();
		GamePreset.UpdateExitBanner();
		player.Update();
		if (castle_upgrade_animating)
		{
			DoCastleUpgradeAnimation();
		}
		// Input is turned back on each frame after loading, undoing the disable done in Start.
		MouseInput.is_enabled = true;
		if (++update_counter >= 5)
		{
			update_counter = 0;
			GameGUI.UpdateSpecialOfferCounters();
		}
		CheckForBackKey();
		// Restores game scripts when the player asks for it, preferring the player's decoded list
		// and otherwise the static restore_gamescripts text; each source is cleared after use.
		if (player.need_restore_gamescripts)
		{
			player.need_restore_gamescripts = false;
			if (player.restore_gamescriptsList != null)
			{
				GameScriptEngine.ToDecode(player.restore_gamescriptsList);
				player.restore_gamescriptsList = null;
			}
			else
			{
				GameScriptEngine.FromGJCode(restore_gamescripts);
				restore_gamescripts = string.Empty;
			}
		}
		Sound.OnLateUpdate();
		OnLateUpdate();
	}

	/// <summary>
	/// Sprite-pack loader given to the iso engine: a pack from the external bundle list wins over
	/// Resources. Loaded packs are registered and initialised; a missing pack is logged and null is
	/// returned.
	/// </summary>
	private static GJIsoPack InitSpritePack(string resource_name)
	{
		GJIsoPack pack;
		if (ExternalGFX.iso_objs_names != null && ExternalGFX.iso_objs_names.Contains(resource_name))
		{
			pack = ExternalGFX.iso_objs[ExternalGFX.iso_objs_names.IndexOf(resource_name)];
		}
		else
		{
			pack = GJCommons.LoadResource<GJIsoPack>(GJIsoPack.RESOURCES_PATH + "/" + resource_name);
		}
		if (pack == null)
		{
			Debug.LogError("Error loading pack: " + resource_name);
			return null;
		}
		GJIsoEngineBase.sprite_packs.Add(pack);
		pack.Init();
		return pack;
	}

	public static void OnTutorialEndTrigger()
	{
	}

	public static void ShowAllBubbles()
	{
		Debug.Log("ShowAllBubbles");
		GJIsoCityObject.bubbles_enabled = true;
	}

	/// <summary>
	/// Benchmark timing uses Unix time in seconds; frames are counted in Update. The FPS is frames
	/// divided by elapsed time, so 300 frames over 5 s gives 60, which is stored and passed to
	/// prefs.
	/// </summary>
	public void BenchmarkStart()
	{
		var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		var seconds = (DateTime.UtcNow - epoch).TotalMilliseconds;
		seconds /= 1000.0;
		Debug.Log("Benchmark t = " + seconds);
		benchmark_start_time = seconds;
		benchmark_frames = 0;
	}

	public void BenchmarkEnd()
	{
		var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		var seconds = (DateTime.UtcNow - epoch).TotalMilliseconds;
		seconds /= 1000.0;
		Debug.Log("Benchmark t = " + seconds);
		var elapsed = seconds - benchmark_start_time;
		var fps = Convert.ToSingle(benchmark_frames / elapsed);
		UnityEngine.PlayerPrefs.SetFloat("benchmark_fps", fps);
		prefs.ProcessBenchmarkFPS(fps);
		Debug.LogWarning("Benchmark FPS: " + fps + " (t = " + elapsed + ", frames = " + benchmark_frames + ")");
	}

	/// <summary>
	/// Does nothing until the instance exists.
	/// </summary>
	public static void ShowWaitingCircle(bool show)
	{
		if (instance == null)
		{
			return;
		}
		instance.waiting_circle.SetActive(show);
	}

	public static void HideAllBubbles()
	{
		Debug.Log("HideAllBubbles");
		GJIsoCityObject.bubbles_enabled = false;
	}

	/// <summary>
	/// Packs a dotted version into one float: major * 10 + minor / 10 + patch / 10000, so "1.2.3"
	/// becomes 10.2003. A fourth part is ignored; forms other than 2 to 4 parts log an error and
	/// give 0.
	/// </summary>
	public static float VersionToFloat(string v)
	{
		if (v == null)
		{
			v = string.Empty;
		}
		var parts = v.Split('.');
		switch (parts.Length)
		{
			case 3:
			case 4:
				return float.Parse(parts[0]) * 10f + float.Parse(parts[1]) / 10f + float.Parse(parts[2]) / 10000f;
			case 2:
				return float.Parse(parts[0]) * 10f + float.Parse(parts[1]) / 10f;
			default:
				Debug.LogError("Can't parse version to float: " + v);
				return 0f;
		}
	}

	/// <summary>
	/// Reverses VersionToFloat: 10.2003 gives "1." then, as 10.2003 % 10 floors to 0, no extra
	/// digit, then 2003 split into "2." and "3", i.e. "1.2.3". For 11.2 the minor digit 1 is added,
	/// giving "1.12.0".
	/// </summary>
	public static string VersionToString(float v)
	{
		var stringBuilder = new StringBuilder();
		stringBuilder.Append(Mathf.FloorToInt(v / 10f)).Append(".");
		var minor = Mathf.FloorToInt(v % 10f);
		if (minor != 0)
		{
			stringBuilder.Append(minor);
		}
		var fraction = v - Mathf.FloorToInt(v);
		fraction = Mathf.Round(fraction * 10000f);
		fraction = Mathf.RoundToInt(fraction);
		stringBuilder.Append(Mathf.FloorToInt(fraction / 1000f)).Append(".");
		stringBuilder.Append(Mathf.FloorToInt(fraction % 1000f));
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Marks every achievement progress item as uploaded; the action string is not read.
	/// </summary>
	public static void OnReportSuccessfulAchievements(string action)
	{
		foreach (var item in player.achievment_progress.items)
		{
			item.uploaded = true;
		}
	}
}
