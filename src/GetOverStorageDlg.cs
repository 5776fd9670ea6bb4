/*
 * Shows a modal "storage full" prompt that offers either an upgrade or taking the item anyway. It
 * keeps its callbacks and scene in static fields, so only one prompt can be open at a time. The
 * upgrade and close buttons run the close callback, animate out, and then call OnCloseDone. The
 * take-anyway button calls OnCloseDone at once and then runs the take callback.
 */
using System;
using UnityEngine;

public class GetOverStorageDlg  {

	static public bool shown = false;

	static Action on_close_;
	static Action on_take_;
	static bool hud_was_visible;
	static GJGUIScene scene;

	public GetOverStorageDlg()
	{
	}

	public static void Show(Action take,Action f)
	{
		// A second call while the prompt is open is ignored, and its callbacks are dropped.
		if(shown)
			return;

		if(GameShop.me != null)
			GameShop.me.CloseShop();

		GJGUIEngine.CheckModal();
		
		// Registers OnCloseDone as the modal handler, so the engine's modal close also tears the
		// prompt down.
		GJGUIEngine.SetModal(OnCloseDone);
		
		
		on_close_ = f;
		on_take_ = take;
		shown = true;
	
		hud_was_visible = GameGUI.hud_visible;
		GameGUI.HideHUD();
		


		scene = GJGUIEngine.DrawScene("delete_co_dlg",0,0,1);
		scene.GetElementByName("saving_text").visible = false;
		scene.AddListener("button",OnYes);
		scene.AddListener("button_no",OnNo);

		scene.AddListener("close",DoNothing);


		scene.GetElementByName("header").SetText(GJL.L("STORAGE_FULL"));
		scene.GetElementByName("text").SetText(GJL.L("STORAGE_FULL_TXT"));
		
		scene.GetElementByName("txt_button").SetText(GJL.L("UPGR_CASTLE_BOT_BTN"));
		scene.GetElementByName("txt_button_no").SetText(GJL.L("TAKE_ANYWAY"));
		
		scene.GetElementByName("close").visible = true;
		
		scene.AnimateFX(GJGUIScene.FX_APPEAR_FROM_TOP,0.4f);


	}

	public static void OnCloseDone()
	{
		
		Debug.Log("Close GetOverStorageDlg");

		shown = false;
		if(scene != null)
		   GJGUIEngine.RemoveScene(scene);
		
		scene= null;


		// Teardown always re-enables the game engine and shows the HUD.
		GJGUIEngine.UnsetModal();
		{
			GJGameEngine.is_enabled = true;
			GameGUI.ShowHUD();
		}


		on_close_ = null;
		on_take_ = null;
	}
	
	static void DoNothing()
	{
		if(on_close_ != null)
			on_close_();

		if(scene != null)
	      scene.AnimateFX(GJGUIScene.FX_DISSAPPEAR_TO_BOT,0.4f,OnCloseDone);
	}
	
	static void OnYes()
	{
		OnStorageOverloadShowUpgrade();
		DoNothing();
	}
	
	static void OnNo()
	{
		// The callback is copied first because OnCloseDone sets on_take_ to null.
		Action take = on_take_;

		OnCloseDone();
		if(take != null) {
			take();
		}
	}

	static void OnStorageOverloadShowUpgrade()
	{
		// Opening the castle book and setting the arrow target points the player at the storage
		// upgrade button.
		new CastleBook();
		CastleBook.show_tutorial_arrow_after_open = "storage_up_button";
	}
		
}
