/// <summary>
/// Creates sprite objects: CreateEx2DSprite clones MainGame.instance's ex2d prefab, renames it and
/// sets its exSprite on both the returned struct and the GJSprite before Init; CreateTK2DSprite
/// clones the tk2d prefab and calls Init; CreateEx2DSprite2 builds a bare GameObject with a
/// mid-center exSprite, shadows off and its renderer disabled.
/// </summary>
public class GJex2D
{
	public static GJSpriteStruct CreateEx2DSprite( string name )
	{
		GJSpriteStruct obj = new GJSpriteStruct();
		GJSprite spr = (GJSprite)UnityEngine.Object.Instantiate( MainGame.instance.ex2d_sprite_prefab );
		spr.gameObject.name = name;
		obj.go = spr.gameObject;
		obj.spr = spr.ex_spr = spr.GetComponent<exSprite>();
		spr.Init();
		return obj;
	}
	
	public static GJSprite CreateTK2DSprite( string name )
	{
		GJSprite spr = (GJSprite)UnityEngine.Object.Instantiate( MainGame.instance.tk2d_sprite_prefab );
		spr.Init();
		return spr;
	}
	
	public static UnityEngine.GameObject CreateEx2DSprite2( string name )
	{
		UnityEngine.GameObject obj = new UnityEngine.GameObject( name );
		exSprite spr = obj.AddComponent< exSprite >();
        UnityEngine.MeshRenderer mr = obj.GetComponent<UnityEngine.MeshRenderer>();
        mr.castShadows = mr.receiveShadows = false;
		spr.anchor = exPlane.Anchor.MidCenter;
		obj.GetComponent< UnityEngine.Renderer >().enabled = false;
		return obj;
	}
	
	public static GJSprite last_gjsprite = null;
}
