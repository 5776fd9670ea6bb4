/*
 * Serializable entry pairing a drop item id with a sprite name and a screen target.
 */
using UnityEngine;

[System.Serializable]
public class GJIsoDropObjectTypeDescription
{
    public string spr_name;
    public int id;
    public Vector2 target = Vector2.zero;
}
