/*
 * Serializable layer entry: an id, a name, and whether its objects take clicks.
 */
using UnityEngine;

[System.Serializable]
public class GJIsoLayerDescription
{
    public int id;
    public string name;
    public bool clickable = true;
}
