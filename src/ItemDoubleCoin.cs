/*
 * A timed bonus that doubles coins by setting the shared Enemy.coinMultiply to 2 on start and on
 * every update, and shows the HUD double-coin effect; stopping restores 1 and hides the effect.
 */
using UnityEngine;

public class ItemDoubleCoin : BonusItem
{

	protected override void OnStartBonus()
	{
		Enemy.coinMultiply = 2;
		_gameManager.InGameHUD.DoubleCoinEffect.SetActive(true);
	}

	protected override void OnStopBonus()
	{
		Enemy.coinMultiply = 1;
        if (_gameManager != null)
        {
            if (_gameManager.InGameHUD != null)
                _gameManager.InGameHUD.DoubleCoinEffect.SetActive(false);
        }
	}

	protected override void OnUpdateBonus(float timeLeft)
	{
		Enemy.coinMultiply = 2;
	}
}
