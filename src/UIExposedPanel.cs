/*
 * A UIPanel subclass whose hiding clipRange is backed by its own serialized field and whose
 * clipping always reports AlphaClip and ignores assignments.
 */
using UnityEngine;

public class UIExposedPanel : UIPanel {
	
	[HideInInspector][SerializeField] private Vector4 _clipRange = Vector4.zero;
	
	public new Vector4 clipRange
	{
		get
		{
			return _clipRange;
		}
		set
		{
			_clipRange = value;
		}
	}
	
    public new UIDrawCall.Clipping clipping
    {
        get
        {
            return UIDrawCall.Clipping.AlphaClip;
        }
        set
        {
        }
    }
}
