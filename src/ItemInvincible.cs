/*
 * Makes the player invincible for the bonus time. It ignores collisions between the Player and
 * Weapon Enemy layers, sets the invincible flag and swaps to invShader; stopping restores the
 * collisions, the flag and normalShader.
 */
using UnityEngine;

public class ItemInvincible : BonusItem
{
	public Shader invShader;
	public Shader normalShader;

	protected override void OnStartBonus()
	{
		Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Weapon Enemy"), true);
		_gameManager.Player.invincible = true;
		_gameManager.Player.SetShader(invShader);
		_gameManager.Player.SetMaterialFloat("_Flicker", 0);
	}

	protected override void OnStopBonus()
	{
		Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Weapon Enemy"), false);
		_gameManager.Player.invincible = false;
		_gameManager.Player.SetShader(normalShader);
		_gameManager.Player.SetMaterialFloat("_Flicker", 0);
	}

	protected override void OnUpdateBonus(float timeLeft)
	{
		Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Weapon Enemy"), true);
		_gameManager.Player.invincible = true;
		// In the last three seconds _Flicker is set to 1 as a warning; start and stop both reset
		// it to 0.
		if (timeLeft < 3)
		{
			_gameManager.Player.SetMaterialFloat("_Flicker", 1);
		}
	}

}
