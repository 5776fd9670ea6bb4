/// <summary>
/// Fades a renderer's _TintColor alpha toward the SetAlpha value at one unit per second from 1;
/// before Init it moves but is not applied.
/// </summary>
[System.Serializable]
public class MaskotAlphaBlendController : UnityEngine.MonoBehaviour
{
	private UnityEngine.Renderer _renderer;
	private float _cur_alpha = 1.0f;
	private float _dest_alpha = 1.0f;

	public void Init( UnityEngine.Renderer r )
	{
		_renderer = r;
	}
	
	void Start()
	{
	}
	
	void Update()
	{
		if( _cur_alpha == _dest_alpha )
			return;
		
		// An overshoot flips the sign: fading 1 to 0.3 in 0.5 s frames gives 0.5, then 0, which is
		// clamped to 0.3.
		float d = ( _cur_alpha > _dest_alpha ) ? -1 : 1;
		_cur_alpha += UnityEngine.Time.deltaTime * d;
		float d2 = ( _cur_alpha > _dest_alpha ) ? -1 : 1;
		
		if( d != d2 )
			_cur_alpha = _dest_alpha;
		
		ReallySetAlpha( _cur_alpha );
	}
	
	private void ReallySetAlpha( float a )
	{
		if( ( _renderer == null ) || ( _renderer.material == null ) )
			return;
		
		_renderer.material.SetColor( "_TintColor", new UnityEngine.Color( 1.0f, 1.0f, 1.0f, a ) );
	}
	
	public void SetAlpha( float a )
	{
		_dest_alpha = a;
	}
}
