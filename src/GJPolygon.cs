using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A closed polygon (hit zone of an iso object), points in sprite coordinates.
/// </summary>
[System.Serializable]
public class GJPolygon
{
	public List<Vector2> points = new List<Vector2>();

	/// <summary>
	/// Even-odd ray test.
	/// </summary>
	public bool IsPointInside(float x, float y)
	{
		bool inside = false;
		int n = points.Count;
		for (int i = 0, j = n - 1; i < n; j = i++)
		{
			Vector2 a = points[i], b = points[j];
			if ((a.y > y) != (b.y > y) && x < (b.x - a.x) * (y - a.y) / (b.y - a.y) + a.x)
				inside = !inside;
		}
		return inside;
	}
}
