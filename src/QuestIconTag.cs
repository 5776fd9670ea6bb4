/*
 * Shows a small sprite tag beside a quest icon that slides in, stays for a while and slides out.
 * Each QuestIcon owns one tag, which is created hidden. ShowNewQuest or ShowTaskComplete picks the
 * sprite and calls ResetPosAndShow, which defers positioning to a late-update call.
 * DoResetPosAndShow places the tag to the right of the icon's back sprite, adds it to the shared
 * static tags list and starts the appearing phase. The static Update runs OnUpdate on the listed
 * tags, and Hide or HideAll take tags off the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class QuestIconTag
{
    public QuestIconTag(QuestIcon qi)
    {
        this.qi = qi;

        // The sprite is cloned from the shared prefab at z 1 and stays hidden until a show call
        // positions it.
        GameObject go = UnityEngine.Object.Instantiate(GJGUIScene.prefab, new Vector3(0.0f, 0.0f, 1.0f), Quaternion.Euler(Vector3.zero)) as GameObject;
        this.spr = go.GetComponent<exSprite>();
        this.spr.anchor = exPlane.Anchor.MidLeft;
        this.spr.GetComponent<Renderer>().enabled = false;
    }

    public static void Update()
    {
        if (tags.Count == 0)
        {
            return;
        }

        for (int i = 0; i < tags.Count; i++)
        {
            tags[i].OnUpdate();
        }
    }

    /// <summary>
    /// x is the base set by DoResetPosAndShow and dpos.x is the tutorial offset; dx is the animated
    /// shift, so SetDX(0) puts the tag at rest.
    /// </summary>
    private void SetDX(float dx)
    {
        Vector3 pos = this.spr.transform.position;
        pos.x = this.x + dx + this.dpos.x;
        this.spr.transform.position = pos;
    }

    static private float GetTagX() { return GJIsoCityObject.GetBubbleY(); }

    public void OnUpdate()  
    {
        // A hidden renderer or a hidden HUD ends the animation by taking the tag off the list.
        // Elapsed time is measured from start_time, which each phase change resets.
        if (this.spr.GetComponent<Renderer>().enabled == false)
        {
            this.Hide();
            return;
        }

        if (GameGUI.hud_visible == false)
        {
            this.Hide();
            return;
        }

        float time = GJCommon.ticks_in_seconds - this.start_time;

        switch (this.phase)
        {
            case PHASE_APPEARING:
                // k runs from 0 to 1 over APPEAR_TIME (0.8 s). At 0.4 s, k is 0.5 and the bounce
                // is sampled at 0.6, shifting the tag by (1 minus that value) times 150 past
                // GetTagX().
                float k = time / APPEAR_TIME;
                if (k >= 1.0f)
                {
                    // At the end of the appear, alpha is forced to 1 and the shift is cleared, so
                    // the showing phase starts fully opaque and at rest.
                    this.start_time = GJCommon.ticks_in_seconds;
                    this.phase = PHASE_SHOWING;
                    var col = this.spr.color;
                    col.a = 1.0f;
                    this.spr.color = col;
                    this.SetDX(0.0f);
                }
                else
                {
                    float v = 150.0f;
                    SetDX(GetTagX() + (1.0f - GJTween.GetZoomInBounceParameter(k + 0.1f)) * v);
                    var col = this.spr.color;
                    col.a = GJTween.GetEasedParameter(ALPHA_PROC_PARAM, ALPHA_PROC_TIME, 0.0f, 1.0f, k);
                    this.spr.color = col;
                }
                break;
            case PHASE_SHOWING:
                {
                    // The tag stays for SHOWING_TIME (5 s) and follows GetTagX() each frame.
                    if (time >= SHOWING_TIME)
                    {
                        this.phase = PHASE_DISAPPEARING;
                        this.start_time = GJCommon.ticks_in_seconds;
                    }
                    else
                    {
                        SetDX(GetTagX());
                    }
                }
                break;
            case PHASE_DISAPPEARING:
                // Over DISAPPEAR_TIME (0.6 s), the bounce is sampled backwards from 0.9 with a
                // 50-unit span. The eased alpha runs from 1 to 0 with k2 scaled by
                // ALPHA_PROC_TIME2.
                float k2 = time / DISAPPEAR_TIME;
                if (k2 >= 1.0f)
                {

                    // Hide removes the tag from the list, so it gets no more updates until it is
                    // shown again.
                    this.phase = PHASE_NONE;
                    this.Hide();
                }
                else
                {
                    float v = 50.0f;
                    SetDX(GetTagX() + (1.0f - GJTween.GetZoomInBounceParameter(1.0f - k2 - 0.1f)) * v);
                    var col = this.spr.color;
                    col.a = GJTween.GetEasedParameter(ALPHA_PROC_PARAM2, ALPHA_PROC_TIME2, 1.0f, 0.0f, k2 * ALPHA_PROC_TIME2);
                    this.spr.color = col;
                }
                break;
        }

        return;
    }

    public void Hide()
    {
        this.spr.GetComponent<Renderer>().enabled = false;

        // The presence check lets Hide be called on a tag that is not animating.
        if (tags.Contains(this))
        {
            tags.Remove(this);
        }
    }

    public static void HideAll()
    {
        if (tags.Count == 0)
        {
            return;
        }

        for (int i = 0; i < tags.Count; i++)
        {
            tags[i].spr.GetComponent<Renderer>().enabled = false;
        }

        tags.Clear();
    }

    /// <summary>
    /// Positioning is deferred to a late-update call, so it reads the back sprite's position later
    /// in the frame.
    /// </summary>
    private void ResetPosAndShow()
    {
        this.spr.GetComponent<Renderer>().enabled = false;
        

        GJGameEngine.AddLateUpdateCall(this.DoResetPosAndShow);
    }

    private void DoResetPosAndShow()
    {
        if (this.spr == null || this.qi == null || this.qi.back_spr == null) { return; }
        Vector3 pos = this.spr.transform.position;

        // Example: back x 100, back width 64 and multiplier 2 give 100 + 64 + 20 = 184.
        pos.x = this.qi.back_spr.transform.position.x + this.qi.back_spr.width + Mathf.Round(10.0f * GJGUIEngine.multiplier);
        this.x = (int)pos.x;
        this.spr.transform.position = pos;
        // With screen_width 1024, an x of -505 gives tx 7, so the tag stays hidden, unlisted and
        // in its previous phase.
        int tx = this.x + GlobalPrefs.screen_width / 2;
        if (tx <= 10)
        {
            return;
        }

        this.spr.GetComponent<Renderer>().enabled = true;

        this.SetOrbY();

        tags.Add(this);

        this.start_time = GJCommon.ticks_in_seconds;
        this.phase = PHASE_APPEARING;

        var col = this.spr.color;
        col.a = 0.0f;
        this.spr.color = col;

    }

    private void SetOrbY()
    {
        Vector3 pos = this.spr.transform.position;
        // Example: back y 100, back height 80 and tag height 40 give round(100 - 40 + 20) = 80,
        // and dpos.y is added to that.
        pos.y = Mathf.Round(qi.back_spr.transform.position.y - (qi.back_spr.height / 2) + (spr.height / 2)) + dpos.y;
        this.spr.transform.position = pos;
    }

    public void ShowNewQuest()
    {
        if (qi.quest == null)
        {
            Debug.LogError("qi.quest is null");
            return;
        }

        if (qi.quest.GetDescription() == null)
        {
            Debug.LogError("qi.quest.description is null for quest #"+qi.quest.id);
            return;
        }

        bool arrow = false;

        this.dpos = Vector2.zero;

        // For the quest whose id equals QuestBar.show_tutorial_arrow_at_qid the tag is not shown,
        // but the rotation reset, puff and sound below still run.
        if (qi.quest.GetDescription().id != QuestBar.show_tutorial_arrow_at_qid)
        {
            // A quest counts as tutorial only if bit 0 of subtype is set and just_given is still
            // true. Clearing just_given makes later calls treat the quest as normal.
            bool is_tutorial = (qi.quest.GetDescription().subtype & 1) != 0;
            is_tutorial = is_tutorial && qi.quest.just_given;
            qi.quest.just_given = false;

            // A normal quest whose tag is already visible returns here and skips the puff and
            // sound.
            if (!is_tutorial)
            {
                if (this.spr.GetComponent<Renderer>().enabled)
                {
                    return;
                }
            }
            GJGUIEngine.atlas_dict.SetSprite(this.spr, is_tutorial ? GJIsoCityObject.TUTORIAL_ARROW_NAME : "quest_new");
            arrow = is_tutorial;

            if (GamePreferences.is_iPhone)
            {
                this.dpos = is_tutorial ? new Vector2(110, -32) : Vector2.zero;
            }
            else
            {
                // With retina_factor 2 the tutorial offset is (220, -64), or (340, -94) with the
                // minimalistic HUD.
                this.dpos = is_tutorial ? new Vector2(110, -32) * GlobalPrefs.retina_factor + (MainGame.prefs.minimalistic_hud ? new Vector2(120,-30) : Vector2.zero) : Vector2.zero;
            }

            this.ResetPosAndShow();
        }

        // The tutorial arrow is turned -90 degrees about z; any other sprite is set back to no
        // rotation.
        this.spr.gameObject.transform.localRotation =
            Quaternion.Euler(0, 0, arrow ? -90 : 0);

        GJGameEngine.AddLateUpdateCall(delegate
        {
            Particles.NewQuestIconPuff(qi);
        });
        Sound.Play(Sound.SND_NEW_QUEST);
    }

    public void ShowTaskComplete()
    {
        // Runs the same appear, show and disappear cycle, keeping whatever dpos the last
        // ShowNewQuest left.
        GJGUIEngine.atlas_dict.SetSprite(this.spr, "quest_complete_task");
        this.ResetPosAndShow();


    }

    static private List<QuestIconTag> tags = new List<QuestIconTag>();
    private Vector2 dpos = Vector2.zero;

    static private float APPEAR_TIME = 0.8f;

    private int x;
    private int phase;
    private float start_time;
    private exSprite spr;
    private GJTextField txt;
    private const int PHASE_NONE = 0;
    private const int PHASE_APPEARING = 1;
    private const int PHASE_SHOWING = 2;
    private const int PHASE_DISAPPEARING = 3;

    static private float DISAPPEAR_TIME = 0.6f;

    static private float SHOWING_TIME = 5.0f;

    private const int ALPHA_PROC_PARAM = 2;
    private const float ALPHA_PROC_TIME = 2.0f;

    private const int ALPHA_PROC_PARAM2 = 1;
    private const float ALPHA_PROC_TIME2 = 1.5f;
    
    private QuestIcon qi;
}
