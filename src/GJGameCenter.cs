/*
 * ReportAchievement has an empty body, and additional_gc_initer is a static callback slot that is
 * null by default.
 */
using System;

[Serializable]
public class GJGameCenter {
	public GJGameCenter ()
	{
	}
	
	public static void ReportAchievement(string id, int percent)
	{ }
	
	public static Action additional_gc_initer = null;
}
