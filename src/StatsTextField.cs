/*
 * Each frame, writes GJIsoEngine.stats_objects into the GUIText on the same GameObject.
 */
using UnityEngine;

public class StatsTextField : MonoBehaviour
{
	public StatsTextField ()
	{
	}
	
	private void Update ()
	{
		GetComponent<GUIText> ().text = "Objs: " + GJIsoEngine.stats_objects;
	}
}
