/*
 * Animates a two-slider gauge where one slider jumps to a new value and the other catches up after
 * a pause. In forward mode SetGaugeBar moves the background and the foreground fills up to it. In
 * reverse mode it moves the foreground, and the background drains down to it. The UpdateGaugeBar
 * loop starts in Start and runs for the object's life, with _inFill switching between waiting and
 * moving.
 */
using UnityEngine;
using System.Collections;

public class UIGauge : MonoBehaviour
{
    public UISlider sliderBackGround;      
    public UISlider sliderForeGround;
    
    protected bool _inFill = false;          
 
    public float waitSecond = 0.5f; //delay time when fill
    public float fillSpeed = 0.3f;   //speed of filling

    public bool isForward = true;
   
    protected void Start() 
    {
        StartCoroutine(UpdateGaugeBar());
    }
	
	public void ClearGaugeBar()
	{
		// A forward gauge empties to 0, and a reverse gauge resets to full at 1.
		if (isForward)
		{
        	sliderBackGround.sliderValue = 0;
        	sliderForeGround.sliderValue = 0;
		}
		else
		{
			sliderBackGround.sliderValue = 1;
        	sliderForeGround.sliderValue = 1;			
		}
	}

    /// <summary>
    /// Sets both sliders at once and skips the catch-up animation.
    /// </summary>
    public void ForceSetGaugeBar(float newValue)
    {
        sliderBackGround.sliderValue = newValue;
        sliderForeGround.sliderValue = newValue;
    }

    public void SetGaugeBar(float newValue)
    {
        if (isForward)
        {
            sliderBackGround.sliderValue = newValue;
        }
        else
        {
            sliderForeGround.sliderValue = newValue;
        }
    }

    protected IEnumerator UpdateGaugeBar()
    {
        while (true)
        {
            if (_inFill)
            {
                if (isForward)
                {
                    // With the defaults, a background at 0.8 and foreground at 0.5 waits 0.5 s,
                    // then gains 0.3 per second for about one second, and snaps equal once it
                    // reaches the background.
                    if (sliderForeGround.sliderValue < sliderBackGround.sliderValue)
                    {
                        sliderForeGround.sliderValue += fillSpeed * Time.deltaTime;
                    }
                    else
                    {
                    	sliderForeGround.sliderValue = sliderBackGround.sliderValue;
                        _inFill = false;
                    }

                    yield return new WaitForEndOfFrame();
                }
                else
                {
                    if (sliderBackGround.sliderValue > sliderForeGround.sliderValue)
                    {
                        sliderBackGround.sliderValue -= fillSpeed * Time.deltaTime;
                    }
                    else
                    {
                    	sliderBackGround.sliderValue = sliderForeGround.sliderValue;
                        _inFill = false;
                    }

                    yield return new WaitForEndOfFrame();
                }
            }
            else if (isForward)
            {
                // The pause starts only when the foreground lags; otherwise the two sliders are
                // forced equal, so a drop in a forward gauge shows at once.
                if (sliderBackGround.sliderValue > sliderForeGround.sliderValue)   
                {   
                    yield return new WaitForSeconds(waitSecond);
                    _inFill = true; 
                }  
                else 
                {
                    sliderForeGround.sliderValue = sliderBackGround.sliderValue;
                    _inFill = false;
                }
            }
            else
            {
                if (sliderForeGround.sliderValue < sliderBackGround.sliderValue)   
                {   
                    yield return new WaitForSeconds(waitSecond);
                    _inFill = true; 
                }  
                else 
                {
                    sliderBackGround.sliderValue = sliderForeGround.sliderValue;
                    _inFill = false;
                }
            }

            yield return new WaitForEndOfFrame();
        }
    }

}
