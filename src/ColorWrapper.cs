/*
 * Copies color onto the required UIWidget every frame, so this field overrides other changes to
 * the widget's color.
 */
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class ColorWrapper : MonoBehaviour 
{
	private UIWidget mWidget;
	public Color color = Color.white;

	private void Awake()
	{
		mWidget = GetComponent<UIWidget>();
	}

	private void Update()
	{
		mWidget.color = color;
	}
}
