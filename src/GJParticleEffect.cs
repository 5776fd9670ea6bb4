using UnityEngine;

/// <summary>
/// A running particle effect: an instance of the description's prefab placed at the object's
/// position plus the description's offset.
/// </summary>
public class GJParticleEffect
{
	public GJParticleEffectDescription description;
	public GameObject go;
	private Vector3 origin;

	public GJParticleEffect(GJParticleEffectDescription desc, Vector3 pos)
	{
		description = desc;
		origin = pos;
		GameObject prefab = desc.GetPrefab();
		go = prefab != null ? (GameObject)Object.Instantiate(prefab, Place(false, 0f), prefab.transform.rotation) : new GameObject("GJParticleEffect " + desc.name);
		go.name = "GJParticleEffect " + desc.name;
		go.transform.position = Place(false, 0f);
	}

	private Vector3 Place(bool flip, float flip_x)
	{
		float dx = flip ? 2f * flip_x - description.x : description.x;
		return new Vector3(origin.x + dx, origin.y - description.y, origin.z + description.z);
	}

	/// <summary>
	/// Mirrors the effect around the vertical line flip_x units right of the object's position.
	/// </summary>
	public void SetFlip(bool flip, float flip_x)
	{
		go.transform.position = Place(flip, flip_x);
		Vector3 s = go.transform.localScale;
		go.transform.localScale = new Vector3(flip ? -Mathf.Abs(s.x) : Mathf.Abs(s.x), s.y, s.z);
	}

	public void Destroy()
	{
		if (go != null) Object.Destroy(go);
		go = null;
	}
}
