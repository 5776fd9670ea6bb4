/*
 * Holds a game object's position, rotation, size, visibility, type ids and click state, and
 * converts them to and from a key/value table, a compact binary record and colon-separated text.
 * x, y, SetPosition, MoveTo, MoveBy and Redraw report the old position to GJGameEngine._me, which
 * must exist first, so the screen engine follows the move. need_update_call links or unlinks the
 * object in the engine's static round-robin update list itself.
 */
using UniSeks.Utilities;

[System.Serializable]
public class GJGameObject
{
	public int id;

	[UnityEngine.SerializeField]
	public float _x;
	[UnityEngine.SerializeField]
	public float _y;
	[UnityEngine.SerializeField]
	protected int _rotation = 0;

	public System.Collections.Generic.List< int > types;

	[UnityEngine.SerializeField]
	protected bool _visible = true;

	protected bool _is_clicked;

	public float size_x = 1.0f;
	public float size_y = 1.0f;

	public bool _need_update_call = true;

	public bool ignore_rules = false;

	[System.NonSerialized]
	public bool smooth_update = false;

	// Используется в редакторе уровней
	[System.NonSerialized]
	public UnityEngine.Vector3 _screen_coords = UnityEngine.Vector3.zero;

	public GJGameObject(){}

	/// <summary>
	/// Reads the table ToEncode builds, which omits "r" when 0, "sx" when 1 and "sy" when equal to
	/// sx; the second arguments stand for those omitted values, so "sy" falls back to the sx just
	/// read.
	/// </summary>
	public GJGameObject( int id, System.Collections.Generic.Dictionary< string, object > table )
	{
		this.id = id;
		this._x = table.GetInt( "x" );
		this._y = table.GetInt( "y" );
		this.size_x = table.GetFloat( "sx", this.size_x );
		this.size_y = table.GetFloat( "sy", this.size_x );
		this._visible = table.GetInt( "vis" ) == 0;
		this._rotation = table.GetInt( "r", this._rotation );
	}
	
	/// <summary>
	/// Version 1 stores x and y as floats and any other version as 16-bit integers, the layout
	/// ToBinary writes; optional bytes follow the flags byte in the order rotation, size, separate
	/// size_y.
	/// </summary>
	public GJGameObject( int id, System.IO.BinaryReader reader, ushort version )
	{
		this.id = id;
		
		if( version == 1 )
		{
			this._x = reader.ReadSingle();
			this._y = reader.ReadSingle();
		}
		else
		{
			this._x = reader.ReadInt16();
			this._y = reader.ReadInt16();
		}
		
		byte flags = reader.ReadByte();
		
		this._visible = ( ( flags & 1 ) == 0 );
		
		if( ( flags & 2 ) != 0 )
			this._rotation = reader.ReadByte();
		
		// Bit 4 sets both sizes from one byte and bit 8 then overrides size_y, so a 2 by 3 object
		// carries flags 12 and bytes 2, 3.
		if ( (flags & 4) != 0 )
			this.size_x = this.size_y = reader.ReadByte();

		if ( (flags & 8) != 0 )
			this.size_y = reader.ReadByte();
	}
	
	public bool visible { get { return _visible; } }
	public int rotation { get { return _rotation; } }

	/// <summary>
	/// Links or unlinks the object in GJGameEngine's round-robin list and node map directly;
	/// assigning the current value does nothing.
	/// </summary>
	public bool need_update_call 
	{ 
		get { return _need_update_call; }
		set 
		{
			if( _need_update_call == value )
				return;
			
			_need_update_call = value;
			
			if( _need_update_call )
			{
				if( !GJGameEngine.object_need_update_hash.ContainsKey( this ) )
					GJGameEngine.object_need_update_hash[ this ] = GJGameEngine.object_need_update.AddLast( this );
			}
			else
			{
                System.Collections.Generic.LinkedListNode<GJGameObject> lln;
				
				if( GJGameEngine.object_need_update_hash.TryGetValue( this, out lln ) )
				{
					GJGameEngine.object_need_update.Remove( lln );
					GJGameEngine.object_need_update_hash.Remove( this );
				}
			}
		}
	}

	public virtual void SetVisible( bool value )
	{
		this._visible = value;
	}
	
	public float x { 
		get { 
			return _x; 
		} 
		set{ 
			float old_x = this._x;
			_x = value;
			
			GJGameEngine._me.OnGameObjectMoved( this, old_x, this._y );
		}
	}
	
	public float y { 
		get { 
			return _y; 
		} 
		set{ 
			float old_y = this._y;
			_y = value;
			
			GJGameEngine._me.OnGameObjectMoved( this, this._x, old_y );
		}
	}
	
	public void SetPosition( float x, float y )
	{
		float old_y = this._y;
		this._y = y;
		
		float old_x = this._x;
		this._x = x;
		
		GJGameEngine._me.OnGameObjectMoved( this, old_x, old_y );
	}
	
	/// <summary>
	/// IncrementX, IncrementY, easy_x and easy_y move the object without notifying the engine, so
	/// the screen engine is not told.
	/// </summary>
	public void IncrementX() {
		this._x ++;
	}
	
	public void IncrementY() {
		this._y ++;
	}
	
	public float easy_y { 
		get { 
			return this._y; 
		} 
		set{ 
			_y = value;
		}
	}
	
	public float easy_x { 
		get { 
			return this._x; 
		} 
		set{ 
			_x = value;
		}
	}
	
	public virtual void SetRotation( int value )
	{
		_rotation = value;
	}

	public virtual System.Collections.Generic.Dictionary<string, object> ToEncode()
	{
		System.Collections.Generic.Dictionary<string, object> table = new System.Collections.Generic.Dictionary<string, object>();
		
		table.Add( "x", this._x );
		table.Add( "y", this._y );
		
		if( !this._visible )
			table.Add( "vis", 1 );
			
		if( this._rotation != 0 )
			table.Add( "r", this._rotation );

		if( this.size_x != 1.0f )
			table.Add( "sx", this.size_x );
			
		if( this.size_y != this.size_x )
			table.Add( "sy", this.size_y );

		return table;
	}
	
	public virtual void ToBinary( System.IO.BinaryWriter writer )
	{
		// Casts drop the fraction: an x of 3.7 is written as 3, and rotation and sizes become
		// bytes the same way.
		writer.Write( ( short )this._x );
		writer.Write( ( short )this._y );
		
		byte b = 0;
		
		if( !visible )
			b |= 1;
		
		if( this._rotation != 0 )
			b |= 2;
		
		if( this.size_x != 1.0f )
			b |= 4;
			
		if( this.size_y != this.size_x )
			b |= 8;
		
		writer.Write( b );
		
		if( this._rotation != 0 )
			writer.Write( ( byte )this._rotation );
		
		if( this.size_x != 1.0f )
			writer.Write( ( byte )this.size_x );
		
		if( this.size_y != this.size_x )
			writer.Write( ( byte )this.size_y );
	}
	
	/// <summary>
	/// Writes id:x:y:visible:rotation:size_x:size_y: with a trailing colon and visible as 1 or 0,
	/// for example 5:10:20:1:0:1:1: for a plain object at 10, 20.
	/// </summary>
	public virtual void ToGJCode( System.Text.StringBuilder sb )
	{
		sb.Append( id );
		sb.Append( ":" );
		sb.Append( _x );
		sb.Append( ":" );
		sb.Append( _y );
		sb.Append( ":" );
		sb.Append( _visible ? "1" : "0" );
		sb.Append( ":" );
		sb.Append( _rotation );
		sb.Append( ":" );
		sb.Append( size_x );
		sb.Append( ":" );
		sb.Append( size_y );
		sb.Append( ":" );
	}
	
	public virtual bool FromGJCode( string s )
	{
		// The trailing colon yields an empty eighth field, which is ignored; fewer than seven
		// fields or a malformed one throws instead of returning false.
		FromGJCodeParameter( s.Split( new char[]{ ':' } ) );
		return true;
	}

	protected virtual void FromGJCodeParameter( int param_n, string ss )
	{
		switch( param_n )
		{
		case 0: id 			= int.Parse( ss ); 		break;
		case 1: _x 			= float.Parse( ss ); 	break;
		case 2: _y			= float.Parse( ss ); 	break;
		case 3: _visible 	= ss == "1"; 		break;
		case 4: _rotation 	= int.Parse( ss );		break;
		case 5: size_x 		= float.Parse( ss );	break;
		case 6: size_y 		= float.Parse( ss );	break;
		}
	}
	
	protected virtual void FromGJCodeParameter( string[] values )
	{
		id			= int.Parse( values[ 0 ] );
		_x 			= float.Parse( values[ 1 ] );
		_y 			= float.Parse( values[ 2 ] );
		_visible 	= values[ 3 ] == "1";
		_rotation 	= int.Parse( values[ 4 ] );
		size_x 		= float.Parse( values[ 5 ] );
		size_y 		= float.Parse( values[ 6 ] );
	}

	/// <summary>
	/// Passes the current position as the old one, so the screen engine is told of a zero-length
	/// move.
	/// </summary>
	public virtual void Redraw()
	{
		GJGameEngine._me.OnGameObjectMoved( this, _x, _y );
	}

	/// <summary>
	/// Mathf.Round sends halves to the even neighbour, so 2.5 becomes 2 and 3.5 becomes 4; MoveTo
	/// then notifies the engine.
	/// </summary>
	public void RoundCoordinates()
	{
		MoveTo ( (UnityEngine.Mathf.Round( _x )), UnityEngine.Mathf.Round( _y ) );
	}

	/**
	 * Должно использоваться только если сработало onGameObjectMoved
	 */
	public virtual void MoveTo( float x, float y )
	{
		float old_x = this._x;
		float old_y = this._y;
		
		this._x = x;
		this._y = y;
		
		GJGameEngine._me.OnGameObjectMoved( this, old_x, old_y );
	}
	
	public void MoveBy( float dx, float dy )
	{
		float old_x = this._x;
		float old_y = this._y;
		
		this._x += dx;
		this._y += dy;
		
		GJGameEngine._me.OnGameObjectMoved( this, old_x, old_y );
	}
	
	/**
	 * Используется только для инициализации большинства параметров
	 */
	public void InitStartValues( int id, int x, int y, int rotation )
	{
		// Sets position and id without notifying the engine; rotation goes through the virtual
		// SetRotation so overrides run.
		this._x = x;
		this._y = y;
		this.id = id;
		
		this.SetRotation( rotation );
	}

	public void InitGETypes( System.Collections.Generic.List< int > ttypes )
	{
		this.types = ttypes;
	}

	public void RemoveGETypes( params int[] ttypes )
	{
		if( ttypes != null )
		{
			for( int i = 0; i < ttypes.Length; i++ )
				this.types.Remove( ttypes[ i ] );
		}
	}

	public bool is_clicked{
		get { return this._is_clicked; }
	}

	public virtual void UnClick()
	{
		this._is_clicked = false;
	}
	
	public virtual void Click()
	{
		this._is_clicked = true;
	}

	public virtual void Update()
	{
	}
}
