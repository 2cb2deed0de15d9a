/*
 * Sizes the required UIPanel's clip range from the camera's pixel rect, converted to the UIRoot's
 * virtual units. Start finds a parent UIRoot and Camera and refreshes only when a UIRoot exists.
 * ForceRefresh stores new clip values and recomputes at once.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(UIPanel))]
public class PanelClipScaler : MonoBehaviour
{
	#region inspector field field
	[SerializeField] private Vector2 baseResolution = new Vector2(960, 640);
	/// <summary>
	/// x and y pass through as the clip center, and z and w are subtracted from the computed width
	/// and height.
	/// </summary>
	[SerializeField] private Vector4 clipSize;
	#endregion

	public Vector4 ClipSize
	{
		get { return clipSize; }
	}

	public void ForceRefresh(Vector4 pos)
	{
		clipSize = pos;
		Refresh();
	}

	private void Start()
	{
		Init();
	}

	private void Init()
	{
		root = NGUITools.FindInParents<UIRoot>(gameObject);
		panel = GetComponent<UIPanel>();
		targetCamera = NGUITools.FindInParents<Camera>(gameObject);

		if (root != null)
		{
			Refresh();
		}
	}

	private void Refresh()
	{
		var screenScale = root.activeHeight / targetCamera.pixelRect.height;

		var xScale = (targetCamera.pixelRect.width / baseResolution.x) * screenScale;
		var yScale = (targetCamera.pixelRect.height / baseResolution.y) * screenScale;

		// baseResolution cancels out, so width is pixelWidth*screenScale - z and height is
		// activeHeight - w. For activeHeight 640 on a 1136x640 camera this gives 1136 - z by 640 -
		// w.
		var size = new Vector4(clipSize.x, clipSize.y, baseResolution.x * xScale - clipSize.z, baseResolution.y * yScale - clipSize.w);

		panel.clipRange = size;
	}

	private void Update()
	{
		// Outside play mode it refreshes every frame so the editor preview follows resolution
		// changes; as in Init, only under a UIRoot.
		if (!Application.isPlaying && root != null)
		{
			Refresh();
		}
	}

	private UIPanel panel;
	private UIRoot root;
	private Camera targetCamera;
}
