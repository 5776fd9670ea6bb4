/// <summary>
/// A gift friends can send: the friend gets item_count of item_id, the sender gets rew.
/// </summary>
[System.Serializable]
public class GiftData
{
	public int id;
	public int item_id;
	public int item_count = 1;
	public string name = string.Empty;
	public GameRes rew = new GameRes();
}
