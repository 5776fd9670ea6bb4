/*
 * Holds the scene objects and quest for one quest icon, and keeps the icon's countdown in step
 * with the quest. UpdateTimerGfx hides both timer renderers when the quest's timer_type is 0.
 * Otherwise it shows them and rewrites the remaining time on every call.
 */
using UnityEngine;

public class QuestIcon
{
    public QuestIcon()
    {
    }

    public void UpdateTimerGfx()
    {
        // An icon that has no timer object or no timer text is left untouched.
        if (this.timer_go == null || this.timer_txt == null)
        {
            return;
        }
        
        if (this.quest.description.timer_type == 0)
        {
            // timer_visible starts true, so the first call for an untimed quest switches both
            // renderers off once, and later calls skip the GetComponent lookups.
            if (this.timer_visible == true)
            {
                this.timer_txt.go.GetComponent<Renderer>().enabled =
                this.timer_go.GetComponent<Renderer>().enabled =
                this.timer_visible = false;
            }
            return;
        }
        else
        {
            if (this.timer_visible == false)
            {
                this.timer_txt.go.GetComponent<Renderer>().enabled =
                this.timer_go.GetComponent<Renderer>().enabled =
                this.timer_visible = true;
            }

            // The text is rewritten on every call, because time_left keeps changing while the
            // renderers stay on.
            this.timer_txt.text = GameGUI.FormatTime(this.quest.time_left);
        }
    }

    public void DestroyTag()
    {
        if (this.tag != null)
        {
            // Hiding the tag also takes it off the list of animating tags.
            this.tag.Hide();
        }
    }

    public bool is_on_screen;
    public GameObject go;
    public GameObject back_go;
    public GameObject timer_go;
    public Quest quest;
    public exSprite spr;
    public exSprite back_spr;
    public exSprite timer_spr;
    public GJTextField timer_txt;
    public QuestIconTag tag;
    private bool timer_visible = true;
}
