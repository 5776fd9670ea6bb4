using System;
using UnityEngine;

/// <summary>
/// Category wheel at the bottom of a dialog: buttons prefix1..prefixN sit on an arc around
/// (custom_pos_x, custom_pos_y). A click on a button or a drag that stops turns the wheel; the
/// category in front is passed to the listener.
/// </summary>
public class DialogDownWheel
{
	const float RADIUS = 140f;
	const float STEP = 0.7692308f; // angle between two buttons, radians
	const float QUANT = 100f; // drag distance of one category

	public float custom_pos_x;
	public float custom_pos_y;
	public int cat_adjust;

	private int n;
	private Action<int> on_switch;
	private GJGUIScene scene;
	private string prefix;
	private bool vertical = false;
	private int cur = 1;
	private bool turning = false;
	private float down_pos;
	private Vector2 down_mouse;
	private GJInertia pos = new GJInertia (2f);

	public DialogDownWheel (int n, Action<int> on_switch, GJGUIScene scene, string prefix)
	{
		this.n = n;
		this.on_switch = on_switch;
		this.scene = scene;
		this.prefix = prefix;
		pos.SetQuant (QUANT, 10f);
		pos.SetCycle (QUANT * n);
		for (int i = 1; i <= n; i++)
		{
			int c = i;
			scene.AddListener (prefix + i, () => TurnTo (c));
		}
	}

	public void SetVerticalMode ()
	{
		vertical = true;
	}

	/// <summary>Sets the wheel at once and tells the listener. A vertical wheel's position runs two steps ahead of its category.</summary>
	public void SwitchCategory (int c)
	{
		Select (vertical ? (c + n - 3) % n + 1 : c);
	}

	private void Select (int c)
	{
		cur = c;
		pos.SetPosImmidiate (QUANT * (c - 1));
		RedrawCategoryButtons ();
		on_switch (c);
	}

	private void TurnTo (int c)
	{
		if (c == cur)
			return;
		turning = true;
		// Shortest way round; with the decay of 0.9 the speeds sum to about d, and the snap ends on c.
		float d = Mathf.Repeat (QUANT * (c - 1) - pos.pos + QUANT * n / 2, QUANT * n) - QUANT * n / 2;
		pos.Kick (d / 9f);
	}

	/// <summary>Moves the wheel; true while it turns. When it stops, the category in front is chosen.</summary>
	public bool Update ()
	{
		bool moved = pos.Update ();
		if (moved)
		{
			turning = true;
			return true;
		}
		if (turning)
		{
			turning = false;
			int c = (int)Mathf.Repeat (Mathf.Round (pos.pos / QUANT), n) + 1;
			if (c != cur)
				Select (c);
		}
		return false;
	}

	public void RedrawCategoryButtons ()
	{
		for (int i = 1; i <= n; i++)
		{
			GJGUIElement el = scene.GetElementByName (prefix + i);
			// Shortest way round the cycle, so the wheel has no seam.
			float d = Mathf.Repeat (QUANT * (i - 1) - pos.pos + QUANT * n / 2, QUANT * n) - QUANT * n / 2;
			float a = d / QUANT * STEP;
			float along = Mathf.Sin (a) * RADIUS + cat_adjust;
			float across = (1 - Mathf.Cos (a)) * RADIUS;
			el.visible = Mathf.Abs (a) < Mathf.PI / 2;
			el.spacing_hor = custom_pos_x + (vertical ? across : along);
			el.spacing_vert = custom_pos_y + (vertical ? along : across);
		}
		scene.UpdatePosition ();
	}

	public void OnMouseDown ()
	{
		down_mouse = GJGUIEngine.MousePos ();
		down_pos = pos.pos;
	}

	/// <summary>Turns the wheel with the drag; returns whether the press has become a drag.</summary>
	public bool OnMouseMove (bool was_dragged, float x, float y)
	{
		Vector2 d = GJGUIEngine.MousePos () - down_mouse;
		float delta = vertical ? d.y : d.x;
		if (!was_dragged && Mathf.Abs (delta) < GJIsoMouseInput.MOVE_TRESHOLD)
			return false;
		pos.pos = down_pos - delta;
		turning = true;
		RedrawCategoryButtons ();
		return true;
	}

	public void OnMouseUp ()
	{
		pos.MouseUp ();
	}
}
