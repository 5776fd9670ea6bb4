/*
 * Holds one static list of integers shared by every caller, with no instance state.
 */
using System.Collections.Generic;

public class SavedPreset
{
	public static List<int> preset_start_time = new List<int> ();
	
	public SavedPreset ()
	{
	}
	
	public static void FromGJCodeToList (string s, Player player)
	{
	}
}
