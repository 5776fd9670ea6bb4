/*
 * Serializable pair of an integer id and a sprite name.
 */
using UnityEngine;

[System.Serializable]
public class GJIsoCOBubbleDescription {
	public int id;
	public string spr_name = string.Empty;
}
