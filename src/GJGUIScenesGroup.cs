/*
 * Groups GUI scenes and lets them share one clip rectangle. Once SetClipRect is called, the
 * exPlane of every element in every scene is registered with a single exClipping component on a
 * GameObject created for that purpose. The planes set records what is registered, so nothing is
 * added twice and removing a scene can unregister its planes. Scenes added before SetClipRect are
 * registered when it runs, and scenes added after are registered right away. Destroy unregisters
 * everything, empties the group and destroys the clipping object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GJGUIScenesGroup {
	
	protected List<GJGUIScene> items = new List<GJGUIScene>();
	
	public void Add(GJGUIScene item)
	{
		// Adding a scene again first removes it, which unregisters its planes; it then goes to the
		// end of the list and is registered again.
		if (items.Contains(item)) {
			Remove(item);
		}
		
		items.Add(item);
		if (_clipping) AddSceneToClipping(item);
	}
	
	public List<GJGUIScene> Get()
	{
		return items;
	}
	
	public void Remove(GJGUIScene item)
	{
		items.Remove(item);
		
		// Only planes present in the set are unregistered; if clipping was never enabled the set
		// is empty and exclipping is not touched.
		foreach (GJGUIElement el in item.elements) {
			if (el == null) continue;
			if (el.plane == null) continue;
			if (planes.Contains(el.plane)) {
				planes.Remove(el.plane);
				exclipping.RemovePlane(el.plane);
			}
		}
	}

	protected Rect _cliprect;
	/// <summary>
	/// Planes currently registered with exclipping; the HashSet keeps each plane once.
	/// </summary>
	protected readonly HashSet<exPlane> planes = new HashSet<exPlane>();
	protected bool _clipping = false;
	public exClipping exclipping;
	protected GameObject go;
	
	public void SetClipRect(Rect cliprect)
	{
		_clipping = true;
		_cliprect = cliprect;

		// The clipping object is created only once; later calls reuse it and just move and resize
		// it.
		if (go == null)
		{
			go = new GameObject("Clipping object");
			exclipping = go.AddComponent<exClipping>();
		}
		if (exclipping == null) {
			Debug.LogError("GJGUIScenesGroup.SetClipRect error: exclipping is null (couldn't fint component?)");
			return;
		}

		exclipping.anchor = exPlane.Anchor.TopLeft;

		foreach (GJGUIScene scene in items) {
			AddSceneToClipping(scene);
		}
		exclipping.width = cliprect.width;
		exclipping.height = cliprect.height;
		go.transform.position = new Vector3(
			cliprect.x,
			cliprect.y,
			go.transform.position.z
		);
	}

	/// <summary>
	/// Only resizes and moves the existing clipping object; it neither enables clipping nor
	/// registers scenes.
	/// </summary>
	public void ChangeClipRect(Rect cliprect)
	{
		_cliprect = cliprect;
		exclipping.width = cliprect.width;
		exclipping.height = cliprect.height;

		if (go == null) return;
		go.transform.position = new Vector3(
			cliprect.x,
			cliprect.y,
			go.transform.position.z
		);
	}
	
	public void Destroy()
	{
		// With no registered planes this returns at once, leaving items and the clipping object in
		// place.
		if (planes.Count == 0) return;

		if (exclipping == null) {
			Debug.LogError("GJGUIScenesGroup.Destroy error: exclipping is null (strange)");
			return;
		}

		foreach (exPlane plane in planes) {
			exclipping.RemovePlane(plane);
		}

		exclipping.Clear();

		planes.Clear();

		items.Clear();

		if (go == null) return;
		GameObject.Destroy(go);
		go = null;
	}
	
	public void SetLayer(int layer_n)
	{
		foreach (GJGUIScene scene in items) {
			scene.SetLayer(layer_n);
		}
	}

	public void RemoveSpriteFromClipping(exSprite spr)
	{
		if (exclipping == null) {
			Debug.LogWarning("GJGUIScenesGroup.AddSpriteToClipping error: exclipping is null (strange)");
			return;
		}

		exclipping.RemovePlane(spr);
	}
	/// <summary>
	/// RemoveSpriteFromClipping touches only exclipping, not the planes set, so the add that
	/// follows also adds to the set.
	/// </summary>
	public void ReAddSpriteToClipping(exSprite spr)
	{
		RemoveSpriteFromClipping(spr);
		AddSpriteToClipping(spr);
	}

	public void AddSpriteToClipping(exSprite spr)
	{
		// Does nothing until SetClipRect has enabled clipping.
		if (!_clipping) return;
		if (exclipping == null) {
			Debug.LogWarning("GJGUIScenesGroup.AddSpriteToClipping error: exclipping is null (strange)");
			return;
		}

		exPlane plane = spr;
		if (plane == null) {
			Debug.LogWarning("GJGUIScenesGroup.AddSpriteToClipping error: Sprite is not an exPlane! (strange), spr = "+spr);
			return;
		}

		// If AddPlane throws, the exception is logged and the plane is not recorded in the set.
		try {
			exclipping.AddPlane(plane);
			planes.Add(plane);
		} catch (Exception e) {
			Debug.LogException(e);
		}
	}

	protected void AddSceneToClipping(GJGUIScene scene)
	{
		if (!_clipping) return;
		if (exclipping == null) {
			Debug.LogError("GJGUIScenesGroup.AddSceneToClipping error: exclipping is null (strange)");
			return;
		}
		// Skips null elements, elements without a plane, and planes that are already registered.
		foreach (GJGUIElement el in scene.elements) {
			if (el == null) continue;
			if (el.plane == null) continue;
			if (planes.Contains(el.plane)) continue;
			
			planes.Add(el.plane);
			exclipping.AddPlane(el.plane);
		}
	}

	
}
