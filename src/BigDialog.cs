/*
 * Provides the shared behaviour for modal dialogs built on a GJGUI scene. Construction closes
 * hints, cancels manipulation and makes the instance the static current dialog; with the windows
 * stacker it also checks the modal state and marks WindowStacker as opened. A subclass then calls
 * DrawScene, which draws the scene, wires the close button and registers CloseDone with the modal
 * layer. The appear animation ends in ShowDone, which sets dialog_shown. Close works only after
 * that point, and its disappear animation ends in CloseDone, which removes the scene, runs the
 * on_closed listeners and notifies WindowStacker.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BigDialog
{
	#region Data

	public GJGUIScene scene;

	#endregion

	#region Static members
	/// <summary>
	/// The most recently constructed dialog. It is set in CreateBigDialog and is not cleared when
	/// the dialog closes.
	/// </summary>
	public static BigDialog current;
	/// <summary>
	/// Reset to false when a dialog is created and again when CloseDone finishes.
	/// </summary>
	public static bool waiting_for_close = false;
	#endregion

	#region Data

	/// <summary>
	/// True only from the end of the appear animation (ShowDone) until Close starts. Close ignores
	/// requests while it is false, so pressing close during the appear animation does nothing.
	/// </summary>
	protected bool dialog_shown = false;
	/// <summary>
	/// Set by Close and never cleared, so each instance runs its disappear animation at most once.
	/// </summary>
	protected bool closing_window = false;
	/// <summary>
	/// Fixed at construction. It gates the modal set and unset, the HUD hide and show, and the
	/// WindowStacker calls.
	/// </summary>
	protected bool using_windows_stacker = false;

	protected GJGUIElement share_fb_btn = null;
	protected GJGUIElement share_tw_btn = null;

	/// <summary>
	/// Only takes effect when using_windows_stacker is also true.
	/// </summary>
	protected bool hide_hud = true; // hide hud upon opening/closing dialog
	/// <summary>
	/// Depth passed to GJGUIEngine.DrawScene for the dialog's scene.
	/// </summary>
	protected float default_z = 0.9f;
	#endregion

	/// <summary>
	/// The parameterless form always uses the windows stacker.
	/// </summary>
	public BigDialog()
	{
		CreateBigDialog(true);
	}

	public BigDialog(bool _use_windows_stacker)
	{
		CreateBigDialog(_use_windows_stacker);
	}

	/// <summary>
	/// Hints and in-progress manipulation are cleared before this dialog becomes BigDialog.current.
	/// </summary>
	protected void CreateBigDialog(bool _use_windows_stacker) {
		using_windows_stacker = _use_windows_stacker;

		Debug.Log("<color=\"#88ff88\">new BigDialog</color>, use_win_stacker = " + _use_windows_stacker + ", current = " + BigDialog.current);

		CityObjectHint.CloseAllHints();
		GameGUI.CancelAllManipulation();

		waiting_for_close = false;
		BigDialog.current = this;

		if (using_windows_stacker) {
			GJGUIEngine.CheckModal();
			WindowStacker.opened = true;
		}
	}

	/// <summary>
	/// If SimpleWindow.disable_opening_new_windows is set, this returns before drawing. The scene
	/// is then left unset, so StartAppearAnimation and Close do nothing.
	/// </summary>
	protected void DrawScene(string scene_name, bool auto_start_appear_animation)
	{
		Debug.Log("DrawScene: " + scene_name);

		if (SimpleWindow.disable_opening_new_windows) {
			Debug.Log("Opening windows disabled!");
			return;
		}

		GameGUI.close_enabled = true;

		scene = GJGUIEngine.DrawScene(scene_name, 0, 0, default_z);
		BigDialog.cur_scene = scene;

		// Premature presses are filtered out inside Close itself.
		scene.AddListener("close", Close);
		dialog_shown = false;

		GameGUI.current_window_close = scene.GetElementByName("close");

		if (using_windows_stacker) {
			GJGUIEngine.SetModal(CloseDone);
		}

		// Passing false lets a subclass fill the scene before it calls StartAppearAnimation
		// itself.
		if (auto_start_appear_animation) {
			StartAppearAnimation();
		}
	}

	protected void DrawScene(string scene_name) {
		DrawScene(scene_name, true);
	}

	protected void StartAppearAnimation() {
		if (scene == null) {
			return;
		}

		// ShowDone runs when the 0.4-second animation completes, and OnEveryFrameDuringAnimation
		// is the per-frame hook.
		scene.AnimateFX(GJGUIScene.FX_APPEAR_FROM_TOP, 0.4f, ShowDone, true, OnEveryFrameDuringAnimation);

		if (hide_hud == true && using_windows_stacker) {
			GameGUI.HideHUD();
		}
	}

	/// <summary>
	/// Empty hook for subclasses. ShowDone calls it once more after the animation, so overrides
	/// also see the final state.
	/// </summary>
	protected virtual void OnEveryFrameDuringAnimation() {
	}

	protected virtual void ShowDone()
	{
		dialog_shown = true;
		OnEveryFrameDuringAnimation();
	}

	public virtual void Close()
	{
		Debug.Log("Big dialog close: " + scene + ", closing = " + closing_window + ", d_shown = " + dialog_shown + ", close_enabled = " + GameGUI.close_enabled);

		// Each of these four conditions blocks closing: no scene, already closing, not yet fully
		// shown, or closing globally disabled.
		if (scene == null || closing_window == true  || dialog_shown == false || GameGUI.close_enabled == false) {
			return;
		}

		scene.AnimateFX(GJGUIScene.FX_DISSAPPEAR_TO_BOT, 0.4f, CloseDone, true, OnEveryFrameDuringAnimation);

		if (hide_hud && using_windows_stacker) {
			GameGUI.ShowHUD();
		}

		Sound.Play(Sound.SND_CLOSE_DIALOG);
		GameGUI.close_enabled = true;

		// The flags change after the animation starts; the real teardown happens later in
		// CloseDone.
		closing_window = true;
		dialog_shown = false;
		Sound.StopWheelSound();

		if (MainGame.instance.waiting_circle_2 != null) {
			MainGame.instance.waiting_circle_2.SetActive(false);
		}
	}

	/// <summary>
	/// The chained assignment gives both elements the same visibility.
	/// </summary>
	protected void ShowSharingButtons(bool show) {
		scene.GetElementByName("txt_share").visible = scene.GetElementByName("btn_share").visible = show;
	}

	protected void InitSharingButtons(bool enabled) {
		// Any exception from the lookup or the text setting is swallowed, and execution continues
		// to attach the btn_share listener.
		try {
			scene.GetElementByName("txt_share").SetText(GJL.L("SHARE"));
			ShowSharingButtons(enabled);
		} catch {}

		scene.AddListener("btn_share", OnShare);
	}

	/// <summary>
	/// The Facebook button is shown only when the network is up, the tutorial is off and the player
	/// is at least level 3. For example, at level 2 it is hidden and btn_share is centred with
	/// user_dx 0. When visible, btn_share shifts by -111 with a minimalistic HUD and by -67
	/// otherwise.
	/// </summary>
	protected void InitSharFbButtons(Action share_func) {
		Debug.Log(RefFactory.CurrentNetworkStatus + "   " + MainGame.player.tutorial_active + "   " + (MainGame.player.level >= 3));

		bool btn_vis = RefFactory.CurrentNetworkStatus == RefFactory.NetworkStatus.Up && MainGame.player.tutorial_active == false && MainGame.player.level >= 3;

		scene.GetElementByName("btn_share_fb").visible = scene.GetElementByName("txt_share_fb").visible = btn_vis;

		if (btn_vis) {
			scene.GetElementByName("txt_share_fb").SetText(GJL.L("POST_FB"));

			if (MainGame.prefs.minimalistic_hud) {
				scene.GetElementByName("btn_share").user_dx = -111;	// if cr is hide
			} else {
				scene.GetElementByName("btn_share").user_dx = -67;	// if just fb
			}

			scene.AddListener("btn_share_fb", share_func);
		} else {
			scene.GetElementByName("btn_share").user_dx = 0;	// center
		}
	}

	/// <summary>
	/// Toggles the option, redraws, then persists the options immediately.
	/// </summary>
	private void OnFacebookChecked() {
		MainGame.instance.game_options.share_fb = !MainGame.instance.game_options.share_fb;
		RedrawCheckSigns();
		MainGame.instance.game_options.Save();
	}

	private void OnTwitterChecked() {
		MainGame.instance.game_options.share_twitter = !MainGame.instance.game_options.share_twitter;
		RedrawCheckSigns();
		MainGame.instance.game_options.Save();
	}

	/// <summary>
	/// Subclasses override this for btn_share; the base version only logs a warning.
	/// </summary>
	protected virtual void OnShare() {
		Debug.LogWarning("OnShare not overriden!");
	}

	private void RedrawCheckSigns() {
	}

	/// <summary>
	/// Run in order of addition by CloseDone, after scene is nulled. Listeners are never removed.
	/// </summary>
	protected List<Action> on_closed = new List<Action>();
	public void AddOnClosedListener(Action listener) {
		on_closed.Add(listener);
	}

	/// <summary>
	/// The null-scene guard makes a second call a no-op. The steps run in this order: remove the
	/// scene and its linked scenes, unset modal, null the scene, run listeners, clear the
	/// close-button reference, fade particles back in, and notify WindowStacker last.
	/// </summary>
	protected virtual void CloseDone() {
		if (scene == null) {
			// closing twice?
			return;
		}

		scene.RemoveLinkedScenesFromScreen();
		GJGUIEngine.RemoveScene(scene);

		if (using_windows_stacker) {
			GJGUIEngine.UnsetModal();
		}

		scene = null;

		foreach (Action action in on_closed) {
			action();
		}

		GameGUI.current_window_close = null;
		waiting_for_close = false;

		GJParticleSystem.FadeInAllParticleSystems();

		if (using_windows_stacker) {
			WindowStacker.OnClosed();
		}
	}

	/// <summary>
	/// The scene last drawn by a BigDialog or a BuildCOWindow. It is not reset on close.
	/// </summary>
	public static GJGUIScene cur_scene = null;
}
