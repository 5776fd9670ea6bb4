/*
 * Chooses graphics and layout settings for the running device when constructed. The constructor
 * starts from screen-based picture and dialog scales and applies a base low-effects setup. It then
 * picks a phone, large-phone or large-tablet setup from screen height and diagonal, forces ETC
 * textures, and finally rescales many static dialog and input constants by
 * GlobalPrefs.retina_factor. The setups work mostly by assigning static fields of other classes
 * and of GlobalPrefs. Several chain into each other, so later calls override earlier values.
 */
using UnityEngine;
using System;

[System.Serializable]
public class GamePreferences
{
	public const string GAME_REVIEW_URL = "https://apps.example/details?id=com.example.game";
	public const string GAME_STORE_URL = "https://apps.example/details?id=com.example.game";
	public const string FACEBOOK_GROUP_URL = "https://social.example/game_page";
	public const string INSTAGRAM_URL = "https://photos.example/game_official";
	public const string CHEETOS_URL = "http://promo.example/?mobId=\u0430\u0439\u0434\u0438&appId=MOBILE_GAME_FAIRY_KINGDOM";

	public bool particle_fog_of_war = true;
	public bool particle_clouds = true;

	/// <summary>
	/// Picks one of two city object ids by particle_fog_of_war; the constructor's base setup leaves
	/// that flag false.
	/// </summary>
	public int fog_of_war_co_id {get { return particle_fog_of_war ? 9104 : 9114; }}
	
	public bool retina_drop;
	public bool retina_shop_icons;

	public string GUI_ATLASES_PATH = string.Empty;
	public string MAIN_GUI_ATLAS_NAME = "gui_atlas";
	public string MAIN_GUI_ATLAS_NAME_4 = "gui_atlas_4";
	
	public string star_blast_suffix = string.Empty;

	public string popup_prefab_name = "Popup text prefab txt";
	public string bonus_prefab_name = "Bonus text prefab txt";

	public string GUI_SCENES_PATH = string.Empty;
	public string GUI_SCENES_PATH_ROOT = string.Empty;

	/// <summary>
	/// The atlas loading routine chosen by the device setups. Each setup that assigns it replaces
	/// the previous choice, so the last one run wins.
	/// </summary>
	public System.Action custom_atlases_loader;
	
	public bool load_gui_4 = true;

	public bool minimalistic_hud;
	public float cam_size_divider = 1;
	public float world_zoom_factor = 1;
	
	public bool is_480;
	public static bool is_iPhone = false;
	public bool is_ipad_1;
	
	public bool full_hd_phone;
	
	public int device_id;
	
	/// <summary>
	/// Order matters here. Scale bases come from the screen, device setups then adjust or replace
	/// them, and the texture flags are fixed. DoAfterInit multiplies layout constants last, so it
	/// sees the final retina_factor and the base values the setups assigned.
	/// </summary>
	public GamePreferences()
	{
		Debug.Log("GC.GetTotalMemory: " + GC.GetTotalMemory(false));
		
		// Set from the screen size before the device setups, which scale or replace them, e.g. a
		// 1280x800 screen starts at 1.25 and 0.78125.
		GlobalPrefs.picture_1024_scale = Screen.width / 1024f;
		GlobalPrefs.maskot_dialog_scale = 	Screen.height / 1024f;
		
		Init_GalaxyTab2();
		
		if(SystemInfo.graphicsDeviceName.IndexOf("PowerVR") != -1)
		{
			if(SystemInfo.graphicsDeviceName.IndexOf("SGX 540") != -1 || SystemInfo.graphicsDeviceName.IndexOf("SGX 53") != -1 || SystemInfo.graphicsDeviceName.IndexOf("SGX 52") != -1)
			{
				Init_GalaxyTab2();
			}
		}
		// At most one branch runs. A height of 600 or less takes the phone setup, as does a height
		// up to 720 with a diagonal of 6 or less. A taller small-diagonal screen takes the
		// large-phone setup, and a larger device at least 1400 high takes the large-tablet setup.
		// Anything else keeps only the base setup here.
		if(GJScreenCore.height <= 600)
		{
			Init_iPhone4();
		}
		else if(GJScreenCore.GetDialonalSize() <= 6)
		{
			if(GJScreenCore.height <= 720) 
				Init_iPhone4();
			else
				Init_FullHDPhone();
		}
		else if(GJScreenCore.height >= 1400)
		{
			// qHD, HD and Full HD for 7-10" tablets
			Init_FullHDAndroidPad();
		}		
		
		bool android_aton_below_540 = true;
		
		GJCommon.PVR_SUPPORTED = false;
		GJCommon.USE_ETC_TEXTURES = true;
		
		GJCommon.PVR_SUPPORTED = false;
		GJCommon.USE_ETC_TEXTURES = true;

		// With ETC textures on, PVR is switched off and the default shader becomes the ETC
		// alpha-blended one.
		if(GJCommon.USE_ETC_TEXTURES)
		{
			GJCommon.PVR_SUPPORTED = false;
            GJCommon.DEFAULT_SHADER_NAME = "ex2D/Alpha Blended ETC";
		}


		// Heights of 540 or less also get the small-screen setup. It reruns Init_iPhone4 on top of
		// the branch above, then shrinks the GUI against a 640-pixel reference height.
		if(GJScreenCore.height <= 540 && android_aton_below_540)
		{
			Init_Android480();
		}
		DoAfterInit();
		
		DynAtlasLibrary.USE_ETC = GJCommon.USE_ETC_TEXTURES;
		Debug.Log("GFX init done. " +
			"cam_size_divider = " + cam_size_divider + ", maskot_dialog_scale = " + GlobalPrefs.maskot_dialog_scale + 
			", Preloader.scale = , maskot_dialog_scale = " + GlobalPrefs.maskot_dialog_scale + ", retina_factor = " + GlobalPrefs.retina_factor +
			", pic_1024 = " + GlobalPrefs.picture_1024_scale +
			", screen: + " + Screen.width + "x" + Screen.height);
	}
	
	/// <summary>
	/// Scales the static pixel sizes and offsets of the shop, inventory, quest, orders, craft,
	/// achievement, offer, collection, leaderboard, friend and market dialogs by retina_factor,
	/// truncating to int. With a factor of 2, a 350-pixel shop item becomes 700. The values are
	/// changed in place, so each run multiplies them again.
	/// </summary>
	void DoAfterInit()
	{	
		GameShop.ITEMS_X = (int)(GameShop.ITEMS_X * GlobalPrefs.retina_factor);
		GameShop.ITEMS_Y = (int)(GameShop.ITEMS_Y * GlobalPrefs.retina_factor);
		GameShop.ITEM_WIDTH = (int)(GameShop.ITEM_WIDTH * GlobalPrefs.retina_factor);
		GameShop.ITEM_HEIGHT = (int)(GameShop.ITEM_HEIGHT * GlobalPrefs.retina_factor);
		GameShop.ITEMS_CLIP_PADDING_X = (int)(GameShop.ITEMS_CLIP_PADDING_X * GlobalPrefs.retina_factor);
		GameShop.ITEMS_CLIP_DX = (int)(GameShop.ITEMS_CLIP_DX * GlobalPrefs.retina_factor);
		
		GameShop.RING_POS_Y = (int)(GameShop.RING_POS_Y * GlobalPrefs.retina_factor);
		// Only a factor of exactly 2 adds the extra 35 pixels to the ring position.
		if(GlobalPrefs.retina_factor == 2)
		{
				GameShop.RING_POS_Y += 35;			
		}
		
		GameShop.SHOP_INFO_Y = (int)(GameShop.SHOP_INFO_Y * GlobalPrefs.retina_factor);
		
		InventoryDialog.ITEMS_X = (int)(InventoryDialog.ITEMS_X * GlobalPrefs.retina_factor);
		InventoryDialog.ITEMS_Y = (int)(InventoryDialog.ITEMS_Y * GlobalPrefs.retina_factor);
		InventoryDialog.ITEM_WIDTH = (int)(InventoryDialog.ITEM_WIDTH * GlobalPrefs.retina_factor);
		InventoryDialog.ITEM_HEIGHT = (int)(InventoryDialog.ITEM_HEIGHT * GlobalPrefs.retina_factor);
		InventoryDialog.CUT_RECT_PADDING = (int)(InventoryDialog.CUT_RECT_PADDING * GlobalPrefs.retina_factor);
		
		QuestDialog.ITEMS_X = (int)(QuestDialog.ITEMS_X * GlobalPrefs.retina_factor);
		QuestDialog.ITEMS_Y = (int)(QuestDialog.ITEMS_Y * GlobalPrefs.retina_factor);
		QuestDialog.ITEM_HEIGHT = (int)(QuestDialog.ITEM_HEIGHT * GlobalPrefs.retina_factor);
		
		QuestBar.PADDING_Y = (int)(QuestBar.PADDING_Y * GlobalPrefs.retina_factor);
		
		// Zoom limits and bird parallax are divided rather than multiplied, so a maximum zoom of
		// 1.3 at factor 2 becomes 0.65.
		GJIsoEngine.MAX_ZOOM /= GlobalPrefs.retina_factor;
		GJIsoEngine.MIN_ZOOM /= GlobalPrefs.retina_factor;
		
		OrdersWindow.ITEM_HEIGHT = (int)(OrdersWindow.ITEM_HEIGHT * GlobalPrefs.retina_factor);
		OrdersWindow.ITEM_WIDTH = (int)(OrdersWindow.ITEM_WIDTH * GlobalPrefs.retina_factor);
		
		OrdersWindow.ITEMS_X = (int)(OrdersWindow.ITEMS_X * GlobalPrefs.retina_factor);
		OrdersWindow.ITEMS_Y = (int)(OrdersWindow.ITEMS_Y * GlobalPrefs.retina_factor);
		
		CraftWindow.ITEMS_X = (int)(CraftWindow.ITEMS_X * GlobalPrefs.retina_factor);
		CraftWindow.ITEMS_Y = (int)(CraftWindow.ITEMS_Y * GlobalPrefs.retina_factor);
		CraftWindow.ITEMS_INTERVAL = (int)(CraftWindow.ITEMS_INTERVAL * GlobalPrefs.retina_factor);
		
		Birds.PARALLAX_K /= GlobalPrefs.retina_factor;
		
		GJIsoMouseInput.MOVE_TRESHOLD = (int)(GJIsoMouseInput.MOVE_TRESHOLD * GlobalPrefs.retina_factor);
		
		Achievements.ITEMS_INTERVAL = (int)(Achievements.ITEMS_INTERVAL * GlobalPrefs.retina_factor);
		Achievements.ITEMS_X = (int)(Achievements.ITEMS_X * GlobalPrefs.retina_factor);
		Achievements.ITEMS_Y = (int)(Achievements.ITEMS_Y * GlobalPrefs.retina_factor);
		
		SpecialOfferDialog.ITEMS_INTERVAL = (int)(SpecialOfferDialog.ITEMS_INTERVAL * GlobalPrefs.retina_factor);
		SpecialOfferDialog.ITEMS_X = (int)(SpecialOfferDialog.ITEMS_X * GlobalPrefs.retina_factor);
		SpecialOfferDialog.ITEMS_Y = (int)(SpecialOfferDialog.ITEMS_Y * GlobalPrefs.retina_factor);
		
		CollectionsDialog.ITEMS_INTERVAL = (int)(CollectionsDialog.ITEMS_INTERVAL * GlobalPrefs.retina_factor);
		CollectionsDialog.ITEMS_X = (int)(CollectionsDialog.ITEMS_X * GlobalPrefs.retina_factor);
		CollectionsDialog.ITEMS_Y = (int)(CollectionsDialog.ITEMS_Y * GlobalPrefs.retina_factor);		
		
		LeaderboardDialog.ITEMS_INTERVAL = (int)(LeaderboardDialog.ITEMS_INTERVAL * GlobalPrefs.retina_factor);
		LeaderboardDialog.ITEMS_X = (int)(LeaderboardDialog.ITEMS_X * GlobalPrefs.retina_factor);
		LeaderboardDialog.ITEMS_Y = (int)(LeaderboardDialog.ITEMS_Y * GlobalPrefs.retina_factor);
		
		LeaderboardDialog.ORDERS_H = (int)(LeaderboardDialog.ORDERS_H * GlobalPrefs.retina_factor);
		LeaderboardDialog.ORDERS_W = (int)(LeaderboardDialog.ORDERS_W * GlobalPrefs.retina_factor);
		LeaderboardDialog.ORDERS_X = (int)(LeaderboardDialog.ORDERS_X * GlobalPrefs.retina_factor);
		LeaderboardDialog.ORDERS_Y = (int)(LeaderboardDialog.ORDERS_Y * GlobalPrefs.retina_factor);
		LeaderboardDialog.PRIZE_ITEMS_INTERVAL = (int)(LeaderboardDialog.PRIZE_ITEMS_INTERVAL * GlobalPrefs.retina_factor);
		
		FriendSelectDialog.ITEMS_INTERVAL = (int)(FriendSelectDialog.ITEMS_INTERVAL * GlobalPrefs.retina_factor);
		FriendSelectDialog.ITEMS_X = (int)(FriendSelectDialog.ITEMS_X * GlobalPrefs.retina_factor);
		FriendSelectDialog.ITEMS_Y = (int)(FriendSelectDialog.ITEMS_Y * GlobalPrefs.retina_factor);
		
		MarketDialog.ITEMS_X = (int)(MarketDialog.ITEMS_X * GlobalPrefs.retina_factor);
		MarketDialog.ITEMS_Y = (int)(MarketDialog.ITEMS_Y * GlobalPrefs.retina_factor);
		
		QuestBar.SUPERQUEST_BACK_OFFSET *= GlobalPrefs.retina_factor;
	}
	
	/// <summary>
	/// Base low-effects setup, run by the constructor on every device. It turns clouds, rain and
	/// particle fog of war off and selects the shared atlas loader.
	/// </summary>
	void Init_GalaxyTab2()
	{
		GlobalPrefs.clouds = false;
		particle_fog_of_war = false;
		GlobalPrefs.rain = false;
		
		custom_atlases_loader = iPadLoader;
		
		Debug.Log("Init Galaxy Tab 2");
	}
	
	/// <summary>
	/// Builds on the phone chain (Init_iPhone5, then Init_iPhone4s, then Init_iPhone4) and raises
	/// the camera divider to 1.5. Init_iPhone5 first sets picture_1024_scale to 1.109375, and the
	/// 0.85 factor here gives 0.94296875.
	/// </summary>
	void Init_FullHDPhone()
	{
		Init_iPhone5();
		full_hd_phone = true;
		cam_size_divider = 1.5f;
		GlobalPrefs.maskot_dialog_scale = 0.8f;
		
		GlobalPrefs.picture_1024_scale *= 0.85f;
		BackgroundPictureCS.MASKOT_X_POS -= 300;
		GJScreenCore.InitZoomScreenMode(cam_size_divider);
	}
	
	/// <summary>
	/// Large-tablet setup. It repeats the base setup, uses a camera divider of 2 and shrinks the
	/// screen-derived picture scale, so a 2560-wide screen starts at 2.5 and ends at 2.125.
	/// </summary>
	void Init_FullHDAndroidPad()
	{
		Init_GalaxyTab2();
		cam_size_divider = 2;
		GlobalPrefs.maskot_dialog_scale = 1;
		BackgroundPictureCS.MASKOT_X_POS = 0;
		GlobalPrefs.picture_1024_scale *= 0.85f;
		GJScreenCore.InitZoomScreenMode(cam_size_divider);
	}

	void Init_iPad2()
	{	
		custom_atlases_loader = iPadLoader;
		GlobalPrefs.clouds = false;
		particle_fog_of_war = false;
		GlobalPrefs.rain = false;
	}
	
	void Init_iPad1()
	{
		is_ipad_1 = true;
		Init_iPad2();
	}


	/// <summary>
	/// Retina setup. It doubles both retina factors, switches the atlas, prefab and star blast
	/// names to their doubled variants, skips the fourth GUI atlas and sets both picture and dialog
	/// scales to 2.
	/// </summary>
	void Init_iPad3()
	{
		GlobalPrefs.retina_int_factor = 2;
		GlobalPrefs.retina_factor = 2;
		MAIN_GUI_ATLAS_NAME = "gui_atlas_retina";
		GUI_ATLASES_PATH = "retina/";
		
		star_blast_suffix = " x2";

		popup_prefab_name += " x2";
		bonus_prefab_name += " x2";
		retina_drop = true;
		retina_shop_icons = true;
		
		load_gui_4 = false;
		
		custom_atlases_loader = iPadRetinaLoader;

		GlobalPrefs.maskot_dialog_scale = 
			GlobalPrefs.picture_1024_scale = 2f;

		GlobalPrefs.clouds = false;
		particle_fog_of_war = false;
		GlobalPrefs.rain = false;		
	}

	void iPadLoader()
	{
		GJGUIEngine.LoadAtlas("SpriteAtlases/common_ipad_iphone");
	}

	void iPadRetinaLoader()
	{
		GJGUIEngine.LoadAtlas("SpriteAtlases/retina/pb_retina");
	}
	
	public const float IPHONE_SHOPICONS_GUI_MODIFIER = 1.3f;
	
	static void iPhoneAtlasesLoader()
	{
		GJGUIEngine.LoadAtlas("SpriteAtlases/iPhone/iPhone_gui_1");
		GJGUIEngine.LoadAtlas("SpriteAtlases/iPhone/iPhone_gui_2");
		GJGUIEngine.LoadAtlas("SpriteAtlases/iPhone/iPhone_gui_3");
		GJGUIEngine.LoadAtlas("SpriteAtlases/iPhone/iPhone_gui_hq");
		GJGUIEngine.LoadAtlas("SpriteAtlases/icons_gui");
		GJGUIEngine.LoadAtlas("SpriteAtlases/common_ipad_iphone");
	}	

	/// <summary>
	/// Shrinks GUI and camera for screens shorter than max and leaves taller ones untouched. Called
	/// from Init_Android480 with a height of 480, k is 480 / 640 = 0.75. picture_1024_scale is
	/// multiplied by it, the dialog scale and camera divider become 0.75, and MASKOT_X_POS drops by
	/// 150.
	/// </summary>
	void CalculateGUIScale(float max)
	{
		float scale_k = GJScreenCore.height / max;
		
		if(scale_k > 1)
		{
			return;
		}
		
		GlobalPrefs.picture_1024_scale*= scale_k;
		GlobalPrefs.maskot_dialog_scale = scale_k;
		cam_size_divider = scale_k;
		
		GJScreenCore.InitZoomScreenMode(cam_size_divider);

		BackgroundPictureCS.MASKOT_X_POS -= 150;
		
		Debug.Log("CalculateGUIScale, k = " + scale_k);
	}
	
	void Init_Android480()
	{
		Debug.Log("Init_Android480");
		
		Init_iPhone4();
		GUI_SCENES_PATH_ROOT = "iPhone/";
		CalculateGUIScale(640f);
	}

	/// <summary>
	/// Phone setup. It uses vertical wheels with a two-column shop and three-column inventory,
	/// fixed layout constants, zoom between 0.5 and 1.3, a 32-pixel move threshold and the phone
	/// atlas loader. These are the base values that DoAfterInit later scales.
	/// </summary>
	void Init_iPhone4()
	{
		is_iPhone = true;
		
		GUI_SCENES_PATH = "iPhone/";

		particle_fog_of_war = false;
		GlobalPrefs.clouds = false;
		GlobalPrefs.rain = false;
		
		GJIsoEngine.MIN_ZOOM = 0.5f;
		GJIsoEngine.MAX_ZOOM = IPHONE_SHOPICONS_GUI_MODIFIER;

		GJIsoMouseInput.MOVE_TRESHOLD = 32;
		
		custom_atlases_loader = iPhoneAtlasesLoader;
		
		minimalistic_hud = true;
		
		GameShop.WHEEL_IS_HORIZONTAL = false;
		
		GameShop.ITEM_COLS = 2;
		GameShop.ITEM_WIDTH = 350;
		GameShop.ITEM_HEIGHT = 245;
		GameShop.RING_POS_Y = 0;
		GameShop.RING_POS_X = -40;
		GameShop.ITEMS_X = 26;
		GameShop.ITEMS_Y = 72;
		GameShop.ITEMS_CLIP_PADDING_X = 20;
		
		LeaderboardDialog.ORDERS_W = 290;
		LeaderboardDialog.ORDERS_H = 220;
		LeaderboardDialog.ORDERS_Y = 70;
		LeaderboardDialog.ORDERS_X = 45;
		
		LeaderboardDialog.ITEMS_Y = 65;
		LeaderboardDialog.PLACE_ITEMS_Y = 10;
		
		LeaderboardDialog.ITEMS_ON_SCREEN = 10;		
		LeaderboardDialog.PRIZE_ITEMS_ON_SCREEN = 3;
		
		QuestDialog.ITEMS_Y = 241;
		GlobalPrefs.retina_phone = true;
		
		GameGUI.HOMEW_RES_DX = 50;
		
		CraftWindow.ITEMS_Y = 170;
		CraftWindow.ITEMS_X = 45;
		
		InventoryDialog.WHEEL_IS_HORIZONTAL = false;
		InventoryDialog.RING_POS_X = -50;
		InventoryDialog.RING_POS_Y = 74 - 6;
		InventoryDialog.ITEM_HEIGHT = 228; // Total height of item

		InventoryDialog.ITEM_WIDTH = 235;
		InventoryDialog.WHEEL_CAT_ADJUST = 2;
		
		GiftItemsDialog.ITEMS_Y = InventoryDialog.ITEMS_Y = 48;
		GiftItemsDialog.ITEMS_X = InventoryDialog.ITEMS_X = 2;
		GiftItemsDialog.ITEMS_X_RECT_PADDING = InventoryDialog.ITEMS_X_RECT_PADDING = 10;
		GiftItemsDialog.ITEM_COLS = InventoryDialog.ITEM_COLS = 3;
		
		GlobalPrefs.maskot_dialog_scale = 0.8f;
		
		// Offsets the mascot by half the width beyond 1024, plus 104, so a 1136-wide screen gives
		// 56 + 104 = 160.
		BackgroundPictureCS.MASKOT_X_POS = (int)Mathf.Round((GJScreenCore.width - 1024) / 2) + 104;
		
		Achievements.ITEMS_INTERVAL = 128;
		Achievements.ITEMS_Y = 104;

		CollectionsDialog.ITEMS_INTERVAL = 218;
		CollectionsDialog.ITEMS_X = 10;
		CollectionsDialog.ITEMS_Y = 10;
		
		SpecialOfferDialog.ITEMS_INTERVAL = 600;
	}
	
	void Init_iPhone4s()
	{
		Init_iPhone4();

		GlobalPrefs.clouds = false;
		particle_fog_of_war = false;
		GlobalPrefs.rain = false;
	}
	
	public bool IsNonRetinaPad()
	{
		return false;
	}
	
	public void ProcessBenchmarkFPS(float fps)
	{
	}
	
	/// <summary>
	/// Runs the phone chain, then replaces the screen-derived picture scale with a fixed 1.109375.
	/// </summary>
	void Init_iPhone5()
	{
		Init_iPhone4s();
		GlobalPrefs.picture_1024_scale = 1.109375f;
	}		
}
