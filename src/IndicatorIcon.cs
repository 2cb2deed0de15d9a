/*
 * Shows or hides the UIWidget on the same object; Awake fetches the widget, so Stop and
 * StartSingleFlash rely on Awake having run.
 */
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class IndicatorIcon : MonoBehaviour
{
	public float coolDownTime;
	public float flickOnTime;
	public float flickOffTime;

    private UIWidget _widget;
	
	public void Stop()
	{
        _widget.enabled = false;
	}

	public void StartSingleFlash()
	{
        _widget.enabled = true;
	}

    void Awake()
    {
        _widget = GetComponent<UIWidget>();
    }
}
