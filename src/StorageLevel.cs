/// <summary>
/// One storage upgrade step: price to reach it and the resource capacity it gives.
/// </summary>
[System.Serializable]
public class StorageLevel
{
	public int lvl;
	public GameRes price = new GameRes();
	public GameRes capacity = new GameRes();
}
