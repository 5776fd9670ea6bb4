/*
 * Loads clips at startup and plays them two ways. Looped sounds use the AudioSource stored under
 * their id. One-shot sounds are queued once per frame and flushed by OnLateUpdate into a ring of
 * MAX_SOUNDS pooled channels. Update must run each frame to advance the music fade and the wheel
 * click counter. Several ids share one source through CloneSound or equal constant values.
 */
using System.Collections.Generic;

using UnityEngine;

public class Sound
{
	public const int SND_OPEN_SHOP = 1;
	
	public const int SND_CLOSE_DIALOG_DOWN = 2;
	/// <summary>
	/// Both names have value 2, so they always mean the same sound.
	/// </summary>
	public const int SND_CLOSE_DIALOG = 2;

	public const int SND_SHOP_ITEM_CLICKED = 3;

	public const int SND_PLACE_BUILDING = 4;
	
	public const int SND_CANCEL_BUILDING = 5;
	
	public const int SND_OPEN_QUEST_DIALOG = 6;
	
	public const int SND_QUEST_DONATE = 7;
	
	public const int SND_OPEN_QUEST_COMPLETE = 8;

	public const int SND_SHOP_INFO_CLICKED = 9;

	public const int SND_SHOP_INFO_CLOSE = 10;

	public const int SND_ROTATE_BUILDING = 11;

	public const int SND_OPEN_ORDERS = 12;

	public const int SND_START_ORDER = 13;

	public const int SND_UNCHARM = 14;

	public const int SND_COLLECT_FROM_HOUSE = 15;

	public const int SND_COLLECT_ORDER = 16;
	
	public const int SND_OPEN_INVENTORY = 17;
	/// <summary>
	/// SND_OPEN_INVENTORY shares 17 with this, so the clip loaded for the dialog plays for both.
	/// </summary>
	public const int SND_OPEN_DIALOG = 17;
	
	public const int SND_CLICK = 18;
	
	public const int SND_AMBIENT = 19;
	
	public const int SND_OPEN_CASTLE_BOOK = 20;
	
	public const int SND_COLLECT_TAXES = 21;
	
	public const int SND_FASTEN_BUILD = 22;
	
	public const int SND_LEVEL_UP = 24;
	
	public const int SND_NEW_QUEST = 25;
	
	public const int SND_OPEN_PAPER_DIALOG = 26;
	public const int SND_CLOSE_PAPER_DIALOG = 27;
	
	public const int SND_WHEEL_SOUND = 28;
	public const int SND_WHEEL_CLICK = 29;
	
	public const int SND_MUSIC = 30;



	public const int SND_COLLECT_DROP_COINS = 50;
	public const int SND_COLLECT_DROP_XP = 51;
	/// <summary>
	/// XP and population share 51, and Init clones the amber collect sound onto 51 once, covering
	/// both names.
	/// </summary>
	public const int SND_COLLECT_DROP_POPULAT = 51;
	public const int SND_COLLECT_DROP_FOOD = 52;
	public const int SND_COLLECT_DROP_WOOD = 53;
	public const int SND_COLLECT_DROP_ORE = 54;
	public const int SND_COLLECT_DROP_ITEM = 55;
	public const int SND_COLLECT_DROP_AMBER = 56;
	
	public const int SND_DROP_COINS = 60;
	public const int SND_DROP_XP = 61;
	public const int SND_DROP_FOOD = 62;
	public const int SND_DROP_WOOD = 63;
	public const int SND_DROP_ORE = 64;
	public const int SND_DROP_ITEM = 65;
	public const int SND_DROP_AMBER = 66;
	
	public const int SND_JUNK_WOOD = 70;
	public const int SND_JUNK_GRASS = 71;
	public const int SND_JUNK_ROCK = 72;

	public const int SND_CRAFT_BLACKSMITH = 80;
	public const int SND_CRAFT_CHEMISTRY = 81;
	public const int SND_CRAFT_CLOTH = 82;
	public const int SND_CRAFT_KEYS = 83;
	public const int SND_CRAFT_KITCHEN = 84;
	public const int SND_CRAFT_WINE = 85;
	public const int SND_CRAFT_SCIENCE = 86;
	
	
	
	
	
	/// <summary>
	/// Size of the one-shot pool: the 16th one-shot started while 15 still play cuts off the
	/// oldest.
	/// </summary>
	public const int MAX_SOUNDS = 15;
	
	/// <summary>
	/// Cloned ids point at the same AudioSource, so looping or stopping one affects its aliases.
	/// </summary>
	private static Dictionary<int, AudioSource> sounds = new Dictionary<int, AudioSource> ();
	
	private static Dictionary<int, AudioClip> sound_clips = new Dictionary<int, AudioClip> ();

	private static List<GameObject> sound_go = new List<GameObject> ();

	private static List<AudioSource> sounds_list = new List<AudioSource> ();
	
	private static int sounds_list_pos = 0;
	
	public static bool sound_on = true;
	public static bool music_on = true;
	
	/// <summary>
	/// Duplicates are dropped, so a sound requested several times in one frame plays once.
	/// </summary>
	static List<int> sounds_to_be_played_this_frame = new List<int> ();
	
	private static bool wheel_playing = false;
	private static AudioSource wheel_as;
	private static AudioSource music_as;
	private static AudioSource ambient_as;
	
	static float cur_mus_vol = 0;
	/// <summary>
	/// A fade from 0 to 1 takes 91 Update calls, since 90 steps reach only 0.99.
	/// </summary>
	const float FADE_MUSIC_STEP = 0.011f;
	static bool is_fading_music = false;
	static bool is_fading_music_down = false;
	
	private static void LoadSound (string nm, int id)
	{
		AudioClip ac = GJCommons.LoadResource<AudioClip> ("Sounds/"+nm);
		// A missing clip leaves the id unregistered, so later Play calls for it return null.
		if (ac == null)
		{
			Debug.LogError ("Error loading sound \""+nm+"\"");
			return;
		}
		GameObject go_ = new GameObject ("Sound "+nm);
		AudioSource sound_ = go_.AddComponent<AudioSource> () as AudioSource;
		sound_.clip = ac;
		
		sounds.Add (id, sound_);
		sound_clips.Add (id, ac);
		sound_go.Add (go_);
	}
	
	public static void PlayWheelSound ()
	{
		if (!sound_on || wheel_playing)
		{
			return;
		}
		Debug.Log ("PlayWheelSound");
		wheel_playing = true;
		wheel_as = PlayLoop (SND_WHEEL_SOUND);
	}
	
	static int last_wheel_click_time = 0;
	public static void PlayWheelClick ()
	{
		// Clicks are ignored until Update has raised the counter to at least SND_SHOP_INFO_CLOSE
		// (10). Since the counter starts at 0, even the first click waits ten updates.
		if (last_wheel_click_time < Sound.SND_SHOP_INFO_CLOSE)
		{
			return;
		}
		last_wheel_click_time = 0;
		Play (SND_WHEEL_CLICK);
	}
	
	public static void StopWheelSound ()
	{
		if (!wheel_playing)
		{
			return;
		}
		Debug.Log ("StopWheelSound");
		wheel_playing = false;
		if (wheel_as != null)
		{
			wheel_as.Stop ();
		}
	}
	
	private static void PlaySoundInChannel (int id)
	{
		// The next slot is reused whatever it is playing, and the index wraps from 14 back to 0.
		AudioSource as_ = sounds_list[sounds_list_pos];
		as_.Stop ();
		as_.clip = sound_clips[id];
		as_.Play ();
		as_.loop = false;
		if (++sounds_list_pos >= MAX_SOUNDS)
		{
			sounds_list_pos = 0;
		}
	}
	
	public static void Stop (int snd)
	{
		// snd must be registered, since the dictionary indexer throws KeyNotFoundException for an
		// unknown id.
		AudioSource as_ = sounds[snd];
		if (as_ != null)
		{
			as_.Stop ();
		}
	}
	
	private static void CloneSound (int from_id, int to_id)
	{
		// from_id must already be loaded and to_id unused, because the indexer and Add throw
		// otherwise.
		sounds.Add (to_id, sounds[from_id]);
		sound_clips.Add (to_id, sound_clips[from_id]);
	}
	
	public static void Init ()
	{
		// Only the channel pool is rebuilt here; the id dictionaries keep earlier entries, and
		// Dictionary.Add throws on an existing id.
		sounds_list.Clear ();
		for (int i = 0; i < MAX_SOUNDS; i++)
		{
			GameObject go_ = new GameObject ("Sound #"+i);
			AudioSource as_ = go_.AddComponent<AudioSource> () as AudioSource;
			sounds_list.Add (as_);
		}
		sounds_list_pos = 0;

		// On unsupported devices music and ambient stay unregistered, and PlayLoop returns null
		// for them.
		if (GJCommons.IsDeviceSupported ())
		{
			if (!MainGame.prefs.is_ipad_1)
			{
				LoadSound ("ambiance", SND_AMBIENT);
			}
			LoadSound ("FKmusic2", SND_MUSIC);
		}
		LoadSound ("building", SND_PLACE_BUILDING);
		
		LoadSound ("click", SND_CLICK);
		
		// One drop clip is aliased to every other drop id, so all drop ids share one AudioSource.
		LoadSound ("drop", SND_DROP_AMBER);
		CloneSound (SND_DROP_AMBER, SND_DROP_COINS);
		CloneSound (SND_DROP_AMBER, SND_DROP_FOOD);
		CloneSound (SND_DROP_AMBER, SND_DROP_ITEM);
		CloneSound (SND_DROP_AMBER, SND_DROP_ORE);
		CloneSound (SND_DROP_AMBER, SND_DROP_WOOD);
		CloneSound (SND_DROP_AMBER, SND_DROP_XP);
		
		LoadSound ("drop_collect", SND_COLLECT_DROP_AMBER);
		LoadSound ("drop_collect_coin", SND_COLLECT_DROP_COINS);
		CloneSound (SND_COLLECT_DROP_AMBER, SND_COLLECT_DROP_FOOD);
		CloneSound (SND_COLLECT_DROP_AMBER, SND_COLLECT_DROP_ITEM);
		CloneSound (SND_COLLECT_DROP_AMBER, SND_COLLECT_DROP_ORE);
		CloneSound (SND_COLLECT_DROP_AMBER, SND_COLLECT_DROP_WOOD);
		CloneSound (SND_COLLECT_DROP_AMBER, 51);
		
		LoadSound ("get_money", SND_COLLECT_TAXES);
		LoadSound ("garbage", SND_JUNK_GRASS);
		LoadSound ("rocks", SND_JUNK_ROCK);
		LoadSound ("woods", SND_JUNK_WOOD);
		LoadSound ("new_level", SND_LEVEL_UP);
		LoadSound ("new_quest", SND_NEW_QUEST);
		LoadSound ("paper", SND_OPEN_CASTLE_BOOK);
		LoadSound ("small_paper", SND_OPEN_PAPER_DIALOG);
		
		LoadSound ("open_interface", SND_OPEN_DIALOG);
		CloneSound (SND_OPEN_DIALOG, SND_OPEN_ORDERS);
		CloneSound (SND_OPEN_DIALOG, SND_OPEN_QUEST_COMPLETE);
		CloneSound (SND_OPEN_DIALOG, SND_OPEN_QUEST_DIALOG);
		CloneSound (SND_OPEN_DIALOG, SND_OPEN_SHOP);
		
		LoadSound ("kraft_blacksmith", SND_CRAFT_BLACKSMITH);
		LoadSound ("Kraft_chemistry", SND_CRAFT_CHEMISTRY);
		LoadSound ("kraft_cloth", SND_CRAFT_CLOTH);
		LoadSound ("kraft_keys", SND_CRAFT_KEYS);
		LoadSound ("kraft_kitchen", SND_CRAFT_KITCHEN);
		LoadSound ("kraft_wine", SND_CRAFT_WINE);
		LoadSound ("kraft_science", SND_CRAFT_SCIENCE);
		
		LoadSound ("spell_break", SND_UNCHARM);
		
		LoadSound ("wheel_main", SND_WHEEL_SOUND);
		LoadSound ("wheel_swoosh", SND_WHEEL_CLICK);
	}
	
	public static void PlayAmbient ()
	{
		if (MainGame.prefs.is_ipad_1)
		{
			return;
		}
		ambient_as = PlayLoop (SND_AMBIENT);
	}
	
	public static void SwitchSound ()
	{
		sound_on = !sound_on;
		MainGame.instance.game_options.SaveSoundSettings (sound_on, music_on);
		GameGUI.UpdateSoundOnTriggers ();
		// Only the ambient loop is started or stopped here; one-shots are suppressed by the
		// sound_on check in DoPlay.
		if (sound_on)
		{
			PlayAmbient ();
		}
		else
		{
			if (ambient_as != null)
			{
				ambient_as.Stop ();
			}
			ambient_as = null;
		}
	}
	
	public static void PlayMusic ()
	{
		if (!music_on)
		{
			return;
		}
		StartMusic ();
	}
	
	private static void StartMusic ()
	{
		if (music_as == null)
		{
			music_as = PlayLoop (SND_MUSIC);
		}
		else
		{
			music_as.Play ();
		}
		// Starts a fade up from the current volume and applies the first step at once through
		// Update.
		is_fading_music = true;
		is_fading_music_down = false;
		Update ();
	}
	
	private static void FadeOffMusic ()
	{
		// With nothing playing there is nothing to fade, so the fade is cancelled.
		if (music_as == null || !music_as.isPlaying)
		{
			is_fading_music = false;
			return;
		}
		is_fading_music = true;
		is_fading_music_down = true;
	}
	
	public static void Update ()
	{
		last_wheel_click_time++;

		if (is_fading_music)
		{
			// When the fade begins with no source, music is started here and the volume step waits
			// for the next call.
			if (music_as == null)
			{
				music_as = PlayLoop (SND_MUSIC);
				return;
			}
			if (is_fading_music_down)
			{
				cur_mus_vol -= FADE_MUSIC_STEP;
			}
			else
			{
				cur_mus_vol += FADE_MUSIC_STEP;
			}
			bool out_of_measure = false;
			if (cur_mus_vol <= 0.0f)
			{
				cur_mus_vol = 0.0f;
				out_of_measure = true;
			}
			if (cur_mus_vol >= 1.0f)
			{
				cur_mus_vol = 1.0f;
				out_of_measure = true;
			}
			if (out_of_measure)
			{
				is_fading_music = false;
				// Only a fade down that ends at zero pauses the source; a fade up that reaches 1
				// just stops stepping.
				if (cur_mus_vol == 0)
				{
					music_as.Pause ();
				}
			}
			music_as.volume = cur_mus_vol;
		}
	}
	
	public static void SwitchMusic ()
	{
		music_on = !music_on;
		MainGame.instance.game_options.SaveSoundSettings (sound_on, music_on);
		if (music_on)
		{
			StartMusic ();
		}
		else
		{
			FadeOffMusic ();
		}
		GameGUI.UpdateSoundOnTriggers ();
	}
	
	public static AudioSource Play (int snd)
	{
		return DoPlay (snd, false);
	}
	
	public static AudioSource Play (int snd, bool looped)
	{
		return DoPlay (snd, looped);
	}
	
	private static AudioSource DoPlay (int snd, bool looped)
	{
		// If sound is off or the id is unregistered, both paths return null.
		if (!sound_on || !sounds.ContainsKey (snd))
		{
			return null;
		}
		if (looped)
		{
			AudioSource as_ = sounds[snd];
			if (as_ == null)
			{
				return null;
			}
			as_.Play (0);
			if (looped)
			{
				as_.loop = true;
			}
			return as_;
		}
		// Non-looped sounds return null because their channel is picked later, in OnLateUpdate.
		if (!sounds_to_be_played_this_frame.Contains (snd))
		{
			sounds_to_be_played_this_frame.Add (snd);
		}
		return null;
	}
	
	public static AudioSource PlayLoop (int snd)
	{
		return Play (snd, true);
	}
	
	/// <summary>
	/// This must run after the frame's Play calls; it plays the queue in request order and then
	/// clears it.
	/// </summary>
	public static void OnLateUpdate ()
	{
		if (sounds_to_be_played_this_frame.Count == 0)
		{
			return;
		}
		
		foreach (int i in sounds_to_be_played_this_frame)
		{
			PlaySoundInChannel (i);
		}
		sounds_to_be_played_this_frame.Clear ();
	}
}
