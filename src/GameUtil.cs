/*
 * Static helpers for unscaled waits, NGUI widget visibility, reflection-based member assignment,
 * screen and GUI coordinate conversion, parenting, layers, random picks and time formatting.
 * SetValue resolves its path through GetFirstChild, the Instantiate overloads and the string
 * SetLayer route through the int SetLayer, and GetNGUIHeight builds on GetNGUIRatio.
 */
using System;
using System.Collections;
using UnityEngine;

public static class GameUtil
{
    /// <summary>
    /// Elapsed time comes from realtimeSinceStartup, so the wait still ends when Time.timeScale is
    /// 0. Any positive duration yields at least once, and 0 or less returns without yielding.
    /// </summary>
    public static IEnumerator WaitIgnoreTimeScale(float seconds)
    {
        float startTime = Time.realtimeSinceStartup;
        float currentTime = 0;
        while (currentTime < seconds)
        {
            currentTime = Time.realtimeSinceStartup - startTime;
            yield return null;
        }
    }

    public static void SetInactiveOff(params UIWidget[] widgets)
    {
        foreach (var widget in widgets)
        {
            NGUITools.SetActive(widget.gameObject, false);
        }
    }

    /// <summary>
    /// Leaves each widget active but fully transparent, whereas SetInactiveOff deactivates the
    /// object.
    /// </summary>
    public static void SetActiveOff(params UIWidget[] widgets)
    {
        foreach (var widget in widgets)
        {
            NGUITools.SetActive(widget.gameObject, true);
            widget.alpha = 0;
        }
    }

    /// <summary>
    /// Expects exactly one dot, as in "Panel/Label.text". Each slash-separated token is a
    /// case-insensitive, depth-first substring match from the previous hit, not an exact name. Bad
    /// input, a missing child, component or member all return silently. Instance fields, public or
    /// not, are tried before properties.
    /// </summary>
    public static void SetValue<TargetType>(GameObject root, object value, string fieldString) where TargetType : MonoBehaviour
    {
        var splittedFieldString = fieldString.Split('.');
        if (splittedFieldString.Length != 2)
        {
            return;
        }

        var pathOfChild = splittedFieldString[0];
        var fieldOrPropertyName = splittedFieldString[1];

        var pathOfChildTokens = pathOfChild.Split('/');
        var childTransform = GetFirstChild(root.transform, pathOfChildTokens[0]);

        if (pathOfChildTokens.Length > 1 && childTransform != null)
        {
            for (var i = 1; i < pathOfChildTokens.Length; i++)
            {
                childTransform = GetFirstChild(childTransform, pathOfChildTokens[i]);

                if (childTransform == null)
                {
                    return;
                }
            }

        }
        else if (childTransform == null)
        {
            return;
        }

        var targetComponent = childTransform.GetComponent(typeof(TargetType)) as TargetType;
        if (targetComponent == null)
        {
            return;
        }

        var fieldInfo = targetComponent.GetType().GetField(fieldOrPropertyName,
                                                           System.Reflection.BindingFlags.Public |
                                                           System.Reflection.BindingFlags.NonPublic |
                                                           System.Reflection.BindingFlags.Instance);
        if (fieldInfo == null)
        {
            var propertyInfo = targetComponent.GetType().GetProperty(fieldOrPropertyName,
                                                                     System.Reflection.BindingFlags.Public |
                                                                     System.Reflection.BindingFlags.NonPublic |
                                                                     System.Reflection.BindingFlags.Instance);
            if (propertyInfo == null)
            {
                return;
            }

            propertyInfo.SetValue(targetComponent, value, null);
            return;
        }

        fieldInfo.SetValue(targetComponent, value);
        return;
    }
    
    public static void MoveZAxis(Transform pos, float z, Space space = Space.World)
    {
        if (space == Space.World)
        {
            var worldPos = pos.position;
            worldPos.z = z;
            pos.position = worldPos;
        }
        else
        {
            var localPos = pos.localPosition;
            localPos.z = z;
            pos.localPosition = localPos;
        }
    }

    public static void MoveYAxis(Transform pos, float y)
    {
        var worldPos = pos.position;
        worldPos.y = y;
        pos.position = worldPos;
    }

    /// <summary>
    /// Divides by the screen size and forces z to 1, so on 1920 by 1080, (960, 540, z) becomes
    /// (0.5, 0.5, 1). ScreenExpandVector reverses this for x and y.
    /// </summary>
    public static Vector3 ScreenNormalizeVector(Vector3 vector)
    {
        return new Vector3(vector.x / Screen.width, vector.y / Screen.height, 1);
    }

    public static Vector3 ScreenExpandVector(Vector3 vector)
    {
        return new Vector3(vector.x * Screen.width, vector.y * Screen.height, 1);
    }

    public static bool GetSSPos(Camera camera, Vector3 pos, out Vector3 ssPos)
    {
        ssPos = camera.WorldToScreenPoint(pos);
        // WorldToScreenPoint stores depth in z, so false means the point is behind or on the
        // camera plane.
        return ssPos.z > 0;
    }

    public static Rect GetCenteredRect(Camera camera, Vector3 worldPos, float width, float height)
    {
        var ssPos = camera.WorldToScreenPoint(worldPos);
        // Screen points count y from the bottom, GUI rects from the top. With height 1080 and y
        // 100, y becomes 980, and a 20-high rect starts at 970.
        ssPos.y = Screen.height - ssPos.y;
        return new Rect(ssPos.x - width * 0.5f, ssPos.y - height * 0.5f, width, height);
    }

    public static Rect GetCenteredRect(Vector3 worldPos, float width, float height)
    {
        var ssPos = Camera.main.WorldToScreenPoint(worldPos);
        ssPos.y = Screen.height - ssPos.y;
        return new Rect(ssPos.x - width * 0.5f, ssPos.y - height * 0.5f, width, height);
    }

    public static Rect GetCenteredRect(Vector3 worldPos, float width, float height, float offsetY)
    {
        var ssPos = Camera.main.WorldToScreenPoint(worldPos);
        // offsetY is added after the flip, so a positive value moves the rect down the screen.
        ssPos.y = Screen.height - ssPos.y + offsetY;
        return new Rect(ssPos.x - width * 0.5f, ssPos.y - height * 0.5f, width, height);
    }

    public static Rect GetCenteredRect(float width, float height)
    {
        return GetCenteredRect(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f), width, height);
    }

    public static Rect GetCenteredRect(Vector2 pivot, float width, float height)
    {
        return new Rect(pivot.x - width * 0.5f, pivot.y - height * 0.5f, width, height);
    }

    public enum DisplayType
    {
        SD,
        Retina,
        IPad,
        IPadRetina
    }

    /// <summary>
    /// Only an exact 480 by 320 screen gives SD. Every other size, portrait 320 by 480 included,
    /// gives IPadRetina, so Retina and IPad are never returned.
    /// </summary>
    public static DisplayType ScreenType
    {
        get
        {
            if (Screen.height == 320 && Screen.width == 480 || Screen.width == 480 && Screen.height == 320)
            {
                return DisplayType.SD;
            }
            else // iPad retina only 
            {
                return DisplayType.IPadRetina;
            }
        }
    }

    /// <summary>
    /// A 480 by 320 screen gives 2. Otherwise a dpi above 100 gives 1, and anything else, including
    /// a dpi of 0, gives 2.
    /// </summary>
    public static float Ratio
    {
        get
        {
            if (Screen.height == 320 && Screen.width == 480 || Screen.width == 480 && Screen.height == 320)
            {
                return 2f;
            }
            if (Screen.dpi > 100)
            {
                return 1f;
            }
            else
            {
                return 2f;
            }
        }
    }

    /// <summary>
    /// Scales values tuned for a 0.02 second fixed step: 1 at 0.02, 2 at 0.01, 0.5 at 0.04.
    /// </summary>
    public static float PhysicsMultiplier
    {
        get
        {
            return 0.02f / Time.fixedDeltaTime;
        }
    }

    /// <summary>
    /// Depth-first: each child is tested before its descendants, and a child's whole subtree before
    /// later siblings. A name matches if it contains the text, ignoring case, so "Bar" finds
    /// "HealthBarBg". parent itself is never tested, and null means no match.
    /// </summary>
    public static Transform GetFirstChild(Transform parent, string name)
    {
        foreach (Transform child in parent)
        {
            if (child.name.IndexOf(name, StringComparison.OrdinalIgnoreCase) != -1)
            {
                return child;
            }
            if (child.childCount > 0)
            {
                var t = GetFirstChild(child, name);
                if (t != null)
                {
                    return t;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Builds a square 2*scale wide in the XZ plane at y 0, centered on the origin, with UVs from 0
    /// to 1. Both triangles wind clockwise seen from above, so it faces +Y.
    /// </summary>
    public static Mesh GenerateQuad(float scale)
    {
        return new Mesh
        {
            vertices = new[]
                       {
                           new Vector3(-scale, 0, -scale),
                           new Vector3(scale, 0, -scale),
                           new Vector3(-scale, 0, scale),
                           new Vector3(scale, 0, scale)
                       },
            uv = new[]
                 {
                     new Vector2(0, 0),
                     new Vector2(1, 0),
                     new Vector2(0, 1),
                     new Vector2(1, 1)
                 },
            triangles = new[]
                        {
                            2, 1, 0, 2, 3, 1
                        }
        };
    }

    public static void Attach(Transform parent, Transform child, bool normalizeScale = false)
    {
        Attach(parent.gameObject, child.gameObject, normalizeScale);
    }

    public static void Attach(GameObject parent, GameObject child, bool normalizeScale = false)
    {
        // Assigning parent keeps the world transform, so without normalizeScale the local scale
        // adapts to keep the world size. Position and rotation are then reset onto the parent.
        child.transform.parent = parent.transform;
        child.transform.localPosition = Vector3.zero;
        child.transform.localRotation = Quaternion.identity;
        if (normalizeScale)
            child.transform.localScale = Vector3.one;
    }

    public static void AlignWorldPos(Camera nguiCamera, Transform trans, Vector3 worldPos, float z)
    {
        // Maps the point through Camera.main's viewport into the NGUI camera's world, so trans
        // overlays it on screen. z is then fixed.
        var vp = Camera.main.WorldToViewportPoint(worldPos);
        var finalPos = nguiCamera.ViewportToWorldPoint(vp);
        finalPos.z = z;
        trans.position = finalPos;
    }

    public static void SetLayer(GameObject gameObject, string layer)
    {
        SetLayer(gameObject, LayerMask.NameToLayer(layer));
    }

    public static void SetLayer(GameObject gameObject, int layer)
    {
        // Includes the object itself but skips inactive descendants, which keep their old layer.
        var trans = gameObject.GetComponentsInChildren<Transform>();
        foreach (var tr in trans)
        {
            tr.gameObject.layer = layer;
        }
    }

    public static GameObject Instantiate(UnityEngine.Object original, int layer = -1)
    {
        var obj = UnityEngine.Object.Instantiate(original) as GameObject;
        if (layer != -1)
        {
            SetLayer(obj, layer);
        }
        return obj;
    }

    public static T Instantiate<T>(UnityEngine.Object original, int layer = -1) where T : MonoBehaviour
    {
        var t = UnityEngine.Object.Instantiate(original) as T;
        if (layer != -1)
        {
            SetLayer(t.gameObject, layer);
        }
        return t;
    }

    public static IEnumerator DelayedFrameAction(Action action)
    {
        yield return null;
        action();
    }

    public static T GetRandomElement<T>(T[] arr)
    {
        if (arr == null || arr.Length == 0) return default(T);
        // The int Range excludes its max, so every index from 0 to Length-1 can be picked.
        return arr[UnityEngine.Random.Range(0, arr.Length)];
    }

    public static T[] RandomizeArray<T>(T[] origin)
    {
        // Fisher–Yates shuffle done in place, so the returned array is origin itself.
        System.Random rng = new System.Random();
        int n = origin.Length;
        while (n > 1)
        {
            n--;
            int k = rng.Next(n + 1);
            T value = origin[k];
            origin[k] = origin[n];
            origin[n] = value;
        }
        return origin;
    }

    public static T GetRandomWithProb<T>(T[] arr, params float[] probs)
    {
        float sum = 0;
        foreach (var f in probs)
        {
            sum += f;
        } 
        // rnd lies in [0, sum], and weights are subtracted until one exceeds it. With probs 1 and
        // 3, sum 4 and rnd 2.5 skip index 0 (1.5 left) and pick index 1. rnd equal to sum falls
        // through to the last return. arr needs at least probs.Length items.
        float rnd = UnityEngine.Random.value * sum;
        for (int i = 0; i < probs.Length; i++)
        {
            if (rnd < probs[i])
            {
                return arr[i];
            }
            else
            {
                rnd -= probs[i];
            }
        }
        return arr[probs.Length - 1];
    }

    public static string FormatTime(float time)
    {
        // Negative input shows as 00:00, and minutes are not capped at 59, so 125.7 becomes
        // "02:05".
        float clampedTime = Mathf.Clamp(time, 0, float.MaxValue);
        return Mathf.FloorToInt(clampedTime / 60).ToString("00") + ":" + Mathf.FloorToInt(clampedTime % 60).ToString("00");
    }

    public static float GetNGUIRatio(GameObject root, float size)
    {
        var uiRoot = NGUITools.FindInParents<UIRoot>(root);
        var camIngameHud = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("InGameHud"));
        // Converts pixels to NGUI units: activeHeight 720 on a 1440-pixel camera gives 0.5 per
        // pixel, so 100 pixels become 50.
        return uiRoot.activeHeight / camIngameHud.pixelRect.height * size;
    }

    public static float GetNGUIHeight(GameObject root)
    {
        var camIngameHud = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("InGameHud"));
        // The camera height cancels out, so this returns the UI root's activeHeight.
        return GetNGUIRatio(root, camIngameHud.pixelHeight);
    }
}
