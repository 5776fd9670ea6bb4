/// <summary>
/// Drives per-frame game logic from Unity's Update: progress timers, actions queued on CallLater, a
/// half-second SlowTick event, active rules, the screen engine and game objects. AddObject puts
/// objects needing updates either on a smooth list walked each frame or on a round-robin linked
/// list walked from a saved node, at most 1499 per frame. A dictionary from object to node lets
/// RemoveObject and GJGameObject.need_update_call unlink objects directly. Rules hear of added and
/// removed objects, and the screen engine of moves.
/// </summary>
[System.Serializable]
public class GJGameEngine : UnityEngine.MonoBehaviour
{
	private static readonly System.Collections.Generic.Dictionary< string,System.Action< bool > > OnPause = new System.Collections.Generic.Dictionary<string, System.Action<bool>>();
	private static readonly System.Collections.Generic.Dictionary< string,System.Action > OnExit = new System.Collections.Generic.Dictionary<string, System.Action>();

	public static System.Collections.Generic.List< GJGameObject > objects = new System.Collections.Generic.List<GJGameObject>();

	/// <summary>
	/// Maps each object in object_need_update to its node, so removal needs no search and AddObject
	/// never links an object twice.
	/// </summary>
	[System.NonSerialized]
	public static System.Collections.Generic.Dictionary<GJGameObject, System.Collections.Generic.LinkedListNode< GJGameObject > > object_need_update_hash = 
		new System.Collections.Generic.Dictionary<GJGameObject, System.Collections.Generic.LinkedListNode< GJGameObject > >();

	public static System.Collections.Generic.LinkedList< GJGameObject > object_need_update = new System.Collections.Generic.LinkedList<GJGameObject>();
	public static System.Collections.Generic.LinkedList< GJGameObject > object_need_smooth_update = new System.Collections.Generic.LinkedList<GJGameObject>();

	public static bool is_enabled = true;

	protected System.Collections.Generic.List< GJGameRule > rules = new System.Collections.Generic.List<GJGameRule>();

	/// <summary>
	/// The four timer lists are parallel: index i of each belongs to one timer, so AddTimer appends
	/// to all four and Update removes all four at one index.
	/// </summary>
	protected System.Collections.Generic.List< System.Action< float > > timers_every_frame = new System.Collections.Generic.List<System.Action<float>>();
	protected System.Collections.Generic.List< System.Action > timers_finished = new System.Collections.Generic.List<System.Action>();
	protected System.Collections.Generic.List< float > timers_every_frame_time = new System.Collections.Generic.List<float>();
	protected System.Collections.Generic.List< float > timers_every_frame_len = new System.Collections.Generic.List<float>();

	private float last_time;

    private float _slowTimer;
    public event System.Action<float> SlowTick;


	public static float time_elapsed;
	
	protected GJScreenEngine screen;

	/// <summary>
	/// Each constructed engine overwrites this, so it holds the last one created; GetMe and
	/// GJGameObject's move methods go through it.
	/// </summary>
	public static GJGameEngine _me;
	
	private static System.Collections.Generic.List< System.Action > late_update_calls = new System.Collections.Generic.List<System.Action>();

	/// <summary>
	/// Node the round-robin walk resumes from next frame; null restarts it at the head.
	/// </summary>
	private System.Collections.Generic.LinkedListNode< GJGameObject > last_update_obj = null;

	private static int LIMIT_OBJECTS_UPDATE_NUM = 1500;

	[System.NonSerialized]
	public readonly ThreadSafeCallLater CallLater = new ThreadSafeCallLater();

	public GJGameEngine()
	{
			_me = this;
	}

	public virtual void Start()
	{
	}

	public virtual void Update()
	{
		time_elapsed = GJCommon.ticks_in_seconds - last_time;
		last_time = GJCommon.ticks_in_seconds;
		
		int i = timers_every_frame.Count - 1;

		// Walking backwards lets RemoveAt drop a finished timer without shifting entries still to
		// visit; timers added by a callback land past i and first run next frame.
		for( ; i >= 0; i-- )
		{
			// Progress is time since start over length: a 2 s timer started at tick 10 gives 0.5
			// at 11 and 1.05 at 12.1, where the listener sees 1.05, finished runs and the timer is
			// dropped.
			float v = ( GJCommon.ticks_in_seconds - timers_every_frame_time[ i ] ) / timers_every_frame_len[ i ];

			if( timers_every_frame[ i ] != null )
				timers_every_frame[ i ]( v );
			
			if( v >= 1.0f )
			{
				if( timers_finished[ i ] != null )
					timers_finished[ i ]();
				
				timers_every_frame.RemoveAt( i );
				timers_every_frame_time.RemoveAt( i );
				timers_every_frame_len.RemoveAt( i );
				timers_finished.RemoveAt( i );
			}
		}

	    // Runs the actions pushed since the last frame as one delegate, before the is_enabled
	    // check, so they run even while updates are off.
	    System.Action call = CallLater.Get();

	    if (call != null)
	        call();
        
        // Создана вообще для карт.
        // Этот метод можно отключить только из GameEngine, то есть повлиять может только карта.
        // Даже по нормальному, только в игре.
        if (!is_enabled)
            return;

        // The listener gets the accumulated time, not 0.5: with 0.2 s frames it fires with about
        // 0.6, and the reset drops the excess.
        _slowTimer += time_elapsed;
        if (_slowTimer >= 0.5f)
        {
            if (SlowTick != null )
                SlowTick(_slowTimer);

            _slowTimer = 0;
        }

        foreach (GJGameRule r in rules)
        {
            if (r.active)
                r.Update();
        }

        if (screen != null)
			screen.Update();
		
		i = 0;
		
		bool first_iter = false;
		
		if( last_update_obj == null )
		{
			last_update_obj = object_need_update.First;
			first_iter = true;
			
			// With an empty round-robin list the loop below does not run, and the smooth list is
			// still updated.
		}
		
		GJGameObject cur_obj = null;
		
		// Because i is pre-incremented from 0, at most 1499 updates run per frame, and no more
		// than the list held when the frame began, so each object gets one. The walk also ends
		// when updates have emptied the list.
		int count = object_need_update.Count;
		// With 2000 objects, the first frame updates the first 1499; the next starts at the
		// 1500th, reaches the tail after 501, wraps and updates the first 998.
		while( ( ++i ) < LIMIT_OBJECTS_UPDATE_NUM && i <= count && last_update_obj != null )
		{
			cur_obj = last_update_obj.Value;
	
			// Moved on before the update, so an object that removes itself there does not leave
			// the walk on its detached node.
			last_update_obj = last_update_obj.Next;

			cur_obj.Update();
			
			// Замыкаем список на себя
			if( last_update_obj == null )
			{
				last_update_obj = object_need_update.First;

				// The loop stops at the end of the list when the walk began at the head.
				// Otherwise it wraps and stops before the object it began with.
				if( first_iter )
					break;
			}
		}
		
		for( System.Collections.Generic.LinkedListNode< GJGameObject > pp = object_need_smooth_update.First;
			pp != null;
			pp = pp.Next )
		{
			cur_obj = pp.Value;
			cur_obj.Update();
		}
	}

	public void RemoveObject( GJGameObject obj )
	{
		objects.Remove( obj );
		
		if( obj.need_update_call )
		{
			if( obj.smooth_update )
				object_need_smooth_update.Remove( obj );
			else
			{
				System.Collections.Generic.LinkedListNode< GJGameObject > lln;
				
				if( object_need_update_hash.TryGetValue( obj, out lln ) )
				{
					// The walk resumes at the next object, not on the detached node.
					if( lln == last_update_obj )
						last_update_obj = lln.Next;
					object_need_update.Remove( lln );
					object_need_update_hash.Remove( obj );
				}
			}
		}
		
		// Rules are notified even for ignore_rules objects, which AddObject does not announce to
		// them.
		for( int i = 0, msg = rules.Count; i < msg; i++ )
			rules[ i ].OnGameObjectRemoved( obj );
	}
	
	public void AddObject( GJGameObject obj )
	{
		objects.Add( obj );
		
		
		if( obj.need_update_call )
		{
			if( obj.smooth_update )
				object_need_smooth_update.AddLast( obj );
			else
			{
				// Skips an object already linked, for example by its need_update_call setter.
				if( !object_need_update_hash.ContainsKey( obj ) )
					object_need_update_hash[ obj ] = object_need_update.AddLast( obj );
			}
		}
		
		if( obj.ignore_rules )
			return;
		
		for( int i = 0, msg = rules.Count; i < msg; i++ )
			rules[ i ].OnGameObjectAdded( obj );
	}

	public void AddObjectSmoothUpdate( GJGameObject obj )
	{
		obj.smooth_update = true;
		
		AddObject( obj );
	}

	public void AddRule( GJGameRule rule )
	{
		rules.Add( rule );
	}
	
	public void SetScreenEngine( GJScreenEngine screen_engine )
	{
		screen = screen_engine;
	}
	
	/// <summary>
	/// Starts a timer now; every_frame_listener gets progress from 0 upward each Update,
	/// finished_listener runs once progress reaches 1, and either may be null.
	/// </summary>
	public void AddTimer( float seconds,
						  System.Action< float > every_frame_listener, 
						  System.Action finished_listener )
	{
		timers_every_frame.Add( every_frame_listener );
		timers_finished.Add( finished_listener );
		timers_every_frame_len.Add( seconds );
		timers_every_frame_time.Add( GJCommon.ticks_in_seconds );
	}	
	
	public void OnGameObjectMoved( GJGameObject obj, float old_x, float old_y ) 
	{
		if( screen != null )
			screen.OnGameObjectMoved( obj, old_x, old_y );
	}
	
	public static void AddLateUpdateCall( System.Action f )
	{
		late_update_calls.Add( f );
	}
	
	public void OnLateUpdate()
	{
		if( late_update_calls.Count == 0 )
			return;
		
		// Copying and clearing first makes calls queued while these run wait for the next
		// OnLateUpdate instead of changing the list being enumerated.
		System.Collections.Generic.List< System.Action > calls = 
			new System.Collections.Generic.List< System.Action >();
		
		calls.AddRange( late_update_calls );
		late_update_calls.Clear();
		
		foreach( System.Action f in calls )
			f();
	}

	public static GJGameEngine GetMe() {
		return _me;
	}

	public void OnApplicationPause( bool pause )
	{
		UnityEngine.Debug.Log( "Pause called" );

		if( OnPause != null )
		{
			foreach( System.Action < bool > a in OnPause.Values )
                a( pause );
		}
	}

	public void OnApplicationQuit()
	{
		UnityEngine.Debug.Log( "Quit called" );

		if( OnExit != null )
		{
			foreach( System.Action a in OnExit.Values )
                a();
		}
	}

	/// <summary>
	/// Handlers are keyed by the caller's string, so registering again under the same key replaces
	/// the earlier handler; AddPauseHandler works the same way.
	/// </summary>
	public static void AddExitHandler( string from, System.Action handler )
	{
		OnExit[ from ] = handler;
	}

	public static void AddPauseHandler( string from, System.Action< bool > handler )
	{
		OnPause[ from ] = handler;
	}
}
