/*
 * Serializes window openings so only one queued window is shown at a time. OpenWindow runs the
 * open action at once when nothing counts as open, and otherwise pushes it onto a stack. OnClosed
 * pops the most recently pushed action and runs it on a short timer; opened stays true until the
 * stack is empty. Because it is a stack, queuing B then C behind an open A shows C before B.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using P31RestKit;



public class WindowStacker
{
	public static bool opened = false;
	public static bool paused = false;
	/// <summary>
	/// Run once, just before the next window that opens directly, then cleared.
	/// </summary>
	public static System.Action modal_on_close = null;

	private static Stack<Action> stack = new Stack<Action>();
		
	public WindowStacker ()
	{
	}

	public static void OpenWindow (Action open_)
	{
		Debug.Log ("<color=\"#88ff88\">WindowStacker.OpenWindow</color>, stack.Count = " + stack.Count +
            ", opened = "+opened + ", f = " + GJCommons.GetFunctionName(open_));

        // Any active road building is cancelled on every open request.
        if(MainGame.player.GetCurrentMap() != null && MainGame.player.GetCurrentMap().road_builder != null)
        {           
            GameGUI.OnCancelRoad();
        }

        Debug.Log("GameGUI.cinematic_view_value = " + GameGUI.cinematic_view_value + ", BackgroundPictureCS.visible = " + BackgroundPictureCS.visible + 
            ", CloudStorageDialog.visible = " + CloudStorageDialog.visible);
        // An active cinematic counts as an open window, and GameGUI is flagged to call the
        // stacker's close when the cinematic fades off.
        if (!opened && GameGUI.cinematic_view_value != 0)
        {
            opened = true;
            GameGUI.need_call_windowstacker_close_on_cinematic_fade_off = true;
        }

        if (BackgroundPictureCS.visible || CloudStorageDialog.visible)
            opened = true;

        if (!opened) 
		{
            Debug.Log("modal_on_close = " + modal_on_close);
            if (modal_on_close != null)
            {
                modal_on_close();
                modal_on_close = null;
            }
            opened = true;

			Debug.Log ("Open Window");
			open_ ();
		}
		else stack.Push (open_);
	}

    /// <summary>
    /// Advances the queue only when nothing is currently marked open.
    /// </summary>
    public static void OnClosedBackground()
    {
        if (!opened)
            OnClosed();
    }

	public static void OnClosed ()
	{
		// While paused, closes neither pop the stack nor clear opened.
		if (paused)
			return;
		
		Debug.Log ("<color=\"#88ff88\">WindowStacker.OnClosed</color>, stack.Count = " + stack.Count);

        if (stack.Count == 0)
		{
            opened = false;
			return;
		}
		
        
        var f = stack.Pop ();
		Debug.Log ("Processing windows stacker : " + f);
		// Pop keeps opened true; the 0.01-second timer runs the next open action after the current
		// close has finished.
		GJTimer.AddTimer (.01f, f);
	}
}
