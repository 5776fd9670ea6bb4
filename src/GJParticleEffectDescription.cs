using UnityEngine;

/// <summary>
/// A particle effect of an iso object rotation: the prefab to play (by reference or Resources path)
/// and its offset from the object's position (y down, as the sprite offsets).
/// </summary>
[System.Serializable]
public class GJParticleEffectDescription
{
	public string name = string.Empty;
	public GameObject prefab;
	public string prefab_name = string.Empty;
	public float x, y, z;

	public GameObject GetPrefab()
	{
		if (prefab == null && !string.IsNullOrEmpty(prefab_name))
			prefab = Resources.Load<GameObject>(prefab_name);
		return prefab;
	}
}
