/// <summary>
/// A cell of a found path, with the A* bookkeeping.
/// </summary>
public class GJPathFinderNode
{
	public int x, y;
	public int g, h;
	public GJPathFinderNode parent;

	public GJPathFinderNode(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public int f { get { return g + h; } }
}
