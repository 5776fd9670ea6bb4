/// <summary>
/// Each rule update passes the seconds elapsed since the previous update to every CharWonderer in
/// the first group, skipping objects that ignore rules.
/// </summary>
public class R_CharWonderer : GJGameRule
{
	private float last_time;

	public R_CharWonderer (params int[] ge_types) : base ()
	{
		GJGameObjectTypeGroup gowtg_ = new GJGameObjectTypeGroup (ge_types);
		groups.Add (gowtg_);
		last_time = 0;
	}
	
	public override void Update ()
	{
		float ticks_in_seconds = GJCommon.ticks_in_seconds;
		if (last_time == 0)
		{
			last_time = ticks_in_seconds;
		}
		float time_elapsed = ticks_in_seconds - last_time;
		// Walking backwards and rechecking Count lets OnUpdate remove objects from the group
		// without skipping entries or indexing past the end.
		for (int i = groups[0].objects.Count - 1; i >= 0; i--)
		{
			if (i >= groups[0].objects.Count)
			{
				break;
			}
			GJGameObject gowtg_ = groups[0].objects[i];
			if (gowtg_.ignore_rules)
			{
				continue;
			}
			CharWonderer cw = gowtg_ as CharWonderer;
			cw.OnUpdate (time_elapsed);
		}
		last_time = ticks_in_seconds;
	}
}
