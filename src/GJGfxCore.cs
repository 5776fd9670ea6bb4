/// <summary>
/// Loads tk2d sprite collections from Resources, passes each through
/// DynAtlasLibrary.SubstituteMaterial and registers it under its name, so UnloadTK2DAtlas can
/// release its textures and FindAtlasForSprite can find which collection holds a sprite.
/// </summary>
[System.Serializable]
public class GJGfxCore
{
		/// <summary>
		/// atlases and atlas_names are parallel: index i of each belongs to one collection, so they
		/// are added to and removed from together.
		/// </summary>
		private static System.Collections.Generic.List< tk2dSpriteCollectionData > atlases =
				new System.Collections.Generic.List< tk2dSpriteCollectionData >();

		private static System.Collections.Generic.List< string > atlas_names =
				new System.Collections.Generic.List< string >();

		public static tk2dSpriteCollectionData LoadTK2DAtlas( string name, bool ignore_error = false )
		{
				System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();

				sw.Start();

				// For name ui the path is TK2D_Atlases/ui Data/ui; the load time is then logged in
				// milliseconds as a warning.
				tk2dSpriteCollectionData d =
						( tk2dSpriteCollectionData )
								UnityEngine.Resources.Load( "TK2D_Atlases/" + name + " Data/" + name, typeof( tk2dSpriteCollectionData ) );

				sw.Stop();

				UnityEngine.Debug.LogWarning( "Loading " + name + " " + sw.ElapsedMilliseconds );

				if( d == null )
				{
						// Both branches return null; ignore_error only suppresses the error log.
						if( ignore_error )
								return null;

						UnityEngine.Debug.LogError( "Error loading tk2d sprite collection: " + name );
						return null;
				}

				ProcessLoadedBundle( d, name );
				return d;
		}

		public static void ProcessLoadedBundle( tk2dSpriteCollectionData d, string name )
		{
			UnityEngine.Debug.Log( "ProcessLoadedBundle " + name );
				DynAtlasLibrary.SubstituteMaterial( d, name );
				atlases.Add( d );
				atlas_names.Add( name );
		}

		public static void ProcessLoadedBundle( tk2dSpriteCollectionData d, string name, 
				UnityEngine.Material etc_m, UnityEngine.Material etc_m2 )
		{
			UnityEngine.Debug.Log( "ProcessLoadedBundle " + name + ", m1 = " + etc_m + ", m2 = " + etc_m2  );
				DynAtlasLibrary.SubstituteMaterial( d, etc_m, etc_m2 );
				atlases.Add( d );
				atlas_names.Add( name );
		}

		public static void UnloadTK2DAtlas( string name )
		{
				// Loading a name twice keeps two entries, and IndexOf picks only the first to
				// unload.
				int index = atlas_names.IndexOf( name );

				if( index == -1 )
				{
						UnityEngine.Debug.LogError( "Can't unload atlas '" + name + "' - no loaded atlas found" );
						return;
				}

				tk2dSpriteCollectionData d = atlases[ index ];
				d.UnloadTextures();
				atlases.RemoveAt( index );
				atlas_names.RemoveAt( index );
		}

		public static tk2dSpriteCollectionData FindAtlasForSprite( string name )
		{
				// Loaded collections are searched in load order and the first holding the sprite
				// wins; DynAtlasLibrary is asked only when none does.
				foreach( tk2dSpriteCollectionData d in atlases )
				{
						if( d.GetSpriteIdByName( name, -1 ) != -1 )
								return d;
				}

				tk2dSpriteCollectionData etc = DynAtlasLibrary.GetAtlasForSprite( name );
				if( etc != null )
						return etc;

				return null;
		}
}
