/*
 * Serializable data model for isometric map objects. Placed instances refer by id to GJIsoObject
 * definitions, and each definition has rotations carrying a 3×3 occupancy grid stored as a string,
 * particle effects, hit polygons and animations built from layers of timed frames.
 * GJIsoObjectAnimationProgress plays an animation by advancing every layer one tick per fixed time
 * quantum. Name lookups use dictionaries built lazily on first use. Two direction helper classes
 * map four direction codes to name prefixes and to grid and screen step vectors.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// A placement of an object definition on the map at cell x, y; the definition itself is looked up
/// by obj_id.
/// </summary>
[Serializable]
public class GJIsoObjectPlaced {
    public int obj_id;
    public int rotation;
    public int type;
    public int def_phase;
    public bool def_charmed;

    public int x = 1;
    public int y = 2;

    public int exp_id = -1;
    
    public GJIsoObjectPlaced(int t_id, int t_type, int t_x, int t_y) {
        obj_id = t_id;
        type = t_type;

        x = t_x;
        y = t_y;
    }

    public GJIsoObjectPlaced() {
    }

    /// <summary>
    /// Resolves the definition through the engine on every access; no reference is cached here.
    /// </summary>
    public GJIsoObject co {
        get {
            return GJIsoEngineBase.GetGJIsoObject(obj_id);
        }
    }
}

/*******************************************************************/

[Serializable]
public class GJIsoObject {
    public int id;

    public string name = string.Empty;

    public int size_x = 1, size_y = 2; // cells

    public int layer;
    public int buttons_y;

    public bool mirrored_rotations = false;

    public List<GJIsoObjectRotation> rotations = new List<GJIsoObjectRotation>();

    public byte map_type = 1;
    public bool map_walk_busy = true;

    public bool shop_icon = true;
    
    /// <summary>
    /// The atlases are excluded from serialization and must be assigned at runtime after loading.
    /// </summary>
    [NonSerialized]
    public exAtlas atlas;    
    public float shop_icon_scale = 1.0f;
    
    [NonSerialized] public tk2dSpriteCollectionData tk_atlas;
    
    public bool totally_not_interracted = false;
    
    /// <summary>
    /// Cascades through rotations, animations and layers down to every frame, dropping the runtime
    /// textures while keeping the serialized texture names.
    /// </summary>
    public void ResetTextures() {
        foreach(var rotation in rotations) {
            rotation.ResetTextures();
        }
    }

    public override string ToString() {
        return "[GJIsoObject #" + id + " \"" + name + "\"]";
    }
}

/*******************************************************************/

[Serializable]
public class GJIsoObjectRotation {
    public int offset_x;
    public int offset_y; // координаты ЛЕВОГО ЗАДНЕГО УГЛА относительно позиции объекта на карте

    /// <summary>
    /// Runtime cache of data_grid_ser, rebuilt on first access through data_grid or SetDataGrid.
    /// </summary>
    [NonSerialized]
    public bool[,] _data_grid;

    /// <summary>
    /// Nine characters read row by row, where '+' marks a set cell. For example, "+++      " sets
    /// the whole row y=0. Any other character counts as unset.
    /// </summary>
    public string data_grid_ser = "         ";

    public List<GJParticleEffectDescription> particle_fx = new List<GJParticleEffectDescription>();
    
    public Vector2 bubble_pos = Vector2.zero;
    
    public List<GJPolygon> hitzone_polygons = new List<GJPolygon>();
    
    /// <summary>
    /// Filled once on the first lookup. Items added to particle_fx afterwards are not seen, and
    /// with duplicate names the first one wins while an error is logged.
    /// </summary>
    private Dictionary<string, GJParticleEffectDescription> particle_cache = new Dictionary<string, GJParticleEffectDescription>();
    public GJParticleEffectDescription GetParticleEffectByName(string name) {
        if (particle_cache.Count == 0) {
            foreach(var e in particle_fx) {
                if (!particle_cache.ContainsKey(e.name)) {
                    particle_cache[e.name] = e;
                }
                else {
                    Debug.LogError("[GJIsoObjectRotation] particle with name " + e.name + " already exists");
                }
            }
        }

        GJParticleEffectDescription val = null;
        particle_cache.TryGetValue(name, out val);
        return val;
    }
    
    public List<GJIsoObjectAnimation> anim = new List<GJIsoObjectAnimation>();
    
    private Dictionary<string, GJIsoObjectAnimation> anim_cache = new Dictionary<string, GJIsoObjectAnimation>();
    public GJIsoObjectAnimation GetAnimationByName(string name) {
        // Built on the first lookup while anim is non-empty; it behaves like the particle cache,
        // keeping the first of any duplicate names.
        if (anim_cache.Count == 0 && anim.Count > 0) {
            foreach(var e in anim) {
                if (!anim_cache.ContainsKey(e.name)) {
                    anim_cache[e.name] = e;
                }
                else {
                    Debug.LogError("[GJIsoObjectRotation] anim with name " + e.name + " already exists");
                }
            }
        }

        GJIsoObjectAnimation val = null;
        anim_cache.TryGetValue(name, out val);
        return val;
    }
    
    public Vector2 road_connection = new Vector2(100500, 100500);
    
    public bool[,] data_grid {
        get {
            if (_data_grid != null) return _data_grid;
            DeserializeDataGrid();
            return _data_grid;
        }
    }
    
    /// <summary>
    /// Cell (x, y) comes from character x + 3*y, so the string must be at least nine characters
    /// long.
    /// </summary>
    private void DeserializeDataGrid() {
        _data_grid = new bool[3,3];
        _data_grid[0,0] = data_grid_ser[0] == '+';
        _data_grid[1,0] = data_grid_ser[1] == '+';
        _data_grid[2,0] = data_grid_ser[2] == '+';
        _data_grid[0,1] = data_grid_ser[3] == '+';
        _data_grid[1,1] = data_grid_ser[4] == '+';
        _data_grid[2,1] = data_grid_ser[5] == '+';
        _data_grid[0,2] = data_grid_ser[6] == '+';
        _data_grid[1,2] = data_grid_ser[7] == '+';
        _data_grid[2,2] = data_grid_ser[8] == '+';
    }   
    
    /// <summary>
    /// Writes cells in the same x + 3*y order that DeserializeDataGrid reads, so the two stay
    /// round-trip compatible.
    /// </summary>
    private void SerializeDataGrid() {
        StringBuilder sb = new StringBuilder();
        for(int j = 0; j < 3; j++) {
            for(int i = 0; i < 3; i++) {
                sb.Append(_data_grid[i,j] ? '+' : ' ');
            }
        }
        data_grid_ser = sb.ToString();
    }
    
    /// <summary>
    /// Updates the cached grid and rewrites the string together, so the serialized form never lags
    /// behind; x and y must be between 0 and 2.
    /// </summary>
    public void SetDataGrid(int x, int y, bool val) {
        if (_data_grid == null) DeserializeDataGrid();
        _data_grid[x,y] = val;
        SerializeDataGrid();
    }
    
    public GJIsoObjectRotation() {
    }

    /// <summary>
    /// The first frame of the first layer of the first animation stands for the whole rotation;
    /// null is returned if any of those lists is empty.
    /// </summary>
    public Texture texture {
        get {
            if (anim == null || anim.Count == 0) return null;
            if (anim[0].layers.Count == 0) return null;
            if (anim[0].layers[0].frames.Count == 0) return null;
            return anim[0].layers[0].frames[0].texture;
        }
    }
    
    public string texture_name {
        get {
            if (anim == null || anim.Count == 0) return null;
            if (anim[0].layers.Count == 0) return null;
            if (anim[0].layers[0].frames.Count == 0) return null;
            return anim[0].layers[0].frames[0].texture_name;   
        }
    }
    
    public void ResetTextures() {
        foreach(var a in anim) {
            a.ResetTextures();
        }   
    }
}

/*****************************************************/

[Serializable]
public class GJIsoObjectAnimation : GJNameId {
    public int id = 1;
    public string play_after_end = string.Empty;
    
    public bool do_play_after_end = true;
    
    public List<GJIsoObjectLayer> layers = new List<GJIsoObjectLayer>();
    
    public int x, y;
    
    public void ResetTextures() {
        foreach(var layer in layers){
            layer.ResetTextures();
        }   
    }

    /// <summary>
    /// Uses the numeric id as the string key.
    /// </summary>
    public override string idString() {
        return id.ToString();
    }
}

/// <summary>
/// Анимация объекта сейчас
/// </summary>
[Serializable]
public class GJIsoObjectAnimationProgress {
    private GJIsoObjectAnimation anim;
    public bool playing = true;

    /// <summary>
    /// Per layer, the frame index the layer switched to in the most recent step, or -1 if it stayed
    /// on the same frame.
    /// </summary>
    public List<int> layer_update_to = new List<int>();
    
    public List<int> layer_frame = new List<int>();
    /// <summary>
    /// Ticks spent so far in the current frame of each layer.
    /// </summary>
    private List<int> layer_pos = new List<int>();
    
    private float last_time;
    
    public bool is_anim = false;
    
    public bool do_play_anim_after_end = false;
    
    /// <summary>
    /// Static, so SetTimeQuant changes the tick length for every progress object at once.
    /// </summary>
    public static float quant = 1f / 30f;
    
    public List<bool> layer_reached_end = new List<bool>();
    
    public GJIsoObjectAnimationProgress() {
    }
    
    /// <summary>
    /// Overwrites the animation's serialized do_play_after_end flag with whether play_after_end is
    /// non-empty, then resets all per-layer state.
    /// </summary>
    public void Init(GJIsoObjectAnimation animation) {
        this.anim = animation;
        anim.do_play_after_end = !string.IsNullOrEmpty(anim.play_after_end);
        do_play_anim_after_end = anim.do_play_after_end;
        Reset();
    }
    
    /// <summary>
    /// Each whole quantum that has elapsed advances every layer by one tick, and a frame ends after
    /// frame.time ticks. For example, 0.1 s at 1/30 gives three ticks; a frame with time 3 shows
    /// percentages 1/3 and 2/3 and then moves to the next frame. At most five quanta run per call.
    /// last_time is reset to the current time inside the loop, so leftover time is dropped rather
    /// than carried over.
    /// </summary>
    public bool Step() {
        if (!playing || !is_anim || quant == 0) return false;
        
        float max_diff = Time.realtimeSinceStartup - last_time;
        int break_num = 5;
        bool something_changed = false;
        while(max_diff >= quant) {
            last_time = Time.realtimeSinceStartup;
            something_changed = true;
            
            int nn = anim.layers.Count;
            for(int i = 0; i < nn; i++) {
                
                GJIsoObjectLayer gjl = anim.layers[i];
      
                int pos = layer_pos[i];
                
                pos++;
                layer_pos[i] = pos;
                int frame_i = layer_frame[i];
                
                GJIsoObjectFrame cur_frame = gjl.frames[frame_i];
                
                // The progress is written onto the frame object, which belongs to the animation
                // definition rather than to this progress object.
                cur_frame.cur_anim_percent = pos * 1f / cur_frame.time;

                int updated = -1;
                if (pos >= cur_frame.time) {
                    layer_pos[i] = 0;
                    frame_i++;
                    if (frame_i >= gjl.frames.Count) {
                        frame_i = 0;                        

                        // The frame wraps back to 0, and the end flag stays set for the rest of
                        // the run until Reset.
                        layer_reached_end[i] = true;
                    }
                    layer_frame[i] = frame_i;
                    
                    gjl.frames[frame_i].cur_anim_percent = 0;
                    
                    updated = frame_i;
                }
                
                // Guarded because layer_update_to may be shorter than the layer list.
                if (layer_update_to.Count > i) {
                    layer_update_to[i] = updated;
                }
            }
            max_diff -= quant;
            if (--break_num <= 0) break;
        }
        return something_changed;
    }
    
    public void SetTimeQuant(float q) {
        quant = q;   
    }
    
    /// <summary>
    /// is_anim becomes true if any layer animates. Only the first animating layer can receive a
    /// random start frame, because the check stops once is_anim is set.
    /// </summary>
    public void Reset() {
        layer_pos.Clear();
        layer_frame.Clear();
        layer_reached_end.Clear();
        is_anim = false;
        if (anim.layers != null) {
            for(int i = 0; i < anim.layers.Count; i++) {
                layer_pos.Add(0);
                layer_frame.Add(0);
                layer_reached_end.Add(false);
                layer_update_to.Add(-1);
                
                if (!is_anim && anim.layers[i].HasAnimation) {
                    is_anim = true;
                    if (anim.layers[i].random_start) { 
                        layer_frame[layer_frame.Count - 1] = anim.layers[i].GetRandomFrame();
                    }
                }
            }
        }
        last_time = Time.realtimeSinceStartup;
    }
    
    /// <summary>
    /// True only when every layer has wrapped at least once; false when there are no layers.
    /// </summary>
    public bool IsReachedEnd() {
        int n = layer_reached_end.Count;
        if (n == 1) {
            return layer_reached_end[0];
        }
        else if (n == 0) {
            return false;
        }
        
        bool res = true;
        for(int i = 0; i < n; i++) {
            res = res && layer_reached_end[i];
        }
        return res;
    }
    
    public GJIsoObjectAnimation anim_link {
        get {
            return anim;
        }
    }
}

/**********************************************/

[Serializable]
public class GJIsoObjectLayer {
    public bool random_start = false;
    public int x, y;
    public List<GJIsoObjectFrame> frames = new List<GJIsoObjectFrame>();
    
    public void ResetTextures() {
        foreach(var frame in frames) {
            frame.ResetTexture();
        }
    }

    /// <summary>
    /// A layer counts as animated if it has several frames, or a single frame lasting more than one
    /// tick.
    /// </summary>
    public bool HasAnimation {
        get {
            return frames.Count > 1 || (frames.Count == 1 && frames[0].time > 1f);
        }
    }

    /// <summary>
    /// Returns an index from 0 to frames.Count - 1, or 0 when the list is empty.
    /// </summary>
    public int GetRandomFrame() {
        return new System.Random().Next(frames.Count); 
    }
}

/************************************************/

[Serializable]
public class GJIsoObjectFrame {
    public int x, y;
    
    [NonSerialized]
    private Texture _texture;
    
    /// <summary>
    /// The name is serialized while the texture is not, so textures can be reattached by name after
    /// loading.
    /// </summary>
    public string _texture_name;
    
    public string _texture_path;
    
    public string texture_name { get { return _texture_name; } }
    
    public string texture_path {
        get { return _texture_path; }
        set { _texture_path = value; }
    }
    
    /// <summary>
    /// Assigning a texture also records its name, or an empty string for null.
    /// </summary>
    public Texture texture {
        get { return _texture; }
        set {
            _texture = value;
            _texture_name = (value == null) ? string.Empty : value.name;
        }
    }
    
    public void ResetTexture() {
        _texture = null;
    }

    [NonSerialized]
    public float cur_anim_percent;

    [NonSerialized]
    public tk2dSpriteCollectionData spr_atlas;
    [NonSerialized]
    public int spr_index = -1;

    public int cycles = 1;
    
    /// <summary>
    /// Duration in animation ticks, compared against the tick counter in
    /// GJIsoObjectAnimationProgress.Step.
    /// </summary>
    public float time = 1F;
    
    public float alpha_start = 1f;
    public float alpha_end = 1f;

    /// <summary>
    /// Interpolates linearly from alpha_start to alpha_end using the frame's current progress; when
    /// both are equal, it returns the value directly.
    /// </summary>
    public float GetAlpha() {
        if (alpha_start == alpha_end) return alpha_end;
        return GJTween.GetLinearTween(alpha_start, alpha_end, cur_anim_percent);
    }
}

/// <summary>
/// Direction codes 0–3 mapped to name prefixes, unit grid steps and screen steps. Screen steps move
/// two units across for every one unit up or down.
/// </summary>
[Serializable]
public class GJIsoMovingUtil {
    public const int DIR_UL = 0;
    public const int DIR_UR = 1;
    public const int DIR_DR = 2;
    public const int DIR_DL = 3;

    public static string GetDirectionPrefix(int direction) {
        switch(direction) {
            case DIR_DL : return "dl";
            case DIR_DR : return "dr";
            case DIR_UL : return "ul";
            case DIR_UR : return "ur";
            default : return string.Empty;
        }
    }
    // the Vector2.x is x coord, Vector2.y is y coord
    public static Vector2 GetIsometricDirVector(int direction) {
        // Wraps only once, so 4–7 and -4 to -1 map into 0–3. For example, 5 becomes UR, giving
        // (-1, 0). Values outside that range return zero.
        if (direction > 3) direction -= 4;
        else if (direction < 0) direction += 4;
        
        switch(direction) {
            case DIR_DL : return new Vector2(1, 0);
            case DIR_DR : return new Vector2(0, 1);
            case DIR_UL : return new Vector2(0, -1);
            case DIR_UR : return new Vector2(-1, 0);
            default : return Vector2.zero;
        }
    }

    /// <summary>
    /// No wrapping here: any code outside 0–3 returns Vector2.zero.
    /// </summary>
    public static Vector2 GetScreenDirVector(int direction) {
        switch(direction) {
            case DIR_DL : return new Vector2(-2, -1);
            case DIR_DR : return new Vector2(2, -1);
            case DIR_UL : return new Vector2(-2, 1);
            case DIR_UR : return new Vector2(2, 1);
            default : return Vector2.zero;
        }
    }
}

/// <summary>
/// Same codes and the same prefix, grid and screen mappings as GJIsoMovingUtil, written with a
/// result variable instead of direct returns.
/// </summary>
[Serializable]
public class GJIsoMovingChar {
    public const int DIR_UL = 0;
    public const int DIR_UR = 1;
    public const int DIR_DR = 2;
    public const int DIR_DL = 3;

    public static string GetDirectionPrefix(int direction) {
        string res = string.Empty;
        switch(direction) {
            case DIR_DL : res = "dl"; break;
            case DIR_DR : res = "dr"; break;
            case DIR_UL : res = "ul"; break;
            case DIR_UR : res = "ur"; break;
        }
        return res;
    }
    // the Vector2.x is x coord, Vector2.y is y coord
    public static Vector2 GetIsometricDirVector(int direction) {
        var res = Vector2.zero;
        if (direction > 3) direction -= 4;
        else if (direction < 0) direction += 4;
        
        switch(direction) {
            case DIR_DL : res = new Vector2(1, 0); break;
            case DIR_DR : res = new Vector2(0, 1); break;
            case DIR_UL : res = new Vector2(0, -1); break;
            case DIR_UR : res = new Vector2(-1, 0); break;
        }
        return res;
    }

    public static Vector2 GetScreenDirVector(int direction) {
        var res = Vector2.zero;
        switch(direction) {
            case DIR_DL : res = new Vector2(-2, -1); break;
            case DIR_DR : res = new Vector2(2, -1); break;
            case DIR_UL : res = new Vector2(-2, 1); break;
            case DIR_UR : res = new Vector2(2, 1); break;
        }
        return res;
    }

}
