/*
 * Sets the object's x scale each frame, in edit mode too, to the camera's pixel width in UI units
 * minus the border's x.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIPixelStretch : MonoBehaviour
{
    private UIRoot _root;
    private Camera _camera;

    [SerializeField]
    private Vector4 _border;

    public void Init(UIRoot root)
    {
        _root = root;
        _camera = NGUITools.FindCameraForLayer(gameObject.layer);

        Update();
    }

    private void Start()
    {
        _root = NGUITools.FindInParents<UIRoot>(gameObject);
        _camera = NGUITools.FindCameraForLayer(gameObject.layer);

        Update();
    }

    private void Update()
    {
        // Example: an activeHeight of 720 over a 1080-pixel-high rect gives about 0.667, so a
        // 1920-pixel width yields x = 1280 minus the border's x.
        float unitsPerPixel = _root.activeHeight / _camera.pixelRect.height;

        Vector3 currentScale = transform.localScale;
        currentScale.x = _camera.pixelWidth * unitsPerPixel - _border.x;
        transform.localScale = currentScale;
    }
}
