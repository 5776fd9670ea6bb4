/// <summary>
/// Collects the game objects whose type list shares any id with the group's types; each call adds
/// or removes an object once however many ids match, and objects with null types are skipped.
/// </summary>
[System.Serializable]
public class GJGameObjectTypeGroup
{
	protected int[] types = null;
	public System.Collections.Generic.List< GJGameObject > objects = new System.Collections.Generic.List< GJGameObject >();

	public GJGameObjectTypeGroup( int[] types ) {
		this.types = types;
	}

	public void OnGameObjectRemoved( GJGameObject obj )
	{
		if( obj.types == null )
			return;

		foreach (int type in types)
		{
			if (obj.types.Contains(type))
			{
				objects.Remove(obj);
				return;
			}
		}
	}

	public void OnGameObjectAdded( GJGameObject obj )
	{
		if (obj.types == null)
			return;

		foreach (int type in types)
		{
			if (obj.types.Contains(type))
			{
				objects.Add(obj);
				return;
			}
		}
	}
}
