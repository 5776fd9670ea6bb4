/*
 * Holds one server-delivered promotional preset, plus the static routines that decide when presets
 * of each kind take effect. Init reads the server dictionary and turns relative millisecond
 * offsets into second timestamps. It then passes the attributes' modifier string to the modifier
 * setter, which splits it on colons to choose Type and fill the per-kind fields and start
 * triggers. Callers filter presets with IsAvailable, IsValid and IsOk, while the static helpers
 * query MainGame.game_data for live presets to grant quests, raise bank multipliers, schedule
 * notifications and rate windows, or queue banners. Banner display is polled: UpdateBanner walks
 * the static banners list on each call and uses per-preset flags and GJTimer retries until the
 * icon download finishes and the window opens.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Commons;
using NorteNia.Utilities;

/// <summary>
/// Filled through Init; among the public payload fields, the modifier setter only sets those
/// belonging to the kind it parses.
/// </summary>
[System.Serializable]
public class GamePreset : AppServer.IValueObject
{
	/// <summary>
	/// Type codes assigned by the modifier setter and by Init; UNKNOWN marks a modifier that failed
	/// one of its field-count or item lookups.
	/// </summary>
	public const int PRESET_TYPE_UNKNOWN = 0;
	public const int PRESET_TYPE_X3 = 1;
	public const int PRESET_TYPE_BANNER = 3;
	public const int PRESET_TYPE_NOTIF = 4;
	public const int PRESET_TYPE_BBONUS = 5;
	public const int PRESET_TYPE_RATE = 6;
	public const int PRESET_TYPE_URLBANNER = 7;
	public const int PRESET_TYPE_SPBANNER = 8;
	public const int PRESET_TYPE_RATE_5STAR = 9;
	public const int PRESET_TYPE_RATE_VERSION = 10;
	public const int PRESET_TYPE_GIVEQUEST = 11;
	public const int PRESET_TYPE_GIVEQUESTDATE = 12;
	public const int PRESET_TYPE_EXITBANNER = 13;
	public const int PRESET_TYPE_IDLEBANNER = 14; 
	public const int PRESET_TYPE_BANNER_BANK = 15; 
	public const int PRESET_TYPE_LEADER_BANNER = 16;
	public const int PRESET_TYPE_IDLEOFFER = 17;
	public const int PRESET_TYPE_QUEST_BANNER = 21;
	public const int PRESET_TYPE_NEW_VERSION = 30;
	public const int PRESET_TYPE_VIDEO_OFFER_BANK = 31;
	public const int PRESET_TYPE_VIDEO_OFFER_FORTUNE = 32;
	public const int PRESET_TYPE_GDPR = 33;


	/// <summary>
	/// Also the key into MainGame.player.presets_map, where timed bank presets record when the
	/// player first met them.
	/// </summary>
	public int Id;

	/// <summary>
	/// Seconds on the GJCommon.current_timestamp clock, because Init converts the server's
	/// milliseconds before offsetting from it.
	/// </summary>
	public long StartDate = 0;
	public long EndDate = 0;
	public int Type;
	public string DataString;
	/// <summary>
	/// Cache for Data; stays null until Data is read with a non-empty DataString.
	/// </summary>
	private Dictionary<string, object> data;

	/// <summary>
	/// When true, Init sets EndDate equal to StartDate and IsAvailable ignores EndDate.
	/// </summary>
	public bool PresetEndless;
	public System.Version MinVersion;
	public System.Version MaxVersion;
	/// <summary>
	/// MaxLevel of zero or less means no upper bound in IsAvailable; both bounds are inclusive.
	/// </summary>
	public int MinLevel;
	public int MaxLevel;


	private string _modifier = string.Empty;
	private string _banner_link = string.Empty;
	public string BannerUrl = string.Empty;
	
	//text json object

	public Dictionary<string, object> Data
	{
		get
		{
			// If the decoded JSON is not an object, the cast gives null and the next read decodes
			// the string again.
			if (data == null && !string.IsNullOrEmpty(DataString))
			{
				data = new StreamingJsonDecoder().Decode(DataString) as Dictionary<string, object>;
			}
			return data;
		}
	}

	
	private static List<string> TOP_PRICES = new List<string>()
	{
		"crystal_pack_4",
		"crystal_pack_5",
		"coin_pack_4",
		"coin_pack_5",
		"for_bank",
	};
	
	private static List<string> BOTTOM_PRICES = new List<string>()
	{
		"crystal_pack_2",
		"crystal_pack_3",
		"coin_pack_2",
		"coin_pack_3",
		"for_bank",
	};
	
	private static List<string> ALL_PRICES = new List<string>()
	{
		"crystal_pack_2",
		"crystal_pack_3",
		"coin_pack_2",
		"coin_pack_3",
		
		"crystal_pack_4",
		"crystal_pack_5",
		"coin_pack_4",
		"coin_pack_5",

		"for_bank",
	};

	public int BannerExclusiveId;
	public int BannerOfferId;
	/// <summary>
	/// For a non-English locale every "_en" is replaced, so "icon_en.png" with locale "de" becomes
	/// "icon_de.png".
	/// </summary>
	public string banner_link
	{
		get{
			if(GJL.GetLocaleCode() != "en") 
			{
				return _banner_link.Replace("_en", "_" + GJL.GetLocaleCode());
			}
			return _banner_link;
		}
	}
	/// <summary>
	/// An empty list means the preset applies in every locale.
	/// </summary>
	public List<string> targetLocale = new List<string>();


	public int banner_quest_id;

	/// <summary>
	/// baner_start_loading claims the banner so UpdateBanner only polls it; banner_load_started and
	/// banner_all_loaded track the download; baner_was_shown keeps the window from opening twice.
	/// </summary>
	public bool baner_was_shown = false;
	public bool baner_start_loading = false;
	public bool banner_load_started = false;
	public bool banner_all_loaded = false;
	public WWW banner_www = null;
	public GJAtlasFromWWW banner_icon_img;



	public string notif_txt = string.Empty;
	public string notif_btn = string.Empty;
	
	
	public string bbonus_n;
	public int bbonus_num;
	public int bbonus_item;

	public int rate_bonus_item;
	public GameItem rate_item;


	public List<int> pay_groups = new List<int>();
	public int bank_multiplyer = 1;
	
	/// <summary>
	/// Combined by IsOk, with AND or OR logic depending on use_or_trigers.
	/// </summary>
	public List<GameTrigger> start_trigers = new List<GameTrigger>();

	public List<string> offers_list = new List<string>();


	/// <summary>
	/// idle_delay is the GJTimer wait before the first try; idle_period is stored in seconds,
	/// converted from hours.
	/// </summary>
	public int idle_delay;
	public int idle_lvl;
	public int idle_period;


	public int quest_id;
	public bool use_or_trigers = false;


	/// <summary>
	/// Zero means only EndDate limits the bank bonus; otherwise the bonus lasts this many seconds
	/// from the time stored in presets_map.
	/// </summary>
	public int preset_live_time = 0;
	
	/// <summary>
	/// Appends to targetLocale without trimming, so "en,,de" adds "en" and "de" while " de" would
	/// be kept with its space.
	/// </summary>
	private void ParseTargetLocales(string s)
	{
		if (s == string.Empty) return;
		var arr = s.Split(',');
		foreach (var item in arr)
		{
			if (item != string.Empty)
			{
				targetLocale.Add(item);
			}
		}
	}
	
	public bool IsTargetLocaleOk()
	{
		if (targetLocale.Count == 0) return true;
		return targetLocale.Contains(GJL.GetLocaleCode());
	}
	
	/// <summary>
	/// Splits on ':' and dispatches on the first piece; an unrecognized first piece leaves Type
	/// unchanged, and the int.Parse calls throw on non-numeric fields.
	/// </summary>
	public string modifier
	{
		set
		{
			string m = value;
			string[] perc = m.Split(':');
			string mf = string.Empty;
			
			switch (perc[0])
			{
			case "bank_x":
				_modifier = value;

				Type = PRESET_TYPE_X3;
				// Needs at least four pieces: multiplier, live time, and ';'-separated product
				// ids; e.g. "bank_x:3:3600:coin_pack_4;coin_pack_5:t1;t2" yields multiplier 3, a
				// 3600-second window and two offers.
				bank_multiplyer = int.Parse(perc[1]);
				mf = string.Empty;
				preset_live_time = int.Parse(perc[2]);

				string[] produc = perc[3].Split(';');
				foreach (var item in produc)
				{
					offers_list.Add(item);
				}

				// Rejoins the remaining pieces with ':' so trigger text may contain colons; with
				// exactly four pieces mf stays empty and a single GameTrigger is built from "".
				for (int i = 4; i < perc.Length; i++)
				{
					if (mf.Length != 0) mf = mf + ":";
					mf += perc[i];
				}

				// Any '|' switches IsOk to OR mode, but only the text after the last '|' is parsed
				// into triggers.
				string[] mods = mf.Split('|');
				if (mods.Length > 1)
				{
					use_or_trigers = true;
				}
	
				string[] mf_trs = mods[mods.Length - 1].Split(';');
	
	
				start_trigers.Clear();
				foreach (string s in mf_trs)
				{
					GameTrigger t = new GameTrigger(s);
					start_trigers.Add(t);
				}
				break;
				
			// Format is banner:link:exclusiveId,offerId, optionally followed by locales and then
			// triggers from piece four on.
			case "banner":
				Debug.Log("got banner " + m + ", " + perc.Length);
				_modifier = value;

				if (perc.Length < 3)
				{
					Type = PRESET_TYPE_UNKNOWN;
				}
				else
				{
					_banner_link = "http://" + perc[1];
					string[] offer = perc[2].Split(',');
					// The offer piece must split into exactly two comma parts; otherwise Type
					// becomes UNKNOWN and the break leaves the switch early.
					if(offer.Length != 2)
					{
						Type = PRESET_TYPE_UNKNOWN;
						break;
					}
					else
					{
						BannerExclusiveId = int.Parse(offer[0]);
						BannerOfferId = int.Parse(offer[1]);
					}
					
					if (perc.Length > 3)
					{
						ParseTargetLocales(perc[3]);
					}
					
					Type = PRESET_TYPE_BANNER;
					if (perc.Length > 4)
					{
						mf = string.Empty;
						for (int i = 4; i < perc.Length; i++)
						{
							if (mf.Length != 0) mf = mf + ":";
							mf += perc[i];
						}
						
						mods = mf.Split('|');
						
						if (mods.Length > 1)
						{
							use_or_trigers = true;
						}

						mf_trs = mods[mods.Length - 1].Split(';');

						start_trigers.Clear();
						foreach (string s in mf_trs)
						{
							GameTrigger t2 = new GameTrigger(s);
							start_trigers.Add(t2);
						}

						Debug.Log("got banner ok!");
					}
				}
				break;
				
			// Only a link and optional locales; this kind never gets start triggers.
			case "leader_banner":
				Debug.Log("got leader_banner " + m + ", " + perc.Length);
				_modifier = value;
				
				if (perc.Length < 2)
				{
					Type = PRESET_TYPE_UNKNOWN;
				}
				else
				{
					_banner_link = "http://" + perc[1];

					if (perc.Length > 2)
					{
						ParseTargetLocales(perc[2]);
					}
					
					Type = PRESET_TYPE_LEADER_BANNER;
					Debug.Log("got leaderbanner ok!");
				}
				break;
				
			case "urlbanner":
				Debug.Log("got urlbanner " + m + ", " + perc.Length);
				_modifier = value;

				if (perc.Length < 3)
				{
					Type = PRESET_TYPE_UNKNOWN;
				}
				else
				{
					_banner_link = "http://" + perc[1];
					
					BannerUrl = "http://" + perc[2];

					if (perc.Length > 3)
					{
						ParseTargetLocales(perc[3]);
					}

					Type = PRESET_TYPE_URLBANNER;
					if (perc.Length > 4)
					{
						mf = string.Empty;
						for (int i = 4; i < perc.Length; i++)
						{
							if (mf.Length != 0) mf = mf + ":";
							mf += perc[i];
						}
						
						mods = mf.Split('|');
						
						if (mods.Length > 1)
						{
							use_or_trigers = true;
						}
						
						mf_trs = mods[mods.Length - 1].Split(';');
						
						start_trigers.Clear();
						foreach (string s in mf_trs)
						{
							GameTrigger t2 = new GameTrigger(s);
							start_trigers.Add(t2);
						}

						Debug.Log("got urlbanner ok!");
					}
				}
				break;
			// Like urlbanner without a click target, so triggers start at piece three.
			case "bankbanner":
				Debug.Log("got bankbanner " + m + ", " + perc.Length);
				_modifier = value;

				if (perc.Length < 2)
				{
					Type = PRESET_TYPE_UNKNOWN;
				}
				else
				{
					_banner_link = "http://" + perc[1];

					if (perc.Length > 2)
					{
						ParseTargetLocales(perc[2]);
					}

					Type = PRESET_TYPE_BANNER_BANK;
					if (perc.Length > 3)
					{
						Type = PRESET_TYPE_BANNER_BANK;
						mf = string.Empty;
						for (int i = 3; i < perc.Length; i++)
						{
							if (mf.Length != 0) mf = mf + ":";
							mf += perc[i];
						}
						
						mods = mf.Split('|');
						
						if (mods.Length > 1)
						{
							use_or_trigers = true;
						}
						
						mf_trs = mods[mods.Length - 1].Split(';');
						
						start_trigers.Clear();
						foreach (string s in mf_trs)
						{
							GameTrigger t2 = new GameTrigger(s);
							start_trigers.Add(t2);
						}

						Debug.Log("got bankbanner ok!");
					}
				}
				break;
				
			// Needs six pieces: link, click target, minimum level, delay and period in hours; e.g.
			// "…:5:30:24" gives level 5, delay 30 and idle_period 86400.
			case "idlebanner":
				Debug.Log("got idlebanner " + m + ", " + perc.Length);
				_modifier = value;

				if (perc.Length < 6)
				{
					Type = PRESET_TYPE_UNKNOWN;
				}
				else
				{
					_banner_link = "http://" + perc[1];
					
					BannerUrl = "http://" + perc[2];

					idle_lvl = int.Parse(perc[3]);
					idle_delay = int.Parse(perc[4]);
					idle_period = int.Parse(perc[5])*3600;

					if (perc.Length > 6)
					{
						ParseTargetLocales(perc[6]);
					}
					
					Type = PRESET_TYPE_IDLEBANNER;

					Debug.Log("got idlebanner ok!");
				}
				break;
				
			case "idleoffer":
				Debug.Log("got idleoffer " + m + ", " + perc.Length);
				_modifier = value;
				
				if (perc.Length < 6)
				{
					Type = PRESET_TYPE_UNKNOWN;
				}
				else
				{
					_banner_link = "http://" + perc[1];
					
					// The third piece is kept unprefixed in BannerUrl, which IsIdlePeriodOk
					// compares, and is also parsed as "exclusiveId,offerId".
					BannerUrl = perc[2];
					
					string[] idle_offer = perc[2].Split(',');
					if(idle_offer.Length != 2)
					{
						Type = PRESET_TYPE_UNKNOWN;
						break;
					}
					else
					{
						BannerExclusiveId = int.Parse(idle_offer[0]);
						BannerOfferId = int.Parse(idle_offer[1]);
					}
					
					idle_lvl = int.Parse(perc[3]);
					idle_delay = int.Parse(perc[4]);
					idle_period = int.Parse(perc[5])*3600;
					
					if (perc.Length > 6)
					{
						ParseTargetLocales(perc[6]);
					}
					
					Type = PRESET_TYPE_IDLEOFFER;
					
					Debug.Log("got idleoffer ok!");
				}
				break;

			case "spbanner":
				Debug.Log("got spbanner " + m + ", " + perc.Length);
				_modifier = value;

				if (perc.Length < 2)
				{
					Type = PRESET_TYPE_UNKNOWN;
				}
				else
				{
					_banner_link = "http://" + perc[1];

					if (perc.Length > 2)
					{
						ParseTargetLocales(perc[2]);
					}

					Type = PRESET_TYPE_SPBANNER;
					Debug.Log("got spbanner ok!");
				}
				break;
				
			// There is no length guard here, so the modifier needs at least three pieces for the
			// indexes to succeed.
			case "qbanner":
				Debug.Log("got qbanner " + m + ", " + perc.Length);
				_modifier = value;
				
				_banner_link = "http://" + perc[1];
				
				banner_quest_id = int.Parse(perc[2]);
					
				if (perc.Length > 3)
				{
					ParseTargetLocales(perc[3]);
				}
					
				Type = PRESET_TYPE_QUEST_BANNER;
				Debug.Log("got qbanner ok!");
				break;
				
			case "exitbanner":
				Debug.Log("got exitbanner " + m + ", " + perc.Length);
				_modifier = value;

				if (perc.Length < 3)
				{
					Type = PRESET_TYPE_UNKNOWN;
				}
				else
				{
					_banner_link = "http://" + perc[1];
					
					BannerUrl = "http://" + perc[2];

					if (perc.Length > 3)
					{
						ParseTargetLocales(perc[3]);
					}

					Type = PRESET_TYPE_EXITBANNER;
					Debug.Log("got exitbanner ok!");
				}
				break;
				
			// An English locale takes pieces 1 and 3, and any other locale takes 2 and 4; with
			// fewer than five pieces the button text comes from GJL.L("PLAY").
			case "Push":
				Type = PRESET_TYPE_NOTIF;

				if (perc.Length < 3)
				{
					Type = PRESET_TYPE_UNKNOWN;
				}
				else
				{
					notif_txt = ((GJL.GetLocaleCode() == "en")?perc[1]:perc[2]);
					if (perc.Length < 5)
					{
						notif_btn = GJL.L("PLAY");
					}
					else
					{
						notif_btn = ((GJL.GetLocaleCode() == "en")?perc[3]:perc[4]);
					}
				}
				break;
				
			
			// Format is bbonus:number:productId:itemId; GetBankBonusItem finds the preset by
			// matching bbonus_n against a product id.
			case "bbonus":
				Type = PRESET_TYPE_BBONUS;

				if (perc.Length < 4)
				{
					Type = PRESET_TYPE_UNKNOWN;
				}
				else
				{
					bbonus_num = int.Parse(perc[1]);
					bbonus_n = perc[2];
					bbonus_item = int.Parse(perc[3]);
				}
				break;
				
			case "Rate":
				Type = PRESET_TYPE_RATE;
				break;
				
			// The optional item id must resolve through game_data or Type drops to UNKNOWN;
			// without an id, Type stays RATE_5STAR and rate_item stays null.
			case "Rate_5_star":
				Type = PRESET_TYPE_RATE_5STAR;

				if (perc.Length > 1)
				{
					rate_bonus_item = int.Parse(perc[1]);
					rate_item = MainGame.game_data.GetItem(rate_bonus_item);

					if (rate_item == null)
					{
						Debug.LogError("Wrong item for preset Rate_5_star item_id = " + rate_bonus_item);
						Type = PRESET_TYPE_UNKNOWN;
					}
				}
				break;
				
			case "Rate_variant":
				Type = PRESET_TYPE_RATE_VERSION;
				break;
				
			// Without triggers (fewer than three pieces) start_trigers stays empty, so IsOk
			// returns true in AND mode.
			case "give_quest":
				Type = PRESET_TYPE_GIVEQUEST;
				if (perc.Length > 1)
				{
					quest_id = int.Parse(perc[1]);
				}
				else
				{
					Type = PRESET_TYPE_UNKNOWN;
				}

				if (perc.Length < 3) 
				{
					break;
				}

				mf = string.Empty;
				for (int i = 2; i < perc.Length; i++)
				{
					if (mf.Length != 0) mf = mf + ":";
					mf += perc[i];
				}

				mods = mf.Split('|');

				if (mods.Length > 1)
				{
					use_or_trigers = true;
				}

				mf_trs = mods[mods.Length - 1].Split(';');


				start_trigers.Clear();
				foreach (string s in mf_trs)
				{
					GameTrigger t4 = new GameTrigger(s);
					start_trigers.Add(t4);
				}
				break;
				
			// Takes a quest id and optional locales; TryGiveDateQuest passes these presets on in
			// bulk.
			case "give_qdate":
				Type = PRESET_TYPE_GIVEQUESTDATE;
				if (perc.Length > 1)
				{
					quest_id = int.Parse(perc[1]);
					if (perc.Length > 2)
					{
						ParseTargetLocales(perc[2]);
					}
				}
				else
				{
					Type = PRESET_TYPE_UNKNOWN;
				}
				break;
			}
		}
	}

	/// <summary>
	/// System.Version throws on a malformed string; missing bounds are open and both bounds are
	/// inclusive. Versions with fewer parts compare lower, so "1.2" fails a minimum of "1.2.0".
	/// </summary>
	internal bool IsValid(string applicationVersion)
	{
		var version = new System.Version(applicationVersion);
		bool valid = true;
		if (MinVersion != null)
		{
			valid = (version >= MinVersion);
		}
		if (MaxVersion != null)
		{
			valid = valid && (version <= MaxVersion);
		}
		
		return valid;
	}
	
	
	
	
	/// <summary>
	/// Seconds until EndDate, negative once it has passed; it is not meaningful for endless
	/// presets, whose EndDate equals StartDate.
	/// </summary>
	public int time_left
	{
		get
		{
			return (int)(EndDate - GJCommon.current_timestamp);
		}
	}
	
	/// <summary>
	/// With a live time, the result is first-seen plus live time minus now; e.g. first-seen 1000,
	/// live time 3600, now 2000 gives 2600. It expects presets_map to hold Id already.
	/// </summary>
	public int time_left_for_bank
	{
		get
		{
			if (preset_live_time == 0)
			{
				return (int)(EndDate - GJCommon.current_timestamp);
			}
			else
			{
				return MainGame.player.presets_map[Id] + preset_live_time - GJCommon.current_timestamp;
			}
		}
	}
	
	/// <summary>
	/// Returns the first preset whose bbonus_n equals prod_id, or null when none matches.
	/// </summary>
	public static GamePreset GetBankBonusItem(List<GamePreset> b_presets, string prod_id)
	{
		GamePreset gp = null;
		foreach (GamePreset bgp in b_presets)
		{
			if (bgp.bbonus_n == prod_id)
			{
				gp = bgp;
				break;
			}
		}

		return gp;
	}


	/// <summary>
	/// Both checks pass only when the current PaymentFlag value is listed in pay_groups.
	/// </summary>
	public bool X3PayGroupIsOk()
	{
		return pay_groups.Contains(PaymentFlag.GetCurentFlag()); 
	}

	public bool PayGroupIsOk()
	{
		return pay_groups.Contains(PaymentFlag.GetCurentFlag()); 
	}
	
	/// <summary>
	/// AND mode starts true and OR mode starts false, so triggers that are off,on give true in OR
	/// mode and false in AND mode.
	/// </summary>
	public bool IsOk()
	{
		bool ok = true;
		
		if (use_or_trigers)
		{
			ok = false;
		}
		
		foreach (GameTrigger gt in start_trigers)
		{
			if (use_or_trigers)
			{
				ok = ok || gt.is_on;
			}
			else
			{
				ok = ok && gt.is_on;
			}
		}
		
		return ok;
	}


	/// <summary>
	/// Adds one second before formatting, so 59 seconds left displays as 60.
	/// </summary>
	public string AutoUpdateTimeListener()
	{
		if (this.PresetEndless)
		{
			return GJL.L("ENDLESS");
		}
		else if (this.time_left > 0)
		{
			return GJL.L(GameGUI.FormatTime((int)time_left + 1));
		}
		else
		{
			return "00:00";
		}
	}

	/// <summary>
	/// Reschedules itself every 5 seconds while any live give-quest preset exists, or every 10
	/// while the player is below level 2. It stops once none is live, and skips quests that are
	/// already active, complete or IsQuestExp.
	/// </summary>
	public static void TryGiveQuest()
	{
		List<GamePreset> qpresets = MainGame.game_data.GetAllLivePresetOfType(PRESET_TYPE_GIVEQUEST);
		bool added = false;
		if (qpresets.Count != 0)
		{
			if (MainGame.player.level < 2)
			{
				GJTimer.AddTimer(10f, TryGiveQuest);
				return;
			}

			foreach (GamePreset gp in qpresets)
			{
				if (!MainGame.player.quests.IsQuestActive(gp.quest_id) && !MainGame.player.quests.IsQuestComplete(gp.quest_id) && !MainGame.player.quests.IsQuestExp(gp.quest_id) && gp.IsOk())
				{
					added = true;
					MainGame.player.quests.AddQuestByID(gp.quest_id);
				}
			}

			if (added)
			{
				QuestBar.Redraw();
			}

			GJTimer.AddTimer(5f, TryGiveQuest);
		}
	}
	
	/// <summary>
	/// Reads presets through GetPresetOfType rather than the live query, retries only while the
	/// player is below level 2, and then hands the whole list to nb_quests once.
	/// </summary>
	public static void TryGiveDateQuest()
	{
		Debug.Log("TryGiveDateQuest");
		List<GamePreset> qpresets = MainGame.game_data.GetPresetOfType(PRESET_TYPE_GIVEQUESTDATE);
		Debug.Log("presets count =" + qpresets.Count);
		if (qpresets.Count != 0)
		{
			if (MainGame.player.level < 2)
			{
				if (qpresets.Count != 0)
				{
					GJTimer.AddTimer(10f, TryGiveDateQuest);
				}
				return;
			}
			
			MainGame.player.nb_quests.AddFromPresets(qpresets);
		}
	}
	
	public bool ProdIDIsInX3(string sp_id)
	{
		return offers_list.Contains(sp_id);
	}
	
	/// <summary>
	/// True if any id is in offers_list; an empty list gives false.
	/// </summary>
	public bool ProdIDsIsInX3(List<string> sp_id)
	{
		foreach (string s in sp_id)
		{
			if (offers_list.Contains(s)) return true;
		}

		return false;
	}
	
	/// <summary>
	/// Returns the highest multiplier among live X3 presets that pass IsOk and list prod_id, with 1
	/// as the baseline. A timed preset only records its first-seen time on the first call and
	/// applies from the next call while elapsed seconds stay within preset_live_time.
	/// </summary>
	public static int GetBestBankModifier(string prod_id)
	{
		List<GamePreset> l = MainGame.game_data.GetAllLivePresetOfType(PRESET_TYPE_X3);
		int best_mod = 1;
		
		foreach (GamePreset gp in l)
		{
			if (gp.IsOk())
			{
				if (gp.ProdIDIsInX3(prod_id))
				{
					if (gp.bank_multiplyer > best_mod)
					{
						if (gp.preset_live_time != 0)
						{
							// Recording happens only when this multiplier beats the best so far,
							// so a preset outranked on that call is not stamped yet.
							if(!MainGame.player.presets_map.ContainsKey(gp.Id))
							{
								MainGame.player.presets_map[gp.Id] = GJCommon.current_timestamp;
							} 
							else if((GJCommon.current_timestamp - MainGame.player.presets_map[gp.Id]) > gp.preset_live_time)
							{
							
							}
							else
							{
								best_mod = gp.bank_multiplyer;
							}
						}
						else 
						{
							best_mod = gp.bank_multiplyer;
						}
					}
				}
			}
		}
		
		return best_mod;
	}
	
	/// <summary>
	/// Picks the eligible X3 preset with the smallest EndDate-based time_left, or null. Here a
	/// timed preset is stamped regardless of rank, and it is skipped on the call that stamps it.
	/// </summary>
	public static GamePreset GetBestLowestTimeLeftPreset(List<string> prod_ids = null)
	{
		List<GamePreset> l = MainGame.game_data.GetAllLivePresetOfType(PRESET_TYPE_X3);
		GamePreset res = null;
		
		foreach (GamePreset gp in l)
		{
			if (gp.IsOk() && (prod_ids == null || gp.ProdIDsIsInX3(prod_ids)))
			{
				if (gp.preset_live_time != 0)
				{
					if (!MainGame.player.presets_map.ContainsKey(gp.Id))
					{
						MainGame.player.presets_map[gp.Id] = GJCommon.current_timestamp;
					} 
					else if((GJCommon.current_timestamp - MainGame.player.presets_map[gp.Id]) > gp.preset_live_time)
					{
				
					}
					else
					{
						if (res == null) res = gp;
						if (gp.time_left < res.time_left) res = gp;
					}
				}
				else 
				{
					if (res == null) res = gp;
					if (gp.time_left < res.time_left) res = gp;
				}
			}
		}
		
		return res;
	}
	
	
	/// <summary>
	/// The start is inclusive and the end is also inclusive, because a preset is rejected only when
	/// EndDate is strictly below now.
	/// </summary>
	public bool IsAvailable(int playerLevel)
	{
		int utc = GJCommon.current_timestamp;
		if (utc < this.StartDate)
		{
			return false;
		}
		
		if (!PresetEndless && this.EndDate < utc)
		{
			return false;
		}
		
		if (playerLevel < MinLevel)
		{
			return false;
		}
		
		if (MaxLevel > 0)
		{
			return playerLevel <= MaxLevel;
		}
		
		return true;
	}
	
	/// <summary>
	/// Writes the "leaderbord_was_not_open" preference on every call that gets past the type check,
	/// whatever the result.
	/// </summary>
	public bool IsLeaderBoardAndNeedToShow()
	{
		if (Type != GamePreset.PRESET_TYPE_LEADER_BANNER) return false;
		bool res = false;
		
		LeaderBoardInfo lb = MainGame.player.leaderbords.GetLiveLeaderbord();

		if (lb != null)
		{
			if (MainGame.player.leaderbords.cur_leaderbord == null || Leaderboards.leaderbord_was_not_open)
			{
				res = true;
			}
		}

		PlayerPrefs.SetString("leaderbord_was_not_open", "1");

		return res;
	}
	
	public override string ToString()
	{
		return "{" + Id + "," + StartDate + "," + EndDate + "," + Type + "}";
	} 
	
	/// <summary>
	/// Resets completion and issues a new request; BannerCheckLoaded must then be polled to finish.
	/// </summary>
	public void LoadBannerIcons()
	{
		Debug.Log("LoadPresetAllIcons");
		banner_load_started = true;
		banner_all_loaded = false;
		LoadBannerIcon();
	}
	
	/// <summary>
	/// Also the 60-second retry target; clearing banner_icon_img makes BannerCheckLoaded wait for
	/// this new request.
	/// </summary>
	private void LoadBannerIcon()
	{
		Debug.LogWarning("LoadBannerIcon " + banner_link);
		banner_www = new WWW(banner_link);
		banner_icon_img = null;
	}

	/// <summary>
	/// The notification delay is the seconds remaining until the preset's EndDate.
	/// </summary>
	public static void TryAddPresetNotification()
	{
		GamePreset notif_preset = MainGame.game_data.GetLivePresetOfType(PRESET_TYPE_NOTIF);
		if (notif_preset != null)
		{
			MainGame.instance.CreateLocalNotification(PRESET_TYPE_NOTIF, 
							notif_preset.notif_txt, notif_preset.notif_btn, 
							(int)(notif_preset.EndDate - GJCommon.current_timestamp));
		}
	}

	/// <summary>
	/// Prefers the 5-star preset, then the plain one, then the version variant.
	/// </summary>
	public static void TryShowPresetRateWindow()
	{
		GamePreset pres = MainGame.game_data.GetLivePresetOfType(PRESET_TYPE_RATE_5STAR);

		if (pres == null)
		{
			pres = MainGame.game_data.GetLivePresetOfType(PRESET_TYPE_RATE);
		}

		if (pres == null)
		{	
			pres = MainGame.game_data.GetLivePresetOfType(PRESET_TYPE_RATE_VERSION);
		}

		if (pres == null) return;

		// No rate window is shown when BUILD_VERSION exceeds LAST_BUILD_VERSION.
		if (AssetsVer.BUILD_VERSION > AssetsVer.LAST_BUILD_VERSION) return;

		if (MainGame.player.level < 2)
		{
			GJTimer.AddTimer(30f, TryShowPresetRateWindow);
			return;
		}

		// "rate_us" holds the build version of the last prompt as a float string; a match means
		// this build was already asked.
		float last_show = 0;
		if (PlayerPrefs.HasKey("rate_us"))
		{
			string val = PlayerPrefs.GetString("rate_us");
			last_show = float.Parse(val);
		}

		if (last_show == AssetsVer.BUILD_VERSION) return;
		
		if (RateUs.me != null)
		{
			GJTimer.AddTimer(30f, TryShowPresetRateWindow);
			return;
		}
		
		WindowStacker.OpenWindow(() => {RateUs.ShowRateUs(pres);});
	}

	/// <summary>
	/// Polled each frame by the Update methods. On a request error it schedules LoadBannerIcon
	/// after 60 and drops the request, so polls return false until the retry starts.
	/// </summary>
	public bool BannerCheckLoaded()
	{
		if (!banner_load_started) return false;
		if (banner_all_loaded) return true;
		if (banner_icon_img == null)
		{
			if (banner_www == null) return false;
			
			if (!banner_www.isDone) return false;
			
			if (banner_www.error != null)
			{
				GJTimer.AddTimer(60f, LoadBannerIcon);
				Debug.LogWarning("ERROR : " + banner_www.error);
				banner_www = null;
				return false;
			}
			
			banner_icon_img = GJCommons.LoadSpriteFromWWWToAtlas(banner_www);
			banner_www = null;
		}
		
		banner_all_loaded = true;
		return true;
	}

	/// <summary>
	/// Gap, in timestamp seconds, checked by ReadyToShowBanner; it takes the value 10 from
	/// PRESET_TYPE_RATE_VERSION.
	/// </summary>
	public static int BANER_DELAY = PRESET_TYPE_RATE_VERSION;
	public static int baner_last_show_time = 0;
	/// <summary>
	/// UpdateBanner returns early once this equals banners.Count.
	/// </summary>
	public static int baner_show_count = 0;
	public static List<GamePreset> banners = new List<GamePreset>();
	public static GamePreset exitbanner = null;

	public static bool ReadyToShowBanner()
	{
		return GJCommon.current_timestamp - baner_last_show_time > BANER_DELAY;
	}

	/// <summary>
	/// Per banner: a claimed banner is only polled and opened once when loaded; an untriggered one
	/// is skipped; an idle kind is claimed and deferred by idle_delay; any other is tried when the
	/// show gap has elapsed.
	/// </summary>
	public static void UpdateBanner()
	{
		if (banners.Count == 0 || baner_show_count == banners.Count) return;

		
		// Factories bind the preset so each queued window or timer captures its own banner, not
		// the loop variable.
		Func<GamePreset, Action> display_callback = (pres) => {return () => {Banner.ShowBanner(pres);};};
		
		Func<GamePreset, Action> try_display_callback = (pres) => {return () => {TryShowBanner(pres);};};


		foreach (GamePreset bnr in banners)
		{
			if (bnr.baner_start_loading)
			{
				if (bnr.banner_load_started)
				{
					bnr.BannerCheckLoaded();
				}
				
				if (bnr.banner_all_loaded && !bnr.baner_was_shown)
				{
					bnr.baner_was_shown = true;
					WindowStacker.OpenWindow(display_callback(bnr));
				}
				
				continue;
			}

			if (!bnr.IsOk())
			{
				continue;
			}
			
			if (bnr.Type == PRESET_TYPE_IDLEBANNER || bnr.Type == PRESET_TYPE_IDLEOFFER)
			{
				Banner.ever_shown = true;
				Debug.Log("Show idle in " + bnr.idle_delay);
				bnr.baner_start_loading = true;
				GJTimer.AddTimer(bnr.idle_delay, try_display_callback(bnr));
				continue;
			}

			if (ReadyToShowBanner())
			{
				TryShowBanner(bnr);
			}
		}
	}
	
	/// <summary>
	/// Only advances the exit banner's download; nothing here opens it.
	/// </summary>
	public static void UpdateExitBanner()
	{
		if (exitbanner == null) return;

		if (exitbanner.banner_load_started)
		{
			exitbanner.BannerCheckLoaded();
		}
	}

	/// <summary>
	/// A PRESET_TYPE_BANNER seen before special_offer_shown returns false unclaimed, so
	/// UpdateBanner retries it. The other delayed paths claim the banner and retry by timer, and a
	/// SPBANNER on a newer build is claimed but never loaded.
	/// </summary>
	public static bool TryShowBanner(GamePreset banner)
	{
		if (banner == null) return false;

		if (!GameGUI.special_offer_shown && banner.Type == GamePreset.PRESET_TYPE_BANNER)
		{
			return false;
		}
		if (banner.Type == PRESET_TYPE_SPBANNER && AssetsVer.BUILD_VERSION > AssetsVer.LAST_BUILD_VERSION)
		{
			banner.baner_start_loading = true;
			return false;
		}

		if (banner.Type != PRESET_TYPE_IDLEBANNER && banner.Type != PRESET_TYPE_IDLEOFFER)
		{
			Banner.ever_shown = true;
			if (MainGame.player.level < 2)
			{
				banner.baner_start_loading = true;
				GJTimer.AddTimer(10f, ()=>{TryShowBanner(banner);});
				return false;
			}

			if (banner.Type == PRESET_TYPE_QUEST_BANNER && !MainGame.player.quests.IsQuestActive(banner.banner_quest_id))
			{
				banner.baner_start_loading = true;
				GJTimer.AddTimer(5f, ()=>{TryShowBanner(banner);});
				return false;
			}
			
			if (banner.Type == PRESET_TYPE_BANNER && !GameData.IsSpecialOfferAvailible(banner.BannerExclusiveId))
			{
				banner.baner_start_loading = true;
				GJTimer.AddTimer(10f, ()=>{TryShowBanner(banner);});
				return false;
			}
			
			banner.baner_start_loading = true;
			banner.LoadBannerIcons();
			return true;
		}
		else
		{
			// The idle branch returns true once the level and offer checks pass, even when
			// IsIdlePeriodOk postpones the load.
			Debug.Log("Idle Baner level = " + banner.idle_lvl + " - cur_lvl- " + MainGame.player.level) ;
			
			
			if (banner.Type == PRESET_TYPE_IDLEOFFER && !GameData.IsSpecialOfferAvailible(banner.BannerExclusiveId))
			{
				GJTimer.AddTimer(10f, ()=>{TryShowBanner(banner);});
				return false;
			}

			if (MainGame.player.level < banner.idle_lvl)
			{
				GJTimer.AddTimer(10f, ()=>{TryShowBanner(banner);});
				return false;
			}
			
			bool good_to_show = IsIdlePeriodOk(banner);
			Debug.Log("Idle Baner time = " + good_to_show) ;

			if (good_to_show)
			{
				// Schedules the next attempt one period later, so an idle banner recurs.
				GJTimer.AddTimer(banner.idle_period, ()=>{TryShowBanner(banner);});
				banner.LoadBannerIcons();
			}
		}

		return true;
	}
	
	/// <summary>
	/// The "idle_banner" preference stores "timestamp*url". A different URL passes at once;
	/// otherwise it passes after idle_period. E.g. with period 86400, last 1000 and now 50000, a
	/// retry is scheduled in 37400.
	/// </summary>
	public static bool IsIdlePeriodOk(GamePreset gpres)
	{
		int last = 0;
		string last_url = string.Empty;
		if (PlayerPrefs.HasKey("idle_banner"))
		{
			string val = PlayerPrefs.GetString("idle_banner");
			var arrdat = val.Split('*');
			last = int.Parse(arrdat[0]);
			last_url = arrdat[1];
		}
		
		if (gpres.BannerUrl != last_url)
		{
			PlayerPrefs.SetString("idle_banner", GJCommon.current_timestamp + "*" + gpres.BannerUrl);
			return true;
		}
		
		if (GJCommon.current_timestamp - last > gpres.idle_period)
		{
			PlayerPrefs.SetString("idle_banner", GJCommon.current_timestamp + "*" + gpres.BannerUrl);
			return true;
		}

		GJTimer.AddTimer(gpres.idle_period - (GJCommon.current_timestamp - last), ()=>{TryShowBanner(gpres);});

		return false;
	}
	

	/// <summary>
	/// Offsets from now: with now 5000, sinceStartedMillis 120000 and durationMillis 3600000,
	/// StartDate is 4880 and EndDate is 8480. A negative duration makes the preset endless.
	/// </summary>
	public void Init( Dictionary< string, System.Object > pDic )
	{
		Dictionary< string, System.Object > dictionary = pDic.GetDict("attributes");
		this.Id = pDic.GetInt( "id" );

		var sinceStartedMillis = pDic.GetLong("sinceStartedMillis")/1000;
		this.StartDate = GJCommon.current_timestamp - sinceStartedMillis;
		
		var durationMillis = pDic.GetLong("durationMillis");
		if (durationMillis < 0)
		{
			this.PresetEndless = true;
			this.EndDate = this.StartDate;
		}
		else
		{
			this.EndDate = this.StartDate + (int)(durationMillis / 1000);
		}
		
		// The modifier is applied before "type", so a recognized server type overrides the Type
		// the modifier set.
		if (dictionary.ContainsKey("modifier"))
		{
			this.modifier = dictionary.GetString("modifier");
		}		
		
		// A missing or empty version string leaves that bound open for IsValid.
		string ver = dictionary.GetString("minVersion");
		if (!string.IsNullOrEmpty(ver))
		{
			this.MinVersion = new System.Version(ver);
		}
		
		ver = dictionary.GetString("maxVersion");
		if (!string.IsNullOrEmpty(ver))
		{
			this.MaxVersion = new System.Version(ver);
		}
		
		this.MinLevel = dictionary.GetInt("minLevel");
		this.MaxLevel = dictionary.GetInt("maxLevel");
		
		if (dictionary.ContainsKey("type"))
		{
			switch (dictionary.GetString("type"))
			{
			case "newVersion":
				Type = PRESET_TYPE_NEW_VERSION;
				break;
			case "videoOfferBank":
				Type = PRESET_TYPE_VIDEO_OFFER_BANK;
				break;
			case "videoOfferFortune":
				Type = PRESET_TYPE_VIDEO_OFFER_FORTUNE;
				break;
			case "gdpr":
				Type = PRESET_TYPE_GDPR;
				break;
			}
		}
		
		if (dictionary.ContainsKey("data"))
		{
			DataString = dictionary.GetString("data");
		}
	}
}
