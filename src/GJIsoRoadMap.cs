/// <summary>
/// Roads of a map by cell: 0 none, 1 a placed road, other values roads still being laid out.
/// Cells are map coordinates; the grid is size x size with PlayerMap's offsets added.
/// </summary>
public class GJIsoRoadMap
{
	public const byte OLD_ROAD = 1;

	private byte[,] map;
	private int size;

	public GJIsoRoadMap(int size)
	{
		this.size = size;
		map = new byte[size, size];
	}

	private bool Inside(int x, int y)
	{
		x += PlayerMap.MAP_OFFSET_X;
		y += PlayerMap.MAP_OFFSET_Y;
		return x >= 0 && y >= 0 && x < size && y < size;
	}

	public byte GetRoadAtCoord(int x, int y)
	{
		return Inside(x, y) ? map[x + PlayerMap.MAP_OFFSET_X, y + PlayerMap.MAP_OFFSET_Y] : (byte)0;
	}

	public bool IsRoad(int x, int y)
	{
		return GetRoadAtCoord(x, y) != 0;
	}

	public bool IsOldRoad(int x, int y)
	{
		return GetRoadAtCoord(x, y) == OLD_ROAD;
	}

	public void SetRoadAtCoord(int x, int y, int val)
	{
		if (Inside(x, y)) map[x + PlayerMap.MAP_OFFSET_X, y + PlayerMap.MAP_OFFSET_Y] = (byte)val;
	}

	public void RemRoadAtCoord(int x, int y)
	{
		SetRoadAtCoord(x, y, 0);
	}

	public void ClearMap()
	{
		map = new byte[size, size];
	}
}
