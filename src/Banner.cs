using System;
using UnityEngine;


public class Banner : BigDialog
{
    public GamePreset preset;
    public static bool ever_shown = false;

    public Banner(GamePreset obj)
    {
        preset = obj;
        Debug.Log("Banner");
        DrawScene("banner");

        scene.AddListener("back", OnBannerClicked);
        scene.GetElementByName("back").SetSpriteFromAtlas(preset.banner_icon_img);

		// The sliced-sprite child of "back" is hidden, so only the banner image shows.
		scene.GetElementByName("back").go.GetComponentInChildren<tk2dSlicedSprite>().gameObject.SetActive(false);

        // At a retina factor of 2 or more, the banner sprite is drawn at double scale.
        if (GlobalPrefs.retina_factor >= 2)
        {
            scene.GetElementByName("back").spr.scale = new Vector2(2, 2);
        }        
    }

    public static void ShowBanner(object obj)
    {
        Debug.Log("ShowBanner");
        GamePreset.baner_show_count++;
        new Banner(obj as GamePreset);
    }

    public void OnBannerClicked()
    {
        // A tap before the appear animation ends is ignored, as Close ignores it.
        if (preset != null && dialog_shown)
        {
            // The banner is closed first, then the target window of the preset type is opened.
            Close();

            switch (preset.Type)
            {
                case 21:
                    QuestIcon qi = QuestBar.GetIconByQId(preset.banner_quest_id);

                    if (qi != null)
                    {
                        new QuestDialog(qi);
                    }
                    break;
                case 17:
                case 3:
                    SpecialOfferDialog.OpenSpecificOffer(preset.BannerExclusiveId, preset.BannerOfferId);
                    break;
                case 16:
                    // RH-2832: Show the regular "leaderboard" dialog. IMO, it should replace this banner with a pop-up
                    //          anyway... And the "regular" dialog shows a warning window if local social network was found,
                    //          and auth cannot be completed / failed. It addresses the same points described in, well,
                    //          db-1217.
                    GameGUI.ShowLeaderboard();
                    break;
                case 15:
                    WindowStacker.OpenWindow(BankWindowNew.ShowBank);
                    break;
                case 13:
                case 14:
                case 7:
                    Application.OpenURL(preset.BannerUrl);
                    break;
                default:
                    break;
            }
        }
    }

    protected override void CloseDone()
    {
        base.CloseDone();
        // Type 13 opens the exit dialog. Its image is not unloaded, unlike every other type.
        if (preset.Type == 13)
        {
            ExitApplicationDialog.Show();
        }
        else
        {
            preset.banner_icon_img.Unload();
            // For types 14 and 17 the load flags are reset, so the banner is loaded and shown
            // again later.
            if (preset.Type == 14 || preset.Type == 17)
            {
                preset.baner_was_shown = false;
                preset.banner_load_started = false;
                preset.banner_all_loaded = false;
            }
        }
    }
}
