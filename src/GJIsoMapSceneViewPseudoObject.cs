/*
 * Component that holds a map asset, a GameObject and a flag for showing the map.
 */
using UnityEngine;

[System.Serializable]
public class GJIsoMapSceneViewPseudoObject : MonoBehaviour
{
    public GJIsoMap map;
    public GameObject go;

    public bool show_map = true;
}
