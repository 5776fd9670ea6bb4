/*
 * Modal confirmation for removing a charm from a city object, kept in static fields so one scene
 * exists at a time. The constructor draws the uncharm price, registers CloseDone as the modal
 * close callback and animates the scene in. Yes performs the uncharm and then closes. Close
 * animates the scene out and calls CloseDone, which removes the scene and releases the modal.
 */
using UnityEngine;

public class UncharmDialog
{
	public static GJGUIScene scene_uncharm;
	public static GJGUIElement uncharm_close_el;
	private static CityObject _uncharming_object = null;

	public UncharmDialog(CityObject uncharming_object)
	{
		GameGUI.close_enabled = true;
		GJGUIEngine.CheckModal();

		_uncharming_object = uncharming_object;

		scene_uncharm = GJGUIEngine.DrawScene("uncharm_dlg", 0, 0);
		scene_uncharm.AddListener("yes", OnUncharmDialogYes);
		scene_uncharm.AddListener("close", ClosePressed, true);

		scene_uncharm.GetElementByName("header").SetText(GJL.L("UNCHARM_HDR"));
		scene_uncharm.GetElementByName("txt_ok").SetText(GJL.L("UNCHARM_BTN"));
		scene_uncharm.GetElementByName("txt").SetText(GJL.L("UNCHARM_MAIN_TEXT"));	

		uncharm_close_el = scene_uncharm.GetElementByName("yes");

		uncharming_object.GetCurBuildPhase().all_uncharm_price.DrawOnDialog(scene_uncharm, true, false, 1);

		GJGUIEngine.SetModal(CloseDone);
		scene_uncharm.AnimateFX(GJGUIScene.FX_APPEAR_FROM_TOP, .4f, OnShowDone);

		GameScriptEngine.OpenedUncharm(uncharming_object.id);
		Sound.Play(Sound.SND_OPEN_DIALOG);
	}
	void ClosePressed()
	{
		Close();
	}
	void OnShowDone()
	{
	}

	void Close()
	{
		if (scene_uncharm == null)
			return;

		// Close is blocked while GameGUI.close_enabled is false; OnUncharmDialogYes sets it true
		// first so its own Close goes through.
		if (!GameGUI.close_enabled)
			return;

		scene_uncharm.AnimateFX(GJGUIScene.FX_DISSAPPEAR_TO_BOT, .4f, CloseDone);
		Sound.Play(Sound.SND_CLOSE_DIALOG);
	}


	void OnUncharmDialogYes()
	{
		_uncharming_object.DoUncharm();
		GameGUI.HideTutorialArrowGUI("uncharm");
		GameGUI.close_enabled = true;
		
		Close();
	}
	
	void CloseDone()
	{
		// The null check turns a second CloseDone call, from the modal callback or the animation,
		// into a no-op.
		if (scene_uncharm == null)
			return;

		GJGUIEngine.RemoveScene(scene_uncharm);
		scene_uncharm = null;
		GJGUIEngine.UnsetModal();

		GameScriptEngine.TextIDEvent("uncharm_close");
		GameGUI.HideTutorialArrowGUI("uncharm");
		GameGUI.close_enabled = true;
	}

}
