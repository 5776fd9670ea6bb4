/*
 * Shows the market: a grid of up to four order cards for a COMarket, each trading an amount of one
 * item for a reward, plus a paid refresh of all orders. The constructor refreshes orders when the
 * market asks for it, clones one card per order from a cached prefab scene, and binds clicks to
 * the order's index. Clicking an unlocked order checks storage and spends the order's cost;
 * OnOrderStart then makes the order and redraws every card. UpdateLock and RedrawOrders keep the
 * cards in step with co.orders_list, and the static me marks the open instance until CloseDone.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MarketDialog : BigDialog
{
	/// <summary>
	/// Offset of the first card from the "back" element, added after the grid spacing and not
	/// scaled by the retina factor.
	/// </summary>
	public static int ITEMS_X = 15;
	public static int ITEMS_Y = 87;
	/// <summary>
	/// Card pitch in unscaled units; SetItem multiplies it by GlobalPrefs.retina_factor.
	/// </summary>
	public const int ITEM_WIDTH      = 295;
	public const int ITEM_HEIGHT     = 242;
    /// <summary>
    /// A 2 x 2 grid shows at most four orders; entries past the fourth in orders_list get no card.
    /// </summary>
    const int ITEM_ROWS = 2;
    const int ITEM_COLS = 2; 
    const int ITEM_ICONS_COUNT = 2;
    const int ITEM_PRICE_ROWS = 1;

	public static MarketDialog me;

	public COMarket co;
	protected List<GJGUIScene> items = new List<GJGUIScene>();
	
	/// <summary>
	/// Loaded once and shared by every market dialog; each card is a Clone of it.
	/// </summary>
	static GJGUIScene item_prefab;

	public MarketDialog( COMarket co )
	{
		Debug.Log( "Market dialog" );
		this.co = co;
		items.Clear();
		me = this;
		DrawScene( "marketplace", false );

		if ( item_prefab == null )
		{
			item_prefab = GJGUIEngine.GetSceneByName( "marketplace_item" );
		}
		
		scene.GetElementByName( "txt_header" ).SetText( GJL.L( "MARKET" ) );
		scene.GetElementByName( "txt_button" ).SetText( GJL.L( "MARKET_REFRESH" ) );
		
		// The refresh button shows the cri part of the market's refresh price.
		scene.GetElementByName( "txt_price" ).SetText( co.data.market_refresh_price.cri.ToString() );
		scene.AddListener( "button", TryRefreshAllOrders );

		if ( co.NeedRefresh() )
		{
			co.RefreshOrders();	
		}

		// Restricts main-scene interaction while the market is open; CloseDone restores it with an
		// empty string.
		GameGUI.scene_main.SetSingleInteractionMode("_nothing_");

		int n = 0;
		// Builds a separate closure for each card, so each listener captures its own index and
		// card scene instead of the shared loop counter.
		Func<int, GJGUIScene, Action > curry_call =  (int ss, GJGUIScene sc) =>
		{
			return () => OnItemClicked(ss, sc.GetElementByName("back"));
		};

		for(int y = 0; y < ITEM_ROWS; y++)
        {
			for(int x = 0; x < ITEM_COLS; x++)
            {
				// n counts from 1, and when it passes the order count the inner loop breaks. With
				// three orders the cards fill (0,0), (1,0) and (0,1), and the last slot breaks.
				n ++;
				if ( n > co.orders_list.Count )
				{
					break;
				}

				MarketOrder order = co.orders_list[ n - 1 ];
				GJGUIScene item = SetItem( false, x, y );

				FillOrder( item, order );

				var action_call = curry_call(n - 1, item);
				item.AddListener("button", action_call);
				item.AddListener("back", action_call);
			}
		}

		StartAppearAnimation();
		Sound.Play(Sound.SND_OPEN_ORDERS);
	}

    GJGUIScene SetItem(bool improve, int x, int y)
	{
		// Column x is placed at ITEM_WIDTH*x*retina_factor past the back element plus ITEMS_X; at
		// factor 1 the second column sits 295 units right of the first.
		int X = (int)scene.GetElementByName("back").x + ITEMS_X;
		int Y = (int)scene.GetElementByName("back").y + ITEMS_Y;

		GJGUIScene item = item_prefab.Clone();
		items.Add(item);
		scene.LinkScene(item);

		GJGUIEngine.DrawScene (item, ITEM_WIDTH * x * GlobalPrefs.retina_factor + X, ITEM_HEIGHT * y * GlobalPrefs.retina_factor + Y, 0.5f);
		
		item.CopyIndexCacheToPrefabScene( item_prefab );
		return item;
	}

	/// <summary>
	/// Refills every existing card from the order at the same index and binds its listeners again.
	/// It expects orders_list to hold at least as many entries as there are cards, and it does
	/// nothing once the dialog has closed or before any card exists.
	/// </summary>
	public void RedrawOrders()
	{
		if ( me == null || co == null || items.Count == 0 )
		{
			return;
		}
		
		int n = 0;

		Func<int, GJGUIScene, Action > curry_call =  (int ss, GJGUIScene sc) =>
		{
			return () => OnItemClicked(ss, sc.GetElementByName("back"));
		};

		foreach( GJGUIScene item in items )
		{
			FillOrder( item, co.orders_list[ n ] );

			var action_call = curry_call(n, item);
			item.AddListener("button", action_call);
			item.AddListener("back", action_call);

			n++;
		}
	}

    /// <summary>
    /// Hides both random-drop icons and their buttons, then shows one for each ';'-separated sprite
    /// key, up to ITEM_ICONS_COUNT. For example, "a;b;c" shows a and b. A missing icon element ends
    /// the method early.
    /// </summary>
    void SetRandomItemIcons(GJGUIScene item, string random_items)
    {
        item.SetElementVisible("random_i1", false);
        item.SetElementVisible("random_i2", false);
        item.SetElementVisible("random_b1", false);
        item.SetElementVisible("random_b2", false);

        if ( random_items != null && random_items.Length > 0 )
        {
            string[] Keys = random_items.Split(new Char[] { ';' });

            Func<string, System.Action> curry_call = (string ss) =>
            {
                return () => OnRandomItemClick(ss);
            };

            for (int i = 1; i <= Mathf.Min(ITEM_ICONS_COUNT, Keys.Length); i++)
            {
                GJGUIElement icon = item.GetElementByName("random_i" + i);
                if (icon == null) return;

                item.SetElementVisible("random_b" + i, true);
                icon.visible = true;
                icon.SetSprite(Keys[i-1]);
                item.AddListener("random_b" + i, curry_call(Keys[i-1]));
            }        
        }
    }

    void OnRandomItemClick(string random_items)
    {
        new SideFairyBubble(GJL.L("RANDON_DROP_DESC"), random_items, GJL.L("OK"), null, false);
    }

	public void FillOrder( GJGUIScene item, MarketOrder order )
	{
		// Clearing need_redraw here stops UpdateLock from redrawing for the same order again.
		order.need_redraw = false;

        bool locked = false;
		// Any timer other than -1 means the order is locked: the lock elements appear and the
		// exchange button is hidden.
		if (order.timer != -1)
        {
            locked = true;
        }

        item.GetElementByName("lock").visible = locked;
        item.GetElementByName("lock_timer").visible = locked;
        item.GetElementByName("lock_txt").visible = locked;
        item.GetElementByName("lock_clock").visible = locked;

        item.GetElementByName("button").visible = !locked;
        item.GetElementByName("txt_button").visible = !locked;
        if (locked)
        {
            item.GetElementByName("lock_txt").SetText(GJL.L("REFRESH_IN"));
        }

		item.GetElementByName( "txt_expenses" ).SetText( GJL.L( "MARKET_REW" ) );
        item.GetElementByName("txt_button").SetText(GJL.L("EXCHANGE"));
		
		GameItem i = MainGame.game_data.GetItem(order.order.item_id);
		item.GetElementByName( "item_name" ).SetText( GJL.L( i._name ) );
        // Shows the owned count over the required count, such as "3/10".
        item.GetElementByName("item_count").SetText(MainGame.player.resources.GetItemsCount(order.order.item_id) + "/" + order.count);
		item.GetElementByName( "ord_icon" ).SetSprite( i.icon );

		GameRes sub_res = new GameRes( order.order.item_id, order.count );
		GameRes rew_res = order.GetRealPrice();

		// Draws the requested item amount on the card, passing Close as its callback.
		sub_res.DrawOnItemInfo( item, Close );

        var descriptions = rew_res.GetResourcesDescription();

        // Only the first ITEM_PRICE_ROWS reward descriptions are drawn; a slot with no description
        // has its icon and text hidden.
        for (int row = 0; row < ITEM_PRICE_ROWS; row++)
        {
            if (descriptions.Count <= row)
            {
                item.GetElementByName("icon_" + (row + 1)).visible = false;
                item.GetElementByName("txt_ic_" + (row + 1)).visible = false;
                continue;
            }

            descriptions[row].DrawOnInterface(item, "icon_" + (row + 1), "txt_ic_" + (row + 1));
        }

        SetRandomItemIcons( item, order.rew.icon_chance );
	}
	
	public override void Close()
	{
		base.Close();
	}

	/// <summary>
	/// Walks the cards alongside their orders. A locked order gets its countdown text updated. An
	/// order whose refresh time is -1 and is flagged need_redraw triggers a full RedrawOrders.
	/// </summary>
	public void UpdateLock()
	{
		if ( me == null || co == null || items.Count == 0 )
		{
			return;
		}
		
		int n = 0;
		foreach( GJGUIScene item in items )
		{
			MarketOrder order = co.orders_list[ n ];
			if (order.GetRefreshTime() == -1)
			{
                if (order.need_redraw)
                {
                    co.orders_list[n] = order;
                    RedrawOrders();
                }
				
			}
			else
            {
                item.GetElementByName("lock_timer").SetText(order.AutoUpdateTimeHintListener());
            }
			n++;
		}
	}

	void OnItemClicked( int n, object obj )
	{
		// Clicks are ignored until the show animation has finished, and on locked orders.
		if (!dialog_shown)
        {
            return;
        }
		GJGUIElement button = obj as GJGUIElement;
		MarketOrder order = co.orders_list[ n ];
		if (order.timer != -1)
		{
			return;
		}
		
		// The storage check on the order's reward runs first, SpendRes runs inside its callback,
		// and only SpendRes's success callback starts the order.
		MainGame.player.TryStorage( order.GetRealPrice(), () => {
			MainGame.player.SpendRes(new StatCriSpend("startmarketorder_" + order.order_id, 1), order.GetRealOrder(), () => {
				OnOrderStart( n, obj );
			}, button.GetCenterPoint());
		} , null );
	}
	
	void OnOrderStart(  int n, object obj )
	{
		MarketOrder order = co.orders_list[ n ];
		GJGUIElement button = obj as GJGUIElement;
		Debug.Log( "MOrder start" );
		Vector2 v = button.GetCenterPoint();
		GameRes sub_res = order.GetRealPrice();
		
		sub_res.SubstractToStorageCap( MainGame.player );

		// The reward popup appears after 0.8 seconds at the clicked button's centre.
		GJTimer.AddTimer(0.8f, () => sub_res.ShowPopUpTextWithPlus((int)v.x, (int)v.y));

		order.MakeOrder((int)v.x, (int)v.y);
		
		RedrawOrders();
		co.SetObjectTypeCollectionDirty();
 	}
	
	void TryRefreshAllOrders( )
	{
		// The refresh and redraw run only from SpendRes's success callback, at the market's
		// refresh price.
		MainGame.player.SpendRes(new StatCriSpend("refreshmarket", 1), co.data.market_refresh_price, RefreshAllOrders, null);
	}
	
	void RefreshAllOrders( )
	{
		co.RefreshOrders();
		RedrawOrders();
	}

	protected override void CloseDone()
	{
		GameGUI.scene_main.SetSingleInteractionMode("");
		
		base.CloseDone();
		// me is cleared only after the close animation, so RedrawOrders and UpdateLock keep
		// working until then.
		me = null;
	}
}
