using UnityEngine;

/// <summary>
/// The tutorial fairy on the map: shown and moved by scripts (reaching its target fires
/// GameScriptEngine.FairyReached), or circling the object that shows a tutorial arrow.
/// Positions are map world coordinates.
/// </summary>
public class Fairy
{
	public const float SPEED = 400f;        // units per second
	public const float ORBIT_RADIUS = 80f;
	public const float ORBIT_SPEED = 3f;    // radians per second

	public static bool visible;
	public static Fairy me;

	public GameObject go;
	Vector2 pos, target;
	bool moving;
	GJIsoCityObject orbit;
	float angle;

	static Fairy Get()
	{
		if (me == null)
		{
			me = new Fairy();
			me.go = GJex2D.CreateEx2DSprite2("Fairy");
			GJGUIEngine.atlas_dict.SetSprite(me.go.GetComponent<exSprite>(), "fairy");
		}
		return me;
	}

	public static void Show(Vector2 at)
	{
		Get().pos = at;
		me.moving = false;
		me.orbit = null;
		visible = true;
		me.go.GetComponent<Renderer>().enabled = true;
		me.Place();
	}

	public static void Hide()
	{
		visible = false;
		if (me == null) return;
		me.moving = false;
		me.orbit = null;
		me.go.GetComponent<Renderer>().enabled = false;
	}

	public static void MoveTo(Vector2 to)
	{
		if (!visible) Show(to);
		me.orbit = null;
		me.target = to;
		me.moving = true;
	}

	public static void OrbitAround(GJIsoCityObject co)
	{
		if (!visible) Show(co.spr[0].transform.position);
		me.moving = false;
		me.orbit = co;
	}

	public void Update()
	{
		float dt = Time.deltaTime;
		if (moving)
		{
			pos = Vector2.MoveTowards(pos, target, SPEED * dt);
			if (pos == target)
			{
				moving = false;
				GameScriptEngine.FairyReached();
			}
		}
		else if (orbit != null)
		{
			angle += ORBIT_SPEED * dt;
			pos = (Vector2)orbit.spr[0].transform.position + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle) * 0.5f) * ORBIT_RADIUS;
		}
		Place();
	}

	void Place()
	{
		go.transform.position = new Vector3(pos.x, pos.y, -50f);
	}
}
