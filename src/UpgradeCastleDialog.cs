/*
 * Quest dialog for a castle upgrade: the bottom button tries to complete the quest, and the header
 * is set only when the scene has one.
 */
using UnityEngine;

public class UpgradeCastleDialog : ExpansionQuestDialog
{
	public UpgradeCastleDialog (Quest quest) : base (quest)
	{
		ShowBottomButton (true, GJL.L("UPGR_CASTLE_BOT_BTN"));
		quest.description.maskot = -1;

		if (scene.IsElementPresent("txt_header"))
			scene.GetElementByName("txt_header").SetText(GJL.L("UPGR_CASTLE_HDR"));
		
		Refresh ();
	}

	protected override void OnBottomButtonPressed()
	{
		TryToCompleteQuest();
	}

}
