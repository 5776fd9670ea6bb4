using System.Collections.Generic;

/// <summary>
/// Graphics that came from downloaded asset bundles and replace the ones in Resources: atlases of
/// city objects and GUI, iso sprite packs and the device-specific GUI atlases.
/// </summary>
public class ExternalGFX
{
	public static List<exAtlas> cobjs = new List<exAtlas>();
	public static List<exAtlas> gui = new List<exAtlas>();
	public static List<GJIsoPack> iso_objs = new List<GJIsoPack>();
	public static List<string> iso_objs_names = new List<string>();

	public static exAtlas gui_atlas_2;
	public static exAtlas gui_atlas_3;
	public static exAtlas gui_atlas_hq;
	public static exAtlas gui_atlas_retina_2;
	public static exAtlas icons_gui;
	public static exAtlas shopicons;
	public static exAtlas dropitem_atlas;

	public static void Reset()
	{
		cobjs = new List<exAtlas>();
		gui = new List<exAtlas>();
		iso_objs = new List<GJIsoPack>();
		iso_objs_names = new List<string>();
		gui_atlas_2 = gui_atlas_3 = gui_atlas_hq = gui_atlas_retina_2 = icons_gui = shopicons = dropitem_atlas = null;
	}
}
