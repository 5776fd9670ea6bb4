using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays out roads while the road mode is on: each drag (StartNewRoad, MakeRoadTo) places preview
/// roads along an L-shaped path, marked as pending (value 2) in the map's road map. BuildAllRoads
/// pays road_price per new cell and lays them; ClearAllRoads takes the pending ones away.
/// </summary>
public class RoadBuilder
{
	public const int NEW_ROAD = 2;
	const int MAX_SEARCH = 40; // cells MakeRoadToNearest looks around

	public GJIsoRoadMap parent_map;
	public List<Vector2> cur_road;      // cells of the current drag, start first
	List<CORoad> placed = new List<CORoad>();   // all pending roads
	List<CORoad> cur_placed = new List<CORoad>(); // pending roads of the current drag
	int road_id;

	public RoadBuilder(int road_id)
	{
		this.road_id = road_id;
	}

	static PlayerMap map { get { return MainGame.player.GetCurrentMap(); } }

	static bool Inside(int x, int y)
	{
		x += PlayerMap.MAP_OFFSET_X;
		y += PlayerMap.MAP_OFFSET_Y;
		return x >= 0 && y >= 0 && x < PlayerMap.MAP_SIZE && y < PlayerMap.MAP_SIZE;
	}

	static bool Free(int x, int y)
	{
		return Inside(x, y) && map.CanMakeRoadTo(x, y);
	}

	public void StartNewRoad(int x, int y)
	{
		cur_road = new List<Vector2>();
		cur_placed = new List<CORoad>();
		// A press the GUI takes (the road panel's buttons) lays no road.
		Vector2 at = Camera.main.ScreenToViewportPoint(Input.mousePosition);
		if (!GJGUIEngine.OnMouseDown(at.x, at.y))
			AddCell(x, y);
	}

	// Re-lays the current drag from its start to (x, y): along x first, then y, up to the first
	// blocked cell.
	public void MakeRoadTo(int x, int y)
	{
		if (cur_road == null || cur_road.Count == 0) return;
		Vector2 start = cur_road[0];
		RemoveCurrent();
		cur_road = new List<Vector2>();
		int cx = (int)start.x, cy = (int)start.y;
		AddCell(cx, cy);
		while (cx != x || cy != y)
		{
			if (cx != x) cx += x > cx ? 1 : -1; else cy += y > cy ? 1 : -1;
			if (!Free(cx, cy)) break;
			AddCell(cx, cy);
		}
	}

	// Joins the current start to the nearest existing road by the shortest free path.
	public void MakeRoadToNearest()
	{
		if (cur_road == null || cur_road.Count == 0) return;
		Vector2 start = cur_road[0];
		Dictionary<Vector2, Vector2> from = new Dictionary<Vector2, Vector2>();
		Queue<Vector2> open = new Queue<Vector2>();
		open.Enqueue(start);
		from[start] = start;
		Vector2 found = start;
		bool ok = false;
		while (open.Count > 0 && !ok)
		{
			Vector2 c = open.Dequeue();
			foreach (Vector2 d in new[] { Vector2.right, Vector2.left, Vector2.up, Vector2.down })
			{
				Vector2 n = c + d;
				if (from.ContainsKey(n) || Mathf.Abs(n.x - start.x) + Mathf.Abs(n.y - start.y) > MAX_SEARCH) continue;
				from[n] = c;
				if (Inside((int)n.x, (int)n.y) && parent_map.IsOldRoad((int)n.x, (int)n.y))
				{
					found = c;
					ok = true;
					break;
				}
				if (Free((int)n.x, (int)n.y)) open.Enqueue(n);
			}
		}
		if (!ok) return;
		for (Vector2 c = found; c != start; c = from[c]) AddCell((int)c.x, (int)c.y);
	}

	void AddCell(int x, int y)
	{
		Vector2 v = new Vector2(x, y);
		cur_road.Add(v);
		if (!Inside(x, y) || parent_map.IsRoad(x, y)) return;
		parent_map.SetRoadAtCoord(x, y, NEW_ROAD);
		CORoad r = map.PlaceObject(new GJIsoObjectPlaced(road_id, CityObject.T_ROAD, x, y), -1, true, false) as CORoad;
		if (r == null) return;
		placed.Add(r);
		cur_placed.Add(r);
		UpdateMasksAround(x, y);
	}

	void RemoveCurrent()
	{
		foreach (CORoad r in cur_placed)
		{
			placed.Remove(r);
			map.RemoveObject(r); // clears the cell and re-masks the neighbours
		}
		cur_placed.Clear();
	}

	void UpdateMasksAround(int x, int y)
	{
		foreach (Vector2 d in new[] { Vector2.zero, Vector2.right, Vector2.left, Vector2.up, Vector2.down })
		{
			CORoad r = map.GetRoadUnderXY(x + (int)d.x, y + (int)d.y);
			if (r != null) MainGame.road_mask.GetRoad(r, parent_map);
		}
	}

	// Pays for the pending roads and lays them; without enough resources they are taken away, and
	// buying the missing ones in the buy bubble lays them again.
	public void BuildAllRoads()
	{
		if (placed.Count == 0) return;
		CityObjectData cod = MainGame.game_data.GetCOD(road_id);
		GameRes price = new GameRes();
		if (cod != null && cod.road_price != null)
			for (int i = 0; i < placed.Count; i++) price.Add(cod.road_price);
		List<Vector2> cells = placed.ConvertAll(r => new Vector2(r._x, r._y));
		if (!MainGame.player.IsEnoughRes(price)) ClearAllRoads();
		MainGame.player.SpendRes(null, price, delegate { LayRoads(cells); });
	}

	void LayRoads(List<Vector2> cells)
	{
		cur_road = new List<Vector2>();
		foreach (Vector2 c in cells)
		{
			AddCell((int)c.x, (int)c.y); // places the ones taken away
			parent_map.SetRoadAtCoord((int)c.x, (int)c.y, GJIsoRoadMap.OLD_ROAD);
		}
		placed.Clear();
		cur_placed.Clear();
		cur_road = null;
		MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_PLACE_BUILDING, road_id, cells.Count);
		MainGame.player.SetDirty();
	}

	public void ClearAllRoads()
	{
		foreach (CORoad r in placed.ToArray()) map.RemoveObject(r);
		placed.Clear();
		cur_placed.Clear();
		cur_road = null;
	}
}
