/// <summary>
/// Serializable record holding a float ver, desc text and a GameRes rew.
/// </summary>
[System.Serializable]
public class OneVersionRewData
{
	public float ver;
	public string desc = string.Empty;
	public GameRes rew = new GameRes();
}
