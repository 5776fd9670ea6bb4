/// <summary>
/// A gift queued for sending to a friend (by in-game id).
/// </summary>
public class Gift
{
	public string ingame_id;
	public int gift_id;
}
