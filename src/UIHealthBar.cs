/*
 * A gauge whose full width can be rescaled. Awake records the original slider width and background
 * x-scale, so it must run before SetNewFullSize. SetNewFullSize multiplies both by percent (0.5
 * halves them) and forces the sliders to redraw.
 */
using UnityEngine;

public class UIHealthBar : UIGauge
{
    public Transform backGround;

    protected float _originWidth;
    protected float _originWidthBkg;

    protected void Awake()
    {
        _originWidth = sliderBackGround.fullSize.x;
        _originWidthBkg = backGround.transform.localScale.x;
    }

    public void SetNewFullSize(float percent)
    {
        sliderBackGround.fullSize = new Vector2(_originWidth * percent, sliderBackGround.fullSize.y);
        sliderForeGround.fullSize = new Vector2(_originWidth * percent, sliderForeGround.fullSize.y);

        backGround.transform.localScale = new Vector3(_originWidthBkg * percent, backGround.transform.localScale.y, backGround.transform.localScale.z);

        sliderBackGround.ForceUpdate();
        sliderForeGround.ForceUpdate();
    }
}
