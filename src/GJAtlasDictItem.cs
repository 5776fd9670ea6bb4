/// <summary>
/// Where a sprite lives: its atlas and its index there (atlas null and index -1 when no loaded atlas
/// has it).
/// </summary>
public class GJAtlasDictItem
{
	public exAtlas atlas;
	public int index = -1;

	public GJAtlasDictItem(exAtlas atlas, int index)
	{
		this.atlas = atlas;
		this.index = index;
	}
}
