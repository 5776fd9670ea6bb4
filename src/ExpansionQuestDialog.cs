/// <summary>
/// Quest dialog (scene "quest") for one quest outside the quest wheel: the quest that unlocks a
/// fog-of-war plot (GameGUI.ShowExpansionDialog) and, through UpgradeCastleDialog, the castle
/// upgrade quest. Completing the quest gives the plot or the castle level (Quest.GiveReward).
/// </summary>
public class ExpansionQuestDialog : QuestDialog
{
	public ExpansionQuestDialog (Quest quest) : base (new QuestIcon { quest = quest })
	{
		if (scene != null && scene.IsElementPresent ("txt_header"))
			scene.GetElementByName ("txt_header").SetText (GJL.L ("EXPAND_HDR"));
	}

	// Runs inside the base constructor, before the wheel is set up and the quest is drawn.
	protected override void OnConstructed ()
	{
		use_quest_wheel = false;
		quest.description.maskot = -2;
	}

	// The bottom button shows once the objectives pass; it completes the quest (the plot opens in Quest.GiveReward).
	protected override void OnBottomButtonPressed ()
	{
		TryToCompleteQuest ();
	}

	protected override void ShowDone ()
	{
		base.ShowDone ();
		Refresh ();
	}

	protected override void FillQuestWithCur ()
	{
		FillDialogWithQuest ();
	}

	private string header = null;

	/// <summary>Redraws the quest and keeps the header a subclass has set, as read on the first redraw (a refill, as
	/// after a bought row, sets the quest header). Not while the dialog appears: rows placed
	/// again then lose the appear animation's offset and are drawn off the screen, so ShowDone redraws.</summary>
	protected override void Refresh ()
	{
		if (scene == null || !dialog_shown)
			return;
		GJGUIElement hdr = scene.IsElementPresent ("txt_header") ? scene.GetElementByName ("txt_header") : null;
		if (header == null)
			header = hdr != null && hdr.txt != null ? hdr.txt.text : null;
		FillDialogWithQuest ();
		if (header != null)
			hdr.SetText (header);
	}
}
