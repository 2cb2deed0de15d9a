/*
 * While its roof is Falling, disables itself on touching a player who isn't invincible and reports
 * the hit, so a fall damages once; otherwise it stays off.
 */
using UnityEngine;

public class FallingRoofCollider : MonoBehaviour {
	public FallingRoof fallingRoof;
	
	private GameManager _gameManager;
	
	public void Init (GameManager gameManager)
	{
		_gameManager = gameManager;
	}
	
	
	protected void LateUpdate ()
	{		
		if (fallingRoof.FallingRoofStatus == FallingRoof.Status.Falling)
		{
			if (this.collider.bounds.Intersects(this._gameManager.Player.collider.bounds)
				&& !_gameManager.Player.invincible)
			{
				this.collider.enabled = false;
				fallingRoof.OnPlayerHit(_gameManager.Player);
			}
		}
		else
		{
			collider.enabled = false;
		}
	}
}
