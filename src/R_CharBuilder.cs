/// <summary>
/// Each rule update passes the seconds elapsed since the previous update to every CharBuilder in
/// the first group that does not ignore rules.
/// </summary>
public class R_CharBuilder : GJGameRule
{
	private float last_time;

	public R_CharBuilder (params int[] ge_types) : base ()
	{
		GJGameObjectTypeGroup gowtg_ = new GJGameObjectTypeGroup (ge_types);
		groups.Add (gowtg_);
		last_time = 0;
	}
	
	public override void Update ()
	{
		float ticks_in_seconds = GJCommon.ticks_in_seconds;
		// A zero last_time marks the first update, so the first elapsed time is 0 instead of the
		// whole clock value.
		if (last_time == 0)
		{
			last_time = ticks_in_seconds;
		}
		float time_elapsed = ticks_in_seconds - last_time;
		for (int i = 0; i < groups[0].objects.Count; i++)
		{
			GJGameObject gowtg_ = groups[0].objects[i];
			if (gowtg_.ignore_rules)
			{
				continue;
			}
			CharBuilder cb = gowtg_ as CharBuilder;
			cb.OnUpdate (time_elapsed);
		}
		last_time = ticks_in_seconds;
	}
}
