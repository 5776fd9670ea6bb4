/*
 * Tracks versions of downloadable asset bundles and drives their loading from a per-frame loop.
 * Each instance maps bundle names to float versions, and static fields hold the loader state.
 * Start resets the flags. On its first call, Update loads the saved versions and local resources
 * and requests the remote version list. Once that request finishes, Update parses the list into
 * new_assets, or falls back to cur_assets, and queues one cached download per bundle. Later calls
 * poll CheckLoaded until every download is done, then apply the bundles and save cur_assets. The
 * version text is split on pipes, and its bundle field holds name:version[:minimum build] entries
 * joined by semicolons.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using NorteNia.Utilities;

public class AssetsVer  {

	public const string VERSIONS_FILENAME = "versions_new_3"; //android ver (google play | amazon)
	/// <summary>
	/// Subtracted by Time.deltaTime in Update, and assigned to error_timeout by CheckLoaded after a
	/// bundle download reports an error.
	/// </summary>
	private const float ERROR_TIMEOUT_FRAMES = 5; //задержка между попытками
	private const bool IGNORE_BUNDLES_IN_EDITOR = false;// Client side debug mode

    private const string ASSETS_URL = "http://static.assets.example/bundles/android/";

	public static float BUILD_VERSION = 1.043f;
	public static float GAME_DATA_BUILD_VERSION = 1.23f;
	
	public static string IOS_DOWNLOAD_LINK = string.Empty;
	public static string ANDROID_DOWNLOAD_LINK = string.Empty;

    public static float ADS_VERSION = 0;


	public static float LAST_BUILD_VERSION = 0;

	/// <summary>
	/// Parallel to www_names: index i in both refers to the same bundle, which is how CheckLoaded
	/// maps a finished download back to its name.
	/// </summary>
	public static List<WWW> wwws = new List<WWW>();
	private static List<string> www_names = new List<string>();

	private static bool loaded_vers = false;
	private static bool loading_vers = false;
	private static WWW www_new_ver;
	
	/// <summary>
	/// Bundle name to version. Keys come from FromGJCode or SetAssetVer.
	/// </summary>
	public Dictionary<string, float> assets = new Dictionary<string, float>();
	
	
	public static bool need_update = false;
	public static bool all_done = false;
	public static float error_timeout = 0;
	/// <summary>
	/// True when the remote list was accepted and new_assets was built from it; false when the
	/// saved versions are used instead.
	/// </summary>
	public static bool loaded_versions_txt = false;//были заагруженны новый версии ассетов
	
	/// <summary>
	/// new_assets holds this run's remote list, and cur_assets holds the versions persisted under
	/// assets_ver. CheckLoaded copies each successfully loaded bundle's version from new_assets
	/// into cur_assets.
	/// </summary>
	public static AssetsVer new_assets;
	public static AssetsVer cur_assets;

    /// <summary>
    /// Makes repeated Start calls return early so they cannot reset the loader mid-run; nothing
    /// shown sets it back to false.
    /// </summary>
    private static bool started = false;

    public static void Start()
    {
        if (started)
            return; // use this to workaround singleton pattern 
        
        started = true;

        Debug.Log("AssetsVer.Start");

        all_done = false;
        need_update = true;
		loading_vers = loaded_vers = false;

        wwws = new List<WWW>();
        www_names = new List<string>();

    }


    /// <summary>
    /// Works in phases across calls. The first call starts the requests and returns. Later calls
    /// return until the version request is done, then pick a bundle list and set loaded_vers. After
    /// that, each call polls CheckLoaded and, once it succeeds, marks the run complete and saves
    /// cur_assets.
    /// </summary>
    public static void Update()
    {
		if (error_timeout >= 0) {
			error_timeout -= Time.deltaTime;
		}

        if (!loaded_vers) {
            
			//начинаем загружать www ассетов
			if (!loading_vers) {
				
                Debug.Log("Assets: Begin load www");

				LoadCurVersions();
				LoadLocalAssets();
				
				loading_vers = true;

				// The random query value makes each request URL different, so a cached copy of the
				// list is not reused.
				www_new_ver = new WWW( "http://payment.assets.example/" + VERSIONS_FILENAME + ".txt" + "?r=" + new System.Random().Next(1,99999999) );
				error_timeout = 60;
				return;
			}
			
			//устанавливаем новые ассеты
            if (www_new_ver == null)
            {
                Debug.LogError("www_new_ver is null!");
				loading_vers = false;
                return;
            }

            bool is_error = false;

            if (!is_error)
            {
                if (!www_new_ver.isDone)
                { 
                    return;
                }
            }

			

            // Accepts the remote list when the request has no error text. The second test also
            // accepts a finished request whose text is null or contains an HTML doctype;
            // FromGJCode then leaves the map empty, so no bundles are queued.
            if ((!is_error && (www_new_ver.error == null || www_new_ver.error == string.Empty)) || (www_new_ver.isDone && (www_new_ver.text == null || www_new_ver.text.IndexOf("<!DOCTYPE") != -1)))
            {
                Debug.Log("Assets: new");
				new_assets = new AssetsVer();
				new_assets.FromGJCode(www_new_ver.text ?? string.Empty);
				loaded_versions_txt = true;
                AssetsVer.LoadAllAssets(new_assets);
				
                // Records that a remote list has been accepted at least once; the fallback branch
                // checks this key.
                PlayerPrefs.SetInt("ever_loaded_vers", 1);

                
            }
            else
            {
                loaded_versions_txt = false;
                Debug.Log("Loading current assets");
                AssetsVer.LoadAllAssets(cur_assets);

                // On a device that has never accepted a remote list, this returns without setting
                // loaded_vers. Every later Update then repeats this fallback branch on the same
                // finished request.
                if (!PlayerPrefs.HasKey("ever_loaded_vers"))
                {

                    return;
                }
            }



            
			loaded_vers = true;
            return;
        } else if (loaded_vers) {
            Debug.Log("loaded_vers");

            if (!CheckLoaded()) {
                return;
            }

            Debug.Log("loaded_vers : all ok");

			MainGame.need_to_load_assets_anyway = false;
            MainGame.already_loaded = true;
            need_update = false;
            all_done = true;
			
			cur_assets.Save();
        }
	}

	//загружаем ресурсы которые лежат локально
	private static void LoadLocalAssets(){
        Debug.Log("LoadLocalAssets");
		MainGame.game_data = GJCommons.LoadResource<GameData>("GameBalanceData");

		string locale_code = GJL.GetLocaleCode();
		if( !GJL.langs.ContainsKey(locale_code) ) {
			GJL.langs.Add( locale_code, GJCommons.LoadResource<GJL>("Locales/lng_" + locale_code) );
		}
	}
	

	
	/// <summary>
	/// Always replaces cur_assets with a new instance, filled from the saved assets_ver string when
	/// that key exists. This keeps cur_assets non-null for LoadAllAssets and CheckLoaded.
	/// </summary>
	private static void LoadCurVersions() {
        Debug.Log("LoadCurVersions");
		cur_assets = new AssetsVer();
		
		if( !PlayerPrefs.HasKey("assets_ver") ) {
			return;
		}
		
		string s = PlayerPrefs.GetString("assets_ver");
		cur_assets.FromGJCode( s );
	}


    /// <summary>
    /// Rebuilds the download queue from a version map. It skips retina and ipad graphics,
    /// main_bundle, and balance bundles older than GAME_DATA_BUILD_VERSION. A null map only clears
    /// the queue, and CheckLoaded then finds nothing to wait for.
    /// </summary>
    private static void LoadAllAssets(AssetsVer a)
    {
        Debug.Log("LoadAllAssets");

        wwws.Clear();
        www_names.Clear();

        if (a == null)
        {
            Debug.LogError("AssetsVer is null");
            return;
        }

        if(a.assets == null){
            
            Debug.LogError("AssetsVer.assets is null");
            return;
        }

        foreach (string ass_name in GJCS.GetKeysOfDictStringFloat(a.assets))
        {
			
            if( IsRetinaGFXName( ass_name ) ) {
                continue;
            }
			
			if( ass_name == "ipad1_gfx" ) {
				continue;
			}
			
			if( ass_name == "ipad_gfx" ) {
				continue;
			}
			
			if( ass_name == "balance" || ass_name == "balance_data" ){
				// A balance entry is fetched only if its version is at least
				// GAME_DATA_BUILD_VERSION; for example, 1.2 is skipped against 1.23, while 1.3 is
				// fetched.
				if( GAME_DATA_BUILD_VERSION > a.assets[ass_name] ){
					continue;
				}
			}
			
			
			
			//не будем фетчить main бандл
			if( ass_name == "main_bundle" ){ 
				continue;
			}
			
			
			
            // The cache version is the float scaled by 1000 and truncated, so 2.5 becomes 2500; a
            // changed listed version therefore makes the cache download again.
            int ver = (int)(a.assets[ass_name] * 1000.0f);

            wwws.Add(WWW.LoadFromCacheOrDownload(ASSETS_URL + ass_name + ".bdl", ver));
			
            
            Debug.Log("LoadFromCacheOrDownload(\"" + AssetsVer.ASSETS_URL + ass_name + ".bdl\", ver " + a.assets[ass_name] + "), ver = " + ver);
            // Added right after the download so the two lists stay aligned by index.
            www_names.Add(ass_name);
        }
    }
	
	
	/// <summary>
	/// The length test returns false early for names shorter than the ten-character prefix.
	/// </summary>
	public static bool IsRetinaGFXName( string s ) {
		if( s.Length < 10 ) {
			return false;
		}
		
		return s.StartsWith("retina_gfx");
	}
	
	private static AssetBundle balance_bundle = null;
	private static AssetBundle gfx_bundle = null;

	/// <summary>
	/// Returns false while any download is unfinished. Once all are done it processes them and
	/// returns true, even if some failed. Failed downloads set error_timeout; successful ones are
	/// routed by name into the bundle slots.
	/// </summary>
	private static bool CheckLoaded() {
		foreach (WWW ww in wwws) {
			if (ww == null || !ww.isDone) {
				Debug.Log("CheckLoaded returning, waiting for: " + ww.url);
				return false;
			}
		}
        Debug.Log("CheckLoaded #2");
		
		balance_bundle = null;
		gfx_bundle = null;
		
        for (int i = 0; i < wwws.Count; i++)
        {
			WWW ww = wwws[i];
			
			if (ww == null) {
				continue;
			}
			
			if (ww.error != null && ww.error != string.Empty) {
				Debug.LogWarning("Error loading asset bundle: " + ww.error + ", URL: " + ww.url);
				error_timeout = ERROR_TIMEOUT_FRAMES;
			} else {
				if (ww.assetBundle == null) {
					continue;
				}

				// Versions are copied into cur_assets only when a remote list was parsed, and only
				// for bundles that actually loaded, so a failed download keeps its old saved
				// version.
				if (new_assets != null) {
					AssetsVer.cur_assets.SetAssetVer(www_names[i], AssetsVer.new_assets.assets[www_names[i]]);
				}

				Debug.Log("Processing bundle: " + www_names[i]);
				
				switch( www_names[i] ){
					case "balance":
					case "balance_data":
						balance_bundle = ww.assetBundle;
						break;
					case "gfx":
					case "graphics":
						gfx_bundle = ww.assetBundle;
						break;
					case "retina_gfx":
					case "ipad1_gfx":
					case "ipad_gfx":
					case "ipad_gfx_new":
						MainGame.custom_gfx_assetbundle = ww.assetBundle;
						break;
					case "main_bundle" : 	
						GJIsoEngineBase.main_bundle = ww.assetBundle;
						if( GJIsoEngineBase.main_bundle != null ){
							PlayerPrefs.SetInt( "was_started", 1 );
						}
						break;
					default:
						if( AssetsVer.IsRetinaGFXName( www_names[i] ) ) {
							MainGame.custom_gfx_assetbundle = ww.assetBundle;
						}
						break;
				}//switch
			}
        }



        Debug.Log("---------------- Bundle loading complete ----------------");
		
		
		// Loading from bundles needs both bundles, a nonzero LAST_BUILD_VERSION (which FromGJCode
		// sets only when its input has at least four pipe fields) and a build not older than it.
		// For example, BUILD_VERSION 1.043 against 1.05 skips this block.
		if( gfx_bundle != null && balance_bundle != null && LAST_BUILD_VERSION != 0 && BUILD_VERSION >= LAST_BUILD_VERSION ) {
			//грузим ресы из бандла
			
			
			MainGame.game_data = GJCommons.LoadAssetOfType<GameData>( balance_bundle, "GameBalanceData" );
			
			foreach( string i in GJL.AVAILABLE_LOCALES ) {
				GJL.langs[i] = GJCommons.LoadAssetOfType<GJL>( balance_bundle, "lng_" + i );
			}
			
			string c;
			exAtlas a;
			
			//load exatlases
			int c_index = 0;
			// Probes cobjs_u_1, cobjs_u_2 and so on, stopping at the first missing name, so atlas
			// numbering must have no gaps. When ETC textures are enabled, the _ETC variant is used
			// if it exists.
			while( true ) {
				c_index ++;
				c = "cobjs_u_" + c_index;
				
				if( GJCommon.USE_ETC_TEXTURES && gfx_bundle.Contains( c + "_ETC" ) ) {
					c += "_ETC";
				}
				
				if( !gfx_bundle.Contains( c ) ) { 
					break;
				}
				
				a = GJCommons.LoadAssetOfType<exAtlas>( gfx_bundle, c );
				Debug.Log( "Using external bundle " + c );
				ExternalGFX.cobjs.Add( a );
			}
			
			
			c_index = 0;
			while( true ) {
				c_index ++;
				c = "gui_u_" + c_index;
				
				// The _retina suffix is added before the ETC check, so at factor 2 the name tried
				// first is gui_u_N_retina_ETC, then gui_u_N_retina.
				if( GlobalPrefs.retina_factor >= 2 ) {
					c += "_retina";
				}
				
				if( GJCommon.USE_ETC_TEXTURES && gfx_bundle.Contains( c + "_ETC" ) ) {
					c += "_ETC";
				}
				
				if( !gfx_bundle.Contains( c ) ) { 
					break;
				}
				
				a = GJCommons.LoadAssetOfType<exAtlas>( gfx_bundle, c );
				ExternalGFX.gui.Add( a );
				Debug.Log( "Using external bundle " + c );
				
				GJGUIEngine.LoadAtlas( a );
			}
			
			GJIsoPack pack;
			
			//load iso objs
			c_index = 0;
			while( true ) {
				c_index ++;
				c = "isoobjs_" + c_index;
				if( !gfx_bundle.Contains( c ) ) { 
					break;
				}
				
				pack = GJCommons.LoadAssetOfType<GJIsoPack>( gfx_bundle, c );
				// A failed load skips only this index; probing continues with the next number.
				if( pack == null ) {
					Debug.LogError( "Error loading " + c + " from bundle!" );
					continue;
				}
				
				ExternalGFX.iso_objs.Add( pack );
				ExternalGFX.iso_objs_names.Add(c); 
				Debug.Log( "Using external isoobjs: \"" + c + "\"" );
			}
			a = null;
		}
		
		balance_bundle = null;
		gfx_bundle = null;
		return true;
	}



    /// <summary>
    /// Persists only the map; LoadCurVersions reads it back on the next run.
    /// </summary>
    public void Save()
    {
        PlayerPrefs.SetString("assets_ver", ToGJCode());
    }
	
	
	/// <summary>
	/// Inserts the name or overwrites its version, so duplicate names never throw here.
	/// </summary>
	public void SetAssetVer( string name, float ver ) {
		if( !this.assets.ContainsKey(name) ) {
			this.assets.Add( name, ver );
		} else {
			this.assets[name] = ver;
		}
	}
	
	/// <summary>
	/// Writes name:version pairs joined by semicolons with no pipes, for example
	/// gfx:1.5;balance:1.2. The float is written with the current culture, which the
	/// culture-dependent fallback parse in FromGJCode matches.
	/// </summary>
	public string ToGJCode() {
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		foreach( string v in GJCS.GetKeysOfDictStringFloat(assets) ) {
			if( sb.Length > 0 ) {
				sb.Append(";");
			}
			sb.Append( v ).Append(":").Append( assets[v] );
		}
		return sb.ToString();
	}
	
	/// <summary>
	/// Clears the map first, so an empty string or an HTML page leaves it empty and changes no
	/// static fields.
	/// </summary>
	public void FromGJCode(string s) {
		assets.Clear();
		if( s.Length == 0 ) {
			return;
		}

        if (s.IndexOf("<!DOCTYPE") != -1) { 
            return;
        }


		s = s.Replace("\n", string.Empty).Replace("\r", string.Empty);
		
		string[] sp = s.Split( "|"[0] );
		int spart = 0;
		
		//получаем список бандлов
		
		spart = 14;
		if( spart >= sp.Length ) {
			spart = 0;//DEPRECATED но пусть останется
		} 
		
		string[] bundles = sp[spart].Split(";"[0]);
		foreach(string bundle_g in bundles) {
			if( bundle_g.Length == 0 ) {
                
				continue;
			}
			string[] s2 = bundle_g.Split(":"[0]); 
			try{
                // An entry without a colon throws here, and the catch logs it and moves on. A
                // duplicate name throws at Add, so the first occurrence is kept.
                string value_data = s2[1];

                if (value_data.Contains("/"))
                {
                    throw new Exception("Wrong character / found!");
                }

                //провека версии клиента
                if ( s2.Length > 2 &&  AssetsVer.BUILD_VERSION < MainGame.VersionToFloat( s2[2] ) ){ 
					continue;
				}
				
				float ver;
				// Tries the invariant culture first. If that fails, float.Parse uses the current
				// culture and throws into the catch when it also fails.
				if( !float.TryParse( value_data, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out ver ) ) {
					ver = (float)( float.Parse(value_data ) );
				}
				assets.Add( s2[0], ver );
                
                

			} catch ( Exception e ) {
				Debug.LogError( "Error parsing asset version: " + e + ", value = " + bundle_g );
			}
		}
		
		
		
		// Fields 3, 4 and 10 carry the latest build, the download link and the ads version. A
		// shorter list returns early and leaves the earlier static values as they were.
		if( sp.Length < 4 ) {
			return;
		}


        LAST_BUILD_VERSION = MainGame.VersionToFloat(sp[3]);

		if( sp.Length >= 5 ) {
			ANDROID_DOWNLOAD_LINK = sp[4];
		}
        if( sp.Length > 10 ) {
            ADS_VERSION = MainGame.VersionToFloat(sp[10]);
        }


        Debug.Log("Loaded assets versions: " + LAST_BUILD_VERSION + ", download link: " + ANDROID_DOWNLOAD_LINK + ", spart = " + sp.Length + ", s.Length = " + s.Length);
	}

	
	/// <summary>
	/// Prompts only when a live new-version preset exists, no tutorial is active and the preset's
	/// version is above BUILD_VERSION. While SimpleWindow.me is set, the prompt is queued through
	/// GJTimer with a time of 5 instead of opening at once.
	/// </summary>
	public static void CheckForUpdate() {
        Debug.Log("CheckForUpdate, MainGame.show_daily_bonus = " + MainGame.show_daily_bonus);
		GamePreset p = MainGame.game_data.GetLivePresetOfType(GamePreset.PRESET_TYPE_NEW_VERSION);
		if( p != null && !MainGame.player.tutorial_active && MainGame.VersionToFloat(p.Data.GetString("version")) > AssetsVer.BUILD_VERSION ) {
            if (SimpleWindow.me != null)
            {
                GJTimer.AddTimer( 5, ShowUpdateAvailableWindowOnTime );
            }
            else
            {
                ShowUpdateAvailableWindowOnTime();
            }
			
		}
	}
	
	static void ShowUpdateAvailableWindowOnTime() {
		WindowStacker.OpenWindow( ShowUpdateAvailableWindow );
	}

	/// <summary>
	/// Looks up the preset again when the window stack runs this, so nothing opens if the preset is
	/// gone by then. The forced flag comes from the preset data.
	/// </summary>
	static void ShowUpdateAvailableWindow() {

        //открываем для всех

		GamePreset p = MainGame.game_data.GetLivePresetOfType(GamePreset.PRESET_TYPE_NEW_VERSION);
		if( p != null ) {
			new NewVersionWindow( p.Data.GetBool("forced") );
		}
	}

	public static void DownloadNewVersion( SimpleWindow win ){
		string link = "https://play.google.com/store/apps/details?id=com.example.game";
		Application.OpenURL( link );
	}
}
