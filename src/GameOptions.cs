/*
 * Holds the local sound, music and sharing options and stores them in PlayerPrefs under
 * "game_options" as one comma-separated string, such as "1,1,1,0,0,0" for the defaults.
 */
using UnityEngine;
using System.Text;
using System;

/// <summary>
/// only stored locally
/// </summary>
[System.Serializable]
public class GameOptions
{
	public GameOptions()
	{
	}
	
	public bool sound_on = true;
	public bool music_on = true;
	public bool share_fb = true;

	public bool share_twitter;
	public int last_post_time;
	public int last_free_cry_reminder_time;
	
	public string ToGJCode()
	{
		return (sound_on ? "1" : "0") + "," +
			(music_on ? "1" : "0") + "," +
				(share_fb ? "1" : "0") + "," +
					(share_twitter ? "1" : "0") + "," +
					last_post_time + "," + last_free_cry_reminder_time
		;
	}
	
	/// <summary>
	/// Stores the values without calling SetOptions, so Sound keeps its old flags until SetOptions
	/// runs.
	/// </summary>
	public void SaveSoundSettings(bool sound, bool music)
	{
		sound_on = sound;
		music_on = music;
		PlayerPrefs.SetString("game_options", ToGJCode());
	}

	public void Save()
	{
		PlayerPrefs.SetString("game_options", ToGJCode());
	}
	
	public void LoadOptions()
	{
		if(PlayerPrefs.HasKey("game_options")) 
		{
			string inp = PlayerPrefs.GetString("game_options");
			FromGJCode(inp);
			SetOptions();
		}
	}

	/// <summary>
	/// The first two fields are always read. The sharing flags and last_post_time are read only
	/// when there are at least five parts, and the reminder time only with six, so shorter strings
	/// keep the current values.
	/// </summary>
	public void FromGJCode(string inp)
	{
		string[] param = inp.Split(',');
		sound_on = param[0] == "1";
		music_on = param[1] == "1";
		if(param.Length > 4)
		{
			share_fb = param[2] == "1";
			share_twitter = param[3] == "1";
			last_post_time = int.Parse(param[4]);
		}
		if(param.Length > 5)
		{
			last_free_cry_reminder_time = int.Parse(param[5]);
		}
	}
	
	public void SetOptions()
	{
		Sound.sound_on = sound_on;
		Sound.music_on = music_on;
	}
}
