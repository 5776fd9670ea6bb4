using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A resource, item or population icon dropped on the map (drop coordinates: screen offset from
/// the centre plus camera position over zoom, as CityObject.GetDropCoords gives them). A tap or
/// the life time collects it: the player gets the resources at once and the icon flies to its HUD
/// target (fly_targets, keyed by the GameResDescription T_* type), then is removed.
/// total_drops holds what lies on the map uncollected, which storage checks count.
/// </summary>
public class DropObject : GJGameObject
{
	public const int GE_TYPE = 11;        // the R_DOCollect group
	public const float LIFE_TIME = 5f;    // collected by itself after this long
	public const float FLY_TIME = 0.6f;

	public static Dictionary<int, Vector2> fly_targets = new Dictionary<int, Vector2>();
	public static GameRes total_drops = new GameRes();
	static Camera map_camera, gui_camera;

	public GameObject go;
	public exSprite spr;
	public int type;
	public GameRes res;
	float born, fly_start = -1f;
	Vector3 fly_from;
	bool collected;

	public static void SetCameras(Camera map_cam, Camera gui_cam)
	{
		map_camera = map_cam;
		gui_camera = gui_cam;
	}

	// Drop coordinates to the GUI camera's coordinates.
	public static Vector2 ConvertDropObjectCoordsToScreen(Vector2 p)
	{
		if (map_camera == null || gui_camera == null) return p;
		Vector3 w = gui_camera.ScreenToWorldPoint(map_camera.WorldToScreenPoint(new Vector3(p.x, p.y, 0f)));
		return new Vector2(w.x, w.y);
	}

	public static void AddDrop(GameRes res, float x, float y)
	{
		AddDrop(res, 0, x, y);
	}

	// bonus is the decoration bonus in percent of the coins, dropped as an extra coin drop.
	public static void AddDrop(GameRes res, int bonus, float x, float y)
	{
		if (res == null) return;
		int coins = res.coins;
		Add(GameResDescription.T_COINS, new GameRes(coins, 0, 0, 0, 0, 0), x, y);
		if (bonus > 0) Add(GameResDescription.T_COINS, new GameRes(coins * bonus / 100, 0, 0, 0, 0, 0), x, y);
		Add(GameResDescription.T_CRI, new GameRes(0, 0, 0, 0, 0, res.cri), x, y);
		Add(GameResDescription.T_WOOD, new GameRes(0, res.wood, 0, 0, 0, 0), x, y);
		Add(GameResDescription.T_FOOD, new GameRes(0, 0, res.food, 0, 0, 0), x, y);
		Add(GameResDescription.T_AMBER, new GameRes(0, 0, 0, res.amber, 0, 0), x, y);
		Add(GameResDescription.T_ORE, new GameRes(0, 0, 0, 0, res.ore, 0), x, y);
		Add(GameResDescription.T_XP, new GameRes(0, 0, 0, 0, 0, 0, res.xp), x, y);
		AddDrop(res.items, x, y);
	}

	public static void AddDrop(List<ItemsCount> items, float x, float y)
	{
		if (items == null) return;
		foreach (ItemsCount ic in items)
			if (ic != null && ic.count > 0) Add(GameResDescription.T_ITEM, new GameRes(ic.item.id, ic.count), x, y);
	}

	// Icons only (e.g. population, counted when collected): count icons of type.
	public static void AddDrop(int type, int count, float x, float y)
	{
		for (int i = 0; i < count; i++) Add(type, null, x, y);
	}

	public static void AddDrop(Enum type, int count, float x, float y)
	{
		AddDrop(Convert.ToInt32(type), count, x, y);
	}

	static void Add(int type, GameRes r, float x, float y)
	{
		if (r != null && r.IsResEmpty()) return;
		DropObject d = new DropObject();
		d.type = type;
		d.res = r;
		d.born = Time.time;
		d.InitGETypes(new List<int> { GE_TYPE });
		d.go = GJex2D.CreateEx2DSprite2("Drop " + type);
		d.spr = d.go.GetComponent<exSprite>();
		string name = type == GameResDescription.T_ITEM ? r.items[0].icon_name : null;
		if (name == null)
		{
			GJIsoDropObjectTypeDescription td = GJIsoEngine.GetDropObjectTypeDescriptionByID(type);
			name = td != null ? td.spr_name : "drop_" + type;
		}
		GJGUIEngine.atlas_dict.SetSprite(d.spr, name);
		d.go.GetComponent<Renderer>().enabled = true;
		float spread = 40f * GlobalPrefs.retina_factor;
		d.go.transform.position = new Vector3(x + UnityEngine.Random.Range(-spread, spread), y + UnityEngine.Random.Range(-spread, spread), -10f);
		if (r != null) total_drops.Add(r);
		GJIsoEngine.OnDropItemAddedOnScreen(d);
		GJGameEngine._me.AddObjectSmoothUpdate(d);
	}

	// Map-camera world rectangle (drop coordinates times zoom), as GJIsoEngine tests clicks in.
	public Rect GetBoundingRect()
	{
		float zoom = GJIsoEngine.GetZoomFactor();
		float size = 64f * GlobalPrefs.retina_factor * zoom;
		Vector3 p = go.transform.position * zoom;
		return new Rect(p.x - size / 2, p.y - size / 2, size, size);
	}

	public void OnClick()
	{
		Click();
	}

	// Gives the resources and starts the flight to the HUD; the object is removed when it lands.
	public void Collect()
	{
		if (collected) return;
		collected = true;
		if (res != null)
		{
			total_drops.Substract(res);
			MainGame.player.AddRes(res);
		}
		else if (type == GameResDescription.T_POPULATION)
		{
			// Each population icon adds one resident; a new chest level may follow.
			int prev = MainGame.player.population++;
			MainGame.player.IsChestLevelUp(prev);
			MainGame.player.SetDirty();
		}
		fly_from = ConvertDropObjectCoordsToScreen(go.transform.position);
		fly_start = Time.time;
		if (gui_camera != null) go.layer = gui_camera.gameObject.layer;
	}

	public override void Update()
	{
		if (!collected)
		{
			if (Time.time - born >= LIFE_TIME) Collect();
			return;
		}
		if (fly_start < 0) return;
		Vector2 target;
		if (!fly_targets.TryGetValue(type, out target)) target = fly_from;
		float t = (Time.time - fly_start) / FLY_TIME;
		if (t >= 1f)
		{
			fly_start = -1f;
			// Removed after the frame's object updates, which walk the list this object is in.
			GJGameEngine.AddLateUpdateCall(() => { GJGameEngine._me.RemoveObject(this); GJIsoEngine.RemoveDropObject(this); });
			return;
		}
		go.transform.position = Vector3.Lerp(fly_from, new Vector3(target.x, target.y, fly_from.z), t);
	}
}
