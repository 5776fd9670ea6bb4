/*
 * Runs a population house that cycles through timed mini events and drops population when it is
 * built or upgraded. GenerateMiniEvent picks a random event from the current build phase whose
 * triggers pass and sets ready_time a random period ahead. The polled CheckPeriod updates the
 * bubble, regenerates expired events and handles clicks. Paying an event's need starts
 * StartMiniEvent, whose progress bar ends in CollectDone, which drops the rewards and rolls the
 * next event. ready_time and cur_minievent_id use -1 for "unset" and are saved as a dictionary, as
 * a flagged binary record or as a colon-separated string.
 */
using System.Collections.Generic;
using System.IO;
using NorteNia.Utilities;
using UnityEngine;

public class COPopHouse : CityObject
{
	public COPopHouse() : base()
	{
		co_type = T_POPHOUSE;
		// The same six build types are set up in all three constructors.
		List<int> build_types = new List<int>
		{
			7,
			5,
			4,
			6,
			12,
			16
		};
		InitGETypes(build_types);
	}

	public COPopHouse(int id, Dictionary<string, object> table) : base(id, table)
	{
		co_type = T_POPHOUSE;
		List<int> build_types = new List<int>
		{
			7,
			5,
			4,
			6,
			12,
			16
		};
		InitGETypes(build_types);

		// "rs" is stored divided by 1000 by ToEncode, so it is scaled back here. For example,
		// 12345 is saved as 12 and read back as 12000. The older "rt" key holds the raw value.
		if (table.ContainsKey("rs"))
			ready_time = table.GetInt("rs") * 1000;
		else
			ready_time = table.GetInt("rt", ready_time);

		cur_minievent_id = table.GetInt("cid", cur_minievent_id);
	}

	public COPopHouse(int id, BinaryReader reader, ushort version) : base(id, reader, version)
	{
		co_type = T_POPHOUSE;
		List<int> build_types = new List<int>
		{
			7,
			5,
			4,
			6,
			12,
			16
		};
		InitGETypes(build_types);

		// Bit 0 marks a stored ready_time and bit 1 a stored event id. The reads must follow the
		// order ToBinary writes them in, and an absent field keeps its -1 default.
		byte flags = reader.ReadByte();
		if ((flags & (1 << 0)) != 0)
			ready_time = reader.ReadInt32();
		if ((flags & (1 << 1)) != 0)
			cur_minievent_id = reader.ReadInt32();
	}

	[SerializeField]
	int ready_time = -1;

	[SerializeField]
	int cur_minievent_id = -1;

	/// <summary>
	/// Searches the current phase's pophouse_events for the id. On a miss it rolls a new event,
	/// which overwrites cur_minievent_id, and still returns null for this call.
	/// </summary>
	private CityObjectMiniEvent GetMiniEventByID(int id)
	{
		CityObjectPhase phase = GetCurBuildPhase();

		foreach (var me in phase.pophouse_events)
		{
			if (me.id == id)
				return me;
		}

		GenerateMiniEvent();
		return null;
	}

	public CityObjectMiniEvent cur_minievent {
		get {
			// If the first lookup misses, it has already regenerated the event, so the second
			// lookup uses the new id.
			CityObjectMiniEvent me = GetMiniEventByID(cur_minievent_id);
			if (me == null)
				me = GetMiniEventByID(cur_minievent_id);
			return me;
		}
	}

	public int life_end_time {
		get {
			// Returns -1 when no schedule or event exists, or when the event is no longer in the
			// current phase.
			if (ready_time == -1 || cur_minievent_id == -1)
				return -1;
			CityObjectMiniEvent me = GetMiniEventByID(cur_minievent_id);
			if (me == null)
				return -1;
			return ready_time + me.life_time;
		}
	}

	/// <summary>
	/// Keeps only the events whose is_ready_to_start is true, in their original order.
	/// </summary>
	List<CityObjectMiniEvent> CheckEventByTriggers(List<CityObjectMiniEvent> m_list)
	{
		List<CityObjectMiniEvent> ret = new List<CityObjectMiniEvent>();
		foreach (var me in m_list)
		{
			if (me.is_ready_to_start)
				ret.Add(me);
		}
		return ret;
	}

	void GenerateMiniEvent()
	{
        CityObjectPhase phase = GetCurBuildPhase();
        // An empty event list is reported as an error only once the building is finished.
        if (phase.pophouse_events.Count == 0)
        {
			if (is_build_ready)
	            Debug.LogError("No minievents for pop house id = " + id);
            return;
        }
		List<CityObjectMiniEvent> list_for_random = CheckEventByTriggers(phase.pophouse_events);
		if (list_for_random.Count == 0)
		{
	        Debug.LogError("No minievents pass triggers for pop house id = " + id);
	        return;
		}
        CityObjectMiniEvent me = list_for_random[Random.Range(0, list_for_random.Count)];
        if (me == null)
        {
            Debug.LogError("Couldn't generate minievent for pop house id = " + id);
            return;
        }
        cur_minievent_id = me.id;
        // Random.Range with ints excludes the upper bound. With period 60 and variation 10 this
        // gives now + 50..69. With period 10 and variation 8 the lower bound is raised to 5,
        // giving now + 5..17.
        ready_time = GJCommon.current_timestamp + Random.Range(
			Mathf.Max(5, phase.pophouse_period - phase.pophouse_variation),
			phase.pophouse_period + phase.pophouse_variation);
    }

    public bool IsUpgradePossible()
    {
        return is_build_ready && has_next_upgrade;
    }

    public override string GetCurrentOrbID()
    {
        // A finished upgrade shows the population orb before any event orb.
        if (is_upgrade_ready && upgrading)
            return "population";

		CityObjectMiniEvent me = cur_minievent;
        if (me == null)
        {
            Debug.LogWarning("Minievent is null at pop house id = " + id + ", " + data.all_name);
            GenerateMiniEvent();
            return "";
        }
        // The "ready" orb is shown when the player can already afford the event's need.
        if (MainGame.player.resources.IsEnough(cur_minievent.need))
        {
            return cur_minievent.orb_read_tid;
        }
        return cur_minievent.orb_tid;
    }

    public void CheckPeriod()
    {
        // A charmed house does no bubble updates or click handling.
        if (is_charmed)
            return;

        // A built house with no event rolls one and waits for the next poll.
        if (cur_minievent_id == -1 && is_build_ready)
        {
            GenerateMiniEvent();
            return;
        }

        if (!showing_progressbar)
        {
            if (is_build_ready)
            {
                if (upgrading)
                {
                    if (is_upgrade_ready)
                    {
                        SetBubble("orb_population");
                    }
                    else SetBubble("");
                }
                else if (mini_event_ready)
                {
                    if (mini_event_ends)
                    {
                        // If the event ended more than 300 time units ago, the new event is made
                        // ready within -30..+19 of now, so it shows almost at once instead of
                        // after a full period.
                        if (mini_event_ends_offline)
                        {
                            GenerateMiniEvent();
                            ready_time = GJCommon.current_timestamp - 30 + Random.Range(0, 50);
                        }
                        else
                        {
                            GenerateMiniEvent();
                        }
                    }
                    else  //still lives
                    {
                        SetBubble("orb_" + GetCurrentOrbID());
                    }
                }
                else
                {
                    // Both branches clear the bubble.
                    if (IsUpgradePossible())
                    {
                        SetBubble("");
                    }
                    else
                    {
                        SetBubble("");
                    }
                }
            }
        }

        if (!MainGame.IfGlobalStateIs(MainGame.GSTATE_OBJ_BUILDING) && MainGame.building_object != null)
        {
            UnClick();
        }

        // The order of the checks matters. A click during a running progress bar is dropped, a
        // ready upgrade takes priority over the event, and an event with no need runs straight
        // away. Any other case opens the hint.
        if (is_build_ready && is_clicked)
        {
            if (showing_progressbar)
            {
                UnClick();
                return;
            }
            else
            {
                if (upgrading && is_upgrade_ready)
                {
                    FinishUpgrade();
                }
                else if (mini_event_ready)
                {
                    if (cur_minievent.need.IsResEmpty())
                    {
                        ProcessMiniEvent();
                    }
                    else
                    {
                        new CityObjectHint(this);
                    }
                }
                else
                {
                    new CityObjectHint(this);
                }
            }
            // The click is consumed once it has been handled.
            if (is_build_ready)
                UnClick();
        }
    }

    public void ProcessMiniEvent()
    {
        if (!showing_progressbar)
        {
            // SpendRes gets the event's need along with StartMiniEvent as its callback.
            MainGame.player.SpendRes(new StatCriSpend("minievent_" + cur_minievent.id, 1),
                cur_minievent.need, StartMiniEvent, GetPopTextCoords());
        }
    }

    protected override void OnBuildReady()
	{
		base.OnBuildReady();

		// While game_starting is set, building completion drops no population and marks nothing
		// dirty.
		if (MainGame.game_starting)
			return;

		ProcessDropPopulation();
		SetObjectTypeCollectionDirty();
		MainGame.player.SetDirty();
	}

	/// <summary>
	/// Returns the population added by the current level only. For example, an upgrade level with
	/// 30 population after a level with 20 gives 10, and the base phase gives its full
	/// house_population.
	/// </summary>
	public int GetCurrentPopulation()
	{
		int delta;
		if (cur_upgrade > 0)
		{
			CityObjectPhase phase_upg = GetUpgrade(cur_upgrade);
			CityObjectPhase phase_prev_upg = GetUpgrade(cur_upgrade - 1);
			delta = phase_upg.house_population - phase_prev_upg.house_population;
		}
		else
		{
			delta = GetCurBuildPhase().house_population;
		}
        return delta;
	}

    public void ProcessDropPopulation()
    {
        Vector2 drop_coords = GetDropCoords();
        int add_pop = GetCurrentPopulation();
        // Each population point becomes its own drop of 1 at the drop coordinates.
        for (int i = 0; i < add_pop; ++i)
        {
            DropObject.AddDrop(GameResDescription.T_POPULATION, 1, drop_coords.x, drop_coords.y);
        }
    }

	void StartMiniEvent()
    {
        DoClickBounce();
        SetBubble("");
        // The "tending" animation plays only if the current visual has it.
        if (current_rt.GetAnimationByName("tending") != null)
            PlayAnimation("tending");
        // CollectDone runs when the 1.2 second progress bar finishes.
        ProgressBar.Create(this, 1.2f, CollectDone);
		GameScriptEngine.TendStart(id);
		Sound.Play(Sound.SND_COLLECT_FROM_HOUSE);
        CityObjectHint.Hide();
    }

    private void CollectDone()
    {
        cur_minievent.drop_uni.ProcessDrop(this, income_bonus);
        // The quest check runs before GenerateMiniEvent so it gets the id of the event just
        // completed.
        MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_COMPLETE_MINI_EVENT, cur_minievent_id);
        GenerateMiniEvent();
		GameScriptEngine.Tend(id);
        SetObjectTypeCollectionDirty();
    }

    public bool mini_event_ready
    {
        get
        {
            // All the timing properties below report "not ready" or zero while an upgrade is in
            // progress.
            if (_upgrade_in_progress)
                return false;
            return GJCommon.current_timestamp >= ready_time;
        }
    }

    public bool mini_event_ends
    {
        get
        {
            if (_upgrade_in_progress)
                return false;
            return GJCommon.current_timestamp >= life_end_time;
        }
    }

    public bool mini_event_ends_offline
    {
        get
        {
            if (_upgrade_in_progress)
                return false;
            // Example: an event ending at 1000 counts as ended offline from 1301 on.
            return GJCommon.current_timestamp - life_end_time > 300;
        }
    }

    public int time_to_next_minievent
    {
        get
        {
            if (_upgrade_in_progress)
                return 0;
            return ready_time - GJCommon.current_timestamp;
        }
    }

    public int time_to_die_minievent
    {
        get
        {
            if (_upgrade_in_progress) return 0;
            return life_end_time - GJCommon.current_timestamp;
        }
    }

    public bool mini_event_generated
    {
        get
        {
            if (_upgrade_in_progress)
                return false;
            return cur_minievent_id != -1;
        }
    }

	public override Dictionary<string, object> ToEncode()
	{
		Dictionary<string, object> ret = base.ToEncode();
		// Dividing by 1000 drops the remainder, which the constructor does not restore.
		if (ready_time != -1) ret.Add("rs", ready_time / 1000);
		if (cur_minievent_id != -1) ret.Add("cid", cur_minievent_id);
		return ret;
	}

	public override void ToBinary(BinaryWriter writer)
	{
		base.ToBinary(writer);

		// The flag bits must match the ones the binary constructor reads.
		byte flags = 0;
		if (ready_time != -1) flags |= (1 << 0);
		if (cur_minievent_id != -1) flags |= (1 << 1);
		writer.Write(flags);

		if (ready_time != -1) writer.Write(ready_time);
		if (cur_minievent_id != -1) writer.Write(cur_minievent_id);
	}

	public override void ToObjGJCode(System.Text.StringBuilder sb)
	{
		// Writes "ready_time:cur_minievent_id", the format FromObjGJCode splits.
		sb.Append(ready_time);
		sb.Append(":");
		sb.Append(cur_minievent_id);
	}

    public string AutoUpdateTimeHintMinieventListener()
    {
        int time = time_to_next_minievent;
        // When the wait has run out and a hint is open, the hint is rebuilt so it shows the ready
        // state. Otherwise an empty string is returned.
        if (time <= 0)
        {
            if (CityObjectHint.me != null)
            {
                CityObjectHint.HideImmidiate();
                new CityObjectHint(this);
                return "";
            }
        }
        else
            return GJL.L(GameGUI.FormatTime(time));
        return "";
    }

    public string AutoUpdateTimeHintMinieventLifeListener()
    {
        int time = time_to_die_minievent;
        // When the event's life has run out and a hint is open, the event is replaced before the
        // hint is rebuilt.
        if (time <= 0)
        {
            if (CityObjectHint.me != null)
            {
                CityObjectHint.HideImmidiate();
                GenerateMiniEvent();
                new CityObjectHint(this);
                return "";
            }
        }
        else
            return GJL.L(GameGUI.FormatTime(time));
        return "";
    }

    public string AutoUpdateTimeHintListener()
    {
        int time_left = 0;
        if (is_build_ready)
        {
            if (upgrading)
            {
                time_left = GetUpgradeLeftTime();
                // A negative remaining time finishes the upgrade from the hint's timer. The +1
                // below keeps a countdown from showing zero before it ends.
                if (time_left < 0)
                {
                    CityObjectHint.Hide();
                    FinishUpgrade();
                    return "00:00";
                }
            }
        }
        else
        {
            time_left = GetBuildLeftTime();
            if (time_left < 0)
            {
                CityObjectHint.Hide();
                return "00:00";
            }
        }
        return GJL.L(GameGUI.FormatTime(time_left + 1));
    }

    public override bool CanFastFree()
    {
        // Speeding up is free when the phase lasts at least 600 and at most 60 remain, or when the
        // speed-up price in cri is 0.
        if (is_build_ready && upgrading)
            return (GetUpgrade(cur_upgrade + 1).phase_time >= 600 && GetUpgradeLeftTime() <= 60)
                || GetUpgrade(cur_upgrade + 1).fasten_price.cri == 0;
        else
            return (phase_build_time >= 600 && GetBuildLeftTime() <= 60)
                || GetCurBuildPhase().fasten_price.cri == 0;
    }


    public override bool ShowFastBtn()
    {
        if (is_build_ready && upgrading)
            return GetUpgrade(cur_upgrade + 1).fasten_price.cri != -1;
        else
            return GetCurBuildPhase().fasten_price.cri != -1;
    }

    public void DoHintAction()
    {
        CityObjectPhase next_up = GetUpgrade(cur_upgrade + 1);
        // While upgrading, the hint speeds up the upgrade. It is free when allowed and otherwise
        // costs a price scaled by the time left. When not upgrading, it starts an upgrade for the
        // next level's price.
        if (upgrading)
        {
            if (CanFastFree())
            {
                UpgradeFast(null);
            }
            else
            {
                GameRes pr = GetScaleFastPrise(next_up.fasten_price, GetUpgradeLeftTime(), GetUpgrade(cur_upgrade + 1).phase_time);
                MainGame.player.SpendRes(new StatCriSpend("CrystalsSpent:SpeedUp:Building", "fastupgradeco_" + data.all_id, 1), pr, () => { UpgradeFast(pr); }, GetPopTextCoords());
            }
        }
        else
        {
            MainGame.player.SpendRes(new StatCriSpend("upgradeco_" + data.all_id, 1), next_up.price, Upgrade, GetPopTextCoords());
        }
    }

    public void DoAdHintAction()
    {
        if (CanFastenWithAd())
        {
            VideoOffers.ShowAd(false, OnAdUpgrade);
        }
    }

	/// <summary>
	/// After the ad, a running upgrade is sped up directly. Otherwise the next level's price is
	/// paid first and then AdUpgradeFast runs.
	/// </summary>
	public void OnAdUpgrade()
	{
        CityObjectPhase next_up = GetUpgrade(cur_upgrade + 1);
        if (upgrading)
        {
            AdUpgradeFast();
        }
        else
        {
            MainGame.player.SpendRes(new StatCriSpend("upgradeco_" + data.all_id, 1), next_up.price, AdUpgradeFast, GetPopTextCoords());
        }
    }

    public override void Upgrade()
    {
        base.Upgrade();
        GameGUI.UpdateHeaderStats();
        CityObjectHint.Hide();
    }

    public override void FinishUpgrade()
    {
        base.FinishUpgrade();
        // A finished upgrade drops the new level's population gain and rolls a fresh event.
        ProcessDropPopulation();
        GenerateMiniEvent();
    }

    protected override void DoProcessUncharm()
    {
        base.DoProcessUncharm();
		WalkingChars.Recalc();
    }

    protected override void FinishBuildPhase()
    {
        base.FinishBuildPhase();
        GenerateMiniEvent();
    }

	public override bool FromObjGJCode(string s, Player from)
	{
		// Expects the "ready:id" string from ToObjGJCode. int.Parse throws on a malformed part.
		string[] arr = s.Split(":"[0]);
		ready_time = int.Parse(arr[0]);
		cur_minievent_id = int.Parse(arr[1]);
		return true;
	}
}
