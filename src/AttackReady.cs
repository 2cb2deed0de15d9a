/*
 * Exposes a write-only Value that passes straight to the slider's sliderValue.
 */
using UnityEngine;

public class AttackReady : MonoBehaviour
{
    public float Value
    {
        set
        {
            slider.sliderValue = value;
        }
    }

	[SerializeField]
	private UISlider slider;
}
