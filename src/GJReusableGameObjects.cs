using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of GUI game objects by prefab. An object destroyed with a reuse id (>= 0) is only hidden and
/// goes back to the pool of its prefab; creating from that prefab takes a pooled object before a new
/// one is instantiated. AddDummyObjects fills a pool in advance. Ids come from global_id_counter.
/// </summary>
public class GJReusableGameObjects
{
	public static int global_id_counter = 0;

	private static Dictionary<GameObject, Stack<GameObject>> pools = new Dictionary<GameObject, Stack<GameObject>>();
	private static Dictionary<GameObject, GameObject> prefab_of = new Dictionary<GameObject, GameObject>();

	public static void AddDummyObjects(GameObject prefab, int count)
	{
		if (prefab == null) return;
		for (int i = 0; i < count; i++)
		{
			GameObject go = (GameObject)Object.Instantiate(prefab, new Vector3(-99999f, -99999f, 0f), Quaternion.identity);
			prefab_of[go] = prefab;
			Keep(go, prefab);
		}
	}

	public static GameObject Instantiate(GameObject prefab, Vector3 pos, Vector3 rotation, int id)
	{
		Stack<GameObject> pool;
		if (pools.TryGetValue(prefab, out pool))
		{
			while (pool.Count > 0)
			{
				GameObject old = pool.Pop();
				if (old == null) continue;
				old.transform.position = pos;
				old.transform.rotation = Quaternion.Euler(rotation);
				old.SetActive(true);
				// Back as a new one would be: on the prefab's layer (a progress bar moves its items to another), its
				// children active as in the prefab (a dialog may have hidden one) and with their pictures (a shop icon
				// drew a building with the inner tk2d sprite), a label with the prefab's text (not the words of the
				// window it was last in).
				old.layer = prefab.layer;
				for (int i = 0; i < old.transform.childCount && i < prefab.transform.childCount; i++)
				{
					Transform c = old.transform.GetChild(i), p = prefab.transform.GetChild(i);
					c.gameObject.SetActive(p.gameObject.activeSelf);
					tk2dBaseSprite sprite = c.GetComponent<tk2dBaseSprite>(), its = p.GetComponent<tk2dBaseSprite>();
					if (sprite != null) sprite.SetSprite(its.Collection, its.spriteId);
				}
				if (old.GetComponent<exSpriteFont>() != null) old.GetComponent<exSpriteFont>().text = prefab.GetComponent<exSpriteFont>().text;
				return old;
			}
		}
		GameObject go = (GameObject)Object.Instantiate(prefab, pos, Quaternion.Euler(rotation));
		prefab_of[go] = prefab;
		return go;
	}

	public static void Destroy(GameObject go, int id)
	{
		if (go == null) return;
		GameObject prefab;
		if (id >= 0 && prefab_of.TryGetValue(go, out prefab))
		{
			Keep(go, prefab);
			return;
		}
		prefab_of.Remove(go);
		Object.Destroy(go);
	}

	private static void Keep(GameObject go, GameObject prefab)
	{
		go.SetActive(false);
		Stack<GameObject> pool;
		if (!pools.TryGetValue(prefab, out pool)) pools[prefab] = pool = new Stack<GameObject>();
		if (!pool.Contains(go)) pool.Push(go);
	}
}
