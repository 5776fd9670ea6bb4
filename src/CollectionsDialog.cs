/*
 * A scrollable dialog that lists every collection in the game data, one cloned row scene per
 * collection, stacked ITEMS_INTERVAL apart. The constructor builds the rows through RedrawItems,
 * DrawItemToPos and FillItem, then scrolls so the requested collection shows. FillItem runs again
 * after an ingredient is bought or a reward is picked, to refresh that row. Dragging moves the
 * rows directly, and the static Update lets the GJInertia value carry the scroll on after release.
 * The static me and visible fields track the single open instance until CloseDone clears them.
 */
using UnityEngine;
using System.Collections.Generic;

public class CollectionsDialog : BigDialog
{
/// <summary>
/// Row layout offsets from the back element; ITEMS_INTERVAL is the vertical pixel step between rows
/// and is used for drawing, scrolling and the inertia range.
/// </summary>
public static int ITEMS_X = -30;
public static int ITEMS_Y = 5;
    public static int ITEMS_INTERVAL = 164;

    /// <summary>
    /// Current scroll offset in pixels; the constructor gives it ITEMS_INTERVAL as its quant.
    /// </summary>
    GJInertia pos = new GJInertia(2);

    /// <summary>
    /// Groups every row scene so they share one clip rect and are destroyed together in CloseDone.
    /// </summary>
    GJGUIScenesGroup all_items = new GJGUIScenesGroup();

    public static bool visible = false;
    public static CollectionsDialog me;

    bool was_dragged = false;
    bool mouse_down = false;
    bool mouse_down_items = false;
    bool closing = false;

    Rect items_area;
    Rect click_area;
    Vector2 mouse_down_pos;
    GJGUIElement back;

    List<GJGUIScene> items = new List<GJGUIScene>();
    static GJGUIScene item_prefab;

    /// <summary>
    /// While not -1, OnMouseDown ignores presses, and ShowDone shows the arrow named
    /// "collectionarrow_" plus this value.
    /// </summary>
    public static int qfind_arrow_at_collection = -1;

    public CollectionsDialog(int collection_id = -1)
    {
        // A second construction while a dialog is open returns here, leaving that object undrawn.
        if (me != null) return;
        me = this;
        DrawScene("collection", false);
        back = scene.GetElementByName("back");
        if (item_prefab == null)
            item_prefab = GJGUIEngine.GetSceneByName("collection_obj");
        // Presses only start a drag inside back, minus its top ITEMS_Y strip.
        click_area = new Rect(back.x, back.y + ITEMS_Y, back.width, back.height - ITEMS_Y);
        scene.GetElementByName("header").SetText(GJL.L("COLLECTIONS_HDR"));
        int dy = RedrawItems(collection_id);
        // Starting clip rect, which OnWindowMoved replaces with items_area once back has a game
        // object.
        all_items.SetClipRect(new Rect(0, 0, 1, 1));
        OnWindowMoved();
        scene.SetOnPositionChangedListener(OnWindowMoved);

        // Scrolls so the target row comes first; for dy = 3 the offset is 492.
        ScrollPane(ITEMS_INTERVAL * dy);
        StartAppearAnimation();
        visible = true;
        pos.SetQuant(ITEMS_INTERVAL, 6);
        // Two rows are visible, so the largest offset is (Count - 2) rows; with 5 collections that
        // is 0..492, showing rows 3 and 4 at the end.
        pos.SetRangeAndPos(0f, (MainGame.game_data.collections.Count - 2) * ITEMS_INTERVAL, ITEMS_INTERVAL * dy);

        
    }

    /// <summary>
    /// Builds one row per collection and returns the row index to scroll to; an unknown id leaves
    /// it 0.
    /// </summary>
    public int RedrawItems(int collection_id)
    {
        Debug.Log("Collction dialog RedrawItems " + collection_id);
        items.Clear();
        int n = 0; int dy = 0;
        foreach (ItemsCollection p in MainGame.game_data.collections)
        {
            DrawItemToPos(n, p);
            if (p.id == collection_id) dy = n;
            n++;
        }
        // A target on the last row steps back one so two rows still fill the view; with 5
        // collections, index 4 becomes 3.
        if (dy != 0 && dy == (n - 1))
            --dy;
        return dy;
    }

    /// <summary>
    /// Screen point near the reward icon of the row whose temp_id matches, offset by (80, -40)
    /// scaled by retina_factor; Vector2.zero when no row matches.
    /// </summary>
    public Vector2 GetTutorialItemPos(int id)
    {
        foreach (var p in items)
        {
            if (p.temp_id == id)
            {
                var item_pos = p.GetElementByName("icon5").spr.transform.position;
                return new Vector2(item_pos.x, item_pos.y) + new Vector2(80, -40) * GlobalPrefs.retina_factor;
            }
        }
        return Vector2.zero;
    }

    public void DrawItemToPos(int n, ItemsCollection p)
    {
        var item = item_prefab.Clone();
        items.Insert(n, item);
        var g = GJGUIEngine.DrawScene(item,
                                      back.x + ITEMS_X,
                                      back.y + ITEMS_Y + n * ITEMS_INTERVAL,  0.5f);
        // Stores the collection id on the row for GetTutorialItemPos.
        g.temp_id = p.id;
        scene.LinkScene(item);
        FillItem(n, p);
        all_items.Add(item);

    }

    /// <summary>
    /// Refreshes row n: each ingredient slot shows an OK mark when owned or a crystal buy button
    /// with its price, and all_ingr_available is recomputed.
    /// </summary>
    public void FillItem(int n, ItemsCollection p)
    {
        var g = items[n];
        g.GetElementByName("txt_pick").SetText(GJL.L("COLLECTION_PICK"));

        p.all_ingr_available = true;
        // The factory copies n, k and p per call; a lambda capturing k directly would see the
        // loop's final value.
        System.Func<int, int, ItemsCollection, System.Action> make_buy = (nn, ii, pp) => () => OnBuyIngr(nn, ii, pp);
        for (int k = 0; k < p.items.Count; k++)
        {
            // The row has four ingredient slots; a longer list logs an error and returns before
            // the reward part and the pick listener are set.
            if (k >= 4)
            {
                Debug.LogError("Collection " + p.name + " too many items!");
                return;
            }
            var item = MainGame.game_data.GetItem(p.items[k]);
            var res = new GameRes(item._id, 1);
            var count = MainGame.player.resources.GetItemsCount(item._id);
            g.GetElementByName("txt_icon_" + (k + 1)).SetText(GJL.L(item.name));
            // Each ingredient needs exactly one unit, hence the fixed "/1".
            g.GetElementByName("count_" + (k + 1)).SetText(count + "/" + 1);

            if (count >= 1)
            {
                g.GetElementByName("cri_" + (k + 1)).visible = g.GetElementByName("txt_cri_" + (k + 1)).visible =
                g.GetElementByName("but_ic_" + (k + 1)).visible = false;
                g.GetElementByName("but_ok_" + (k + 1)).visible = true;
            }
            else
            {
                g.GetElementByName("cri_" + (k + 1)).visible = g.GetElementByName("txt_cri_" + (k + 1)).visible =
                g.GetElementByName("but_ic_" + (k + 1)).visible = true;
                g.GetElementByName("txt_cri_" + (k + 1)).SetText(res.GetTotalBuyingPrice().cri + "");
                g.GetElementByName("but_ok_" + (k + 1)).visible = false;
                g.AddListener("but_ic_" + (k + 1), make_buy(n, k, p));
                p.all_ingr_available = false;
            }
            

            g.GetElementByName("icon" + (k + 1)).SetSprite(item.icon);
        }

        var prize_item = p.ToGameRes();
        
        // A drawn scene shows every element; the info icons stay only where DrawOnItemInfo shows them (items).
        g.GetElementByName("info_1").visible = g.GetElementByName("info_2").visible = false;
        // CloseKeepArrow is handed over so a close from the item info leaves tutorial arrows
        // shown.
        prize_item.DrawOnItemInfo(g, CloseKeepArrow);

        g.GetElementByName("txt_icon_5").SetText(GJL.L(p.rew_name));
        g.GetElementByName("icon5").SetSprite(p.icon);

        // Both the reward icon and pick call Exchange, but only Pick shows the popup and refreshes
        // the row.
        g.AddListener("icon_5", p.Exchange);
        g.AddListener("pick", ()=>Pick(n, p));
    }

    /// <summary>
    /// Prices one unit of the ingredient and, if the spend goes through, BuyIngr adds it and
    /// redraws the row.
    /// </summary>
    void OnBuyIngr(int colection_n, int i, ItemsCollection p)
    {
        Debug.Log("OnBuy ingr " + colection_n + "," + i);
        Debug.Log("collection" + p.name);
        var item = MainGame.game_data.GetItem(p.items[i]);
        var res = new GameRes(item._id, 1);
        var price = res.GetTotalBuyingPrice();
        Debug.Log("Spend");
        MainGame.player.SpendRes(new StatCriSpend("Collections CrystalsSpent", res), price, ()=>BuyIngr(colection_n, res), null);

    }

    void Pick(int colection_n, ItemsCollection p)
    {
        Debug.Log("Pick");
        // The popup shows only when every ingredient is owned, yet Exchange runs either way.
        if (p.all_ingr_available)
        {
            var p1 = PopupText.DrawPopUp(GJL.L(p.rew_name), Input.mousePosition.x - GJScreenCore.width / 2, Input.mousePosition.y - GJScreenCore.height / 2 + 45 * GlobalPrefs.retina_factor, true);
            p1.z = -90;
        }
        p.Exchange();
        FillItem(colection_n, p);
    }

    void BuyIngr(int n, GameRes res)
    {
        Debug.Log("BuyIngr"+n);
        MainGame.player.AddRes(res);
        // Finds the collection by row index, which matches because RedrawItems draws rows in
        // collection order.
        FillItem(n, MainGame.game_data.collections[n]);
    }

    public void OnMouseDown()
    {
        if (closing) return;

        if (qfind_arrow_at_collection != -1) return;

        Vector2 mouse_pos = GJGUIEngine.MousePos();
        if (click_area.Contains(mouse_pos))
        {
            mouse_down = mouse_down_items = true;
            // Stores press y minus the current offset, so in OnMouseMove md.y is the new offset
            // directly: a press at 300 with pos 164 stores 136, and moving to 350 gives 214.
            mouse_down_pos = new Vector2(Input.mousePosition.x, Input.mousePosition.y - pos.pos);
        }
    }
    public void OnMouseUp()
    {
        mouse_down_items = mouse_down = false;
        was_dragged = false;
        pos.MouseUp();
    }

    public void OnMouseMove(float x, float y)
    {
        if (closing) return;

        Vector2 mouse_pos = new Vector2(x, y);
        Vector2 md = mouse_pos - mouse_down_pos;
        if (mouse_down_items)
        {
            // Scrolling starts only past the move threshold and stays on until mouse up.
            was_dragged = was_dragged || (md.magnitude >= GJIsoMouseInput.MOVE_TRESHOLD);
            if (!was_dragged) return;
            ScrollPane((int)md.y);
            // Syncing pos lets inertia continue from where the drag left off.
            pos.pos = md.y;
        }
    }

    /// <summary>
    /// Must be called each frame; inertia is paused while the rows are held.
    /// </summary>
    public static void Update()
    {
        if (!visible || me == null)
            return;
        if (!me.mouse_down_items)
            if (me.pos.Update())
                me.ScrollPane((int)me.pos.pos);
    }

    void OnWindowMoved()
    {
        if (back.go != null)
        {
            // Full screen width, two rows high plus a 40 × retina_factor margin.
            items_area = new Rect(-GlobalPrefs.screen_width / 2,
                                  back.go.transform.position.y - ITEMS_Y,
                                  GlobalPrefs.screen_width,
                                  2 * ITEMS_INTERVAL + 40 * GlobalPrefs.retina_factor);
            all_items.ChangeClipRect(items_area);
        }
    }

    void ScrollPane(int yy)
    {
        int n = 0;
        foreach (var item in items)
        {
            // Row n sits at back.y + ITEMS_Y + n·ITEMS_INTERVAL − yy; at yy = 164, row 1 takes row
            // 0's place.
            item.draw_offset_y = (int)(back.y + ITEMS_Y - yy + n * ITEMS_INTERVAL);
            n++;
            item.UpdatePosition();
        }
        scene.UpdatePosition();
    }

	public void DoClose()
    {
        Close();
    }

    public override void Close()
    {
        // Setting closing stops further drags; unlike CloseKeepArrow, Close also hides tutorial
        // arrows.
        closing = true;
        base.Close();
        visible = false;
        GameGUI.HideAllTutorialArrows();
    }

    public void CloseKeepArrow()
    {
        closing = true;
        base.Close();
        visible = false;
    }

    protected override void CloseDone()
    {
        base.CloseDone();
        // Clearing me lets a new dialog be built.
        me = null;
        visible = false;
        all_items.Destroy();
        GameScriptEngine.TextIDEvent("collectionclose");
    }

    protected override void ShowDone()
    {
        GameScriptEngine.TextIDEvent("collectionwindow");
        base.ShowDone();
        if (qfind_arrow_at_collection != -1)
            GameGUI.ShowTutorialArrowGUI("collectionarrow_" + qfind_arrow_at_collection);
    }
}
