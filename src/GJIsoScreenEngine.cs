using UnityEngine;

/// <summary>
/// Screen engine of the iso map: puts the sprites of a moved (or redrawn) iso object where its cell
/// is drawn, at (sx, -sy) for the engine's graphic coordinates (sx, sy), and takes its particle
/// effects along. Z order stays with GJIsoEngine (Sort, ResortSingleObject, FastFixZCoordinate).
/// </summary>
public class GJIsoScreenEngine : GJScreenEngine
{
	public override void OnGameObjectMoved(GJGameObject obj, float old_x, float old_y)
	{
		GJIsoCityObject co = obj as GJIsoCityObject;
		if (co == null || co.spr == null || co.spr.Count == 0 || co.spr[0] == null) return;
		Vector2 g = co.GetGraphicCoords();
		co.MoveSprite(new Vector2(g.x, -g.y));
		co.UpdateParticleEffectsPosition(g.x, -g.y);
	}
}
