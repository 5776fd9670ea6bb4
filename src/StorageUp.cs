/*
 * Asks the player to confirm buying the next storage level. The constructor hides the four cost
 * slots and lets the level's price draw itself into the scene, and it shifts the first slot left
 * when the returned value exceeds 2. Yes spends that price; on success the storage level goes up,
 * the dialog closes and the castle book opens, then quests are checked. No goes straight back to
 * the castle book.
 */
using UnityEngine;


// расширение хранилища
public class StorageUp : BigDialog
{
	public StorageUp ()
	{
		me = this;
		
		DrawScene ("storage_up");
		
		for (int i = 1; i <= 4; i++)
		{
			scene.GetElementByName("i_" + i).visible = false;
			scene.GetElementByName("txt_" + i).visible = false;
		}
		
		
		StorageLevel st = MainGame.player.GentNextStorageLvl ();
		int yy = st.price.DrawNeedOnSmallIconDialog(scene, "", false);
		
		Debug.Log ("storage_up " + yy);
		
		if (yy > 2)
		{
			if (!MainGame.prefs.minimalistic_hud)
			{
				// The shift is -17 with the normal HUD and -37 with the minimalistic HUD.
				scene.GetElementByName ("i_1").user_dx = -17;
				scene.GetElementByName ("txt_1").user_dx = -17;
			}
			else
			{
				scene.GetElementByName ("i_1").user_dx = -37;
				scene.GetElementByName ("txt_1").user_dx = -37;
			}
		}
		
		scene.AddListener ("but_N", BackToCastle);
		scene.AddListener ("but_Y", delegate () { UpgradeStorage(scene.GetElementByName ("but_Y")); });

        scene.GetElementByName("txt_header").SetText(GJL.L("Expend"));
        scene.GetElementByName("txt_but_N").SetText(GJL.L("NO"));
        scene.GetElementByName("txt_but_Y").SetText(GJL.L("YES"));
        scene.GetElementByName("txt_expens").SetText(GJL.L("Cost"));
        scene.GetElementByName("txt_back").SetText(GJL.L("ARE_YOU_SHURE"));

	}
	
	public static StorageUp me = null;
	
	
	public void UpgradeStorage (GJGUIElement button)
	{
		StorageLevel st = MainGame.player.GentNextStorageLvl ();
        // The level is read again here instead of being cached from the constructor; the button's
        // centre is passed along with the spend and its stat tag.
        MainGame.player.SpendRes(new StatCriSpend("storageup_" + st.lvl, 1), st.price, OnUpgradeStorage, button.GetCenterPoint());
	}

    private void OnUpgradeStorage()
    {
        MainGame.player.cur_storage_lvl++;
        BackToCastle();
        MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_HAVE_STORAGE, MainGame.player.cur_storage_lvl);
    }

	private void BackToCastle ()
	{
		// Calls CloseDone directly, skipping any close animation, and then opens the castle book.
		CloseDone ();
		new CastleBook ();
	}
	
}
