/*
 * Serves both as a configuration asset and as a static hub for the live isometric scene. The asset
 * is loaded once through GetMe and holds the cell size plus the layer, bubble and drop type
 * tables. Scene objects live in objs_on_scene, whose chain order drives both hit testing and
 * depth: Sort orders the chain and _SetZCoordsAfterSort turns each position into a z value, while
 * ResortSingleObject moves one object and defers the z pass to the next Update call. OnMouseClick
 * routes clicks, checking drops before city objects. Zoom changes are clamped by CalcZoomFactor
 * and resize the main orthographic camera, and the camera's view plus margins decides which
 * particles and objects stay active.
 */
using UnityEngine;
using System.Collections.Generic;

public class GJIsoEngine : ScriptableObject 
{

    #region PUBLIC PARAMETERS

    public static float MAX_ZOOM = 1.50f;
    public static float MIN_ZOOM = 0.75f;

    public static GameObject sprite_prefab;
    public static GameObject bubble_prefab;
    public static GameObject dropitem_prefab;
    public static int LAYER_MOVING_ITEMS = 11;
    public static int LAYER_STATIC_ITEMS = 9;
    public static bool map_drag_available = true;
    protected static GJIsoScreenEngine scr_engine;
    protected static GJGameEngine game_engine;
    public Vector2 cell_size = new Vector2(20.0f, 10.0f);
    public List<GJIsoLayerDescription> layers = new List<GJIsoLayerDescription>();
    [SerializeField] public List<GJIsoCOBubbleDescription> co_bubble_types = new List<GJIsoCOBubbleDescription>();
    [SerializeField] public List<GJIsoDropObjectTypeDescription> drop_item_types = new List<GJIsoDropObjectTypeDescription>();
    public static int stats_objects = 0;
    /// <summary>
    /// Extra margins in screen units, applied before zoom, that are added to the half screen on
    /// each side to build the area where particles and iso objects stay active.
    /// </summary>
    public static int DEAD_AREA = 300, DEAD_AREA_2 = 100;

    #endregion

    /// <summary>
    /// A single listener slot; setting a new listener replaces the previous one.
    /// </summary>
    private static System.Action<GJIsoCityObject> on_co_clicked_listener = null;

    /// <summary>
    /// Grid to screen: screen x is (y - x) * cell_size.x and screen y is (x + y) * cell_size.y,
    /// rounded; with a 20x10 cell, cell (1,2) gives (20,30).
    /// </summary>
    public Vector2 GetIsoCoords(float x, float y)
    {
        float scale = 1;
        return new Vector2(Mathf.Round((-x * cell_size.x + y * cell_size.x) * scale),
                            Mathf.Round((y * cell_size.y + x * cell_size.y) * scale));
    }

    /// <summary>
    /// Exact inverse of GetIsoCoords followed by Floor, so any point inside a cell maps to that
    /// cell; with a 20x10 cell, (20,30) gives back (1,2).
    /// </summary>
    public Vector2 ConvertToIsoCoords(float x, float y)
    {
        float scale = 1.0f;
        return new Vector2(Mathf.Floor((cell_size.x * y - cell_size.y * x) / (2 * scale * cell_size.x * cell_size.y)),
                            Mathf.Floor((cell_size.x * y + cell_size.y * x) / (2 * scale * cell_size.x * cell_size.y)));
    }

    public static string MAIN_SETUP_RESOURCE_NAME = "GJIsoEngine_Setup";
    protected static GJIsoEngine _me = null;

    /// <summary>
    /// Must run before anything that uses the prefabs; it wires a new screen engine into the game
    /// engine and builds the bubble and drop item templates.
    /// </summary>
    public static void Init(GJGameEngine _game_engine)
    {
        scr_engine = new GJIsoScreenEngine();
        game_engine = _game_engine;
        game_engine.SetScreenEngine(scr_engine);
        sprite_prefab = MainGame.instance.tk2d_sprite_prefab.gameObject;
        {
            GJSpriteStruct ss = GJex2D.CreateEx2DSprite("Bubble");
            bubble_prefab = ss.go;
            exSprite spr = ss.spr;
            spr.anchor = exPlane.Anchor.BotCenter;
            spr.useTextureOffset = false;
            // The templates are parked far outside the view so they do not appear on screen.
            spr.transform.position = new Vector3(-9999999, 9999999, 0);
            ss = GJex2D.CreateEx2DSprite("Drop Item");
            dropitem_prefab = ss.go;
            dropitem_prefab.layer = 11; // Moving Items
            spr = ss.spr;
            spr.transform.position = new Vector3(-9999999, 9999999, 0);
            spr.anchor = exPlane.Anchor.TopLeft;
        }
    }
    
    #region PUBLIC METHODS

    public static void RemoveObjOnScene(GJIsoCityObject obj)
    {
        objs_on_scene.Remove(obj);
    }

    /// <summary>
    /// Lazily loads the setup asset; on failure it logs and returns null, and the next call tries
    /// to load again.
    /// </summary>
    public static GJIsoEngine GetMe()
    {
        if (_me == null)
        {
            _me = GJCommons.LoadResource<GJIsoEngine>(MAIN_SETUP_RESOURCE_NAME);
            if (_me == null)
                Debug.LogError("GJIsoEngine.GetMe(): Load resource '" + MAIN_SETUP_RESOURCE_NAME + "' failed!");
        }
        return _me;
    }

    public static void OnMouseClick(float x, float y)
    {
        // Clicks are ignored while a modal GUI is open.
        if (GJGUIEngine.IsModal())
            return;
        Vector3 world = Camera.main.ScreenToWorldPoint(new Vector3(x, y, 1));
        Vector2 world_pos = new Vector2(world.x, world.y);
        List<DropObject> drops = GetDropsUnderXY(world_pos);
        // Drops take priority: every drop under the point receives OnClick, and city objects are
        // not tested at all.
        if (drops.Count > 0)
        {
            for (int i = 0; i < drops.Count; i++)
                drops[i].OnClick();
            return;
        }
        List<GJIsoCityObject> objs = GetObjectsUnderXY(world_pos, true);
        int count = objs.Count;
        if (count > 0)
        {
            // Exchange sort by my_z ascending, so objs[0] ends up as the hit with the lowest my_z.
            if (count > 1)
            {
                for (int i = 0; i < count; i++)
                {
                    for (int j = i + 1; j < count; j++)
                    {
                        GJIsoCityObject tmp = objs[i];
                        if (tmp.my_z > objs[j].my_z)
                        {
                            objs[i] = objs[j];
                            objs[j] = tmp;
                        }
                    }
                }
            }
            // When map_clicks_only_by_id is anything other than -1, only an object with that id
            // may take the click; a click on any other object is swallowed.
            if (GJIsoMouseInput.map_clicks_only_by_id != -1 && objs[0].id != GJIsoMouseInput.map_clicks_only_by_id)
                return;
            // The listener fires before the object's own OnPreClick.
            OnObjectClicked(objs[0]);
            objs[0].OnPreClick();
        }
        else
        {
            Debug.Log("Click on no object");
        }
    }

    static void OnObjectClicked(GJIsoCityObject co)
    {
        if (on_co_clicked_listener != null)
            on_co_clicked_listener(co);
    }

    public static void SetOnObjectClickedListener(System.Action<GJIsoCityObject> lisneter)
    {
        on_co_clicked_listener = lisneter;
    }

    public static void OnObjectAddedOnScreen(GJIsoCityObject obj)
    {
        objs_on_scene.Add(obj);
    }

    public static void OnDropItemAddedOnScreen(DropObject obj)
    {
        drop_on_scene.Add(obj);
    }

    /// <summary>
    /// Walks the scene chain from first, so results follow chain order; OnMouseClick applies the z
    /// order afterwards.
    /// </summary>
    public static List<GJIsoCityObject> GetObjectsUnderXY(Vector2 world_pos, bool only_clickable)
    {
        List<GJIsoCityObject> objs = new List<GJIsoCityObject>();
        GJIsoCityObject current = objs_on_scene.first;
        if (current == null)
            return objs;
        while(true)
        {
            // By operator precedence, a temporarily disabled object is skipped even when
            // only_clickable is false.
            if (only_clickable && !current.layer.clickable || current.temporary_disabled)
            {
                if (current.next_is_null)
                    return objs;
                current = current._next;
                continue;
            }
            current.spr[0].color = Color.white;
            Rect rect = current.GetBoundingRect();
            if (rect.Contains(world_pos))
            {
                // Turns the world point into pixel coordinates inside sprite 0, measured from the
                // top edge, so IsClickablePoint can test the image.
                Vector2 spr0_image_p = new Vector2(world_pos.x - rect.x + current.spr_0_offset.x,
                    rect.height - (world_pos.y - rect.y - current.spr_0_offset.y));
                
                if (!current.IsClickablePoint((int)spr0_image_p.x, (int)spr0_image_p.y))
                {
                    // A point over a non-clickable pixel still counts as a hit if it lies inside
                    // the object's bubble.
                    if (current.GetBubbleBoundingRect().Contains(world_pos))
                        objs.Add(current);
                    if (current.next_is_null)
                        return objs;
                    current = current._next;
                    continue;
                }
                objs.Add(current);
            }
            // This test also runs for objects outside the sprite rect; an object whose sprite
            // pixel and bubble both contain the point is added twice.
            if (current.GetBubbleBoundingRect().Contains(world_pos))
                objs.Add(current);

            if (current.next_is_null)
                break;
            current = current._next;
        }
        return objs;
    }


    public static List<GJIsoCityObject> GetObjectsUnderXY(Vector2 world_pos)
    {
        return GetObjectsUnderXY(world_pos, false);
    }

    public static List<GJIsoCityObject> GetObjectsUnderIsoRect(Rect iso_rect, bool only_clickable)
    {
        List<GJIsoCityObject> objs = new List<GJIsoCityObject>();
        GJIsoCityObject current = objs_on_scene.first;
        if (current == null)
            return objs;
        while (true)
        {
            if (only_clickable && !current.layer.clickable)
            {
                if (current.next_is_null)
                    return objs;
                current = current._next;
                continue;
            }
            // An object counts when at least one of the four corner cells of its footprint lies
            // inside iso_rect.
            if(iso_rect.Contains(new Vector2(current._x, current._y)) || 
                iso_rect.Contains(new Vector2(current._x + current.size_x - 1, current._y + current.size_y - 1)) ||
                iso_rect.Contains(new Vector2(current._x + current.size_x - 1, current.y)) ||
                iso_rect.Contains(new Vector2(current._x, current._y + current.size_y - 1))
              )
                objs.Add(current);
            if (current.next_is_null)
                return objs;
            current = current._next;
        }
    }

    public static List<GJIsoCityObject> GetObjectsUnderIsoRect(Rect iso_rect)
    {
        return GetObjectsUnderIsoRect(iso_rect, false);
    }

    /// <summary>
    /// Linear scan; every drop whose bounding rect contains the point is returned, in list order.
    /// </summary>
    public static List<DropObject> GetDropsUnderXY(Vector2 world_pos)
    {
        List<DropObject> drops = new List<DropObject>();
        for(int i = 0, len = drop_on_scene.Count; i < len; i++)
        {
            DropObject dr = drop_on_scene[i];
            if(dr.GetBoundingRect().Contains(world_pos))
                drops.Add(dr);
        }
        return drops;
    }

    public static GJIsoCityObjectList objs_on_scene = new GJIsoCityObjectList();
    public static List<DropObject> drop_on_scene = new List<DropObject>();
    public static float zoom_factor = 1.0f;

    public static void FastFixZCoordinate(GJIsoCityObject co)
    {
        co.SetZ(0);
    }

    static void SortFast()
    {
        objs_on_scene.Sort();
    }

    /// <summary>
    /// Orders the chain with the diagonal comparer, then recomputes z for every layer.
    /// </summary>
    public static void Sort()
    {
        // first stage
        objs_on_scene.SortSimple();

        _SetZCoordsAfterSort();
		
    }

    public static void _SetZCoordsAfterSort()
    {
        _SetZCoordsAfterSort(-1);
    }

    /// <summary>
    /// A layer of -1 means all layers, each with its own offset; any other value updates only the
    /// objects of that layer.
    /// </summary>
    public static void _SetZCoordsAfterSort(int layer)
    {
        float z = 200;
        bool all_layers = layer == -1;
        int layer_dist = layer * 10;
        GJIsoCityObject current = objs_on_scene.first;
        int cell_size_y = (int)GetMe().cell_size.y;
        if (current == null)
            return;
        while (true)
        {
            int cl = current.co.layer;
            if (all_layers)
                layer_dist = cl * 10;
            if (all_layers || cl == layer)
            {
                // Objects flagged ignore_iso_sort keep whatever z they already have.
                if (!current.ignore_iso_sort)
                {
                    Vector3 pos = current.spr[0].transform.position;
                    // A position higher on screen gives a larger z, x adds a tiny tie-breaker, and
                    // each layer step subtracts 10; pos (100,50), size_y 2, cell_y 10 and layer 1
                    // give (50+4000-20)/100 + 0.01 + 200 - 10 = 230.31.
                    z = (pos.y + 4000 - current.size_y * cell_size_y) / (100f) + pos.x / 10000 + 200 - layer_dist;
                    current.SetZDuringSortSmart(z);
                }
            }
            if (current.next_is_null)
                break;
            current = current._next;
        }
    }

    /// <summary>
    /// Finds the predecessor across all layers and inserts the item, which also adds it to the
    /// list's objs and count.
    /// </summary>
    private static void _InsertItem(GJIsoCityObject new_item, GJIsoCityObjectList map, int map_len)
    {
        GJIsoCityObject after = FindPrevForObject(new_item, map, map_len, -1);
        map.InsertAfter(after, new_item);
    }

    /// <summary>
    /// Returns the node after which new_item should be linked, or null to put it at the head; a
    /// null map means the scene list, and a map_len of -1 means that list's full count.
    /// </summary>
    private static GJIsoCityObject FindPrevForObject(GJIsoCityObject new_item, GJIsoCityObjectList map, int map_len, int layer)
    {
        if (map == null)
            map = objs_on_scene;
        if (map_len == -1)
            map_len = map.Count;
        if (map_len == 0)
            return null;
        int newx = (int)new_item.x, newy = (int)new_item.y;

        GJIsoCityObject current = map.first;

        int i = 0;
        GJIsoCityObject prev_co = null;

        bool all_layers = layer == -1;
        while (true)
        {
            if(all_layers || current.co.layer == layer)
            {
                // Far corner of the current footprint; new_item goes before the first node in the
                // layer whose far corner is at or beyond the new position on both axes, unless the
                // corner is exactly equal to that position.
                int curx = (int)(current._x + current.size_x - 1);
                int cury = (int)(current._y + current.size_y - 1);
                if (!(newx == curx && newy == cury))
                {
                    // Example: for a new item at (3,3), a node at (2,2) with size 2x2 has corner
                    // (3,3) and is passed; a later node at (4,1) with size 1x3 has corner (4,3),
                    // so the item lands before it.
                    if (newx <= curx && newy <= cury)
                        return prev_co;
                }
            }
            // prev_co advances on every node, including nodes in other layers, so the returned
            // predecessor can belong to another layer.
            prev_co = current;
            if (++i >= map_len)
                break;
            if (current.next_is_null)
                break;
            current = current._next;
        }
        // With no match, the item goes after the last visited node.
        return prev_co;
    }

    /// <summary>
    /// Moves one object within the chain without touching objs or the count, then records which
    /// layer needs new z values at the next Update.
    /// </summary>
    public static void ResortSingleObject(GJIsoCityObject co)
    {
        int exlayer = co.co.layer;
        objs_on_scene.RemoveTemporary(co);
        objs_on_scene.InsertBackAfter(FindPrevForObject(co, null, -1, co.co.layer), co);
        was_resorted = true;
        // -9 means nothing is pending; the first resort records its layer, and a later resort in a
        // different layer widens the pass to -1, meaning all layers.
        if(need_resort_layer == -9)
        {
            need_resort_layer = exlayer;
        } else if(need_resort_layer != exlayer)
        {
            need_resort_layer = -1;
        }
    }




    /// <summary>
    /// These three lookups scan their tables linearly by id; only the layer lookup logs when
    /// nothing matches.
    /// </summary>
    public static GJIsoDropObjectTypeDescription GetDropObjectTypeDescriptionByID(int id)
    {
        foreach (GJIsoDropObjectTypeDescription d in GetMe().drop_item_types)
            if (d.id == id)
                return d;
        return null;
    }

    public static GJIsoCOBubbleDescription GetBubbleDescriptionByID(int id)
    {
        foreach (GJIsoCOBubbleDescription d in GetMe().co_bubble_types)
            if (d.id == id)
                return d;
        return null;
    }

    public static GJIsoLayerDescription GetLayerDescriptionByID(int id)
    {
        foreach (GJIsoLayerDescription d in GetMe().layers)
            if (d.id == id)
                return d;
        Debug.LogError("GetLayerDescriptionByID(" + id + ") - layer not found!");
        return null;
    }
    #endregion

    #region Logic

    public static void OnChangedCameraOffset(float dx, float dy)
    {
        // Hints and progress bars receive dy negated, while particles get the raw value.
        CityObjectHint.Move(dx, -dy);
        ProgressBar.OnChangedCameraOffset(dx, -dy);
        GJParticleSystem.OnCameraOffset(dx, dy);
        // The active area follows the camera, so it is refreshed on every offset change.
        CalculateParticlesActiveArea();
    }

    public static void OnChangedCameraZoom(float dzoom)
    {
        for(int i = 0; i < drop_on_scene.Count; i++)
        {
            DropObject d = drop_on_scene[i];
            // Dividing by the dzoom ratio rescales drop positions: (300,150) with a dzoom of 1.5
            // becomes (200,100), rounded to whole units.
            d.spr.transform.position = new Vector3(
                Mathf.Round(d.spr.transform.position.x / dzoom),
                Mathf.Round(d.spr.transform.position.y / dzoom),
                d.spr.transform.position.z
                );
        }
        ProgressBar.OnChangedCameraZoom(dzoom);
        GJIsoCityObject.UpdateAllBubbledObjects();
    }

    public static void SetDropItemTargetToSceneElement(int drop_item_description_id, GJGUIElement scene_element)
    {
        GJIsoDropObjectTypeDescription td = GetDropObjectTypeDescriptionByID(drop_item_description_id);
        // Converts GUI coordinates into a center-origin frame with y pointing up; on a 1024x768
        // screen, an element at (1000,20) gives a target of (488,364).
        td.target.x = scene_element.x - GlobalPrefs.screen_width / 2;
        td.target.y = -(scene_element.y - GlobalPrefs.screen_height / 2);
    }

    #endregion

    public static void RemoveDropObject(DropObject d)
    {
        // Destroys the drop's GameObject and removes it from the list, so it no longer takes
        // clicks.
        Destroy(d.go);
        drop_on_scene.Remove(d);
    }

    #region Bases controls

    public static Dictionary<int, GJIsoObject> GetIsoObjectsCollection()
    {
        return GJIsoEngineBase.gj_iso_objs;
    }

    #endregion

    #region Zoom & position controls
    public static float GetZoomFactor()
    {
        return zoom_factor;
    }

    /// <summary>
    /// Skips clamping and snapping; orthographicSize is half the screen height times the zoom, so a
    /// factor above 1 shows more of the world.
    /// </summary>
    public static void SetZoomFactorNoCheck(float z)
    {
        zoom_factor = z;
        Camera.main.orthographicSize = GlobalPrefs.screen_height / 2 * zoom_factor;
    }

    public static float CalcZoomFactor(float z)
    {
        // Clamps into [MIN_ZOOM, MAX_ZOOM], then snaps values within 0.05 of 1 to exactly 1: 2.0
        // gives 1.5, and 0.97 gives 1.
        if (z > MAX_ZOOM) z = MAX_ZOOM;
        if (z < MIN_ZOOM) z = MIN_ZOOM;

        if (Mathf.Abs(1 - z) < 0.05)
            z = 1;

        return z;
    }

    public static void SetZoomFactor(float z)
    {
        zoom_factor = CalcZoomFactor(z);
        Camera.main.orthographicSize = GlobalPrefs.screen_height / 2 * zoom_factor;
    }
    #endregion

    #region Particles management
    public static List<GameObject> particles = new List<GameObject>();
    public static Vector4 particles_active_area;
    private static void CalculateParticlesActiveArea()
    {
        // The components are (min x, min y, max x, max y): the half screen plus both dead-area
        // margins on each side of the camera, scaled by the zoom; a 1024-wide screen at zoom 1
        // with the camera at x 0 gives a min x of -912.
        particles_active_area = new Vector4(Camera.main.transform.position.x - (GlobalPrefs.screen_width / 2 + DEAD_AREA + DEAD_AREA_2) * zoom_factor,
            Camera.main.transform.position.y - (GlobalPrefs.screen_height / 2 + DEAD_AREA + DEAD_AREA_2) * zoom_factor,
            Camera.main.transform.position.x + (GlobalPrefs.screen_width / 2 + DEAD_AREA + DEAD_AREA_2) * zoom_factor,
            Camera.main.transform.position.y + (GlobalPrefs.screen_height / 2 + DEAD_AREA + DEAD_AREA_2) * zoom_factor
            );
    }

    public static void HideInactiveParticles()
    {
        // Acts only on state changes: particles leaving the area are deactivated and their legacy
        // emitter is cleared and stopped, while particles re-entering get the emitter re-enabled
        // and one Emit call before activation.
        for(int i = particles.Count - 1; i >= 0; i--)
        {
            GameObject p = particles[i];
            Vector3 pos = p.transform.position;
            if(pos.x < particles_active_area.x ||
               pos.y < particles_active_area.y ||
               pos.x > particles_active_area.z ||
               pos.y > particles_active_area.w)
            {
                if(p.activeSelf)
                {
                    p.SetActive(false);
                    ParticleEmitter em = p.GetComponent<ParticleEmitter>();
                    if (em != null)
                    {
                        em.ClearParticles();
                        em.emit = false;
                        em.enabled = false;
                    }
                }
            } else
            {
                if(!p.activeSelf)
                {
                    ParticleEmitter em = p.GetComponent<ParticleEmitter>();
                    if(em != null)
                    {
                        em.enabled = true;
                        em.Emit();
                    }
                    p.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Спрятать объекты не в поле зрения для того, чтобы не клацать лишний раз CPU.
    /// </summary>
    public static void HideInactiveIsoObjects()
    {
        // Relies on the area last computed by CalculateParticlesActiveArea; objects without
        // sprites are skipped, and visibility is judged from sprite 0's position alone.
        for (int i = objs_on_scene.objs.Count - 1; i >= 0; i--)
        {
            GJIsoCityObject p = objs_on_scene.objs[i];
            if (p.id == 15) continue;

            if (p.spr == null || p.spr.Count <= 0)
            {
                continue;
            }

            Vector3 pos = p.spr[0].gameObject.transform.position;
            if (pos.x < particles_active_area.x ||
                pos.y < particles_active_area.y ||
                pos.x > particles_active_area.z ||
                pos.y > particles_active_area.w)
            {
                // Hide and Show are called only when the Hided state changes, not on every pass.
                if (!p.spr[0].Hided)
                {
                    p.Hide();
                }
            }
            else
            {
                if (p.spr[0].Hided)
                {
                    p.Show();
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Returns the ratio actually applied after clamping: from 1.4, a multiplier of 1.2 targets
    /// 1.68, which clamps to 1.5, so the method returns about 1.071.
    /// </summary>
    public static float MultiplyZoomFactorBy(float multiplier)
    {
        float old = zoom_factor;
        SetZoomFactor(zoom_factor * multiplier);
        return zoom_factor / old;
    }

    protected static int CompareObjectsByPosWithLayer(GJIsoCityObject a, GJIsoCityObject b)
    {
        // Sorts in descending order by layer, then y, then x; it never returns 0.
        return (a.y * 50000 + a.x + (10000000 * a.co.layer)) < (b.y * 50000 + b.x + (10000000 * b.co.layer)) ? 1 : -1;
    }

    protected static int CompareObjectsByIsoPos(GJIsoCityObject a, GJIsoCityObject b)
    {
        Vector2 as_iso = GetMe().GetIsoCoords(a.x, a.y), bs_iso = GetMe().GetIsoCoords(b.x, b.y);
        // Sorts in descending order by screen y, then screen x, using the iso projection of each
        // object's grid position; it never returns 0.
        return as_iso.y * 100000 + as_iso.x < bs_iso.y * 100000 + bs_iso.x ? 1 : -1;
    }

    #region Resorting
    private static bool was_resorted = false;
    private static int need_resort_layer = -9;
    /// <summary>
    /// Applies at most one deferred z pass, for the recorded layer or for all layers, then clears
    /// the pending state.
    /// </summary>
    public static void Update()
    {
        if(was_resorted)
        {
            _SetZCoordsAfterSort(need_resort_layer);
            was_resorted = false;
            need_resort_layer = -9;
        }
    }
    #endregion

    #region Invisible Houses mode

    public static bool _invisible_houses_mode = false;

    private static bool prev_bubbles_visible = true;

    public static void SetInvisibleHousesMode(bool invis)
    {
        // Repeated calls with the current mode do nothing, so the saved bubble state is not
        // overwritten.
        if (invis == _invisible_houses_mode)
            return;
        _invisible_houses_mode = invis;
        if (invis)
        {
            // Remembers whether bubbles were on, so leaving the mode restores them only if they
            // were.
            prev_bubbles_visible = GJIsoCityObject.bubbles_enabled;
            MainGame.HideAllBubbles();
            MainGame.player.GetCurrentMap().FillGridMap();
            BuildGrid.Show();
        }
        else
        {
            if(prev_bubbles_visible)
                MainGame.ShowAllBubbles();
            BuildGrid.Hide();
        }
    }

    #endregion
}
