using System.Collections.Generic;

/// <summary>
/// The road pieces by neighbour mask: GameData.road_id lists the road iso objects in mask order
/// (bit 0 road at x-1, bit 1 at y-1, bit 2 at x+1, bit 3 at y+1), so entry n joins the
/// neighbours of mask n. GetRoad gives a road the piece matching its neighbours.
/// </summary>
public class RoadMaskList
{
	public List<int> road_ids = new List<int>();

	public void FillRoadMask(GJIsoObject road)
	{
		if (!road_ids.Contains(road.id)) road_ids.Add(road.id);
	}

	public static int GetMask(GJIsoRoadMap map, int x, int y)
	{
		int m = 0;
		if (map.IsRoad(x - 1, y)) m |= 1;
		if (map.IsRoad(x, y - 1)) m |= 2;
		if (map.IsRoad(x + 1, y)) m |= 4;
		if (map.IsRoad(x, y + 1)) m |= 8;
		return m;
	}

	public void GetRoad(CORoad road, GJIsoRoadMap map)
	{
		if (road_ids.Count == 0) return;
		int m = GetMask(map, (int)road._x, (int)road._y);
		int id = road_ids[m < road_ids.Count ? m : 0];
		if (id == road.id) return;
		road.ChangeId(id);
		road.UpdateSprite();
	}
}
