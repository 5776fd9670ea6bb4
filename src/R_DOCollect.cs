/// <summary>
/// Each rule update collects every clicked drop object in the first group, then clears its click.
/// </summary>
public class R_DOCollect : GJGameRule
{
	public R_DOCollect (params int[] ge_types) : base ()
	{
		GJGameObjectTypeGroup gowtg_ = new GJGameObjectTypeGroup (ge_types);
		groups.Add (gowtg_);
	}
	
	public override void Update ()
	{
		for (int i = 0; i < groups[0].objects.Count; i++)
		{
			DropObject d = groups[0].objects[i] as DropObject;
			if (!MainGame.IfGlobalStateIs (0))
			{
				// Outside global state 0 the click is cleared first, so it is discarded and never
				// collected later.
				d.UnClick ();
			}
			if (d.is_clicked)
			{
				d.Collect ();
				d.UnClick ();
			}
		}
	}
}
