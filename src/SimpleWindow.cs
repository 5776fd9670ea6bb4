/*
 * Shows a single modal message window built from a GUI scene, with a header, body text, an
 * optional button and an optional reward panel. The window that is open is held in the static me.
 * Opening a new window first closes the previous one without showing the HUD. Setter methods fill
 * the reward panel after construction. OnClosePressed animates the window out and then calls
 * CloseImmidiate, which tears the scene down, clears modal state, raises the "simple_window_close"
 * script event and runs the close callback.
 */
using UnityEngine;
using System;

public class SimpleWindow : MonoBehaviour
{
    /// <summary>
    /// When true, the HUD is shown again when the window closes through CloseImmidiate, or when the
    /// main button is pressed.
    /// </summary>
    public bool show_hud_on_close;
    private System.Action<SimpleWindow> b_f;
    /// <summary>
    /// Close callback run by both close methods. Only the on_close_f constructor sets it, after the
    /// chained constructor has already finished.
    /// </summary>
    private System.Action on_close_;
    protected GJGUIScene scene;

	public SimpleWindow(string header, string main_text, string button_text, System.Action<SimpleWindow> button_listener, bool show_item, bool show_hud, System.Action on_close_f)
    	:this("simple_window", header, main_text, button_text, button_listener, show_item, show_hud)
    {
        on_close_ = on_close_f;
    }
    
    public SimpleWindow(string header, string main_text, string button_text, System.Action<SimpleWindow> button_listener, bool show_item, bool show_hud)
        :this("simple_window", header, main_text, button_text, button_listener, show_item, show_hud)
    {
    }

    /// <summary>
    /// If disable_opening_new_windows is set, this returns before any scene is drawn, so scene
    /// stays null and CloseImmidiate and OnClosePressed then return at once.
    /// </summary>
    public SimpleWindow(string scene_name, string header, string main_text, string button_text, System.Action<SimpleWindow> button_listener, bool show_item, bool show_hud)
    {
        Debug.Log("SimpleWindow(" + header + ", " + main_text + "), scene name = " + scene_name);

        if (disable_opening_new_windows)
            return;
        
        // The previous window closes without the HUD, but its own close callback still runs. me is
        // replaced even when disable_close makes that close return early.
        if (me != null)
            me.CloseImmidiateNoHUD();
        
        me = this;
        scene = GJGUIEngine.DrawScene(scene_name);
        
        b_f = button_listener;
        
        GJGUIElement txt_button = scene.GetElementByName("txt_button");
        
        // An empty button text hides both the button and its label, so the window can only be
        // dismissed with the close control.
        bool button_V = (!(button_text == ""));
        
        scene.GetElementByName("button").visible = button_V;
        txt_button.visible = button_V;
        
        scene.GetElementByName("txt_button").SetText(button_text);
        scene.GetElementByName("text").SetText(main_text);
        scene.GetElementByName("header").SetText(header);

        System.Action button_listener_f = null; 
        
        // Without a listener the main button acts like the close control. With one,
        // OnButtonPressed runs, which does not close the window itself.
        if (button_listener == null)
        {
            button_listener_f = OnClosePressed;
        }
        else
        {
            button_listener_f = OnButtonPressed;
        }
        
        scene.AddListener("button", button_listener_f);
        scene.AddListener("close", OnClosePressed);
        
        HideItem(show_item);

        scene.AnimateFX(GJGUIScene.FX_APPEAR_FROM_TOP,0.4f);
        GJGUIEngine.CheckModal();
        // Registers CloseImmidiate as the modal dismiss action, so the window can also close
        // without the out animation.
        GJGUIEngine.SetModal(CloseImmidiate);
        Sound.Play(Sound.SND_OPEN_DIALOG);
        
        show_hud_on_close = show_hud;
        // While closing is disabled the close control is hidden, and all three close methods
        // return early.
        if (disable_close)
            scene.GetElementByName("close").visible = false;

        // This scene shows its item icon even when HideItem has just hidden it because show_item
        // is false.
        if (scene_name == "cry_reminder")
        {
            scene.GetElementByName("item_icon").visible = true; 
        }
    }

	public SimpleWindow(string header, string main_text, string button_text, System.Action<SimpleWindow> button_listener = null)
    	:this(header, main_text, button_text, button_listener, false)
    {
    }
    
    public SimpleWindow(string header, string main_text, string button_text, System.Action<SimpleWindow> button_listener, bool show_item)
    	:this(header, main_text, button_text, button_listener, show_item, false)
    {
    }
    
    protected void OnButtonPressed()
    {
        if (show_hud_on_close)
            GameGUI.ShowHUD();
        
        if (b_f != null)
            b_f(this);
    }
    
    /// <summary>
    /// show_item true shows the item panel (background, header, icon, name) and hides the body
    /// text; false does the reverse.
    /// </summary>
    protected void HideItem(bool show_item)
    {
        
        GJGUIElement item_header = scene.GetElementByName("item_header");

        bool item_V = show_item;
        
        scene.GetElementByName("item_back").visible = item_V;
        item_header.visible = item_V;
        
        GJGUIElement item_name = scene.GetElementByName("item_name");
        
        item_V = show_item;
        
        scene.GetElementByName("item_icon").visible = item_V;
        item_name.visible = item_V;

        scene.GetElementByName("text").visible = !show_item;
    }

    /// <summary>
    /// The header is replaced only when it is non-empty, so passing "" keeps whatever the scene
    /// already shows. SetCoin and the other resource setters always overwrite it.
    /// </summary>
    public void SetCri(int n, string item_header)
    {
        scene.GetElementByName("item_name").SetText(n + "");
        scene.GetElementByName("item_icon").SetSprite("res_cri");
        if (item_header != "")
            scene.GetElementByName("item_header").SetText(item_header);
    }

    /// <summary>
    /// Only one reward is shown, in this order: crystals if non-zero (negative counts too), else
    /// the first item by its localized name, else coins only if positive. If none of these applies,
    /// the panel is left untouched.
    /// </summary>
    public void SetGameRes(GameRes res, string txt)
    {
        string res_h = txt;

        if (res.cri != 0)
        {
            SetCri(res.cri, res_h);
            return;
        }
        
        if (res.items.Count > 0)
        {
            SetItem(res_h, res.items[0].GetItem());
            return;
        }

        if (res.coins > 0)
        {
            SetCoin(res.coins, res_h);
            return;
        }
    }

    public void SetCoin(int n, string item_header)
    {
        scene.GetElementByName("item_name").SetText(n + "");
        scene.GetElementByName("item_icon").SetSprite("res_coin2");
        scene.GetElementByName("item_header").SetText(item_header);
    }
    
    public void SetOre(int n, string item_header)
    {
        scene.GetElementByName("item_name").SetText(n + "");
        scene.GetElementByName("item_icon").SetSprite("res_ore");
        scene.GetElementByName("item_header").SetText(item_header);
    }
    
    public void SetWood(int n, string item_header)
    {
        scene.GetElementByName("item_name").SetText(n + "");
        scene.GetElementByName("item_icon").SetSprite("res_wood");
        scene.GetElementByName("item_header").SetText(item_header);
    }
    
    public void SetFood(int n, string item_header)
    {
        scene.GetElementByName("item_name").SetText(n + "");
        scene.GetElementByName("item_icon").SetSprite("res_food");
        scene.GetElementByName("item_header").SetText(item_header);
    }

    public void SetAmber(int n, string item_header)
    {
        scene.GetElementByName("item_name").SetText(n + "");
        scene.GetElementByName("item_icon").SetSprite("res_amber");
        scene.GetElementByName("item_header").SetText(item_header);
    }

    /// <summary>
    /// Shows the first non-zero field in the order cri, coins, food, ore, wood, amber, then the
    /// first item's count. For example, coins 50 with food 10 shows "50" with the coin icon. The
    /// header is always set, even when nothing else matches.
    /// </summary>
    public void SetRes(GameRes res, string item_header)
    {
        scene.GetElementByName("item_header").SetText(item_header);
        if (res.cri != 0) {
            scene.GetElementByName("item_name").SetText(res.cri.ToString());
            scene.GetElementByName("item_icon").SetSprite("res_cri");
        }
        else if (res.coins != 0) {
            scene.GetElementByName("item_name").SetText(res.coins.ToString());
            scene.GetElementByName("item_icon").SetSprite("res_coin2");
        }
        else if (res.food != 0) {
            scene.GetElementByName("item_name").SetText(res.food.ToString());
            scene.GetElementByName("item_icon").SetSprite("res_food");
        }
        else if (res.ore != 0) {
            scene.GetElementByName("item_name").SetText(res.ore.ToString());
            scene.GetElementByName("item_icon").SetSprite("res_ore");
        }
        else if (res.wood != 0) {
            scene.GetElementByName("item_name").SetText(res.wood.ToString());
            scene.GetElementByName("item_icon").SetSprite("res_wood");
        }
        else if (res.amber != 0) {
            scene.GetElementByName("item_name").SetText(res.amber.ToString());
            scene.GetElementByName("item_icon").SetSprite("res_amber");
        }
        else if (res.items.Count != 0) {
            var item = res.items[0];
            scene.GetElementByName("item_name").SetText(item.count.ToString());
            scene.GetElementByName("item_icon").SetSprite(item.GetItem().icon, GJGUIEngine.atlas_dict);
        }
    }
    
    public void HideButton()
    {
        scene.GetElementByName("txt_button").visible = scene.GetElementByName("button").visible = false;
    }
    
    public void SetButtonTxt(string txt)
    {
        scene.GetElementByName("txt_button").SetText(txt);
    }
    
    /// <summary>
    /// A null item leaves the panel unchanged. An empty count shows the item's localized name in
    /// place of a number.
    /// </summary>
    public void SetItem(string header_txt, GameItem item, string count)
    {
        if (item == null)
            return;
        
        scene.GetElementByName("item_header").SetText(header_txt);

        if (count == string.Empty)
            scene.GetElementByName("item_name").SetText(GJL.L(item.name));
        else
            scene.GetElementByName("item_name").SetText(count);
        
        scene.GetElementByName("item_icon").SetSprite(item.icon, GJGUIEngine.atlas_dict);
    }

    public void SetItem(string header_txt, GameItem item)
    {
        SetItem(header_txt, item, string.Empty);
    }

    /// <summary>
    /// Used when another window replaces this one. Unlike CloseImmidiate, it has no null-scene
    /// guard, does not show the HUD and does not notify WindowStacker.
    /// </summary>
    public void CloseImmidiateNoHUD()
    {
        if (SimpleWindow.disable_close)
            return;
        
        GJGUIEngine.RemoveScene(scene);
        scene = null;
        GJGUIEngine.UnsetModal();

        GameScriptEngine.TextIDEvent("simple_window_close");

        Debug.LogWarning("on_close_ = " + on_close_);
        if (on_close_ != null)
            on_close_();

        me = null;
    }

    /// <summary>
    /// The scene null check makes repeat calls harmless, for example from both the modal dismiss
    /// action and the end of the close animation.
    /// </summary>
    public void CloseImmidiate()
    {
        if (SimpleWindow.disable_close || scene == null)
            return;

        Debug.Log("show hud: " + show_hud_on_close);

        GJGUIEngine.RemoveScene(scene);
        scene = null;
        GJGUIEngine.UnsetModal();

        GameScriptEngine.TextIDEvent("simple_window_close");
        // me is cleared before the HUD, stacker and callback run, so a callback that opens a new
        // SimpleWindow will not close this one a second time.
        me = null;

        if (show_hud_on_close)
            GameGUI.ShowHUD();

        WindowStacker.OnClosed();

        Debug.LogWarning("on_close_ = " + on_close_);
        if (on_close_ != null)
            on_close_();
    }

    public void OnClosePressed()
    {
        if (SimpleWindow.disable_close || scene == null)
            return;
        
        Sound.Play(Sound.SND_CLOSE_DIALOG);
        // scene stays set during the 0.4 s out animation; CloseImmidiate runs once the animation
        // completes.
        scene.AnimateFX(GJGUIScene.FX_DISSAPPEAR_TO_BOT,0.4f,CloseImmidiate);
    }

    /// <summary>
    /// Global switch checked by every close path; it also hides the close control on windows opened
    /// while it is set.
    /// </summary>
    public static bool disable_close;

    public static SimpleWindow me;
    public static bool disable_opening_new_windows = false;
}
