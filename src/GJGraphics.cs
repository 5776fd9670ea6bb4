/// <summary>
/// Two drawing helpers: the distance from a point to the infinite line through two points, and a
/// one-off quad GameObject covering a rectangle.
/// </summary>
[System.Serializable]
public class GJGraphics
{
	/// <summary>
	/// Projects p onto the line without clamping to the segment: for p1 (0,0), p2 (2,0) and p (1,3)
	/// the projection is (1,0) and the result 3, as it is for p (5,3). When p1 equals p2, Normalize
	/// leaves n at zero, so the result is the distance from p to p1.
	/// </summary>
	public static float DistanceToLine (UnityEngine.Vector2 line_p1, UnityEngine.Vector2 line_p2, UnityEngine.Vector2 p) {
		UnityEngine.Vector2 n = new UnityEngine.Vector2 (line_p2.x - line_p1.x, line_p2.y - line_p1.y);
		n.Normalize ();
		
		// Подвинем все на вектор -line_p1
		UnityEngine.Vector2 new_p 		= new UnityEngine.Vector2( p.x 			- line_p1.x, p.y		- line_p1.y );

		// Скалярно перемножаем.
		float length = new_p.x * n.x + new_p.y * n.y;
		
		// Теперь, нам нужно найти проекцию p на эту линию
		UnityEngine.Vector2 proj = new UnityEngine.Vector2 (n.x * length + line_p1.x, n.y * length + line_p1.y);
		
		// Длина от p до proj
		float used_len = UnityEngine.Mathf.Sqrt (UnityEngine.Mathf.Pow (p.x - proj.x, 2) + UnityEngine.Mathf.Pow (p.y - proj.y, 2));
		
		return used_len;
	}

	/// <summary>
	/// Each call builds a new mesh and a GameObject named _RECT, width by height at z 0.01 with its
	/// origin corner placed at r.x and r.y, and returns no reference to it.
	/// </summary>
	public static void DrawRect ( UnityEngine.Rect r )
	{
		UnityEngine.Mesh quadMesh = new UnityEngine.Mesh();

		quadMesh.name = "Rect";
		
		quadMesh.vertices = new UnityEngine.Vector3[] {
			new UnityEngine.Vector3( 0, 			0,				0.01f ),
			new UnityEngine.Vector3( r.width, 		0, 				0.01f ),
			new UnityEngine.Vector3( r.width , 		r.height, 		0.01f ),
			new UnityEngine.Vector3( 0 , 			r.height, 		0.01f )
		};
		
		quadMesh.uv = new UnityEngine.Vector2[] {
			new UnityEngine.Vector2 (0, 		0),
			new UnityEngine.Vector2 (0, 		1.0f),
			new UnityEngine.Vector2 (1.0f, 		1.0f),
			new UnityEngine.Vector2 (1.0f,		0)
		};
		
		quadMesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
		
		quadMesh.RecalculateNormals();
		
		UnityEngine.GameObject obj = new UnityEngine.GameObject( "_RECT", typeof( UnityEngine.MeshRenderer ), typeof( UnityEngine.MeshFilter ) );
		obj.GetComponent< UnityEngine.MeshFilter > ().mesh = quadMesh;
		
		obj.transform.position = new UnityEngine.Vector3( r.x, obj.transform.position.y, obj.transform.position.z );
		obj.transform.position = new UnityEngine.Vector3( obj.transform.position.x, r.y, obj.transform.position.z );
	}
}
