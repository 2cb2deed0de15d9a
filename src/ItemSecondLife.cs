/*
 * Grants one extra restart when the bonus starts, clamped to 0 through GameParameters.maxRestart,
 * so a count already at the maximum stays there; stop and update do nothing.
 */
using UnityEngine;

public class ItemSecondLife : BonusItem
{
	protected override void OnStartBonus()
	{
		GameParameters.Instance.inParameters.numOfRestart += 1;
		GameParameters.Instance.inParameters.numOfRestart = Mathf.Clamp(GameParameters.Instance.inParameters.numOfRestart, 0, GameParameters.maxRestart);
	}

	protected override void OnStopBonus()
	{
	}

	protected override void OnUpdateBonus(float timeLeft)
	{
	}
}
