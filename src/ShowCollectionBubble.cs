/// <summary>
/// Side bubble that lists every item of the collection containing the given item, with large icons
/// and current amounts, and a button that opens that collection's dialog. It builds on the plain
/// base bubble and reveals its buy-resource block. When no collection contains the item, it closes
/// at once. Tapping outside or on back closes it.
/// </summary>
public class ShowCollectionBubble : SideFairyBubble
{
    private int collectoin_id;

    public ShowCollectionBubble(GameItem c_item)
        : base(string.Empty, string.Empty,
               string.Empty, null, false)
    {

        
        this.ShowBuyResContents(true);
        ItemsCollection itcol = MainGame.game_data.GetCollectionByOneItemId(c_item.id);
        if (itcol == null)
        {
            this.HideWindow();
            return;
        }
        this.collectoin_id = itcol.id;
        this.scene.GetElementByName("b_head_txt").SetText(GJL.L(itcol.name));
        this.scene.GetElementByName("b_res_btn_txt").visible = false;
        this.scene.GetElementByName("txt_button").visible = true;
        this.scene.GetElementByName("txt_button").SetText(GJL.L("COLLECTION_SBTN"));
        GameRes items = new GameRes();
        foreach (int i in itcol.items)
        {
            items.AddItem(new ItemsCount(i, 1));
        }

        int c_count = items.DrawNeedLargeIconDialog(this.scene, "b_res_", false);
     
        items.DrawNeedLargeIconDialogCurAmount(this.scene, "b_res_");

        // The first icon moves right by 35 units per unused slot out of four, so two items give (4
        // - 1) * 35 = 105.
        this.scene.GetElementByName("b_res_i_1").user_dx = (4 - (c_count - 1)) * 35;
        this.scene.GetElementByName("b_res_i_1").user_dy = 0;

        this.scene.UpdatePosition();

        this.scene.AddListener("b_res_btn", OnShowCollectionWindow, true);

        this.scene.GetElementByName("b_res_cri_txt").visible = this.scene.GetElementByName("b_res_cri").visible = false;
        this.scene.AddLeftoverListener(OnClosePressed);


        this.scene.AddListener("back", OnClosePressed);
        
    }

    protected void OnShowCollectionWindow()
    {
        this.OnClosePressed();
        CollectionsDialog d = new CollectionsDialog(this.collectoin_id);
    }
}
