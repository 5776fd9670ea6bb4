/*
 * Shows a dialog with a header and text, optionally with a large mascot picture that follows the
 * dialog's "back" element. A maskot_id of -1 turns the picture off. Otherwise a DynamicPicture is
 * loaded by id, positioned after the scene is drawn and again on every animation frame, and
 * destroyed once closing is done.
 */
using UnityEngine;

public class MaskotWindow : BigDialog
{
    DynamicPicture pic;
    GJGUIElement back;
    protected bool using_maskot = true;
    protected string default_scene_name = "maskot_window";

    public MaskotWindow(int maskot_id, string header, string text )
        : base()
    {
        using_maskot = maskot_id != -1;

        OnConstructed();

        DrawScene(default_scene_name);
        back = scene.GetElementByName("back");

        scene.GetElementByName("txt_header").SetText(GJL.L(header));
        scene.GetElementByName("txt_main").SetText(GJL.L(text));

        if (using_maskot)
        {
            // The picture is 512x512 times the integer retina factor and is drawn at retina_factor
            // scale.
            pic = new DynamicPicture ("MaskotWindow/" + "maskot_window_hero" + maskot_id, string.Empty, true, new Vector2 (512,512) * GlobalPrefs.retina_int_factor);
            pic.scale = GlobalPrefs.retina_factor;
            UpdateMaskotPosition();
        }
    }

    protected void OnConstructed()
    {

    }

    public static void OpenWindow(int maskot_id, string header, string text)
    {
        new MaskotWindow(maskot_id, header, text);
    }
	
	protected void UpdateMaskotPosition()
	{
        // Does nothing without a back element, a picture, or mascot use, so a window with id -1
        // never touches pic.
        if (back == null || pic == null || !using_maskot)
        {
            return;
        }
        Vector2 pos = back.spr.transform.position;
        // Anchors the picture 30 scaled units left of the back element's position, shifted
        // vertically by half the back element's height and then by 50 scaled units.
        pic.SetXY(pos.x - 30 * GlobalPrefs.retina_factor, pos.y - back.height / 2 + 50 * GlobalPrefs.retina_factor );
	}
	
	protected override void OnEveryFrameDuringAnimation ()
	{
		base.OnEveryFrameDuringAnimation ();
        if (using_maskot)
        {
            UpdateMaskotPosition();
        }
	}
	
	protected override void CloseDone()
	{
		base.CloseDone();

        if (using_maskot)
        {
            pic.Destroy(true);	
        }
	}
}
