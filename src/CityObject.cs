/*
 * Models a placed city building whose state moves through the ordered build phases of its data
 * record: a foundation step, a delayed sprite swap into construction, the build-ready step, then
 * optional upgrade phases, plus a charmed state lifted by a timed, payable uncharm. Start
 * timestamps stored on the object are compared with the current timestamp to get remaining time,
 * progress-based animation names and scaled speed-up prices. Writes to build_step go through a
 * setter that runs build-ready and bubble logic and marks the per-type map list dirty. Saved
 * objects load from a key table, a binary stream or colon/dollar text, then go through
 * ReInitSavedObject, which links co and data before Create. Update drives the delayed phase swap,
 * hide-houses mode and the landing effect every frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using NorteNia.Utilities;

[Serializable]
public class CityObject : GJIsoCityObject
{
    /// <summary>
    /// Negative values are pseudo-types for lookups and moving characters; 1 to 10 match
    /// data.all_type and select the subclass in CreateCObyType and the map list in
    /// GetLinkedMapList.
    /// </summary>
    public const int T_RESPACK        = -3;
    public const int T_ANY_TYPE       = -2;
	public const int T_MOVING_OBJECT  = -1;
	public const int T_UNTYPED = 0;
	public const int T_HOUSE = 1;
	public const int T_PRODUCT = 2;
	public const int T_JUNK = 3;
	public const int T_TERR_EXPANSION = 4;
	public const int T_FARM = 5;
	public const int T_DECOR = 6;
    public const int T_ROAD = 7;
    public const int T_POPHOUSE = 8;
    public const int T_DUMMY = 9;
	public const int T_MARKET = 10;

    /// <summary>
    /// The castle instance is recognised by this id: it picks its sprite from the player's castle
    /// level, registers itself as map.castle and gets an offset camera target.
    /// </summary>
    public const int CASTLE_CO_ID = 15;

    /// <summary>
    /// These are bit positions, not masks, and are used as 1 &lt;&lt; FLAG in the "cof" value;
    /// is_build plus charmed gives 1 | 4 = 5. The binary format uses its own bit layout.
    /// </summary>
    public const int FLAG_BUILD             = 0x00;
    public const int FLAG_BUILD_READY       = 0x01;
    public const int FLAG_CHARMED           = 0x02;
    public const int FLAG_BUILD_IN_PROGRESS = 0x03;
    public const int FLAG_UPGRADE_IN_PROGRESS = 0x04;

    /// <summary>
    /// Values for additional_fx_playing; zero means no extra effect, and Update steps from the
    /// first to the second.
    /// </summary>
    protected const int AFX_FALL_FROM_SKY = 0x01;
    protected const int AFX_FALL_FROM_SKY_BOING = 0x02;

    protected const float FALL_FROM_SKY_SECS = 0.1f;
    protected const float FALL_FROM_SKY_HEIGHT = 110;
    protected const float FALL_FROM_SKY_BOING_SECS = 0.04f;
    protected const float FALL_FROM_SKY_BOING_AMPLITUDE = 0.12f;

    /// <summary>
    /// The sprite swap after the first build phase fires DELAY_BEFORE_SPRITES_SWAP seconds after
    /// FinishBuildPhase, and the fade-out starts DISSAPPEAR_DURATION before that, so 2.5 seconds
    /// in.
    /// </summary>
    private const float DISSAPPEAR_DURATION = 0.5f;
    private const float DELAY_BEFORE_SPRITES_SWAP = 3f;

    #region vars

    [NonSerialized]
    public CityObjectData data; //ссылается на класс с данными об объекте
    [NonSerialized]
    public GJIsoObject co_build_phase; //ссылается на отображаемый сейчас объект, он может расходиться с основным
    /// <summary>
    /// Set once by CreateCObyType from the data type; serialization and the map lists are keyed on
    /// it.
    /// </summary>
    public int co_type = T_UNTYPED;
	
	/// <summary>
	/// Timestamp when the current build phase began; -1 means it was never set and is left out of
	/// all save formats.
	/// </summary>
	public int build_phase_start_time = -1;

	/// <summary>
	/// Recomputed from scratch by UpdateBonus, so it only holds what the last decoration list gave.
	/// </summary>
	public int 	income_bonus; //бонус, полученный от декоров

    #endregion


    #region build

    public bool is_build; // Флаг, построен ли объект - используется, чтобы отличить просто домик 1-ой фазы от построенного домика
    /// <summary>
    /// Set together with is_build by OnBuildReady, and both are forced true by MakeLinks once
    /// build_step has reached the last phase.
    /// </summary>
    public bool is_build_ready;
    public bool is_object_available = true;
    protected bool _upgrade_in_progress;
    private bool _showing_progressbar;


    /// <summary>
    /// Builds a rectangle around obj grown by rad tiles on each side and reports true when any of
    /// this object's four corner tiles lies inside it. For obj at (10,10), size 2x2 and rad 1, the
    /// rectangle starts at (9,9) and is 4 tiles wide and high.
    /// </summary>
    public bool IsObjectInArea(CityObject obj, int rad)
    {
        Rect r = new Rect(obj.x - rad, obj.y - rad, 2 * rad + obj.size_x, 2 * rad + obj.size_y);
        return r.Contains(new Vector2(this.x, this.y)) || r.Contains(new Vector2(this.x + this.size_x - 1, this.y + this.size_y - 1)) || r.Contains(new Vector2(this.x + this.size_x - 1, this.y)) || r.Contains(new Vector2(this.x, this.y + this.size_y - 1));

    }
	#endregion

	#region build_in_progress

	/// <summary>
	/// True from StartBuildPhase until the setter is given false, which is what ends the phase
	/// through FinishBuildPhase.
	/// </summary>
	private bool _build_is_in_progress=false;

	#endregion


	#region build_phase_anims
	protected int _build_step;
	/// <summary>
	/// Every write, including assigning the current value again, re-runs the side effects below;
	/// ReInitSavedObject relies on that to restore bubbles and build-ready state. Code that must
	/// not trigger them writes _build_step directly, as MakeLinks and the loaders do.
	/// </summary>
	public int build_step
	{
	   get { return _build_step; }
	   set { _build_step=value; 
			   SetObjectTypeCollectionDirty();
			       if ( data!=null )
			       {
			       	    // Reaching all_build_step is the build-ready point and calls OnBuildReady
			       	    // each time this value is written.
			       	    if ( build_step==data.all_build_step )
			       		OnBuildReady();

			       	    // One step before build-ready, while no build is running,
			       	    // construction-capable types show the orb bubble for the next build phase.
			       	    if ( data.all_type==CityObject.T_HOUSE || data.all_type==CityObject.T_POPHOUSE || data.all_type==CityObject.T_PRODUCT || data.all_type == T_MARKET  )
					if ( build_step==data.all_build_step-1 && !_build_is_in_progress)
					{
						 SetBubble( "orb_"+data.all_build_orb );
					}
			       }


	   		SetObjectTypeCollectionDirty();
			   }
	}

    /// <summary>
    /// Performs the actual move to the next phase: it runs the current phase's drop before
    /// incrementing, so the reward comes from the phase being finished. It returns at once when no
    /// next phase exists, so a second call at the last phase has no effect. It ends by saving the
    /// player.
    /// </summary>
    private void DoFinishBuildPhase()
    {
        if (build_step + 1 >= data.build_phase.Count)
            return;

        Debug.Log("DoFinishBuildPhase");

        // Cleared first so that DrawBuildPhaseAnimation, reached through the build_step setter and
        // later redraws, is not blocked by the pending-swap guard.
        waiting_for_swap_sprites = false;
        KillCharacter();
        string prev_animation = data.build_phase[build_step].animation_name;

        GetCurBuildPhase().universal_drop.ProcessDrop(this);

        build_step++;

        MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_OBJECT_IN_PHASE, data.all_id);
        MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_OBJECT_TYPE_IN_PHASE, data.all_id);

        if (data.build_phase.Count > build_step)
            PlayPhaseChangeAnimation(prev_animation, data.build_phase[build_step].animation_name);

        // Step 1 follows the delayed swap from the foundation: the new sprites fade in from zero
        // to match the earlier fade-out, and ongoing effects of the producing and housing types
        // are switched off while they are under construction.
        if (build_step == 1)
        {
            this.alpha = 0;
            StartAlphaAnimation(0, 1, DISSAPPEAR_DURATION);
            GameScriptEngine.Build2(id);
            SetBubble("orb_" + data.all_build_orb);

            if (co_type == T_MARKET ||
                co_type == T_PRODUCT ||
                co_type == T_HOUSE ||
                co_type == T_POPHOUSE
               )
                particle_fx_enabled = false;
        }

        // Step 2 ends the construction script sequence and removes the build bubble.
        if (build_step == 2)
        {
            GameScriptEngine.BuildFinish(id);
            SetBubble(string.Empty);
        }
        MainGame.player.SerializeAndSave();
    }

    /// <summary>
    /// Runs when build_is_in_progress is set to false. From step 0 it only schedules the swap;
    /// Update later calls DoFinishBuildPhase when the delay runs out. A repeat call while the swap
    /// is pending returns early, so no second timer is set. Other steps advance at once.
    /// </summary>
    protected virtual void FinishBuildPhase()
	{
        Debug.Log("FinishBuildPhase build_step = " + build_step);
        int prev_step = build_step;

        if (build_step == 0)
        {
            if (waiting_for_swap_sprites)
                return;

            waiting_for_swap_sprites = true;
            wait_for_swap_sprites_end_time = GJCommon.ticks_in_seconds + DELAY_BEFORE_SPRITES_SWAP;
            start_dissappear_time = wait_for_swap_sprites_end_time - DISSAPPEAR_DURATION;
        }
        else
        {
            DoFinishBuildPhase();
        }

	    // prev_step is captured before any advance, so the change effect plays for steps 0 and 1
	    // only, the foundation and construction transitions.
	    if (prev_step <= 1)
            DrawBuildChangeFX();
	}
	#endregion

	#region upgrade

    /// <summary>
    /// Spawns the "Build Change" particle effect of the current rotation, if it has one, at the
    /// object's coordinates shifted by that rotation's offset, with the x shift mirrored by
    /// flip_sign.
    /// </summary>
    public void DrawBuildChangeFX()
    {
        GJIsoObjectRotation r = GetCurrentRealRotation();
        GJParticleEffectDescription fx = r.GetParticleEffectByName("Build Change");
        if (fx != null)
            new GJParticleEffect(fx, new Vector3(cur_coords.x + r.offset_x * flip_sign, cur_coords.y - r.offset_y, GetParticlesZ()));
    }

    /// <summary>
    /// Marks the object as built, then, outside game start, reports build quests, records the
    /// action time and starts its effects. During game start only the flags are set, so loading a
    /// finished building repeats no quest progress.
    /// </summary>
    protected virtual void OnBuildReady()
    {
        is_build_ready = true;
        is_build = true;

        if (MainGame.game_starting)
            return;

        MainGame.player.quests.CheckQuestObjective(T_MARKET, data.all_id);
        // The build-count objective is only checked when this building variant is new to the
        // player.
        if (MainGame.player.TryAddBuildingVariant(data.all_id))
            MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_BUILD_N_BUILDING, -1);

        MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_HAVE_BUILDING, data.all_id);
        MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_HAVE_BUILDINGTYPE, data.all_id);
        switch (data.all_type)
        {
            case T_POPHOUSE:
                MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_FINISH_BUILD_POPH, data.all_id);
                WalkingChars.Recalc();
                break;
        }

        last_action_time = GJCommon.current_timestamp;
        this.InstantiateParticleEffects();
        GameScriptEngine.BuildFinish(id);
    }

    /// <summary>
    /// Starts the upgrade clock and plays "&lt;cur_upgrade&gt;_upgrading" when the rotation has
    /// such an animation, otherwise the plain "upgrading"; with cur_upgrade 1 it first looks for
    /// "1_upgrading". build_step is only advanced later by FinishUpgrade.
    /// </summary>
    public virtual void Upgrade()
    {
        _upgrade_in_progress = true;
        upgrade_start_time = GJCommon.current_timestamp;

        string s = "upgrading";
        string anim = cur_upgrade + "_" + s;
        GJIsoObjectAnimation ani = current_rt.GetAnimationByName(anim);
        if (ani == null)
            anim = s;

        PlayAnimation(anim);
        SetObjectTypeCollectionDirty();
    }

    /// <summary>
    /// Completes the upgrade at once and records the given price as currency spent; it takes no
    /// resources itself.
    /// </summary>
    public void UpgradeFast( GameRes price = null )
    {
        CityObjectHint.Hide();
        FinishUpgrade();
        SetObjectTypeCollectionDirty();
        AppServer.StatisticsHelper.RegisterGameCurrencySpend(MainGame.player.level, "FastenUpgrade_" + data.all_id, price, 1);
    }

    /// <summary>
    /// Moves the upgrade start back by ad_fasten_percentage of the time left. With 1000 seconds
    /// left and a percentage of 0.3 the start shifts by 300 and 700 seconds remain.
    /// </summary>
    public void AdUpgradeFast()
    {

        float time = GetUpgradeLeftTime() * data.ad_fasten_percentage;
        Debug.Log("Time:" + GetUpgradeLeftTime() + "Faste:" + time);
        upgrade_start_time -= (int)time;
        CityObjectHint.Hide();
    }

    public bool upgrading
    {
        get { return _upgrade_in_progress; }
    }

    /// <summary>
    /// Without a remaining phase the object counts as ready. Otherwise readiness compares the time
    /// since upgrade_start_time with the next upgrade phase's phase_time, and a missing phase
    /// reports false.
    /// </summary>
    public bool is_upgrade_ready
    {
        get
        {
            if ( !has_upgrade )
                return true;

            var up = GetUpgrade(cur_upgrade + 1);
            if (up == null)
                return false;

            return GJCommon.current_timestamp - upgrade_start_time >= up.phase_time;
        }
    }

	/// <summary>
	/// -1 means no upgrade is running; FinishUpgrade resets it to that value.
	/// </summary>
	public int upgrade_start_time=-1;

	/// <summary>
	/// True while build_step still indexes a phase; has_next_upgrade also needs one phase after it.
	/// </summary>
	public bool has_upgrade
	{
	  get { return data.build_phase.Count>build_step;  }
	}

    public bool has_next_upgrade
    {
        get { return data.build_phase.Count > build_step + 1; }
    }

	/// <summary>
	/// Clears the upgrade state before incrementing build_step, so the setter's checks and the
	/// redraw already see a finished upgrade.
	/// </summary>
	public virtual void FinishUpgrade()
	{

       _upgrade_in_progress = false;
		upgrade_start_time=-1;
		build_step++;
        MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_UPGRADE_OBJ, data.all_id);
        MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_HAVE_UPGRADE, data.all_id);
		DrawBuildPhaseAnimation();
		SetObjectTypeCollectionDirty();

	}
	#endregion

	#region charmed

	private bool _is_charmed=false;
    public bool is_charmed
	{
        get  	{ return _is_charmed; }
        set     { _is_charmed = value; }
	}

    /// <summary>
    /// Marks the object charmed and applies the shader and particle effect; population houses also
    /// drop their bubble.
    /// </summary>
    public virtual void Charm()
    {
        _is_charmed = true;
        SetCharmedEffect(true);
        if (this is COPopHouse)
            SetBubble(string.Empty);
    }

    /// <summary>
    /// Charges the current phase's uncharm price and, on payment, starts the timed uncharm through
    /// OnUncharm. Uncharmed objects do nothing here.
    /// </summary>
    public void DoUncharm()
    {
        if (_is_charmed)
            MainGame.player.SpendRes(new StatCriSpend("uncharm_" + data.all_id, 1), GetCurBuildPhase().all_uncharm_price, OnUncharm, GetPopTextCoords());
    }

    /// <summary>
    /// Starts the uncharm timer; DoProcessUncharm clears the charm itself when the timer is done.
    /// </summary>
    public void OnUncharm()
    {
        uncharm_processing = true;
        uncharm_starting_time = GJCommon.current_timestamp;
        SetObjectTypeCollectionDirty();
    }
	#endregion

    #region visualization

    /// <summary>
    /// A non-empty name makes UpdateAnimationFrames and Init reapply the shader after sprites are
    /// rebuilt; OnUpdateUncharming empties it when the charm effect ends.
    /// </summary>
    private string custom_shader_name = string.Empty;
    private Shader custom_shader=null;

    /// <summary>
    /// Looks the shader up only when no shader is cached or the name differs from the cached one;
    /// if the lookup fails the previous name and sprites stay as they were.
    /// </summary>
    public void SetShader(string shader_name)
    {
       Debug.Log("SetShader "+shader_name+", "+id);

	   if (custom_shader==null || shader_name!=custom_shader.name )
	   {
	       custom_shader = Shader.Find(shader_name);

	       if (custom_shader==null)
	       {
	           Debug.LogError("SetShader("+shader_name+") failed - shader not found!");
		       return;
	       }

	       custom_shader_name = shader_name;
	       UpdateSpritesWithShader();
	   }
	}

    /// <summary>
    /// Sets one float property on the material of every sprite of this object.
    /// </summary>
    public void SetMaterialFloat(string id, float value)
    {
        foreach (var spr in this.spr)
        {
            spr.material.SetFloat(id, value);
            
        }
    }

    private void UpdateSpritesWithShader()
    {
        if (custom_shader == null)
        {
            Debug.LogError("CityObject set custom shader error: shader is null. CO id = " + id+", shader name: "+custom_shader_name);
            return;
        }

        Debug.Log("Setting custom shader '" + custom_shader_name + "'for CO: " + id);
        foreach (var spr in this.spr)
        {
            spr.SetShader(custom_shader);
        }
    }

    /// <summary>
    /// Rebuilding animation frames can create new sprites, so the custom shader is applied again
    /// afterwards.
    /// </summary>
    protected override void UpdateAnimationFrames()
    {
        base.UpdateAnimationFrames();
        if (custom_shader_name != string.Empty)
            UpdateSpritesWithShader();
    }
	#endregion
	
	#region road

	/// <summary>
	/// Only rotations whose road_connection.x is at most 100 have a connection point. That point is
	/// relative to the footprint, its axes are swapped for mirrored, rotated objects and it is
	/// moved to map coordinates before a road is traced from it to the nearest road. All existing
	/// roads in the builder are cleared first.
	/// </summary>
	public void MakeRoad(RoadBuilder road_builder)
	{
		 if ( road_builder==null )
		 	  return;

		 if (current_rot.road_connection.x <= 100)
		 {
		 	 Vector2 road_start=new Vector2(current_rot.road_connection.x, current_rot.road_connection.y);
			 if (this.co.mirrored_rotations && rotation != 0)
				road_start=new Vector2(road_start.y, road_start.x);

		     road_start+=new Vector2(x, y);
		     road_builder.ClearAllRoads();
		     road_builder.StartNewRoad((int)road_start.x, (int)road_start.y);
		     road_builder.MakeRoadToNearest();
		 }
	}
    #endregion

    #region character

    /// <summary>
    /// The builder character walking on this object during the foundation step, created in
    /// DrawBuildPhaseAnimation and removed by KillCharacter.
    /// </summary>
    [NonSerialized]
    public CharWalker character = null;
    [NonSerialized]
    public CityObject char_linked_co = null;

    [NonSerialized]
    public bool need_to_play_finish_build_effect = false;
    /// <summary>
    /// Puts the character and charmed effect one layer in front of all sprite layers: with 3
    /// sprites they get z minus 4 layer distances. Other effects sit 0.001 in front of the first
    /// sprite.
    /// </summary>
    public override void SetZ( float z)
	{
		base.SetZ( z);
		if ( character!=null )
			 character.SetZ(z-GJIsoCityObject.DIST_BETWEEN_SPR_LAYERS * (spr.Count + 1));

        if (charmed_fx != null)
        {
            Vector3 pos = charmed_fx.transform.position;
            pos.z = z - GJIsoCityObject.DIST_BETWEEN_SPR_LAYERS * (spr.Count + 1);
            charmed_fx.transform.position = pos;
        }

        if (fxs.Count != 0)
		{
		    foreach (var fx in fxs)
		    {
                Vector3 pos = fx.go.transform.position;
                pos.z = spr[0].transform.position.z - 0.001f;
                fx.go.transform.position = pos;
            }
		}

        
	}
	#endregion

	#region decor
	public int bonus_type { get { return data.all_bonus_type; } }
	
	/// <summary>
	/// Resets the bonus, then adds the bonus of each non-null decoration in the list that is not
	/// charmed.
	/// </summary>
	public void UpdateBonus(List<CODecoration> decor_list)
    {
        income_bonus = 0;
        for (int i = 0; i < decor_list.Count; i++)
        {
            CODecoration decor = decor_list[i];
            if (decor != null && !decor.is_charmed)
            {
                income_bonus += decor.bonus;
            }
        }
    }
	#endregion


	#region progressbar
    /// <summary>
    /// The progress bar and bubble changes are coupled: while the bar shows, do_not_change_bubble
    /// is also set.
    /// </summary>
    public bool showing_progressbar
    {
        set
        {
            this._showing_progressbar = value;
            do_not_change_bubble = this._showing_progressbar;
        }

        get { return _showing_progressbar; }
    }
	#endregion

	#region bonus
	public bool show_bonus;
	#endregion


	#region general
	/// <summary>
	/// For the castle it swaps the current object's atlas to the one named by the castle sprite and
	/// picks sprite index 0; -1 means no custom index.
	/// </summary>
	protected override int GetCustomSpriteIndex()
	{
	 	  	if ( id==CASTLE_CO_ID )
	   	   	{
	   		 	 cur_co.atlas=GJIsoEngineBase.atlas_dict[GetCurFrame0TextureName()];
	   		 	 return 0;
	   	   	}
		  return -1;
	}

    /// <summary>
    /// cur_castle_lvl is 0-based. Levels 1 to 9 are zero-padded to two digits: level 4 gives
    /// "Castle_04", level 12 gives "Castle_12".
    /// </summary>
    public static string GetCastleSpriteName()
    {
        int castle_level = MainGame.player.cur_castle_lvl + 1;
        if ( castle_level <= 9 )
			 return "Castle_0"+castle_level;
		return "Castle_"+castle_level;
    }

    protected override string GetCurFrame0TextureName()
	{
	 	  	if ( id==CASTLE_CO_ID )
	   	   	{
	   		 	 return GetCastleSpriteName();
	   	   	}
		  return base.GetCurFrame0TextureName();
	}

	/// <summary>
	/// Expansion, untyped and road objects take the Init(false) path while all others use the base
	/// Init. The footprint is copied from co afterwards, and a custom shader set before Init, as
	/// for a charmed object, is applied to the new sprites.
	/// </summary>
	public override void Init()
	{
        if (co_type == T_TERR_EXPANSION || co_type == T_UNTYPED || co_type == T_ROAD)
            Init(false);
        else
			 base.Init();

	    size_x = co.size_x;
		size_y = co.size_y;

        MakeBuildPhaseLink();

        if (custom_shader_name != string.Empty)
            UpdateSpritesWithShader();//This is for charm-case
	}

	/// <summary>
	/// Only these four types show the shared foundation object during their "build_0" animations.
	/// </summary>
	public bool has_dwarf_build_phase
	{
	     get { return co_type==CityObject.T_HOUSE||co_type==CityObject.T_PRODUCT||co_type==CityObject.T_POPHOUSE || co_type == T_MARKET; }
	}

	#region utility

	/// <summary>
	/// The stored price is kept when its cri equals 1 or when total_time is 0. Otherwise cri is
	/// scaled by the fraction of time left, rounded up and never below 1: cri 10 with 250 of 1000
	/// seconds left gives ceil(2.5) = 3. A negative time left also ends at 1.
	/// </summary>
	public static GameRes GetScaleFastPrise(GameRes price, int left_time, int total_time)
	{
		if ( price.cri==1 || total_time==0 )
			 return price;

		float time_part=(float)(left_time)/(float)total_time;

		GameRes rs=new GameRes();rs.Add(price);
		rs.cri=(int)Mathf.Ceil(rs.cri*time_part);
		if  (rs.cri<1)
			 rs.cri=1;
		return rs;
	}

	/// <summary>
	/// Rendering uses the foundation object while a construction-capable object plays an animation
	/// whose name starts with "build_0". Mathf.Min keeps Substring in range for names shorter than
	/// 7 characters.
	/// </summary>
	protected override GJIsoObject cur_co
	{
		get{
			if ( has_dwarf_build_phase && cur_anim_name.Substring( 0, Mathf.Min(7,cur_anim_name.Length))=="build_0" )
				 return co_build_phase;
            if (id == 828)
                Debug.Log("CO #" + id + " - has NO dwarf, has_dwarf_build_phase: " + has_dwarf_build_phase + ", cur_anim_name: " + cur_anim_name);
				return co;
		   }
	}
	#endregion

	/// <summary>
	/// The foundation is looked up by 8500 plus the footprint width, so a width-3 building uses
	/// object 8503. A missing foundation is only logged, and co_build_phase stays null.
	/// </summary>
	protected void MakeBuildPhaseLink()
	{
		  if ( has_dwarf_build_phase )
		  {
		  	    co_build_phase=GJIsoEngineBase.GetGJIsoObject(8500+co.size_x);
				if ( co_build_phase==null )
		  	   	 Debug.LogWarning("MakeBuildPhaseLink couldn't find foundament "+co.size_x+"x"+co.size_x+" object with id "+(8500+co.size_x)+" for CO "+data.shop_data.all_name+" id = "+data.all_id);
		  }
	}

	/// <summary>
	/// Resolves co and data from the object id. A saved step at or past the last phase is clamped
	/// to it and the object is marked built with no build or upgrade running; the backing field is
	/// used so the setter's side effects do not fire here.
	/// </summary>
	public override void MakeLinks()
	{
	 	 co=GJIsoEngineBase.GetGJIsoObject(id);
         if (co == null)
             Debug.LogError("CO is null for id = " + id + ", co_type = " + co_type);
		 	 data=MainGame.game_data.GetCOD(id);

		 if ( _build_step >= data.build_phase.Count-1 )
		 {
		 	  _build_step=data.build_phase.Count-1;
			  is_build = true;
			  is_build_ready = true;
               _build_is_in_progress = false;
               _upgrade_in_progress = false;
		 }

		 if ( co_type==T_PRODUCT || co_type==T_MARKET)
		 	  InitOrders();

		 MakeBuildPhaseLink();
	}
	#endregion


	#region orders

	public virtual void InitOrders()
	{
	}

	#endregion


	#region serialization
	 public CityObject()
	 {
        co_type=T_UNTYPED;
	 }

	 /// <summary>
	 /// Reads the key-table save format. Each timestamp pair prefers the newer key, which holds
	 /// seconds and is multiplied by 1000 here, and falls back to the older key holding the raw
	 /// value. With neither key present, the field defaults are kept.
	 /// </summary>
	 public CityObject( int id, Dictionary<string, object> table):base(id, table)
	 {
        co_type=T_UNTYPED;
        if (table.ContainsKey("lts"))
        {
            // "lts" keeps only whole thousands: a time of 12345 is written as 12 and read back as
            // 12000.
            last_action_time = table.GetInt("lts", last_action_time / 1000) * 1000;
        }
        else
        {
            last_action_time=table.GetInt("lat", last_action_time);
        }
        approved_friends.ToDecode(table.GetDict("apf"));

        // The newer format packs the five state booleans into one "cof" bit field; the older one
        // has one key for each.
        if (table.ContainsKey("cof"))
        {
            int flags = table.GetInt("cof");
            is_build                = (flags & (1 << FLAG_BUILD             )) != 0;
            is_build_ready          = (flags & (1 << FLAG_BUILD_READY       )) != 0;
            _is_charmed             = (flags & (1 << FLAG_CHARMED           )) != 0;
            _build_is_in_progress   = (flags & (1 << FLAG_BUILD_IN_PROGRESS )) != 0;
            _upgrade_in_progress    = (flags & (1 << FLAG_UPGRADE_IN_PROGRESS )) != 0;
        }
        else
        {
            is_build = table.GetInt("bld") == 1;
            is_build_ready = table.GetInt("ibr") == 1;
            _is_charmed = table.GetInt("crmd") == 1;
            _build_is_in_progress = table.GetInt("biip") == 1;
            _upgrade_in_progress = table.GetInt("uiip") == 1;
        }

        if (table.ContainsKey("bts"))
            build_phase_start_time = table.GetInt("bts") * 1000;
        else
		    build_phase_start_time=table.GetInt("bpst", build_phase_start_time);

		 _build_step=table.GetInt("bs", _build_step);
         if (table.ContainsKey("uts"))
             upgrade_start_time = table.GetInt("uts") * 1000;
         else
		     upgrade_start_time=table.GetInt("ust", upgrade_start_time);

        if (table.ContainsKey("ucs"))
            uncharm_starting_time = table.GetInt("ucs") * 1000;
        else
            uncharm_starting_time = table.GetInt("ucst", uncharm_starting_time);
    }

	 /// <summary>
	 /// Reads the binary format. The first flag byte marks optional fields and carries the five
	 /// state booleans in bits 2 to 6; the second marks the optional step, upgrade time and uncharm
	 /// time. Fields follow in the same order ToBinary writes them, so both methods must change
	 /// together.
	 /// </summary>
	 public CityObject( int id, BinaryReader reader, ushort version):base(id, reader, version)
	 {
        byte flags = reader.ReadByte();
        if ((flags & (1 << 0)) != 0)
        {
            last_action_time = reader.ReadInt32();
        }
        if ((flags & (1 << 1)) != 0)
        {
            approved_friends.FromBinary(reader);
        }

        is_build = (flags & (1 << 2)) != 0;
        is_build_ready = (flags & (1 << 3)) != 0;
        _is_charmed = (flags & (1 << 4)) != 0;
        _build_is_in_progress = (flags & (1 << 5)) != 0;
        _upgrade_in_progress = (flags & (1 << 6)) != 0;
        if ((flags & (1 << 7)) != 0)
        {
            build_phase_start_time = reader.ReadInt32();
        }

        flags = reader.ReadByte();
        if ((flags & (1 << 0)) != 0)
        {
			// build_step is stored as one byte, so only values 0 to 255 survive this format.
			_build_step = reader.ReadByte();
        }
        if ((flags & (1 << 1)) != 0)
        {
			upgrade_start_time=reader.ReadInt32();
        }
        if ((flags & (1 << 2)) != 0)
        {
            uncharm_starting_time = reader.ReadInt32();
        }
    }

    /// <summary>
    /// A pending sprite swap is completed before writing, so the saved step never relies on
    /// waiting_for_swap_sprites, which is not serialized. Any exception from that step is discarded
    /// and saving goes on. Fields at their default value are left out, and the loader restores the
    /// defaults.
    /// </summary>
    public override Dictionary<string, object> ToEncode()
    {
        try
        {
            if (waiting_for_swap_sprites)
                DoFinishBuildPhase();
        }
        catch
        {
        }

        Dictionary<string, object> table = base.ToEncode();
        if (last_action_time != 0)
            table.Add("lts", last_action_time / 1000);
        if (approved_friends.IsNeedSave())
            table.Add("apf", approved_friends.ToEncode());

        int flags = 0;
        if (is_build)
            flags |= 1 << FLAG_BUILD;
        if (is_build_ready)
            flags |= 1 << FLAG_BUILD_READY;
        if (_is_charmed)
            flags |= 1 << FLAG_CHARMED;
        if (_build_is_in_progress)
            flags |= 1 << FLAG_BUILD_IN_PROGRESS;
        if (_upgrade_in_progress)
            flags |= 1 << FLAG_UPGRADE_IN_PROGRESS;
        if (flags != 0)
            table.Add("cof", flags);

        if (build_phase_start_time != -1)
            table.Add("bts", build_phase_start_time / 1000);
        if (_build_step != 0)
            table.Add("bs", _build_step);
        if (upgrade_start_time != -1)
            table.Add("uts", upgrade_start_time / 1000);
        if (uncharm_starting_time != 0)
            table.Add("ucs", uncharm_starting_time / 1000);
        return table;
    }

    /// <summary>
    /// Writes each optional field only when its flag bit is set, in the order the binary
    /// constructor reads them: flag byte, action time, friends, build start, second flag byte,
    /// step, upgrade start, uncharm start.
    /// </summary>
    public override void ToBinary(BinaryWriter writer)
    {
        base.ToBinary(writer);

        byte flags = 0;
        if (last_action_time != 0)
            flags |= 1 << 0;
        if (approved_friends.IsNeedSave())
            flags |= 1 << 1;
        if (is_build)
            flags |= 1 << 2;
        if (is_build_ready)
            flags |= 1 << 3;
        if (_is_charmed)
            flags |= 1 << 4;
        if (_build_is_in_progress)
            flags |= 1 << 5;
        if (_upgrade_in_progress)
            flags |= 1 << 6;
        if (build_phase_start_time != -1)
            flags |= 1 << 7;
        writer.Write(flags);

        if (last_action_time != 0)
            writer.Write(last_action_time);
        if (approved_friends.IsNeedSave())
            approved_friends.ToBinary(writer);
        if (build_phase_start_time != -1)
            writer.Write(build_phase_start_time);

        flags = 0;
        if (_build_step != 0)
            flags |= 1 << 0;
        if (upgrade_start_time != -1)
            flags |= 1 << 1;
        if (uncharm_starting_time != 0)
            flags |= 1 << 2;
        writer.Write(flags);

        if (_build_step != 0)
            writer.Write((byte)_build_step);
        if (upgrade_start_time != -1)
            writer.Write(upgrade_start_time);
        if (uncharm_starting_time != 0)
            writer.Write(uncharm_starting_time);
    }

    /// <summary>
    /// Appends twelve colon-separated fields after the base data, with false booleans written as
    /// empty strings, then "$" and the subclass payload from ToObjGJCode. FromGJCode reads these
    /// fields from index 7 in the same order.
    /// </summary>
    public override void ToGJCode(StringBuilder sb)
    {
        base.ToGJCode(sb);
        sb.Append(co_type);
        sb.Append(":");
        sb.Append(is_build ? "1" : string.Empty);
        sb.Append(":");
        sb.Append(is_build_ready ? "1" : string.Empty);
        sb.Append(":");
        sb.Append(build_phase_start_time);
        sb.Append(":");
        sb.Append(last_action_time);
        sb.Append(":");
        sb.Append(_build_step);
        sb.Append(":");
        sb.Append(_is_charmed ? "1" : string.Empty);
        sb.Append(":");
        sb.Append(_build_is_in_progress ? "1" : string.Empty);
        sb.Append(":");
        sb.Append(_upgrade_in_progress ? "1" : string.Empty);
        sb.Append(":");
        sb.Append(upgrade_start_time);
        sb.Append(":");
        approved_friends.ToObjGJCode(sb);
        sb.Append(":");
        sb.Append(uncharm_starting_time);
        sb.Append("$");
        ToObjGJCode(sb);
    }

    /// <summary>
    /// Subclasses override this pair to add their own text after the "$" separator and read it
    /// back.
    /// </summary>
    public virtual void ToObjGJCode(StringBuilder sb)
    {
    }

    public virtual bool FromObjGJCode(string s, Player from)
    {
        return true;
    }
	#endregion

	#region debug

	[NonSerialized]
	public PlayerMap linked_map;
	#endregion

	/// <summary>
	/// Init must come before Redraw so sizes and links exist, and OnAwake last so the charmed
	/// effect can use the sprites.
	/// </summary>
	public void Create()
	{
		Init();
		Redraw();
        OnAwake();
	}

    /// <summary>
    /// A charmed object loaded from a save gets its charm visuals and a frozen animation again.
    /// </summary>
    protected virtual void OnAwake()
    {
        if (_is_charmed)
        {
            SetCharmedEffect(true);
            anim.playing = false;
        }
    }




	#region uncharm
	/// <summary>
	/// Releases every friend recorded in approved_friends from the player's in-use list.
	/// </summary>
	public void RemUsingFr()
	{
	 	  foreach ( string id in approved_friends.friends_id )
		  	   	 MainGame.player.RemUsingFriend(id);
          SetObjectTypeCollectionDirty();
	}
    #endregion


    #region approveOrders
    public BuildByFriendState approved_friends = new BuildByFriendState();
    public bool has_linked_request { get { return approved_friends.requests_id.Count > 0; } }
    public bool IsLinkedRequest(string r_id) { return approved_friends.requests_id.Contains(r_id); }
    #endregion


    #region additional_fx
    protected float anim_fx_start_time;
	protected int additional_fx_playing = 0;

    [NonSerialized]
    public bool waiting_for_swap_sprites = false;

    private float wait_for_swap_sprites_end_time = 0;
    private float start_dissappear_time = 0;

    /// <summary>
    /// Records the effect and its start time; Update reads both every frame until it sets the
    /// effect back to 0.
    /// </summary>
    protected void StartAdditionalFX(int fx_id)
	{
		this.additional_fx_playing=fx_id;
	    this.anim_fx_start_time=GJCommon.GetTicksInSeconds();
	}

    /// <summary>
    /// Update is called once right away so the lift applies before the object is made visible.
    /// </summary>
    public void PlayFinishBuildingEffect()
    {
        StartAdditionalFX(AFX_FALL_FROM_SKY);
        Update();
        SetVisible(true);
    }

    /// <summary>
    /// The builder character is moved by the same delta so it stays on the building.
    /// </summary>
    public override void MoveTo(float x, float y)
    {
        float old_x=_x, old_y=_y;
        base.MoveTo(x, y);

        if (character!=null)
            character.MoveBy(x-old_x, y-old_y);
    }

    public virtual string GetCurrentOrbID()
	{
	 	  return "task";
	}

    /// <summary>
    /// True when no bubble sprite is set.
    /// </summary>
    public bool no_orb { get { return this._bubble_spr_name == string.Empty; } }

    #endregion

    #region upgrade
    /// <summary>
    /// No bounds check is made here, so build_step must index a phase.
    /// </summary>
    public int phase_build_time
	{
	  get { return data.build_phase[build_step].phase_time; }
	}

	/// <summary>
	/// Logs and returns null when build_step is past the last phase; callers such as the uncharm
	/// helpers check for null.
	/// </summary>
	public CityObjectPhase GetCurBuildPhase()
	{
		if ( build_step>=data.build_phase.Count )
		{
			 Debug.LogError("CO #"+id+" error: No build_step "+build_step+" found. Total steps: "+data.build_phase.Count);
		 	 return null;
		}
		  return data.build_phase[build_step];
	}

    public CityObjectPhase GetNextBuildPhase()
    {
        if (build_step+1 >= data.build_phase.Count)
        {
            Debug.LogError("CO #" + id + " error: No build_step " + (build_step+1) + " found. Total steps: " + data.build_phase.Count);
            return null;
        }
        return data.build_phase[build_step + 1];
    }

    /// <summary>
    /// Counts upgrades done: phases past the build-ready step. With all_build_step 2 and build_step
    /// 4 it is 2. Without data it is 0.
    /// </summary>
    public int cur_upgrade
	{
	   get {
	        if (data==null)
	       	    return 0;
			return build_step-data.all_build_step;
		   }
	}

	/// <summary>
	/// Upgrade n is the phase n steps after build-ready; null when that would pass the end of the
	/// list.
	/// </summary>
	public CityObjectPhase GetUpgrade(int n)
	{
	    if ( data.all_build_step+n>=data.build_phase.Count )
		 		return null;
		return data.build_phase[data.all_build_step+n];
	}

    /// <summary>
    /// Time left for the next upgrade phase; it is negative once that phase's time has passed.
    /// </summary>
    public int GetUpgradeLeftTime()
    {
		return  GetUpgrade(cur_upgrade + 1).phase_time - (GJCommon.current_timestamp - upgrade_start_time);
    }
    #endregion

    /// <summary>
    /// Restores a loaded object. Untyped and moving objects have no data record, so they only get
    /// co and Create. Other types link data first, then re-run the build_step setter and draw their
    /// current phase animation at once.
    /// </summary>
    public void ReInitSavedObject(PlayerMap map)
	{
		switch ( co_type )
		{
		    case T_UNTYPED:
		    case T_MOVING_OBJECT:
		         MainGame.instance.AddObject(this);
		         co=GJIsoEngineBase.GetGJIsoObject(id);
                 Create();
                 // The map keeps a direct reference to its castle.
                 if (id == CASTLE_CO_ID)
                     map.castle = this;
	    	break;
		    default:
                 MainGame.instance.AddObject(this);
                 MakeLinks();
                 Create();
				 this.build_step=build_step;
                 DrawBuildPhaseAnimation();//сразу же запустим анимацию для КО

                 // A finished product building shows effects while work is running: any order for
                 // crafting buildings, the product flag for others.
                 if ( co_type==CityObject.T_PRODUCT)
		         {
                     COProduct po=this as COProduct;
                     if ( po.product_in_progress )
                        po.product_in_progress=po.product_in_progress;

		         	 if ( is_build_ready )
					 {
					 	 if ( po.is_craft )
					 	 	  po.particle_fx_enabled=po.SomeOrderInProgress();
						 else
					 	 	  po.particle_fx_enabled=po.product_in_progress;
					 }
		         }

                 {
                    // Houses and product buildings under construction, past step 0 but not ready,
                    // keep their effects off.
                    if (co_type == T_PRODUCT || co_type == T_HOUSE || co_type == T_POPHOUSE)
                        if (!is_build_ready && build_step != 0)
                            particle_fx_enabled=false;
                 }
		    break;
		}

		this.linked_map=map;
		    // Objects marked as never interacted with are excluded from update calls.
		    if ( co.totally_not_interracted)
				 need_update_call=false;
	}

	/// <summary>
	/// Moving objects are picked by object id: 60001 creates a CharBuilder, 60000 and 60002 to
	/// 60009 a CharWonderer indexed by id minus 60000, so 60003 gives index 3. Other objects are
	/// picked by the data record's type, and without a record a plain untyped CityObject is made.
	/// Unknown types return null.
	/// </summary>
	public static CityObject CreateCObyType(GJIsoObjectPlaced obj)
	{
		 int obj_co_type;
		 CityObject new_co=null;

		 obj_co_type=obj.type;

		 if ( obj_co_type==T_MOVING_OBJECT )
		 {
		 	  switch ( obj.obj_id )
		 	  {
                  case 60001:
                      new_co = new CharBuilder();
                  break;
                  case 60000:
                  case 60002:
                  case 60003:
                  case 60004:
                  case 60005:
                  case 60006:
                  case 60007:
                  case 60008:
                  case 60009:
                      new_co = new CharWonderer(obj.obj_id - 60000);
                      break;
                  default:
                      Debug.LogError("CreateCObyType error - not found type " + obj.type + ", id = " + obj.obj_id);
			 	      return null;
		 	  }
		 }

		 if ( new_co==null )
		 {
		 	  CityObjectData cod=MainGame.game_data.GetCOD(obj.obj_id);
		 	  if ( cod==null )
			  {
			  	   new_co=new CityObject();
			       new_co.co_type = T_UNTYPED;
			  }
			  else
		 	  {
				   int new_co_type=cod.all_type;

			       switch ( new_co_type )
			       {
			     	     case T_HOUSE:
			          		   new_co=new COHouse();
			     		   break;
			     	     case T_PRODUCT:
			          		   new_co=new COProduct();
			     		   break;
						 case T_MARKET:
							   new_co=new COMarket();
							   break;
			     	     case T_FARM:
			          		   new_co=new COFarm();
			     		   break;
			     	     case T_JUNK:
			          		   new_co=new COJunk();
			     		   break;
			     	     case T_DECOR:
			          		   new_co=new CODecoration();
			     		   break;
			     	     case T_TERR_EXPANSION:
							   COExpansion exp_co=new COExpansion();
			     	    	   new_co=exp_co;
							   // Expansions also take the expansion id from the placed object.
							   exp_co.expansion_id=obj.exp_id;
			     		   break;
                         case T_ROAD:
                               new_co = new CORoad();
			    		   break;
                           case T_POPHOUSE:
                               new_co = new COPopHouse();
                               break;
                         case T_DUMMY:
                               new_co = new CODummy();
                               break;
			    	     default:
							   Debug.LogError("Unknown CO type: "+new_co_type);
			    		   break;
			       }

			       if ( new_co==null )
			       {
					   Debug.LogError("CreateCObyType error - not found type "+new_co_type);
			 	   	   return null;
			       }

			       new_co.co_type=new_co_type;
			  }
	 	 }

	 	 // Position, rotation and id are set the same way whichever subclass was chosen.
	 	 new_co.InitStartValues(obj.obj_id, obj.x, obj.y, obj.rotation);
		 return new_co;
	}

	public void SwitchToBuildingAnimation()
	{
		PlayAnimation("normal");
        this.KillParticleEffects();
	}

	/// <summary>
	/// Chooses and plays the animation of the current phase. It does nothing without phases, during
	/// a transition animation or while a sprite swap waits, and subclasses can take over through
	/// DrawSpecialBuildingAnimation.
	/// </summary>
	public void DrawBuildPhaseAnimation()
	{
		string anim_name="";

		if ( this.data==null || this.data.build_phase.Count==0 || playing_changing_animation || waiting_for_swap_sprites )
			return;
        if (DrawSpecialBuildingAnimation())
            return;

		if ( this.build_step>=this.data.build_phase.Count )
		{
			 Debug.LogError("No build step = "+this.build_step+" in co id #"+id+" coords: "+x+", "+y);
			 return;
		}

	    CityObjectPhase build_phase=data.build_phase[this.build_step];

        string prepare_anim_name;

        // Phase type 1 is an upgrade phase: it plays "<cur_upgrade>_normal" if that exists, else
        // the build-ready phase's animation.
        if (build_phase.phase_type == 1)
        {
            prepare_anim_name = cur_upgrade + "_normal";
            anim_name = data.build_phase[data.all_build_step].animation_name;
        }
        else
        {
            anim_name = prepare_anim_name = build_phase.animation_name;
        }

		// custom_param 1 marks the foundation phase, whose animation name follows build progress
		// through GetDwarfBuildPhaseName.
		if ( build_phase.custom_param==1 )
		{
            anim_name = prepare_anim_name = GetDwarfBuildPhaseName();

		     string s=this.cur_anim_name;
		     if ( prepare_anim_name!=s )
		     {
			  	  // Between two build animations a transition named "old-new" is played, as
			  	  // "build_0a-build_0b". A target name that already contains "-" is played as is.
			  	  if ( prepare_anim_name.IndexOf("-")==-1 && s.IndexOf("build")!=-1 && prepare_anim_name.IndexOf("build")!=-1 )
				  	   PlayAnimation(s+"-"+prepare_anim_name, false);
                  else
                      PlayAnimation(prepare_anim_name, false);
		     }

		     // The builder character appears at the far corner of the footprint during the build_0
		     // stages when none exists, walks within a radius equal to the width, and its z is set
		     // at once.
		     if  ( this.character==null && prepare_anim_name.Substring( 0, Mathf.Min(7, prepare_anim_name.Length))=="build_0" )
		     {
                  character = MainGame.player.PlaceMovingObject(60001, new Vector2(x + size_x - 1, y + size_y - 1)) as CharWalker;
                  ((CharBuilder)character).radius=(int)size_x;
                  character.char_linked_co=this;
                 SetZ(my_z);//set char Z
		     }
		 }
		 else
		 {
			  // A running upgrade replaces the phase animation with "upgrading", preferring the
			  // "<cur_upgrade>_upgrading" form when it exists.
			  if ( upgrading )
			  {
			  	   anim_name="upgrading";
			  	   prepare_anim_name=cur_upgrade+"_"+anim_name;
              }

		      GJIsoObjectAnimation ani = this.current_rt.GetAnimationByName(prepare_anim_name);
		      if ( ani==null )
		      	   prepare_anim_name=anim_name;

		      PlayAnimation(prepare_anim_name);
		 }
	}

	/// <summary>
	/// While effects are active, build animations and "build-...build" transitions are played
	/// without touching particle effects; all others refresh them. A charmed object's animation
	/// stays frozen whatever is played.
	/// </summary>
	public override bool PlayAnimation(string name)
	{
        if (this.fxs.Count != 0)
		{
		    int st=name.IndexOf("-");
		    if ( st!=-1 )
		    {
		 	  string s1=name.Substring(0, 5);
			  string s2=name.Substring(st+1, 5);

			  if ( s1=="build" && s2=="build" )
			  	   return PlayAnimation(name, false);
		    }

            if (name.Length > 5 && name.Substring(0, 5) == "build")
                return PlayAnimation(name, false);
		}

        bool result=PlayAnimation(name, true);
	    if (is_charmed)
			 anim.playing = false;
        return result;
	}

	/// <summary>
	/// particle_effects controls whether a successful change also refreshes the particle effects
	/// through UpdateParticleEffectsState.
	/// </summary>
	public bool PlayAnimation(string name, bool particle_effects)
    {
        bool result = base.PlayAnimation(name);
        if (result && particle_effects)
        {
            UpdateParticleEffectsState();
        }

        if (is_charmed)
            anim.playing = false;
        return result;
	}

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so effects run when enabled on a finished building, or at
    /// step 0 in any case.
    /// </summary>
    private void UpdateParticleEffectsState()
    {
        if (_particle_fx_enabled && is_build_ready || build_step == 0)
            this.InstantiateParticleEffects();
        else
            this.KillParticleEffects();
    }

    public void KillCharacter()
	{
        if (character == null)
            return;

        Debug.Log("KillCharacter");
        character.KillMe();
        character = null;
	}
	#region doing_animation

    public virtual bool DrawSpecialBuildingAnimation()
    {
        return false;
    }

	/// <summary>
	/// True during an "old-new" transition or the plain "build_0" animation, when the price of the
	/// next phase applies.
	/// </summary>
	public bool IsObjectInChangingPhase()
	{
	 	   return cur_anim_name.IndexOf("-")!=-1 || cur_anim_name=="build_0";
	}
	#endregion

	#region build_1_price
	/// <summary>
	/// Uses the next phase's price while a change is under way; bad data is logged and gives an
	/// all-zero price.
	/// </summary>
	public GameRes GetBuildPhase1Price()
	{
		int bs=build_step;
        if (IsObjectInChangingPhase())
			 bs++;

		if ( this.data==null || this.data.build_phase==null || bs>=this.data.build_phase.Count )
		{
			 Debug.LogError("Something strange in CO #"+id+", data = "+data);
			 return new GameRes(0, 0, 0, 0, 0, 0);
		}
		return data.build_phase[bs].price;
	}

    public void ShowBuildUpMenu()
    {
        if (!build_is_in_progress && !is_build)
            GameGUI.ShowBuildCOWindow(this, GetBuildPhase1Price());
    }

	#endregion

	/// <summary>
	/// For a running build, CanFastFree decides between finishing for free and charging the fasten
	/// price scaled by time left. For a running uncharm, the charge is a price whose only nonzero
	/// component is UncharmFastCri(), scaled the same way. Otherwise nothing happens.
	/// </summary>
	public virtual void Fasten()
	{
	    if ( _build_is_in_progress )
	    {
            if (CanFastFree())
            {
                OnFasten();
            }
            else
            {
                MainGame.player.SpendRes(new StatCriSpend("fastbuildco_" + data.all_id, 1), GetScaleFastPrise(GetCurBuildPhase().fasten_price, GetBuildLeftTime(), phase_build_time), OnFasten, GetPopTextCoords());
            }
	    }
	    else if ( uncharm_processing )
	    {
            MainGame.player.SpendRes(new StatCriSpend("fastuncharm_" + data.all_id, 1), GetScaleFastPrise(new GameRes(0, 0, 0, 0, 0, UncharmFastCri()), UncharmTimeLeftInt(), UncharmTotalTime()), FastUncharm, GetPopTextCoords());
	    }
	}

    /// <summary>
    /// Plays an ad when one is available and CanFastenWithAd allows it; without an ad only a notice
    /// window opens.
    /// </summary>
    public void AdFasten()
    {
        if (CanFastenWithAd())
        {
            if (VideoOffers.GetAvailableAd() != null)
            {
                VideoOffers.ShowAd(false, OnAdFastenStart);
            }
            else
            {
                new SimpleWindow(GJL.L("AD_NOT_AVAILABLE"), GJL.L("AD_NOT_AVAILABLE_DESC"), "OK", null);
            }
        }
    }

    /// <summary>
    /// Called when the ad starts. For a build it shortens the remaining time. For an uncharm it
    /// still goes through SpendRes, with AdFastUncharm as the callback.
    /// </summary>
    public virtual void OnAdFastenStart()
    {
        if (_build_is_in_progress)
        {
            OnAdFasten();
        }
        else if (uncharm_processing)
        {
            MainGame.player.SpendRes(new StatCriSpend("fastuncharm_" + data.all_id, 1), GetScaleFastPrise(new GameRes(0, 0, 0, 0, 0, UncharmFastCri()), UncharmTimeLeftInt(), UncharmTotalTime()), AdFastUncharm, GetPopTextCoords());
        }
    }

    /// <summary>
    /// Puts the start 10 seconds further back than the whole uncharm time, so IsUncharmFinished's
    /// strict comparison is true at once.
    /// </summary>
    public void FastUncharm()
	{
        uncharm_starting_time = GJCommon.current_timestamp - GetCurBuildPhase().all_uncharm_time-10;
        CityObjectHint.Hide();
    }

    /// <summary>
    /// Shortens the uncharm by ad_fasten_percentage of the time left, in the same way as
    /// AdUpgradeFast.
    /// </summary>
    public void AdFastUncharm()
    {

        float time = UncharmTimeLeftInt() * data.ad_fasten_percentage;
        Debug.Log("Time:" + UncharmTimeLeftInt() + "Faste:" + time);
        uncharm_starting_time -= (int)time;
        CityObjectHint.Hide();
    }

    public virtual bool CanFastFree()
    {
        // A phase of at least 600 seconds with 60 or fewer left is free to finish, as is any phase
        // whose fasten price has cri 0. Phase 900, 45 left is free; phase 300, 10 left is not.
        return phase_build_time >= 600 && GetBuildLeftTime() <= 60 || GetCurBuildPhase().fasten_price.cri == 0;
    }

    /// <summary>
    /// All three must hold: player level 100 or more, a positive ad percentage and a payment flag
    /// of 0.
    /// </summary>
    public bool CanFastenWithAdGeneralRules()
    {
        if (MainGame.player.level < 100)
            return false;

        if (data.ad_fasten_percentage <= 0)
        {
            return false;
        }

        if (PaymentFlag.GetCurentFlag() != 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// An ad is refused when any running build, upgrade or uncharm has under 300 seconds left,
    /// before the general rules are checked.
    /// </summary>
    public virtual bool CanFastenWithAd()
    {
        if (_build_is_in_progress && GetBuildLeftTime() < 300)
        {
            return false;
        }

        if (upgrading && GetUpgradeLeftTime() < 300)
        {
            return false;
        }

        if (uncharm_processing && UncharmTimeLeftInt() < 300)
        {
            return false;
        }

        return CanFastenWithAdGeneralRules();
    }

    public virtual bool ShowFastBtn()
    {
        // A fasten price with cri -1 hides the fast button.
        return !( GetCurBuildPhase().fasten_price.cri == -1);
    }

    /// <summary>
    /// The shift is a fraction of the time left: 800 seconds left at 0.25 moves the start back 200
    /// seconds. When the speed-up is not free, the scaled price is still recorded in statistics
    /// though nothing is charged.
    /// </summary>
    private void OnAdFasten()
    {
        if (!CanFastFree())
        {
            AppServer.StatisticsHelper.RegisterGameCurrencySpend(MainGame.player.level, "Fasten_" + data.all_id, GetScaleFastPrise(GetCurBuildPhase().fasten_price, GetBuildLeftTime(), phase_build_time), 1);
        }

        float time = GetBuildLeftTime() * data.ad_fasten_percentage;
        Debug.Log("Time:" + GetBuildLeftTime() + "Faste:" + time);
        build_phase_start_time -= (int)time;
        CityObjectHint.Hide();
        SetObjectTypeCollectionDirty();
    }

    private void OnFasten()
    {
        if (!CanFastFree())
        {
            AppServer.StatisticsHelper.RegisterGameCurrencySpend(MainGame.player.level, "Fasten_" + data.all_id, GetScaleFastPrise(GetCurBuildPhase().fasten_price, GetBuildLeftTime(), phase_build_time), 1);
        }
        // Puts the start one full phase plus 3 seconds in the past, so GetBuildLeftTime gives
        // about -3 and the build counts as done.
        build_phase_start_time=GJCommon.current_timestamp-phase_build_time-3;
        MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_FAST_BUILD, data.all_id);
        CityObjectHint.Hide();
        SetObjectTypeCollectionDirty();
    }

	#region collection_dirty
	/// <summary>
	/// Looks up the list in the player's current map, not in linked_map; moving objects and other
	/// unlisted types get null.
	/// </summary>
	public ListOfCityObjects GetLinkedMapList()
	{
		  PlayerMap map=MainGame.player.GetCurrentMap();
		  switch ( co_type )
		  {
		  	     case CityObject.T_HOUSE:
		  	     	   return map.cos_house;
                 case CityObject.T_POPHOUSE:
                       return map.cos_pophouse;
		  	     case CityObject.T_PRODUCT:
		  	     	   return map.cos_product;
				 case CityObject.T_MARKET:
				       return map.cos_market;
		  	     case CityObject.T_FARM:
		  	     	   return map.cos_farm;
		  	     case CityObject.T_JUNK:
		  	     	   return map.cos_junk;
		  	     case CityObject.T_UNTYPED:
		  	     	   return map.cos_untyped;
		  	     case CityObject.T_TERR_EXPANSION:
		  	     	   return map.cos_block;
		  	     case CityObject.T_DECOR:
		  	     	   return map.cos_decor;
                 case CityObject.T_DUMMY:
                       return map.cos_dummy;
                 case CityObject.T_ROAD:
                       return map.cos_road;
		  	     default:
		  	     	   return null;
		  }
	}

	/// <summary>
	/// Marks the per-type list dirty after any state change that affects how objects of that type
	/// are grouped.
	/// </summary>
	public void SetObjectTypeCollectionDirty()
	{
		ListOfCityObjects coll=GetLinkedMapList();
		if ( coll!=null )
			 coll.SetDirty();
	}
	#endregion

	#region build_hint
	/// <summary>
	/// Phase time minus time elapsed since the phase start; negative once the phase is over.
	/// </summary>
	public int GetBuildLeftTime()
	{
	   int dt=GJCommon.GetNowTimestamp();
	   return phase_build_time-(dt-build_phase_start_time);
	}

    /// <summary>
    /// Fraction of the phase done: 500 seconds into a 1000-second phase gives 0.5; values above 1
    /// are possible.
    /// </summary>
    public float GetBuildDonePart()
    {
        int dt = GJCommon.GetNowTimestamp();
        return (float)(dt - build_phase_start_time) / ((float)phase_build_time);
    }

	/// <summary>
	/// Maps progress to a foundation stage: above 0.75 "build_0d", above 0.6 "c", above 0.4 "b",
	/// above 0.05 "a", else "build_0". A start time of 0 or less always gives "build_0"; a progress
	/// of 0.5 gives "build_0b".
	/// </summary>
	public string GetDwarfBuildPhaseName()
	{
	 	 string name="build_0";
	 	 if ( build_phase_start_time<=0 )
		 	  return name;

	 	 float ptime=GetBuildDonePart();

	 	 if ( ptime>3f*0.25f )
		 	  name="build_0d";

	 	 else
	 	 if ( ptime>0.6f )
		 	  name="build_0c";

	 	 else
	 	 if ( ptime>0.4f )
		 	  name="build_0b";

	 	 else
	 	 if ( ptime>0.05f )
		 	  name="build_0a";

	 	 return name;
	}
	/// <summary>
	/// Creates the hint for this object; the computed value is only used for logging.
	/// </summary>
	public void ShowBuildInProgressHint()
	{
        int new_timestamp = GJCommon.current_timestamp;
		string time_left=(new_timestamp-build_phase_start_time)+"";
		Debug.Log("ShowBuildInProgressHint left: "+time_left);
        new CityObjectHint(this);
	}
    public void ShowUncharmInProgressHint()
    {
        int new_timestamp = GJCommon.current_timestamp;
        string time_left = (new_timestamp - uncharm_starting_time) + "";
        Debug.Log("ShowBuildInProgressHint left: " + time_left);
        new CityObjectHint(this);
    }
	#endregion

    /// <summary>
    /// World position of the first sprite, or zero when no sprites exist yet.
    /// </summary>
    public Vector2 abs_coord
    {
        get { if (spr.Count == 0)
                    return Vector2.zero;
             return spr[0].transform.position; }
    }

    /// <summary>
    /// Red tint is made by zeroing green and blue; each sprite's alpha is kept.
    /// </summary>
    public void SetRedColor(bool is_red)
    {
        foreach (var _spr in spr)
        {
            _spr.color = new Color(1, (is_red?0:1), (is_red ? 0 : 1), _spr.color.a);
        }
    }

    /// <summary>
    /// The result is also cached in is_object_available. Objects with no linked map report false.
    /// </summary>
    public bool IsObjectAvailable()
    {
        if (linked_map == null)
        {
            Debug.LogWarning("CityObject #" + id + " doesn't have linked_map!");
            return false;
        }

        is_object_available = !GJIsoMapExpansion.IsPointOnExpansion(linked_map.expansions, (int)x, (int)y);
        return is_object_available;
    }

    /// <summary>
    /// These types are faded when the engine's hide-houses mode is on; roads, expansions and junk
    /// are not.
    /// </summary>
    public bool IsHiddenInHideHouseMode()
    {
        return co_type == T_HOUSE || co_type == T_POPHOUSE || co_type == T_DECOR || co_type == T_PRODUCT || 
               co_type == T_FARM || co_type == T_DUMMY || co_type == T_MARKET;
    }


    bool last_hidden_mode = false;

    /// <summary>
    /// Hide-mode changes are acted on once per switch and only for hideable types. While disabled,
    /// the fixed alpha is set and nothing else runs this frame, so pending swaps and landing
    /// effects wait.
    /// </summary>
    public override void Update()
    {
        base.Update();

        if (last_hidden_mode != GJIsoEngine._invisible_houses_mode)
        {
            last_hidden_mode = GJIsoEngine._invisible_houses_mode;
            if (IsHiddenInHideHouseMode())
            {
                UpdateHouseVisibleMode();
                temporary_disabled = last_hidden_mode;
            }
        }

        if (temporary_disabled)
        {
            alpha = TEMPORARY_DISABLED_ALPHA;
            return;
        }

        // The fade-out starts at its own time and is started once, as the time is then set to 0;
        // when the wait ends the phase swap is done.
        if (waiting_for_swap_sprites)
        {
            if (start_dissappear_time != 0 && GJCommon.ticks_in_seconds >= start_dissappear_time)
            {
                start_dissappear_time = 0;
                StartAlphaAnimation(1, 0, DISSAPPEAR_DURATION);
            }

            if (GJCommon.ticks_in_seconds >= wait_for_swap_sprites_end_time)
            {
                waiting_for_swap_sprites = false;
                DoFinishBuildPhase();
            }
        }

        if (additional_fx_playing == 0)
            return;

        float anim_time_elapsed_seconds = (GJCommon.ticks_in_seconds - anim_fx_start_time);

        switch (additional_fx_playing)
        {
            case AFX_FALL_FROM_SKY:
                if (anim_time_elapsed_seconds >= FALL_FROM_SKY_SECS)
                {
                    y_offset = 0;
                    x_offset = 0;
                    Particles.StartBuildDustBlast(this);
                    StartAdditionalFX(AFX_FALL_FROM_SKY_BOING);
                }
                else
                {
                    // The lift falls linearly from 110 to 0 over 0.1 seconds: at 0.05 seconds the
                    // offset is 55.
                    y_offset = FALL_FROM_SKY_HEIGHT - FALL_FROM_SKY_HEIGHT * (anim_time_elapsed_seconds/FALL_FROM_SKY_SECS);
                }
                this.UpdatePosition();
                break;
            case AFX_FALL_FROM_SKY_BOING:
                if (anim_time_elapsed_seconds >= FALL_FROM_SKY_BOING_SECS)
                {
                    scale_y = 1f;
                    additional_fx_playing = 0;
                    y_offset = 0;
                }
                else
                {
                    // The squash follows a sine over 0.04 seconds, with phase scaled by 0.8 and
                    // shifted by 0.2 and amplitude 0.12. At t = 0 it is sin(0.2) * 0.12, about
                    // 0.024, so scale_y is about 0.976, and the sprite is lowered by that share of
                    // its height.
                    float yy = Mathf.Sin(anim_time_elapsed_seconds / (FALL_FROM_SKY_BOING_SECS) * 3.1415927f * 0.8f+0.2f) * FALL_FROM_SKY_BOING_AMPLITUDE;
                    scale_y = 1f - yy;
                    y_offset = -this.spr[0].height * yy;
                }
                this.UpdatePosition();
                break;
        }
    }

    public override string ToString()
    {
        if (data != null)
            return base.ToString() + " (" + data.all_name + ")";
        return base.ToString();
    }

    /// <summary>
    /// When hide mode is off, full alpha is restored only if no alpha animation is running, so
    /// fades started elsewhere finish undisturbed.
    /// </summary>
    public void UpdateHouseVisibleMode()
    {
        if (GJIsoEngine._invisible_houses_mode)
        {
            this.alpha = TEMPORARY_DISABLED_ALPHA;
            return;
        }
        
        if (!animating_alpha && this.cur_alpha < 1f)
            this.alpha = 1f;
    }

    /// <summary>
    /// Runs the current phase's pre-drop, if it has one, before construction starts.
    /// </summary>
    private void DropPreDrop()
    {
        UniversalDrop predrop = GetCurBuildPhase().uni_pre_drop;
        if (predrop != null)
            predrop.ProcessDrop(this);
    }

    /// <summary>
    /// Has no effect on a built object. The setter records the start time, and the player and type
    /// list are marked dirty for saving and regrouping.
    /// </summary>
    public void StartBuildPhase()
    {
       if ( !is_build )
       {
       	    DropPreDrop();
            build_is_in_progress = true;
            MainGame.player.SetDirty();
            SetObjectTypeCollectionDirty();
            this.particle_fx_enabled = false;
       }
    }

    /// <summary>
    /// Setting false finishes the phase at once through FinishBuildPhase; setting true records now
    /// as the phase start. Either way the type list is marked dirty.
    /// </summary>
    public bool build_is_in_progress
    {
        get { return _build_is_in_progress; }
        set
        {
            _build_is_in_progress = value;
            if (!_build_is_in_progress)
                FinishBuildPhase();
            else
				build_phase_start_time=GJCommon.current_timestamp;


			SetObjectTypeCollectionDirty();
        }
    }

	/// <summary>
	/// Effects are updated only when the value changes, so repeated writes are cheap.
	/// </summary>
	public bool particle_fx_enabled
	{
		set {
                if ( _particle_fx_enabled != value)
                {
                    this._particle_fx_enabled = value;
                    this.UpdateParticleEffectsState();
                }
            }
	}

    /// <summary>
    /// Needs exactly two "$"-separated parts. Fields from index 7 on are optional: each is read
    /// only when the list is long enough, so shorter texts keep the defaults for later fields. A
    /// non-zero uncharm time also sets uncharm_processing. The payload after "$" is read by
    /// FromObjGJCode with MainGame.tempPlayer.
    /// </summary>
    public override bool FromGJCode(string s)
    {

       int code_len=2;

       string[] ss=s.Split('$');
       if ( ss.Length!=code_len )
       	    return false;

       string[] co_ss=ss[0].Split(':');
       FromGJCodeParameter(co_ss);
       if ( co_ss.Length>7 )
       {
	       co_type=int.Parse(co_ss[7]);
           if (co_ss.Length > 8)
           {
               is_build = (co_ss[8] == "1");
               if (co_ss.Length > 9)
               {
                   is_build_ready = (co_ss[9] == "1");
                   if (co_ss.Length > 10)
                   {
					   build_phase_start_time = int.Parse(co_ss[10]);
                       if (co_ss.Length > 11)
                       {
                           last_action_time = int.Parse(co_ss[11]);
                           if (co_ss.Length > 12)
                           {
                               _build_step = int.Parse(co_ss[12]);
                               if (co_ss.Length > 13)
                               {
                                   _is_charmed = co_ss[13] == "1";
                                   if (co_ss.Length > 14)
                                   {
                                       _build_is_in_progress = co_ss[14] == "1";
                                       if (co_ss.Length > 15)
                                       {
                                           _upgrade_in_progress = co_ss[15] == "1";
                                           if (co_ss.Length > 16)
                                           {
											   upgrade_start_time = int.Parse(co_ss[16]);
                                               if (co_ss.Length > 17)
                                               {
                                                   approved_friends.FromObjGJCode(co_ss[17]);
                                                   if (co_ss.Length > 18)
                                                   {
                                                       uncharm_starting_time = int.Parse(co_ss[18]);
                                                       if (uncharm_starting_time != 0)
                                                          uncharm_processing = true;
                                                   }
                                               }
                                           }
                                       }
                                   }
                               }
                           }
                       }
                   }
                }
            }
       }

       if ( !FromObjGJCode(ss[1], MainGame.tempPlayer))
       	  return false;



       return true;
    }



    /// <summary>
    /// Converts the first sprite's position to screen space, divides by the camera size divider and
    /// recentres on the camera by subtracting half the screen size minus the camera position over
    /// the zoom factor.
    /// </summary>
    public Vector2 GetDropCoords()
    {
        Vector2 drop_pos = Camera.main.WorldToScreenPoint(abs_coord) / MainGame.prefs.cam_size_divider;
        Vector3 campos = Camera.main.transform.position;
        drop_pos -= new Vector2(GlobalPrefs.screen_width / 2, GlobalPrefs.screen_height / 2) - new Vector2(campos.x, campos.y) / GJIsoEngine.GetZoomFactor();

        return drop_pos;
    }

    public Vector2 GetPopTextCoords()
    {
        return ConvertPopTextCoords(abs_coord);
    }


    /// <summary>
    /// Same conversion as GetDropCoords for any point, then passed through DropObject's conversion
    /// to screen coordinates for pop-up texts.
    /// </summary>
    public Vector2 ConvertPopTextCoords(Vector2 c)
    {
        Vector2 pop_pos = Camera.main.WorldToScreenPoint(c) / MainGame.prefs.cam_size_divider;
        Vector3 campos = Camera.main.transform.position;
        pop_pos -= new Vector2(GlobalPrefs.screen_width / 2, GlobalPrefs.screen_height / 2) - new Vector2(campos.x, campos.y) / GJIsoEngine.GetZoomFactor();

        pop_pos = DropObject.ConvertDropObjectCoordsToScreen(pop_pos);

        return pop_pos;
    }

    /// <summary>
    /// The castle target is moved down by 300 scaled by zoom; other objects centre on their first
    /// sprite.
    /// </summary>
    public override void ScrollMapToMe(Action on_scroll_done_listener)
    {
        int new_y = (int)spr[0].transform.position.y;
        if (id == CASTLE_CO_ID)
        {
            new_y -= (int)(300 * GJIsoEngine.GetZoomFactor());
        }
        GJIsoMouseInput.CameraAutoMove((int)spr[0].transform.position.x, new_y, on_scroll_done_listener);
    }

    #region uncharm
    /// <summary>
    /// 0 means no uncharm is running; DoProcessUncharm resets it to 0 and the save formats leave 0
    /// out.
    /// </summary>
    public int uncharm_starting_time = 0;
    public int last_action_time  = 0;
    #endregion


	#region res100

    /// <summary>
    /// Not serialized; FromGJCode sets it again from a non-zero uncharm_starting_time.
    /// </summary>
    [NonSerialized]
    public bool uncharm_processing = false;
    [NonSerialized]
    public bool pb_uncharm_processing = false;

    /// <summary>
    /// The two prefabs are static and loaded once for all objects. Charming applies the charmed
    /// shader (the ETC variant when ETC textures are used) and places the effect 40 units below and
    /// just in front of the first sprite; object 2000 uses the vertical prefab. Uncharming stops
    /// emission and runs a 0.7-second fade in OnUpdateUncharming.
    /// </summary>
    protected void SetCharmedEffect(bool charmed)
    {
        if (charmed_fx_prefab == null)
        {
            charmed_fx_prefab = GJCommons.LoadResource<GameObject>("Structure Enchantment");
            charmed_fx_prefab_vert = GJCommons.LoadResource<GameObject>("Structure Enchantment Vertical");
        }

        if (charmed)
		{
		    SetShader(GJCommon.USE_ETC_TEXTURES ? "GameJam/Charmed House ETC" : "GameJam/Charmed House");
		    charmed_fx = UnityEngine.Object.Instantiate<GameObject>(this.id==2000?charmed_fx_prefab_vert:charmed_fx_prefab, new Vector3(spr[0].transform.position.x, spr[0].transform.position.y - 40, spr[0].transform.position.z - 0.001f),
                                                                                    Quaternion.Euler(Vector3.zero));
            anim.playing = false;
	    }
		else
		{
            if (charmed_fx != null)
            {
                GJTimer.AddTimerEveryFrame(0.7f, OnUpdateUncharming, null);
                foreach (ParticleEmitter particle_emitter in charmed_fx.GetComponentsInChildren<ParticleEmitter>())
                {
                    ParticleEmitter pe = particle_emitter as ParticleEmitter;
                    pe.emit = false;
                }
            }

            anim.playing = true;
	    }
	}

    /// <summary>
    /// percent runs from 0 to 1 over the timer. Each call lowers _Intense from 0.75 towards 0, with
    /// 0.45 at percent 0.4, sets particle alpha to 1 - percent and divides each particle size by
    /// 1.2. At 1 the default shader returns, the effect is destroyed and the custom shader name is
    /// cleared so later frame rebuilds keep the default shader.
    /// </summary>
    private void OnUpdateUncharming(float percent)
    {
        if (percent >= 1)
        {
            SetShader(GJCommon.DEFAULT_SHADER_NAME);
            UnityEngine.Object.Destroy(charmed_fx);
            charmed_fx = null;
            custom_shader_name = string.Empty;

            return;
        }

        SetMaterialFloat("_Intense", 0.75f * (1-percent));
        
        foreach (ParticleEmitter particle_emitter in charmed_fx.GetComponentsInChildren<ParticleEmitter>())
        {
            ParticleEmitter pe = particle_emitter as ParticleEmitter;
            Particle[] particles = pe.particles;

            float delta = GJGameEngine.time_elapsed;
            if (delta <= 0.01f || delta >= 0.5f)
                delta = 0.02f;

            float div = 60 * delta;
            div = 1.2f;
            for (int i = 0; i < particles.Length; i++)
            {
                Color col = particles[i].color;
                col.a = 1 - percent;
                particles[i].color = col;
                particles[i].size /= div;
            }
            pe.particles = particles;
            
        }


    }

    /// <summary>
    /// Ends the charm at once, with no timer or payment.
    /// </summary>
    public void DoForcedUncharm()
    {
        DoProcessUncharm();
    }

	/// <summary>
	/// Clears the charm before the type-specific handlers run, so population and decoration updates
	/// already see an uncharmed object. It then pays the phase's uncharm income, reports the quest
	/// and resets all uncharm state before removing the visuals.
	/// </summary>
	protected virtual  void DoProcessUncharm()
    {
        _is_charmed = false;
        if (co_type == T_POPHOUSE)
            ((COPopHouse)this).ProcessDropPopulation();
        else if (co_type == T_DECOR)
            ((CODecoration)this).OnDecorChange();


		GetCurBuildPhase().all_uncharm_drop_income.ProcessDrop(this);

        last_action_time = GJCommon.current_timestamp;
        MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_UNCHARM, data.all_id);
        Sound.Play(Sound.SND_UNCHARM);
        GameScriptEngine.Uncharm(id);

        uncharm_processing = false;
        uncharm_starting_time = 0;
        pb_uncharm_processing = false;
        anim.playing = true;
        SetCharmedEffect(false);
        GameGUI.UpdateHeaderStats();
        SetObjectTypeCollectionDirty();
    }

    /// <summary>
    /// Strict comparison: with an uncharm time of 100, it is finished once more than 100 seconds
    /// have passed.
    /// </summary>
    public bool IsUncharmFinished()
    {
        CityObjectPhase phase = GetCurBuildPhase();
        if (phase == null)
            return false;
        return phase.all_uncharm_time < GJCommon.current_timestamp - uncharm_starting_time;
    }

    public int UncharmFastCri()
    {
        CityObjectPhase phase = GetCurBuildPhase();
        if (phase == null)
            return 0;
        return phase.all_uncharm_fast_price;
    }

    public int UncharmTotalTime()
    {
        CityObjectPhase phase = GetCurBuildPhase();
        if (phase == null)
            return 0;
        return phase.all_uncharm_time;
    }

    /// <summary>
    /// The one second added makes the display show 1 at the last second instead of 0. A negative
    /// remainder also closes the hint.
    /// </summary>
    public string UncharmTimeLeft()
    {
        CityObjectPhase phase = GetCurBuildPhase();
        if (phase == null)
            return string.Empty;

        int left = phase.all_uncharm_time - (GJCommon.current_timestamp - uncharm_starting_time);
        if (left < 0)
            CityObjectHint.Hide();

        return GJL.L(GameGUI.FormatTime(left+1));
    }

    /// <summary>
    /// Same computation as UncharmTimeLeft, returned as a number of seconds that can be negative.
    /// </summary>
    public int UncharmTimeLeftInt()
    {
        CityObjectPhase phase = GetCurBuildPhase();
        if (phase == null)
            return 0;
        
        int left = phase.all_uncharm_time - (GJCommon.current_timestamp - uncharm_starting_time) ;
        if (left < 0)
            CityObjectHint.Hide();

        return left;
    }

    protected GameObject charmed_fx = null;
    protected static GameObject charmed_fx_prefab = null;
    protected static GameObject charmed_fx_prefab_vert = null;
	#endregion
}
