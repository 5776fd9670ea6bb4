using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using C = GameScriptItem;

/// <summary>
/// A tutorial/event script from the balance data: a list of GameScriptItem steps run in order
/// from pos. A step whose condition fails is skipped. Most commands act and go on; "wait" stops
/// the script until its timer ends, an event (GameScriptEngine's On* calls: param_i = EVENT_*,
/// param_i2 = object id or 0 for any), or a text id event (param_s). "goto" jumps to step
/// param_i. The script ends after its last step (GameScriptEngine.TerminateScript).
/// options bit 0: run at once beside the queued scripts.
/// </summary>
[Serializable]
public class GameScript
{
	// Name of the only GUI element the player may use while a script restricts input.
	public static string win_only = string.Empty;

	public int id;
	public int options;
	public List<GameScriptItem> items = new List<GameScriptItem>();

	[NonSerialized] public int pos;
	[NonSerialized] public int check_item_use_after_end = -1; // item whose use objective counts when the script ends
	[NonSerialized] bool running;
	[NonSerialized] bool resuming, ended; // ended while resuming: TerminateScript waits for the next Update
	[NonSerialized] int wait_event = -1;
	[NonSerialized] int wait_obj;
	[NonSerialized] string wait_text;
	[NonSerialized] float wait_until = -1f;

	public GameScript Clone()
	{
		return new GameScript { id = id, options = options, items = items };
	}

	public override string ToString()
	{
		return "[GameScript #" + id + " pos=" + pos + "]";
	}

	#region save
	public Dictionary<string, object> ToEncode()
	{
		return new Dictionary<string, object> { { "id", id }, { "pos", pos } };
	}

	public void ToGJCode(StringBuilder sb)
	{
		sb.Append(id).Append("[").Append(pos);
	}

	public void SetPosAfterLoad(int p)
	{
		pos = p;
	}
	#endregion

	#region run
	public void OnExecute()
	{
		pos = 0;
		running = true;
		Run();
	}

	// Resumes from a saved step, inside the engine's loop over running (RunFirstQueuedScript): a script that ends at
	// once (saved at its last step by end_tutorial) ends in its next Update, as ending it here would change that loop.
	public void OnExecute(int from)
	{
		pos = from;
		running = true;
		resuming = true;
		Run();
		resuming = false;
	}

	public void OnTerminate()
	{
		running = false;
		ClearWait();
		win_only = string.Empty;
		GJIsoMouseInput.map_clicks_only_by_id = -1;
		if (check_item_use_after_end != -1)
		{
			MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_USE_ITEM, check_item_use_after_end);
			check_item_use_after_end = -1;
		}
	}

	void ClearWait()
	{
		wait_event = -1;
		wait_obj = 0;
		wait_text = null;
		wait_until = -1f;
	}

	void Run()
	{
		ClearWait();
		for (int steps = 0; running && pos < items.Count; steps++)
		{
			if (steps > 10000)
			{
				Debug.LogError(this + " loops, stopped");
				break;
			}
			GameScriptItem it = items[pos];
			if (!CheckCondition(it))
			{
				pos++;
				continue;
			}
			if (it.command == C.CMD_GOTO)
			{
				pos = it.param_i;
				continue;
			}
			if (Exec(it)) return; // waits
			pos++;
		}
		if (running && resuming) ended = true;
		else if (running) GameScriptEngine.TerminateScript(this);
	}

	void Next()
	{
		ClearWait();
		pos++;
		Run();
	}

	bool CheckCondition(GameScriptItem it)
	{
		if (it.condition == 0) return true;
		Player p = MainGame.player;
		int v = 0;
		switch (it.condition)
		{
			case C.COND_QUEST_PROGRESS:
				Quest q = p.quests.GetQuest(it.condition_param_1);
				v = q != null && it.condition_param_2 < q.progress.Count ? q.progress[it.condition_param_2] : 0;
				break;
			case C.COND_QUEST_ACTIVE: v = p.quests.IsQuestActive(it.condition_param_1) ? 1 : 0; break;
			case C.COND_QUEST_COMPLETE: v = p.quests.IsQuestComplete(it.condition_param_1) ? 1 : 0; break;
			case C.COND_CO_COUNT: v = p.GetCurrentMap().GetObjectCountOnMap(it.condition_param_1); break;
			case C.COND_IPHONE: v = 0; break;
			case C.COND_INTERNET: v = RefFactory.CurrentNetworkStatus == RefFactory.NetworkStatus.Up ? 1 : 0; break;
		}
		switch (it.condition_sign)
		{
			case C.COND_SIGN_NOT_EQUAL: return v != it.condition_need;
			case C.COND_SIGN_MORE: return v > it.condition_need;
			case C.COND_SIGN_LESS: return v < it.condition_need;
		}
		return v == it.condition_need;
	}

	// Runs one step; true when the script now waits.
	bool Exec(GameScriptItem it)
	{
		Player p = MainGame.player;
		int count = Math.Max(1, it.param_i2);
		switch (it.command)
		{
			case C.CMD_WAIT:
				if (!string.IsNullOrEmpty(it.param_s)) wait_text = it.param_s;
				else if (it.param > 0) wait_until = Time.time + it.param;
				else
				{
					// Zoom, slides and cinematics are immediate here, so their end has come.
					if (it.param_i == C.EVENT_ZOOM_END || it.param_i == C.EVENT_CINEMATIC_END) return false;
					if (it.param_i == C.EVENT_CAM_SLIDE_END && !GJIsoMouseInput.camera_auto_moving) return false;
					if (it.param_i == C.EVENT_NO_WINDOWS && !WindowStacker.opened) return false;
					wait_event = it.param_i;
					wait_obj = it.param_i2;
				}
				return true;
			case C.CMD_SET_ZOOM:
			case C.CMD_ZOOM_TO: GJIsoEngine.SetZoomFactor(it.param); break;
			case C.CMD_ENABLE_ZOOM: GJIsoMouseInput.enabled_pinching = it.param_i != 0; break;
			case C.CMD_ENABLE_DRAG: GJIsoMouseInput.enabled_dragging = it.param_i != 0; break;
			case C.CMD_MAP_ENABLE: GJIsoMouseInput.map_clicks_enabled = it.param_i != 0; break;
			case C.CMD_MAP_ONLY: GJIsoMouseInput.map_clicks_only_by_id = it.param_i; break;
			case C.CMD_GIVE_QUEST: p.GiveQuestID(it.param_i); break;
			case C.CMD_GIVE_ITEM: p.AddRes(new GameRes(it.param_i, count)); break;
			case C.CMD_DROP_ITEM: new GameRes(it.param_i, count).ProcessDrop(); break;
			case C.CMD_ARROW_CO:
			case C.CMD_ARROW_CO_G:
				List<CityObject> cos = p.GetCurrentMap().GetObjectsOnMap(it.param_i);
				if (cos.Count > 0)
				{
					cos[0].ShowTutorialArrow();
					cos[0].ScrollMapToMe();
				}
				break;
			case C.CMD_ARROW_SHOP_CO: GameGUI.ShowTutorialArrowShop(it.param_i); break;
			case C.CMD_ARROW_GUI: GameGUI.ShowTutorialArrowGUI(it.param_s); break;
			case C.CMD_ARROW: GameGUI.ShowTutorialArrowCoords(new Vector3(it.param, it.param2, 0f), string.IsNullOrEmpty(it.param_s) ? "u" : it.param_s); break;
			case C.CMD_SPEECH_SHOW:
			case C.CMD_SPEECH_SHOW_DOWN:
				new SideFairyBubble(GJL.L(it.param_s), string.Empty, GJL.L(string.IsNullOrEmpty(it.param_s2) ? "OK" : it.param_s2), null, it.command == C.CMD_SPEECH_SHOW_DOWN);
				break;
			case C.CMD_SPEECH_HIDE: SideFairyBubble.CloseAny(); break;
			case C.CMD_MASKOT:
			case C.CMD_BACK_MASKOT:
				MaskotWindow.OpenWindow(it.param_i, GJL.L(it.param_s), GJL.L(it.param_s2));
				break;
			case C.CMD_SIMPLE_WINDOW: new SimpleWindow(GJL.L(it.param_s), GJL.L(it.param_s2), GJL.L("OK"), null, false, true); break;
			case C.CMD_FAIRY_SHOW: Fairy.Show(new Vector2(it.param, it.param2)); break;
			case C.CMD_FAIRY_HIDE: Fairy.Hide(); break;
			case C.CMD_FAIRY_MOVE_TO: Fairy.MoveTo(new Vector2(it.param, it.param2)); break;
			case C.CMD_SET_CAMERA_POS:
			case C.CMD_SLIDE_CAMERA_TO: GJIsoMouseInput.CameraAutoMove((int)it.param, (int)it.param2, () => GameScriptEngine.DoEvent(C.EVENT_CAM_SLIDE_END)); break;
			case C.CMD_HUD_SHOW:
				if (it.param_i != 0) GameGUI.ShowHUD(); else GameGUI.HideHUD();
				break;
			case C.CMD_FADE_TO_BLACK: MainGame.instance.StartFadeIn(); break;
			case C.CMD_SHOP_ONLY: GameShop.SetShopOnlyMode(it.param_i); break;
			case C.CMD_ORDER_ONLY: OrdersWindow.SetOrderOnlyMode(it.param_i); break;
			case C.CMD_OPEN_SHOP_CO: GameGUI.ShowShop(); GameShop.SetShopOnlyMode(it.param_i); break;
			case C.CMD_WIN_ONLY: win_only = it.param_s ?? string.Empty; break;
			case C.CMD_SAVE:
			case C.CMD_SAVE_PLAYER: p.SerializeAndSave(false, (SaveType)2); break;
			case C.CMD_END_TUTORIAL:
				p.tutorial_active = false;
				p.SerializeAndSave(false, (SaveType)2);
				break;
			case C.CMD_LOG_EVENT: GJStats.LogTimedEvent(it.param_s); break;
			case C.CMD_CHARM: p.GetCurrentMap().CharmCO(it.param_s); break;
			case C.CMD_CHANGE_CO:
			case C.CMD_CHANGE_CO_FX: p.GetCurrentMap().ChangeCO(it.param_s, it.command == C.CMD_CHANGE_CO_FX); break;
			case C.CMD_SKIP: BackgroundPicture.ShowSkipButton(Skip); break;
			case C.CMD_SKIP_LABEL: BackgroundPicture.HideSkipButton(); break;
			case C.CMD_NO_CLOSE:
			case C.CMD_NO_CLOSE_OFF: GameGUI.close_enabled = it.command == C.CMD_NO_CLOSE_OFF; break;
			case C.CMD_HUD_ONLY: GameGUI.scene_main.SetSingleInteractionMode(it.param_s ?? string.Empty); break;
			case C.CMD_CLICKS: GJGUIEngine.clicks_enabled = it.param_i != 0; break;
			default:
				// Left out: cinematic bars, background pictures, Tapjoy and benchmarks (draw, measure or need an SDK).
				Debug.Log(this + " step " + it + " skipped");
				break;
		}
		return false;
	}

	// The skip button goes on after the next "-skip" label.
	void Skip()
	{
		int label = items.FindIndex(pos, it => it.command == C.CMD_SKIP_LABEL);
		if (!running || label == -1) return;
		BackgroundPicture.HideSkipButton();
		pos = label;
		Next();
	}

	public void Update()
	{
		if (!running) return;
		if (ended) GameScriptEngine.TerminateScript(this);
		else if (wait_until >= 0f && Time.time >= wait_until) Next();
		else if (wait_event == C.EVENT_NO_WINDOWS && !WindowStacker.opened) Next();
	}
	#endregion

	#region events
	void Fire(int ev, int obj)
	{
		if (!running || wait_event != ev) return;
		if (wait_obj > 0 && obj != wait_obj) return;
		Next();
	}

	public void OnTextIDEvent(string text_id)
	{
		if (running && wait_text != null && wait_text == text_id) Next();
	}

	public void OnEvent(int ev) { Fire(ev, -1); }
	public void OnTap() { Fire(C.EVENT_TAP, -1); }
	public void OnFadeDone() { }
	public void OnFairyReached() { Fire(C.EVENT_FAIRY_REACHED, -1); }
	public void OnUncharm(int co_id) { Fire(C.EVENT_UNCHARM, co_id); }
	public void OnBuildPlace(int co_id) { Fire(C.EVENT_BUILD_PLACE, co_id); }
	public void OnBuild2(int co_id) { Fire(C.EVENT_BUILD_2, co_id); }
	public void OnBuildFinish(int co_id) { Fire(C.EVENT_BUILD_FINISH, co_id); }
	public void OnOpenedUncharm(int co_id) { Fire(C.EVENT_OPEN_UNCHARM, co_id); }
	public void OnOpenedBuildCOWindow(int co_id) { Fire(C.EVENT_BUILD_CO_WINDOW, co_id); }
	public void OnCityObjectHint(int co_id) { Fire(C.EVENT_CO_HINT, co_id); }
	public void OnCastleOpened() { Fire(C.EVENT_CASTLE, -1); }
	public void OnCastleClosed() { Fire(C.EVENT_CASTLE_CLOSE, -1); }
	public void OnQuestClosed() { Fire(C.EVENT_CLOSE_QUEST, -1); }
	public void OnQuestCompleteClosed() { Fire(C.EVENT_CLOSE_QUESTCOMPLETE, -1); }
	public void OnTaxCollected() { Fire(C.EVENT_CASTLE_TAX, -1); }
	public void OnTend(int co_id) { Fire(C.EVENT_TEND, co_id); }
	public void OnTendStart(int co_id) { Fire(C.EVENT_TEND_START, co_id); }
	#endregion
}
