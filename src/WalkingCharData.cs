/// <summary>
/// Serializable data: an integer id and a speed, 0.5 unless set.
/// </summary>
[System.Serializable]
public class WalkingCharData
{
	public int id;
	public float speed = 0.5f;
}
