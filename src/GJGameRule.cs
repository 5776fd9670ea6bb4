/// <summary>
/// Base rule that forwards each added or removed object to its type groups; GJGameEngine.Update
/// calls the empty, overridable Update only while active is true.
/// </summary>
[System.Serializable]
public class GJGameRule
{
	protected int cur_counter = 0;
	protected int split_parts = 3;
	
	public bool active = true;

	protected System.Collections.Generic.List< GJGameObjectTypeGroup > groups 
		= new System.Collections.Generic.List<GJGameObjectTypeGroup>();

	public GJGameRule(){}
	
	public virtual void OnGameObjectAdded( GJGameObject obj )
	{
		foreach( GJGameObjectTypeGroup curr in groups )
			curr.OnGameObjectAdded( obj );
	}
	
	public virtual void OnGameObjectRemoved( GJGameObject obj )
	{
		foreach( GJGameObjectTypeGroup curr in groups )
			curr.OnGameObjectRemoved( obj );
	}

	public virtual void Update()
	{
	}
}
