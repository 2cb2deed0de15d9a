/*
 * Doubles score the same way: ScoreTracker.scoreMultiply is held at 2 from start through each
 * update and set back to 1 on stop, with the HUD double-score effect switched on and off
 * alongside.
 */
using UnityEngine;

public class ItemDoubleScore : BonusItem 
{
	protected override void OnStartBonus()
	{
		ScoreTracker.scoreMultiply = 2;
		_gameManager.InGameHUD.DoubleScoreEffect.SetActive(true);
	}

	protected override void OnStopBonus()
	{
		ScoreTracker.scoreMultiply = 1;

        if (_gameManager != null)
        {
            if (_gameManager.InGameHUD != null)
                _gameManager.InGameHUD.DoubleScoreEffect.SetActive(false);
        }
	}

	protected override void OnUpdateBonus(float timeLeft)
	{
		ScoreTracker.scoreMultiply = 2;
	}
}
