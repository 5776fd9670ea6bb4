/// <summary>
/// A new ex2D sprite: its game object and its exSprite component.
/// </summary>
public class GJSpriteStruct
{
	public UnityEngine.GameObject go;
	public exSprite spr;
}
