/*
 * Polls a static WWW download and, once it has finished, handles it according to the loading code;
 * the balance case replaces MainGame.game_data with the GameData asset named GameBalanceData from
 * the downloaded bundle. need_update is cleared after any finished download.
 */
using UnityEngine;

using NorteNia.Utilities;

public class FKAssetBundles
{
	private const int L_BALANCE = 1;

	public static bool need_update = false;

	private static int loading = 0;
	
	private static WWW www = null;

	public FKAssetBundles()
	{
	}

	private static string GetBundlePath()
	{		
        Debug.LogError("Unknown platform!");
        return string.Empty;
	}
	
	public static void Update()
	{
		if( !www.isDone )
		{
			return;
		}
		
		switch( loading )
		{
		case L_BALANCE:
			OnGameBalanceLoaded();
			break;
			
		default:
			Debug.LogError("Unknown case");
			break;
		}
		
		need_update = false;			
	}
	
	private static void OnGameBalanceLoaded()
	{	
		Debug.Log( "Result: " + www.error );
		
		// On a download error game_data is left as it was.
		if( !string.IsNullOrEmpty( www.error ) )
		{
			return;
		}
		
		MainGame.game_data = GJCommons.LoadAssetOfType<GameData>( www.assetBundle, "GameBalanceData" );
	}
}
