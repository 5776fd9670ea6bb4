/*
 * Turns raw mouse, touch and mouse-button input into clicks, drags and pinch zooms on an isometric
 * map, and moves the camera by dragging, by decaying inertia and by timed auto-slides. Update
 * first runs BeforeUpdate, which tracks press, move and pinch state in static fields and calls the
 * virtual hooks. It then either advances an auto-move or applies inertia from last_drag_vector,
 * and finally calls GJIsoEngine.Update. Every camera move goes through DoDragMainScene, which
 * rounds the position, clamps it to limits derived from InitMaxCoord and the zoom factor, and
 * notifies the engine and grids. Almost all state is static, so every instance shares it.
 */
using UnityEngine;

public class GJIsoMouseInput : MonoBehaviour {
    /// <summary>
    /// Per-frame decay applied to last_drag_vector after release: a vector of length 10 becomes 9,
    /// then 8.1, and so on until it drops below 0.1 and is zeroed.
    /// </summary>
    public static float DRAG_INERTIA = 0.9f;
    /// <summary>
    /// Pixel distance from the press point that the pointer must exceed before a press counts as a
    /// drag instead of a click.
    /// </summary>
    public static int MOVE_TRESHOLD = 9;
    private static float CAMERA_AUTO_MOVE_MAX_STEP = 30.0f;
    private static float ZOOM_TIME = 1f;
    /// <summary>
    /// Length of a CameraAutoMove slide in seconds; ProcessCameraAutoMove divides elapsed time by
    /// it to get progress from 0 to 1.
    /// </summary>
    private static float CAMERA_AUTO_SLIDE_TIME = 1.3f;

    public static int max_x;
    public static int min_x;
    public static int max_y;
    public static int min_y;
    /// <summary>
    /// Set by the constructor, so it holds the most recently constructed instance.
    /// </summary>
    public static GJIsoMouseInput me;

    public static bool map_clicks_enabled = true;
    public static int map_clicks_only_by_id = -1;

    public GJIsoMouseInput() {
        me = this;
    }
    
    /// <summary>
    /// True between a Fire1 press that began outside multitouch and its release; forced false
    /// whenever two or more touches are down.
    /// </summary>
    protected static bool is_mouse_down = false;
    
    private static Vector3 mouse_last_pos = Vector3.zero;
    private static bool mouse_moved = false;
    
    // for pinch button
    private static float last_touch_dist = 0.0f;
    private static bool pinch_started = false;
    private static bool was_multitouch = false;
    /// <summary>
    /// Set while two or more touches are active so that lifting them does not produce a click or a
    /// drag; cleared only once Fire1 is no longer held.
    /// </summary>
    private static bool ignore_mouse_up = false;
    private static float pinch_start_dist = 0.0f;

    protected float pinch_start_distance {
        get { return pinch_start_dist; }
    }
    
    public static bool mouse_down_on_gui = false;
    private static bool was_clicked_3_fingers = false;
    public static Vector2 cur_mouse_pos = Vector2.zero;
    /// <summary>
    /// Anchor point captured while Fire3 is held; during a Fire2 pinch it serves as the second
    /// point, so the pinch distance is measured from it to the cursor.
    /// </summary>
    private static Vector2 last_1 = Vector2.zero;
    public static bool waiting_for_tap = false;
    
    /// <summary>
    /// Last applied drag in camera units; it is fed back as inertia after release and zeroed while
    /// the pointer is held still.
    /// </summary>
    private static Vector2 last_drag_vector = Vector2.zero;

    void Start() {
        mouse_last_pos = Input.mousePosition;
    }

    /// <summary>
    /// Runs once per frame before camera updates, in a fixed order: first clear stale multitouch
    /// state, then detect pinch, then handle release or press, then handle movement.
    /// </summary>
    private void BeforeUpdate() {
        if (was_clicked_3_fingers) {
            if (Input.touchCount == 0)  {
                was_clicked_3_fingers = false;
            }
        }

        // With no touches and no Fire2 held, any pinch in progress is forgotten, so the next pinch
        // starts fresh.
        if (Input.touchCount == 0 && !Input.GetButton("Fire2")) {
            last_touch_dist = pinch_start_dist = 0.0f;
            pinch_started = false;
            was_multitouch = false;
        }
   
        if (Input.touchCount >= 2) {
            ignore_mouse_up = true;
            is_mouse_down = false;
        }
        
        // Once more than two touches appear, input is locked out until every finger is lifted; the
        // first check above clears the lock only at zero touches.
        if (was_clicked_3_fingers || Input.touchCount > 2) {
            was_clicked_3_fingers = true;
            ignore_mouse_up = true;
            last_touch_dist = pinch_start_dist = 0.0f;
            pinch_started = false;
            was_multitouch = false;
            return;
        }     
        
        if (Input.GetButton("Fire3")) {
            last_1 = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        }
     
        Vector2 pos_a = (Vector2)Input.mousePosition;
        Vector2 pos_b = last_1; 
        
        bool is_second_pressed = false;
        bool check = false;        

        bool touch_joy_multitouch = Input.touchCount == 2;

        if (Input.touchCount == 0) {
            if (!Input.GetButton("Fire1") && !Input.GetButton("Fire2")) {
                was_multitouch = false;
            }
        }
        // Real touches replace the mouse and anchor points only on frames where one of the two
        // touches moved; on other frames the distance uses the mouse and last_1.
        if (touch_joy_multitouch) {
            if (Input.GetTouch(0).phase == TouchPhase.Moved ||
            Input.GetTouch(1).phase == TouchPhase.Moved) {
                pos_a = Input.GetTouch(0).position;
                pos_b = Input.GetTouch(1).position;
                                            
                was_multitouch = is_second_pressed = true;
                ignore_mouse_up = true;
            }
        }

        // pinch 
        float dist = (pos_a - pos_b).magnitude;

        
        if ((Input.GetButton("Fire2") && last_1.magnitude != 0) || is_second_pressed) {
            if (dist != 0) {
                float speed;
                speed = dist - last_touch_dist;
                
                // Changes of 2 pixels or less are ignored and last_touch_dist is not updated, so
                // slow motion adds up until it passes the threshold. The first qualifying change
                // records the start distance; later ones drive the zoom. For example, with a start
                // of 100 and a new distance of 150, the delta is 50.
                if (Mathf.Abs(speed) > 2) {
                    if (!pinch_started) {
                        pinch_started = true;
                        pinch_start_dist = dist;
                        OnPinchStarted();
                    }
                    else {
                        OnPinchDistanceChanged(dist);                    
                        OnPinchDistanceChangedDelta(speed);
                    }
                    last_touch_dist = dist;
                }
            }
        }        

        if (!Input.GetButton("Fire1")) {
            if (!was_multitouch) {
                if (is_mouse_down && !ignore_mouse_up) { 
                    // A release counts as a click only if the pointer never passed MOVE_TRESHOLD
                    // and no pinch began; otherwise any glow left from the press is removed.
                    if (!mouse_moved && !pinch_started) OnMouseClick(Input.mousePosition.x, Input.mousePosition.y);
                    else GJGUIEngine.UnGlowAllElements();
                    OnMouseUp();            
                    mouse_moved = false;
                }
                
                if(!Input.GetButton("Fire2")) {
                    last_touch_dist = 0.0f;
                    pinch_started = false;
                }
                   
                is_mouse_down = false;
                pinch_started = false;
            }       
        }
        else {
            // Start of a press. The check flag makes the movement block below skip dragging on
            // this same frame, and mouse_last_pos becomes the reference point for the threshold
            // test.
            if (!is_mouse_down && !was_multitouch) {
                is_mouse_down = true;
                check = true;
                last_touch_dist = 0.0f;
                mouse_moved = false;
                pinch_started = false;
                mouse_last_pos = Input.mousePosition;   
                
                // The GUI receives coordinates scaled by screen size and then divided by
                // cam_size_divider, unlike OnMouseClick, which receives raw pixels.
                if (!ignore_mouse_up) OnMouseDown(Input.mousePosition.x / GlobalPrefs.screen_width / MainGame.prefs.cam_size_divider,
                                                  Input.mousePosition.y / GlobalPrefs.screen_height / MainGame.prefs.cam_size_divider);
            }
        }
        
        // mouse diff
        float xx = Input.mousePosition.x - mouse_last_pos.x;
        float yy = Input.mousePosition.y - mouse_last_pos.y;
        // Measured from mouse_last_pos, which stays at the press point until the first drag. Small
        // moves therefore add up: two moves of 5 pixels give a diff of 10, which passes the
        // threshold of 9 and is applied as a single offset of 10.
        Vector3 mouse_diff = Input.mousePosition - mouse_last_pos;

        //----------------------------------------------------------------------------
        if (!mouse_moved && mouse_diff.magnitude <= MOVE_TRESHOLD) {
            // touch didnt move!
            OnMouseDidntMove();
            if (!Input.GetButton("Fire1")) ignore_mouse_up = false; // special for multitouch fire1
            // Returning here means jitter within the threshold never drags. Once mouse_moved is
            // set, this gate no longer applies and every nonzero delta drags.
            return;
        }
        //----------------------------------------------------------------------------
        
        if (!was_multitouch && !ignore_mouse_up) {
            if (xx != 0 || yy != 0) {
                if (!is_second_pressed) {
                    if (Input.touchCount != 2) {
                        if (is_mouse_down) {                            
                            if (!check) {
                                // mouse_last_pos advances only after a drag is applied, so every
                                // later offset is measured from the previous drag position.
                                mouse_moved = true;
                                OnMouseOffset(xx, yy);
                                OnMouseMove(Input.mousePosition.x, Input.mousePosition.y);
                                mouse_last_pos = Input.mousePosition;
                            }
                            else OnMouseDidntMove();
                        }
                        else OnMouseDidntMove();
                    }
                    else OnMouseDidntMove();
                }
                else OnMouseDidntMove();
            }
            else  OnMouseDidntMove();
        }

        if (!Input.GetButton("Fire1")) ignore_mouse_up = false; // special for multitouch fire1
    }
    
    /// <summary>
    /// Clears the press and pinch flags, but leaves last_drag_vector and the pinch distances
    /// untouched.
    /// </summary>
    public static void ResetPresses() {
        bool value = false;
        mouse_down_on_gui = value;
        pinch_started = value;
        ignore_mouse_up = value;
        mouse_moved = value;
        was_multitouch = value;
        is_mouse_down = value;
    }
    
    protected virtual void OnMouseUp() {
    }
    
    /// <summary>
    /// The GUI gets the first chance at the click, in viewport coordinates, unless waiting_for_tap
    /// is set. The map receives the raw pixel position only if the GUI did not consume the click
    /// and map clicks are enabled. Returns true only when the GUI handled the click.
    /// </summary>
    protected virtual bool OnMouseClick(float x, float y) {
        Vector2 vec = (Vector2)Camera.main.ScreenToViewportPoint(new Vector2(x,y));
            
        bool res = false;
        if (waiting_for_tap) {
            res = false;
        }
        else {
            res = GJGUIEngine.OnMouseClick(vec.x, vec.y);
        }

        if (res) return true;

        if (map_clicks_enabled) GJIsoEngine.OnMouseClick(x, y);

        return false;
    }

    /// <summary>
    /// Stores in mouse_down_on_gui whether the GUI claimed the press.
    /// </summary>
    protected virtual bool OnMouseDown(float x, float y) {
        mouse_down_on_gui = GJGUIEngine.OnMouseDown(x, y);
        return mouse_down_on_gui;
    }
    
    public virtual void OnMouseMove(float x, float y) {
        cur_mouse_pos = new Vector2(x, y);
    }
    
    /// <summary>
    /// A zero drag with no inertia clamps the current camera position and sends the usual
    /// camera-change notifications.
    /// </summary>
    public static void Init() {
        DoDragMainScene(0,0,false);
    }

    /// <summary>
    /// The destination is clamped once, up front, and the start position is recorded. After that,
    /// Update calls ProcessCameraAutoMove every frame, and ordinary inertia is suspended until the
    /// slide finishes.
    /// </summary>
    public static void CameraAutoMove(int x, int y, System.Action on_camera_auto_move_done) {
        camera_auto_moving = true;
        camera_auto_move_dest = GetFixedCameraPosition(new Vector2(x, y));
        camera_auto_move_orig = GJScreenCore.GetMainCameraXY();
        camera_auto_move_mistake = Vector2.zero;
        camera_auto_move_start_time = GJCommon.ticks_in_seconds;
        camera_auto_move_done_listener = on_camera_auto_move_done;
    }
    
    public static void CameraAutoMove(int x, int y) {
        CameraAutoMove(x, y, null);
    }

    private static Vector2 camera_auto_move_dest, camera_auto_move_orig;
    private static float camera_auto_move_start_time;
    private static Vector2 camera_auto_move_mistake;
    public static bool camera_auto_moving = false;
    public static bool enabled_pinching = true;
    public static bool enabled_dragging = true;
    private static System.Action camera_auto_move_done_listener = null;

    /// <summary>
    /// Arguments come in the order min x, max x, min y, max y. The drag limits are not recalculated
    /// here; that happens on the next SetZoom or the first clamp.
    /// </summary>
    public static void InitMaxCoord(int m_x, int mx_x, int m_y, int mx_y) {
        max_x = mx_x;
        min_x = m_x;
        max_y = mx_y;
        min_y = m_y;
    }

    /// <summary>
    /// Scales the camera position by the zoom factor and negates y before conversion, matching the
    /// flipped camera y used in CalculateMapDragLimits.
    /// </summary>
    public static Vector2 GetIsoCoordCenter() {
        Vector2 p = GJIsoEngine.GetMe().ConvertToIsoCoords(Camera.main.transform.position.x * GJIsoEngine.GetZoomFactor(),
                                                           -Camera.main.transform.position.y * GJIsoEngine.GetZoomFactor());
        return p;
    }

    /// <summary>
    /// Keeps the camera centre half a screen, scaled by zoom, inside the map bounds. For example,
    /// with min_x 0, max_x 4000, a screen 1000 wide and zoom 1, x is limited to 500–3500. The y
    /// range is negated because camera y runs opposite to map y.
    /// </summary>
    private static void CalculateMapDragLimits() {
        float zf = GJIsoEngine.GetZoomFactor();
        pos_x_min = GJIsoMouseInput.min_x + GlobalPrefs.screen_width / 2 * zf;
        pos_x_max = GJIsoMouseInput.max_x - GlobalPrefs.screen_width / 2 * zf;

        pos_y_max = -GJIsoMouseInput.min_y - GlobalPrefs.screen_height / 2 * zf;
        pos_y_min = -GJIsoMouseInput.max_y + GlobalPrefs.screen_height / 2 * zf;
    }

    /// <summary>
    /// Both x limits being zero is taken to mean the limits have not been computed yet.
    /// </summary>
    private static float pos_x_min = 0, pos_x_max = 0, pos_y_max = 0, pos_y_min = 0;

    /// <summary>
    /// The max checks run after the min checks, so if the map is smaller than the screen and min
    /// exceeds max, the position ends up at the max limit.
    /// </summary>
    private static Vector2 GetFixedCameraPosition(Vector2 pos) {
        if (pos_x_min == 0 && pos_x_max == 0)
            CalculateMapDragLimits();

        if (pos.x < pos_x_min)
            pos.x = pos_x_min;

        if (pos.x > pos_x_max)
            pos.x = pos_x_max;

        if (pos.y < pos_y_min)
            pos.y = pos_y_min;

        if (pos.y > pos_y_max)
            pos.y = pos_y_max;

        return pos;
    }

    private static void FixCameraPosition() {
        GJScreenCore.SetMainCameraXY(GetFixedCameraPosition(GJScreenCore.GetMainCameraXY()));
    }

    /// <summary>
    /// Moves only when map dragging is allowed and no modal GUI is open, or during an auto-move.
    /// The delta is subtracted after scaling by zoom, the position is rounded and clamped, and then
    /// reg_dx and reg_dy are recomputed from the actual change. As a result, inertia and the engine
    /// only see the movement that survived clamping. For example, dx 10 at zoom 2 moves x by -20,
    /// stores 20 and reports 10 to the engine.
    /// </summary>
    private static void DoDragMainScene(float dx, float dy, bool do_inertia) {
        if ((GJIsoEngine.map_drag_available && !GJGUIEngine.IsModal()) ||
             camera_auto_moving) {
            bool round_offset = true;

            Vector2 pos = GJScreenCore.GetMainCameraXY();
            Vector2 pos_backup = pos;

            pos -= new Vector2(dx, dy) * GJIsoEngine.GetZoomFactor();

            if (round_offset)   {
                pos = new Vector2(Mathf.Round(pos.x), Mathf.Round(pos.y));
            }

            float reg_dx = round_offset ? Mathf.Round(dx) : dx;
            float reg_dy = round_offset ? Mathf.Round(dy) : dy;

            GJScreenCore.SetMainCameraXY(pos);
            FixCameraPosition();

            reg_dx = -Mathf.Round(GJScreenCore.GetMainCameraXY().x - pos_backup.x);
            reg_dy = -Mathf.Round(GJScreenCore.GetMainCameraXY().y - pos_backup.y);
                                
            if (do_inertia) last_drag_vector = new Vector2(reg_dx, reg_dy);
            
            GJIsoEngine.OnChangedCameraOffset(
                                            Mathf.Round(reg_dx / GJIsoEngine.GetZoomFactor()), 
                                            Mathf.Round(reg_dy / GJIsoEngine.GetZoomFactor()));


            GJIsoEngine.HideInactiveParticles();
            GJIsoEngine.HideInactiveIsoObjects();
            BuildGrid.OnCameraPosChanged();
            BonusGrid.OnCameraPosChanged();
            // The object hint is hidden only for drags made while pressed, not for inertia after
            // release or for auto-moves.
            if (GJIsoMouseInput.is_mouse_down) CityObjectHint.Hide();
        }
    }
    
    public static void DragMainScene(float dx, float dy) {
        DoDragMainScene(dx, dy, true);
    }
    
    /// <summary>
    /// Converts pixel offsets into drag units by dividing by cam_size_divider, the same divisor
    /// applied to OnMouseDown coordinates.
    /// </summary>
    public virtual void OnMouseOffset(float dx, float dy) {
        if (is_mouse_down && enabled_dragging) {
            DragMainScene(dx / MainGame.prefs.cam_size_divider, dy / MainGame.prefs.cam_size_divider);
        }
    }

    private float camera_size_before_pinch;

    protected void OnPinchStarted() {
        camera_size_before_pinch = Camera.main.orthographicSize;
    }

    /// <summary>
    /// Targets an absolute size, namely the size at pinch start scaled by start distance over
    /// current distance, and converts it into a ratio against the current size, so repeated calls
    /// do not compound. For example, size 10 at the start, start distance 100 and current distance
    /// 200 give a target of 5; if the current size is 8, the ratio is 0.625.
    /// </summary>
    protected void OnPinchDistanceChanged(float dist) {
        if (!enabled_pinching || GJGUIScene.global_dim_square) return;

        float old_sz = Camera.main.orthographicSize;

        float new_sz = camera_size_before_pinch * pinch_start_distance / dist;

        PinchZoomBy(new_sz / old_sz);
        FixCameraPosition();
    }

    protected virtual void OnPinchDistanceChangedDelta(float delta) {
    }
    
    private void PinchZoomBy(float dzoom) {
        ChangeZoomBy(dzoom);
    }
    
    /// <summary>
    /// Multiplies the engine zoom, applies the result through SetZoom, and repositions the building
    /// manipulation UI if an object is being placed.
    /// </summary>
    public void ChangeZoomBy(float dzoom)  {
        float new_zf = GJIsoEngine.MultiplyZoomFactorBy(dzoom);
        SetZoom(new_zf);
        if (MainGame.building_object != null) GameGUI.MoveObjectManipulationInterface(MainGame.building_object);
    }

    /// <summary>
    /// Starts a ZOOM_TIME-long per-frame timer that calls OnZoomChanging with progress p, easing
    /// the zoom from its current value to new_zoom.
    /// </summary>
    public void StartZoomChange(float new_zoom)  {
        zoom_from = GJIsoEngine.GetZoomFactor();
        zoom_to = new_zoom;

        GJTimer.AddTimerEveryFrame(ZOOM_TIME, new System.Action<float>(OnZoomChanging), null);
    }

    private void OnZoomChanging(float p) {
        float nz = GJTween.GetEasedParameter(2, 1.5f, zoom_from, zoom_to, p);
        GJIsoEngine.SetZoomFactorNoCheck(nz);
        this.SetZoom(nz);
    }

    private static float zoom_to, zoom_from;

    /// <summary>
    /// CalculateMapDragLimits runs last, so the DoDragMainScene clamp at this point still uses the
    /// limits from the previous zoom. ZoomIn and ZoomOut re-clamp afterwards with the new limits.
    /// </summary>
    public void SetZoom(float dz) {
        GJIsoEngine.OnChangedCameraZoom(dz);
        GameGUI.OnChangedCameraZoom(dz);
        DoDragMainScene(0, 0, false);
        BuildGrid.OnCameraZoomChanged();
        BonusGrid.OnCameraZoomChanged();
        CalculateMapDragLimits();
    }
    
    public void ZoomIn() {
        if (enabled_pinching) {
            PinchZoomBy(1.2f);
            FixCameraPosition();
        }
    }

    public void ZoomOut() {
        if (enabled_pinching) {
            PinchZoomBy(0.8f);
            FixCameraPosition();
        }
    }
    
    /// <summary>
    /// Holding still while pressed cancels inertia, so releasing after a pause does not fling the
    /// map.
    /// </summary>
    protected void OnMouseDidntMove() {
        if (is_mouse_down) last_drag_vector = Vector2.zero;
    }

    /// <summary>
    /// Computes the eased position for the elapsed time and turns the remaining gap into a drag
    /// delta. The gap is divided by zoom and negated because DoDragMainScene subtracts dx times
    /// zoom. For example, a gap of +30 at zoom 2 becomes dx -15, which moves the camera by +30. The
    /// flag is cleared before the listener runs.
    /// </summary>
    protected void ProcessCameraAutoMove() {
        Vector2 cur_pos = GJScreenCore.GetMainCameraXY();

        float time_p = (GJCommon.ticks_in_seconds - camera_auto_move_start_time) / CAMERA_AUTO_SLIDE_TIME;

        float x = GJTween.GetEasedParameter(2, 1.6f,
                                            camera_auto_move_orig.x,
                                            camera_auto_move_dest.x,
                                            time_p);
        float y = GJTween.GetEasedParameter(2, 1.6f,
                                            camera_auto_move_orig.y,
                                            camera_auto_move_dest.y,
                                            time_p);
        float dx = x - cur_pos.x;
        float dy = y - cur_pos.y;
        
        DoDragMainScene(-dx / GJIsoEngine.GetZoomFactor(), -dy / GJIsoEngine.GetZoomFactor(), false);
        
        if (time_p >= 1) {
            camera_auto_moving = false;
            if (camera_auto_move_done_listener != null)
                camera_auto_move_done_listener();
        }
    }
        
	public virtual void Update () {
        BeforeUpdate();

        if (camera_auto_moving) {
            ProcessCameraAutoMove();
        }
        else {
            // Inertia runs only after release, and only when no auto-move is active.
            if (!is_mouse_down && last_drag_vector.magnitude > 0) {
                last_drag_vector *= DRAG_INERTIA;
                if (last_drag_vector.magnitude < 0.1) {
                    last_drag_vector = Vector2.zero;
                }
                else {
                    DoDragMainScene(last_drag_vector.x, last_drag_vector.y, false);
                    if (MainGame.building_object != null) GameGUI.MoveObjectManipulationInterface(MainGame.building_object);
                }
            }
        }
        GJIsoEngine.Update();
    } 
    
    /// <summary>
    /// Wheel up zooms out by 0.8 and wheel down zooms in by 1.2; both are ignored while the global
    /// dim overlay is shown.
    /// </summary>
    public void OnMouseWheelUp() {
        if(GJGUIScene.global_dim_square) return;
        ZoomOut();
    }

    public void OnMouseWheelDown() {
        if(GJGUIScene.global_dim_square) return;
        ZoomIn();
    }
}
