/// <summary>
/// Screen part of GJGameEngine: updated once per engine tick and told of every object move.
/// </summary>
public class GJScreenEngine
{
	public virtual void Update()
	{
	}

	public virtual void OnGameObjectMoved(GJGameObject obj, float old_x, float old_y)
	{
	}
}
