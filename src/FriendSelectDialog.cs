/*
 * Shows a scrollable list of Facebook friends in one of two modes: sending a chosen gift, or
 * collecting gifts that friends sent. The constructor trims the list, draws the scene and sets up
 * scroll inertia. ShowDone then builds one cloned row per shown friend through RedrawItems,
 * DrawItemToPos and FillItem, and each row's buttons call CheckItem or CheckItemGet. Mouse
 * handlers and the static Update scroll the rows through ScrollPane. The static me and visible
 * fields allow one open instance and gate the per-frame update.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System;

public class FriendSelectDialog : BigDialog
{
	/// <summary>
	/// Cap on collected gifts; the constructor subtracts the stored free_gift count from it to
	/// decide how many rows collecting mode may show.
	/// </summary>
	public const int MAX_GIFTS_GET = 30;
	public const int MAX_GIFTS = 0;

	public int gift_id = -1;
	public bool sending_mod = true;
	/// <summary>
	/// Gifts already collected, read from player storage before each construction and raised and
	/// saved by CheckItemGet.
	/// </summary>
	public static int free_gift;
	public static bool visible;

	public static FacebookFriends fb_friends;
	/// <summary>
	/// The open instance; set in the constructor and cleared in CloseDone, so constructing again
	/// while one is open does nothing.
	/// </summary>
	public static FriendSelectDialog me = null;

	/// <summary>
	/// Row layout: ITEMS_X is the horizontal offset, ITEMS_Y the gap below the top of back,
	/// ITEMS_INTERVAL the row step and the scroll quantum.
	/// </summary>
	public static int ITEMS_X = 15;
	public static int ITEMS_Y = 90;
	public static int ITEMS_INTERVAL = 140;
	
	private static GJGUIScene item_prefab;
	public List<Gift> gifts_list = new List<Gift>();
	public List<string> friend_to_send = new List<string>();
	private bool was_dragged;
	private bool mouse_down;
	/// <summary>
	/// Scroll offset with inertia; pos.pos is the value handed to ScrollPane.
	/// </summary>
	private GJInertia pos = new GJInertia(2);
	private bool mouse_down_items = false;
	private bool closing = false;
	
	private GJGUIScenesGroup all_items = new GJGUIScenesGroup();
	
	private List<GJGUIScene> items = new List<GJGUIScene>();
	private Rect items_area;
	
	private Rect click_area;
	private Vector2 mouse_down_pos;
	
	private GJGUIElement back;
	
	private Material mmat;
	private List<Material> materials = new List<Material>();
	
	
	public FriendSelectDialog(int g_id, FacebookFriends fr){
		if(me!=null)return;
		
		me = this;
		gift_id = g_id;
		// A gift id of -1 selects collecting mode.
		sending_mod = (gift_id != -1);
		fb_friends = fr;

		Debug.Log ("FRIENDS Count: " + fb_friends.friends.Count);
		for (int i = 0; i < fb_friends.friends.Count; i++) {
			Debug.Log ("Name: " + fb_friends.friends [i].name);
			Debug.Log ("Ingame id: " + fb_friends.friends [i].ingame_id.Length);
			Debug.Log ("Ingame id: " + fb_friends.friends [i].ingame_id);
			Debug.Log ("Gift id: " + fb_friends.friends [i].gift_id);
			Debug.Log ("Gift count: " + fb_friends.friends [i].gift_count);
		}


		if (sending_mod == false) {
			// Example: with free_gift 25, remaining is 5, so a list of 8 friends is cut to its
			// first 5; at 30 or more the dialog closes before drawing anything.
			int remaining = MAX_GIFTS_GET - free_gift;
			if (remaining <= 0) {
				CloseDone ();
				return;
			}

			if (fb_friends.friends.Count > remaining)
					fb_friends.friends.RemoveRange (remaining, fb_friends.friends.Count - remaining);
		}


		DrawScene("friendselection", false);
		back = scene.GetElementByName("back");
		if(item_prefab == null){
			item_prefab  = GJGUIEngine.GetSceneByName("gift_friend");
		}
		// Presses start a drag only inside back below the ITEMS_Y header strip.
		click_area = new Rect(back.x, back.y+ITEMS_Y,back.width,back.height - ITEMS_Y);
		if (sending_mod == true) {
			Debug.Log ("SendingMod | fb_friends.friends.Count=" + fb_friends.friends.Count);
			// With no friends, marking the list ready lets RedrawItems take its normal path, so
			// the invite row is still drawn.
			if (fb_friends.friends.Count == 0)
					fb_friends.ready_for_gifts = true;
			AddInviteFriendScroll ();
		}

		if (sending_mod == true) {
			scene.GetElementByName ("txt_header").SetText (GJL.L ("SELECT_FRIEND_HDR"));
		} else {
			scene.GetElementByName ("txt_header").SetText (GJL.L ("GET_GIFT_HDR"));
		}
		scene.SetElementVisible("mid_text",false);
		all_items.SetClipRect(new Rect(0,0,1,1));
		
		OnWindowMoved();
		scene.SetOnPositionChangedListener(OnWindowMoved);
		
		StartAppearAnimation();
		visible = true;
		
		// Fewer than 4 rows pins the list: count 2 gives xx = -(3)/2*140 = -140 by integer
		// division, as both range ends and the position. Otherwise scrolling spans -140 to
		// 140*(count-4), for example 280 for 6 rows.
		int count = GetShowCount ();
		Debug.Log ("Showing friends, cn = " + count);
		pos.SetQuant (ITEMS_INTERVAL,5);
		if (count < 4) {
			int xx = -(5 - count) / 2 * ITEMS_INTERVAL;
			pos.SetRangeAndPos (xx, xx, xx);
		} else {
			pos.SetRangeAndPos (-ITEMS_INTERVAL, ITEMS_INTERVAL * (count - 4), 0f);
		}
	}

	/// <summary>
	/// Replaces the playing-friends list with two generated friends with gift_id 1 and
	/// eleven-character ingame ids, which pass the row filter, then marks the list ready.
	/// </summary>
	public static void TestFriendFill()
	{
		string[] names = new string[]
		{ "John Doe",
		  "Jane Roe",
		  "Sam Example",
		  "Kim Sample",
		  "Lee Tester",
		  "Max Demo",
		  "Ann Placeholder"
		};

		string[] imga = new string[]{"http://admin.example/images/exclusive/icon_fb_share.png",
	       "https://pics.example/friend1.jpg",
		"https://pics.example/friend2.jpg",
		"https://pics.example/friend3.jpg",
		"https://pics.example/friend4.jpg",
		"https://pics.example/friend5.jpg",
		"https://pics.example/friend6.jpg"
		};
		GJSocial.fb_playing_friends.friends.Clear ();

		for (int i = 0; i < 2; i++) {
						FacebookFriend fr = new FacebookFriend ();
						fr.id = i + "";
						fr.name = names [i];
						fr.pic_url = imga [i];
						fr.ingame_id = (i) + "0000000000";
						fr.gift_id = 1;
			Debug.Log (PlayerIncome.frieends_with_gift.friends.Count);
			GJSocial.fb_playing_friends.friends.Add (fr);

		}
		GJSocial.fb_playing_friends.ready_for_gifts = true;
	}

	public static void ShowFriendSelectDialog(int g_id,FacebookFriends fr)
	{
		Debug.Log ("ShowFriendSelectDialog");
		// Loaded before construction so the constructor's collecting cap sees the current count.
		free_gift = MainGame.player.unistorage.GetIntValueOrDefault ("free_gift", 0);
		Debug.Log ("FREE GIFT = " + free_gift);
			new FriendSelectDialog (g_id,fr);
	}
	
	/// <summary>
	/// Prepends an invite row marked by the id and ingame_id "fake"; row drawing and CheckItem
	/// treat that marker as the invite button, and Close removes index 0 again.
	/// </summary>
	public static void AddInviteFriendScroll()
	{
		FacebookFriend fr = new FacebookFriend ();
		fr.id = "fake";
		fr.ingame_id = "fake";
		fr.name = GJL.L ("INVITE_MORE_FRIEND");
		fb_friends.friends.Insert (0, fr);
	}

	public void UpdateCount()
	{
		scene.GetElementByName("txt_header").SetText(GJL.L("TXT_GIFT_COUNT", "0", ""+MAX_GIFTS_GET));
	}
	/// <summary>
	/// Uses the same filter as RedrawItems: friends with gift_count of 1 or more, or an ingame_id
	/// shorter than 3 characters, are skipped. The "fake" marker has 4 characters, so the invite
	/// row counts.
	/// </summary>
	public int GetShowCount()
	{
		int show_count = 0;
		foreach(FacebookFriend i in fb_friends.friends) {
			Debug.Log(i.name+"   "+ i.gift_count + " " + i.ingame_id);
			if(i.gift_count >= 1||i.ingame_id.Length<3)continue;
			
			show_count++;
		}
		return show_count;
	}
	public void RedrawItems()
	{

		Debug.Log ("FriendSelectDialog dialog RedrawItems ");

		Debug.Log ("Ready to gift " + fb_friends.ready_for_gifts);

		// Until the list is ready, only the invite row is drawn, in slot 0.
		if (fb_friends.ready_for_gifts == false) {
			items.Clear ();
			foreach (FacebookFriend i in fb_friends.friends) {

				if (i.ingame_id == "fake") {
					DrawItemToPos (0, i);
				}
			}
			return;
		}
		items.Clear ();
		// inv counts only drawn friends, so skipped ones leave no gaps between rows.
		int inv = 0;
		foreach (FacebookFriend i in fb_friends.friends) {
			if (i.gift_count >= 1||i.ingame_id.Length<3)continue;
			DrawItemToPos (inv, i);
			inv++;
		}
	}
	
	/// <summary>
	/// Clones the row prefab into items at n, draws it at row n, links and fills it and adds it to
	/// the clipping group; friend pictures load asynchronously.
	/// </summary>
	public void DrawItemToPos(int n, FacebookFriend p)
	{
		GJGUIScene sc = item_prefab.Clone();
		items.Insert(n, sc);
		GJGUIScene wnd = GJGUIEngine.DrawScene(sc, back.x+ITEMS_X, back.y+ITEMS_Y+n*ITEMS_INTERVAL, 0.5f);
		
		if(!sending_mod)
			wnd.temp_id = p.gift_id;
		
		scene.LinkScene(sc);
		
		FillItem(n, p);
		
		all_items.Add(sc);
		
		GJGUIElement icn = sc.GetElementByName("icon");
		if(p.id == "fake")
		{
			icn.visible = false;
			return;
		}
		
		WWWIconLoader loader = WWWIconLoader.Create(p.pic_url, icn, UpdateLoadingCirclePos);
		GJGUIElement wel = loader.GetGUIElement();
		
		icn.visible = false;
		
		// Once loaded, the loader sprite is registered with the clipping group again and its
		// texture is copied onto the icon's material, which is then shown.
		loader.on_loaded = () =>
		{
			icn.visible = true;
			Material mat = wel.spr.gameObject.GetComponent<Renderer>().material;
			Texture tex = mat.mainTexture;
			all_items.RemoveSpriteFromClipping(wel.spr);
			all_items.AddSpriteToClipping(wel.spr);
			
			icn.spr.gameObject.name = "LOADED icon";
			Material mat2 = icn.spr.gameObject.GetComponent<Renderer>().material;
			mat2.mainTexture = tex;
			mat2.SetTexture("_MainTex2", new Texture());
		};
	}
	
	private void UpdateLoadingCirclePos() {
	}
	
	/// <summary>
	/// n is captured by the button lambdas, so each button acts on the row at that index in items.
	/// </summary>
	public void FillItem(int n,FacebookFriend p)
	{
		GJGUIScene sc = items[n];
		sc.GetElementByName ("icon_inv").visible = false;
		sc.SetElementVisible ("done", false);

		sc.GetElementByName ("text").SetText(p.name);
		sc.GetElementByName ("txt_donate").SetText (GJL.L ("SEND"));

		if (sending_mod == true) {
				if (p.id == "fake") {
					sc.GetElementByName ("icon_inv").visible = true;
					sc.GetElementByName ("txt_donate").SetText (GJL.L ("INVITE"));
				} else {
					sc.GetElementByName ("txt_donate").SetText (GJL.L ("SEND"));
				}
				sc.SetElementVisible ("gift_icon", false);

				// The button and the row background both run the same action.
				sc.AddListener ("btn_donate", () => {
						CheckItem (n, p.ingame_id, "");
				});
				sc.AddListener ("back", () => {
						CheckItem (n, p.ingame_id, "");
				});
		} else {
				sc.GetElementByName ("txt_donate").SetText (GJL.L ("TAKE"));
				sc.SetElementVisible ("gift_icon", true);
				// Collecting mode shows the icon of the item the friend's gift holds.
				GiftData g_d = MainGame.game_data.GetGiftData (p.gift_id);
				GameItem itm = MainGame.game_data.GetItem (g_d.item_id);
				sc.GetElementByName ("gift_icon").SetItemIcon (itm.icon, g_d.item_id, all_items.exclipping, true);
				sc.AddListener ("btn_donate", () => {
						CheckItemGet (n, p.linked_income.Id, "");
				});
		}
	}
	
	/// <summary>
	/// Marks the row done and raises the friend's gift_count, so the next redraw filters that
	/// friend out. The invite row closes the dialog and opens the invite flow; other rows queue the
	/// gift, apply the gift's reward and show it as text at the button's center.
	/// </summary>
	public void CheckItem(int n,string id,string rnd)
	{
		GJGUIScene sc = items[n];
		
		FacebookFriend fr;
			fr = fb_friends.FindFriendFromListByIngameID (id);
		Debug.Log ("Ingame id: " + fr.name);
		Debug.Log ("Ingame id: " + fr.ingame_id);
		Debug.Log ("Gift id: " + fr.gift_id);
		Debug.Log ("Gift count: " + fr.gift_count);
		Debug.Log ("fr: " + fr);

		if(fr!=null)fr.gift_count++;

		GJGUIElement btn = sc.GetElementByName ("btn_donate");
		sc.SetElementVisible ("txt_donate", false);
		sc.SetElementVisible ("btn_donate", false);
		sc.SetElementVisible ("done", true);
		Gift gift = new Gift ();
		gift.ingame_id = id;
		gift.gift_id = gift_id;

		if (fr.id == "fake") {
			Close();
			GJSocial.InviteFriends();
		} else {
			MainGame.RefFactory.AddGiftToSend (gift);
			GiftData gd = MainGame.game_data.GetGiftData (gift_id);
			gd.rew.ProcessDrop ();
			Vector2 p = btn.GetCenterPoint ();
			gd.rew.ShowPopUpTextWithPlus ((int)p.x, (int)p.y);
		}
		
	}
	/// <summary>
	/// Marks the row done, grants the gift's item without a popup, removes the friend from the
	/// shared list, saves the raised free_gift count as a string and accepts the linked income.
	/// </summary>
	public void CheckItemGet(int n,string id,string rnd)
	{
		GJGUIScene sc = items [n];
		FacebookFriend fr = FriendSelectDialog.fb_friends.FindFriendFromListByIncomeID (id);
		sc.SetElementVisible ("txt_donate", false);
		sc.SetElementVisible ("btn_donate", false);
		sc.SetElementVisible ("done", true);

		GiftData gd = MainGame.game_data.GetGiftData (fr.gift_id);
		GameRes rew = new GameRes (gd.item_id, gd.item_count);
		rew.ProcessDropInvisible ();
		FriendSelectDialog.fb_friends.friends.Remove (fr);

		free_gift++;
		MainGame.player.unistorage.SetValue ("free_gift", free_gift + "");

		MainGame.RefFactory.IcomeAccept (new string[]{fr.linked_income.Id});

	}
	
	public void OnMouseDown()
	{
		if(closing)return;
		
		Vector2 pos3 = GJGUIEngine.MousePos();
		
		if(click_area.Contains(pos3))
		{
			mouse_down = mouse_down_items = true;
			// Storing the press point minus the current offset makes pos2.y in OnMouseMove equal
			// to the starting offset plus the drag distance.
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
		if(closing)return;
		
		Vector2 pos1 = new Vector2(x, y);
		Vector2 pos2 = pos1 - mouse_down_pos;

		if (mouse_down_items)
		{
			// Movements below MOVE_TRESHOLD don't count as drags, so taps on row buttons don't
			// scroll.
			if (pos2.magnitude >= GJIsoMouseInput.MOVE_TRESHOLD) was_dragged = true;
			if (was_dragged == false) return;
			ScrollPane((int)(pos2.y));
			this.pos.pos = pos2.y;
		}
		
	}
	
	public static void Update()
	{
		if(!visible)return;
		if(me == null)return;
		
		// While the list isn't held, inertia moves the offset and the pane is redrawn only when
		// Update reports a change.
		if(me.mouse_down_items == false){
			if(me.pos.Update())
			{
				me.ScrollPane((int)me.pos.pos);
			}
		}
		
	}
	
	
	void OnWindowMoved()
	{
		if(back.go != null)
		{
			// Clip area is the full screen width starting ITEMS_Y above back's world y, three rows
			// high plus a retina-scaled margin.
			items_area = new Rect(-GlobalPrefs.screen_width / 2, back.go.transform.position.y - ITEMS_Y, GlobalPrefs.screen_width, 3 * ITEMS_INTERVAL + (10 * GlobalPrefs.retina_factor));
			all_items.ChangeClipRect(items_area);
		}
	}
	
	private void ScrollPane(int yy)
	{
		int n = 0;
		foreach(GJGUIScene sc in items)
		{
			// Row n sits at back.y + ITEMS_Y - yy + n*ITEMS_INTERVAL; with yy 140, row 1 takes row
			// 0's place.
			sc.draw_offset_y = (int)(back.y + ITEMS_Y - yy + n * ITEMS_INTERVAL);
			n++;
			sc.UpdatePosition();
		}
		scene.UpdatePosition();
	}
	
	public void DoClose()
	{
		Close();
	}
	
	public override void Close()
	{
		// Sending mode removes index 0, the invite row added at open, from the shared list.
		if(sending_mod == true){
			if (fb_friends.friends.Count > 0) 
				fb_friends.friends.RemoveAt (0);
		}

		closing = true;
		base.Close();
		visible = false;

		GameGUI.HideAllTutorialArrows();
	}

	/// <summary>
	/// Closes without removing the invite row and without hiding tutorial arrows.
	/// </summary>
	public void CloseKeepArrow()
	{
		closing = true;
		base.Close();
		visible = false;
	}
	
	protected override void CloseDone()
	{
		base.CloseDone();
		// Clearing me lets a new dialog open.
		me = null;
		visible = false;
		all_items.Destroy();
		GameScriptEngine.TextIDEvent("FriendSelectDialog");
	}
	
	protected override void ShowDone()
	{
		GameScriptEngine.TextIDEvent("FriendSelectDialog");
		base.ShowDone();		

		// Rows are built only after the appear animation ends.
		RedrawItems();
		ScrollPane((int)pos.pos);
	}
	
	/// <summary>
	/// Each animation frame copies mmat's _ClipRect to every material in materials; does nothing
	/// while mmat is null.
	/// </summary>
	protected override void OnEveryFrameDuringAnimation()
	{
		if(mmat == null)return;
		
		Vector4 vec = mmat.GetVector("_ClipRect");
		for(int i = 0; i<materials.Count; i++)
		{
			materials[i].SetVector("_ClipRect", vec);
		}
		
	}

}
