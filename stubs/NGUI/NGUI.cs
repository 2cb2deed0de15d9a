// Stand-in for NGUI 2.x as this game's copy has it (widgets, buttons, checkboxes, tweens, tables, panels): kept state and the behaviour the game calls, nothing drawn.
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public class UIWidget : MonoBehaviour
{
    [SerializeField] Color mColor = Color.white;
    [SerializeField] Texture mTexture;
    public int depth;

    public Color color { get { return mColor; } set { mColor = value; } }
    public float alpha { get { return mColor.a; } set { mColor.a = value; } }
    public virtual Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
    /// <summary>
    /// Empty in this stub, so nothing changes; NGUI resizes the widget and snaps it to whole pixels
    /// here.
    /// </summary>
    public virtual void MakePixelPerfect() { }
}

public class UILabel : UIWidget
{
    [SerializeField] string mText = "";

    public string text { get { return mText; } set { mText = value ?? ""; } }
}

public class UIAtlas : MonoBehaviour { }

public class UISprite : UIWidget
{
    [SerializeField] UIAtlas mAtlas;
    [SerializeField] string mSpriteName = "";

    public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
    public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
}

public class UISlicedSprite : UISprite { }
public class UIFilledSprite : UISprite { }
public class UITexture : UIWidget { }
public class UIButton : MonoBehaviour { }

/// <summary>
/// A press runs OnPressed, a release runs OnReleased; a click sends functionName to target with this button's GameObject.
/// </summary>
public class UIButtonMessage : MonoBehaviour
{
    public GameObject target;
    public string functionName;
    public Action OnPressed;
    public Action OnReleased;

    void OnPress(bool isPressed)
    {
        if (!enabled) return;
        Action handler = isPressed ? OnPressed : OnReleased;
        if (handler != null) handler();
    }

    void OnClick()
    {
        // A null target sends nothing here, whereas NGUI's UIButtonMessage falls back to its own
        // GameObject.
        if (enabled && target != null && !string.IsNullOrEmpty(functionName))
            target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}

/// <summary>
/// Only holds its fields in this stub; NGUI's UIImageButton swaps target's sprite between
/// normalSprite and pressedSprite on press.
/// </summary>
public class UIImageButton : MonoBehaviour
{
    public UISprite target;
    public string normalSprite;
    public string pressedSprite;
}

public class UIForwardEvents : MonoBehaviour
{
    public GameObject target;
}

/// <summary>A click toggles it; a radio group (radioButtonRoot) unchecks the others. Set before Start, the value is the start state.</summary>
public class UICheckbox : MonoBehaviour
{
    public delegate void OnStateChange(bool state);

    public UISprite checkSprite;
    public bool startsChecked = true;
    public Transform radioButtonRoot;
    public bool optionCanBeNone;
    public OnStateChange onStateChange;
    [NonSerialized] bool mChecked = true;
    [NonSerialized] bool mStarted;

    public bool isChecked
    {
        get { return mStarted ? mChecked : startsChecked; }
        set
        {
            if (!mStarted) { startsChecked = value; Show(value); return; }
            if (mChecked == value || (!value && radioButtonRoot != null && !optionCanBeNone)) return;
            mChecked = value;
            Show(value);
            if (value && radioButtonRoot != null)
                foreach (UICheckbox other in radioButtonRoot.GetComponentsInChildren<UICheckbox>(true))
                    if (other != this && other.radioButtonRoot == radioButtonRoot && other.mChecked) { other.mChecked = false; other.Show(false); Notify(other, false); }
            Notify(this, value);
        }
    }

    static void Notify(UICheckbox box, bool state) { if (box.onStateChange != null) box.onStateChange(state); }
    void Show(bool state) { if (checkSprite != null) checkSprite.alpha = state ? 1f : 0f; }

    void Start()
    {
        mStarted = true;
        mChecked = startsChecked;
        Show(mChecked);
    }

    void OnClick() { if (enabled) isChecked = !isChecked; }
}

public class UISlider : MonoBehaviour
{
    [SerializeField] float rawValue = 1f;
    public Transform foreground;
    public Vector2 fullSize { get; set; }
    public float sliderValue { get { return rawValue; } set { rawValue = Mathf.Clamp01(value); ForceUpdate(); } }

    /// <summary>
    /// Scales the foreground along x only; NGUI's slider also handles a vertical direction, filled
    /// sprites and a thumb.
    /// </summary>
    public void ForceUpdate()
    {
        if (foreground != null) foreground.localScale = new Vector3(fullSize.x * rawValue, fullSize.y, 1f);
    }
}

/// <summary>Lays its active children out in a column, each below the last by its widgets' height and the padding.</summary>
public class UITable : MonoBehaviour
{
    public Vector2 padding;
    public bool repositionNow;

    /// <summary>
    /// Always sorts by name and stacks one column; NGUI's UITable sorts only when its sorted flag
    /// is set and can lay out several columns.
    /// </summary>
    public void Reposition()
    {
        repositionNow = false;
        float y = 0;
        foreach (Transform child in transform.Cast<Transform>().Where(c => c.gameObject.activeSelf).OrderBy(c => c.name))
        {
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(child);
            child.localPosition = new Vector3(padding.x, y - padding.y, child.localPosition.z);
            y -= b.size.y + padding.y * 2f;
        }
    }

    void LateUpdate() { if (repositionNow) Reposition(); }
}

public class UIGrid : MonoBehaviour
{
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool repositionNow;

    /// <summary>
    /// Always one horizontal row with cellHeight unused; NGUI's UIGrid can also arrange vertically
    /// and wrap after maxPerLine.
    /// </summary>
    public void Reposition()
    {
        repositionNow = false;
        int i = 0;
        foreach (Transform child in transform.Cast<Transform>().Where(c => c.gameObject.activeSelf))
            child.localPosition = new Vector3(cellWidth * i++, 0f, child.localPosition.z);
    }

    void LateUpdate() { if (repositionNow) Reposition(); }
}

public class UIDrawCall : MonoBehaviour
{
    public enum Clipping { None, HardClip, AlphaClip, SoftClip }
}

public class UIPanel : MonoBehaviour
{
    public UIDrawCall.Clipping clipping;
    [SerializeField] Vector4 mClipRange;

    public Vector4 clipRange { get { return mClipRange; } set { mClipRange = value; } }
}

/// <summary>A scrolled view: the drag amount moves the panel's contents across their bounds.</summary>
public class UIDraggablePanel : MonoBehaviour
{
    public Vector2 dragAmount { get; private set; }

    /// <summary>
    /// Only stores the clamped amount and ignores updateScrollbars; NGUI's panel moves its contents
    /// to match, which nothing does here.
    /// </summary>
    public void SetDragAmount(float x, float y, bool updateScrollbars) { dragAmount = new Vector2(Mathf.Clamp01(x), Mathf.Clamp01(y)); }
    public void ResetPosition() { SetDragAmount(0f, 0f, false); }
}

public class UIDragPanelContents : MonoBehaviour
{
    public UIDraggablePanel draggablePanel;
}

public class UICenterOnChild : MonoBehaviour
{
    public GameObject centeredObject { get; private set; }

    /// <summary>Moves the children so that the one at index sits at the centre.</summary>
    public void CenterOnChild(int index)
    {
        if (index < 0 || index >= transform.childCount) return;
        Transform child = transform.GetChild(index);
        Vector3 offset = child.localPosition;
        foreach (Transform t in transform) t.localPosition -= new Vector3(offset.x, offset.y, 0f);
        centeredObject = child.gameObject;
    }
}

public class UIRoot : MonoBehaviour
{
    public bool automatic;
    public int manualHeight = 720;

    public int activeHeight { get { return automatic ? Screen.height : manualHeight; } }
}

public class UICamera : MonoBehaviour
{
    /// <summary>The camera of the first active UICamera.</summary>
    public static Camera mainCamera
    {
        get
        {
            UICamera ui = Object.FindObjectOfType(typeof(UICamera)) as UICamera;
            return ui == null ? null : ui.GetComponent<Camera>();
        }
    }
}

public class Localization : MonoBehaviour
{
    static Localization mInstance;

    public string currentLanguage { get; set; }

    public static Localization instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = Object.FindObjectOfType(typeof(Localization)) as Localization;
                if (mInstance == null) mInstance = new GameObject("_Localization").AddComponent<Localization>();
            }
            return mInstance;
        }
    }
}

public abstract class UITweener : MonoBehaviour
{
    public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }
    public enum Style { Once, Loop, PingPong }
    public delegate void OnFinished(UITweener tween);

    public Method method;
    public Style style;
    public float duration = 1f;
    public float delay;
    public bool ignoreTimeScale = true;
    public GameObject eventReceiver;
    public string callWhenFinished;
    public OnFinished onFinished;
    [NonSerialized] float mFactor;
    [NonSerialized] float mWaited;
    [NonSerialized] float mDirection = 1f;

    public float factor { get { return mFactor; } }

    protected abstract void Sample(float eased);

    /// <summary>
    /// EaseIn and EaseOut are quadratic and EaseInOut a smoothstep here; NGUI uses sine curves, so
    /// in-between values differ, e.g. EaseIn at 0.5 gives 0.25 here and about 0.29 in NGUI.
    /// </summary>
    float Ease(float f)
    {
        switch (method)
        {
            case Method.EaseIn: return f * f;
            case Method.EaseOut: return 1f - (1f - f) * (1f - f);
            case Method.EaseInOut: return f * f * (3f - 2f * f);
            case Method.BounceIn: return 1f - Bounce(1f - f);
            case Method.BounceOut: return Bounce(f);
            default: return f;
        }
    }

    static float Bounce(float f)
    {
        if (f < 1f / 2.75f) return 7.5625f * f * f;
        if (f < 2f / 2.75f) { f -= 1.5f / 2.75f; return 7.5625f * f * f + 0.75f; }
        if (f < 2.5f / 2.75f) { f -= 2.25f / 2.75f; return 7.5625f * f * f + 0.9375f; }
        f -= 2.625f / 2.75f;
        return 7.5625f * f * f + 0.984375f;
    }

    void Update()
    {
        float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        if (mWaited < delay) { mWaited += dt; return; }
        mFactor += mDirection * (duration > 0f ? dt / duration : 1f);
        bool finished = false;
        if (style == Style.Loop && mFactor > 1f) mFactor -= 1f;
        else if (style == Style.PingPong && (mFactor > 1f || mFactor < 0f)) { mFactor = Mathf.Clamp01(mFactor); mDirection = -mDirection; }
        else if (mFactor >= 1f || mFactor <= 0f) { mFactor = Mathf.Clamp01(mFactor); finished = true; }
        Sample(Ease(mFactor));
        if (!finished) return;
        enabled = false;
        if (onFinished != null) onFinished(this);
        if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
            eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
    }

    public void Play(bool forward)
    {
        mDirection = forward ? 1f : -1f;
        enabled = true;
    }

    public void Reset()
    {
        mWaited = 0f;
        mFactor = mDirection > 0f ? 0f : 1f;
        Sample(Ease(mFactor));
    }

    protected static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>() ?? go.AddComponent<T>();
        comp.duration = duration;
        comp.mFactor = 0f;
        comp.mWaited = 0f;
        comp.mDirection = 1f;
        comp.enabled = true;
        return comp;
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void Sample(float f) { transform.localPosition = from + (to - from) * f; }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        TweenPosition comp = Begin<TweenPosition>(go, duration);
        comp.from = go.transform.localPosition;
        comp.to = pos;
        return comp;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void Sample(float f) { transform.localScale = from + (to - from) * f; }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale comp = Begin<TweenScale>(go, duration);
        comp.from = go.transform.localScale;
        comp.to = scale;
        return comp;
    }
}

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    static Color Current(GameObject go)
    {
        UIWidget w = go.GetComponent<UIWidget>();
        if (w != null) return w.color;
        Renderer r = go.GetComponent<Renderer>();
        return r != null ? r.material.color : Color.white;
    }

    protected override void Sample(float f)
    {
        Color c = Color.Lerp(from, to, f);
        UIWidget w = GetComponent<UIWidget>();
        if (w != null) w.color = c;
        else if (renderer != null) renderer.material.color = c;
    }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        TweenColor comp = Begin<TweenColor>(go, duration);
        comp.from = Current(go);
        comp.to = color;
        return comp;
    }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    protected override void Sample(float f)
    {
        UIWidget w = GetComponent<UIWidget>();
        if (w != null) w.alpha = Mathf.Lerp(from, to, f);
    }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha comp = Begin<TweenAlpha>(go, duration);
        UIWidget w = go.GetComponent<UIWidget>();
        comp.from = w != null ? w.alpha : 1f;
        comp.to = alpha;
        return comp;
    }
}

public static class NGUIMath
{
    /// <summary>The box around the widgets below t, in t's own space.</summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform t)
    {
        var widgets = t.GetComponentsInChildren<UIWidget>();
        if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
        Bounds? b = null;
        foreach (UIWidget w in widgets)
            for (int i = 0; i < 4; i++)
            {
                // Counts each widget as a unit square centred on its transform; NGUI uses each
                // widget's own size and pivot.
                Vector3 p = t.InverseTransformPoint(w.transform.TransformPoint(new Vector3((i & 1) - 0.5f, (i >> 1) - 0.5f, 0f)));
                if (b == null) b = new Bounds(p, Vector3.zero);
                else { Bounds x = b.Value; x.Encapsulate(new Bounds(p, Vector3.zero)); b = x; }
            }
        return b.Value;
    }
}

public static class NGUITools
{
    public static void SetActive(GameObject go, bool state) { if (go != null) go.SetActive(state); }
    /// <summary>
    /// Unlike NGUI in play mode, a GameObject is not detached from its parent first, so it stays
    /// among its parent's children until Unity destroys it later in the frame.
    /// </summary>
    public static void Destroy(Object obj) { if (obj != null) Object.Destroy(obj); }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        for (Transform t = go == null ? null : go.transform; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }

    /// <summary>The first active camera that draws the layer.</summary>
    public static Camera FindCameraForLayer(int layer)
    {
        return Object.FindObjectsOfType(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.enabled && (c.cullingMask & (1 << layer)) != 0);
    }

    public static AudioSource PlaySound(AudioClip clip, float volume, float pitch)
    {
        if (clip == null) return null;
        AudioListener listener = Object.FindObjectOfType(typeof(AudioListener)) as AudioListener;
        GameObject host = listener != null ? listener.gameObject : new GameObject("_NGUI Sound");
        AudioSource source = host.GetComponent<AudioSource>() ?? host.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = volume;
        source.pitch = pitch;
        // Play replaces whatever this source was playing; NGUI's PlaySound uses PlayOneShot, so
        // its sounds overlap.
        source.Play();
        return source;
    }
}
