/// <summary>
/// Base of named editor items (GUI animations, iso object animations) that also have an id string.
/// </summary>
[System.Serializable]
public class GJNameId
{
	public string name = string.Empty;

	public virtual string idString()
	{
		return name;
	}
}
