/*
 * Shows the rate-the-game dialog in one of several layouts and records the player's answer. The
 * constructor draws the scene, stores itself in the static me and picks a layout. A null preset or
 * type 6 gives the like/dislike layout, type 10 gives the same layout with version texts, and type
 * 9 gives a single rate button that pays a reward. Each button handler stores BUILD_VERSION under
 * the "rate_us" PlayerPrefs key, closes the dialog and delays the ACT_RATE_US objective. It then
 * opens the store page or composes a feedback email. CloseDone clears me and the preset.
 */
using System;
//using ObjectModel;

public class RateUs: BigDialog
{
    public RateUs(GamePreset preset)
    {
        this.DrawScene("rate_us");

        RateUs.me = this;
        this.rate_preset = preset;

        if (preset == null)
        {
            this.SetDefoult();
        }
        else
        {
            this.SetByPreset(preset);
        }
    }

    private void SetDefoult()
    {
        // The default layout hides the reward row, the rate button and stars 1 to 5, leaving only
        // like and dislike as answers.
        GJGUIElement exp = this.scene.GetElementByName("rew_back");
        bool show1 = false;
        this.scene.GetElementByName("rew_txt").visible = show1;
        this.scene.GetElementByName("rew_item").visible = show1;

        exp.visible = show1;

        GJGUIElement exp1 = this.scene.GetElementByName("rate_btn");
        bool show = false;
        this.scene.GetElementByName("rate_txt").visible = show;
        exp1.visible = show;

        this.scene.GetElementByName("header").SetText(GJL.L("RATE_HDR"));

        this.scene.GetElementByName("dislike_txt").SetText(GJL.L("RATE_DISLIKE_BTN"));
        this.scene.GetElementByName("like_txt").SetText(GJL.L("RATE_LIKE_BTN"));

        this.scene.GetElementByName("main_txt").SetText(GJL.L("RATE_MAIN_TXT"));
        this.scene.GetElementByName("second_txt").SetText(GJL.L("RATE_SECOND_TXT"));

        for (int i = 1; i < 6; i++)
        {
            this.scene.GetElementByName("star" + i).visible = false;
        }

        this.scene.AddListener("like_btn", this.OnLike);
        this.scene.AddListener("dislike_btn", this.OnDislike);
    }

    private void SetByPreset(GamePreset preset)
    {
        int type = preset.Type;

        // Preset types other than 6, 9 and 10 match no case, so the scene keeps its drawn texts
        // and gets no button listeners.
        switch (type)
        {
            case 6:
                this.SetDefoult();
                break;
            case 9:
                // Type 9 hides both answer buttons and their labels and the second text, leaving
                // the reward item and the rate button.
                GJGUIElement exp = this.scene.GetElementByName("like_btn");
                bool show2 = false;
                this.scene.GetElementByName("dislike_txt").visible = show2;
                this.scene.GetElementByName("like_txt").visible = show2;
                this.scene.GetElementByName("dislike_btn").visible = show2;

                exp.visible = show2;

                bool show1 = false;
                this.scene.GetElementByName("second_txt").visible = show1;
                this.scene.GetElementByName("main_txt").SetText(GJL.L("RATE_REW_MAIN_TXT"));

                this.scene.GetElementByName("rew_txt").SetText(GJL.L("RATE_REW_ITEM"));

                this.scene.GetElementByName("header").SetText(GJL.L("RATE_REW_HDR"));
                this.scene.AddListener("rate_btn", this.OnRateAndReward);
                this.scene.GetElementByName("rew_item").SetSprite(preset.rate_item.icon);
                this.scene.GetElementByName("rate_txt").SetText(GJL.L("RATE_BTN"));
                break;
            case 10:
                // Type 10 builds the default layout first and then replaces its header and both
                // texts.
                this.SetDefoult();
                this.scene.GetElementByName("header").SetText(GJL.L("RATE_VERSION_HDR"));
                this.scene.GetElementByName("main_txt").SetText(GJL.L("RATE_MAIN_VERSION_TXT"));
                this.scene.GetElementByName("second_txt").SetText(GJL.L("RATE_SECOND_VERSION_TXT"));
                break;
        }
    }

    private void OnLike()
    {
        UnityEngine.PlayerPrefs.SetString("rate_us", AssetsVer.BUILD_VERSION + string.Empty);
        Close();
        MainGame.player.quests.DelayQuestObjective(QuestObjective.ACT_RATE_US);

        UnityEngine.Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.game");
    }

    private void OnDislike()
    {
        UnityEngine.PlayerPrefs.SetString("rate_us", AssetsVer.BUILD_VERSION + string.Empty);
        Close();
        MainGame.player.quests.DelayQuestObjective(QuestObjective.ACT_RATE_US);

        MainGame.player.ComposeEmail("Feedback");
    }

    private void OnRateAndReward()
    {
        // Only the type 9 layout registers this handler, so rate_preset is set here. The handler
        // grants one rate_bonus_item before recording the answer.
        GameRes rew = new GameRes(this.rate_preset.rate_bonus_item, 1);
        MainGame.player.AddRes(rew);
        UnityEngine.PlayerPrefs.SetString("rate_us", AssetsVer.BUILD_VERSION + string.Empty);
        Close();
        MainGame.player.quests.DelayQuestObjective(QuestObjective.ACT_RATE_US);

        UnityEngine.Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.game");
    }
    public static void ShowRateUs(object obj)
    {
        // Any argument that is not a GamePreset becomes null and therefore gets the default
        // layout.
        var d = new RateUs(obj as GamePreset);
    }
    public static void ShowRateUsNull()
    {
        var d = new RateUs(null);
    }

    protected override void CloseDone()
    {
        base.CloseDone();
        // me is cleared only after the base close completes.
        RateUs.me = null;
        this.rate_preset = null;
    }

    public static RateUs me;
    public GamePreset rate_preset;
}
