/*
 * Draws an on-screen button that switches the player between normal and accuracy-based attack
 * modes and swaps the fire rate on each switch. Start must run first, because it captures the
 * normal rate and takes the player's parameter presets.
 */
using UnityEngine;

public class AttackModeChanger : MonoBehaviour {

	[SerializeField]
	float accruacyBasedFireRate;
	
	[SerializeField]
	PlayerParameterPreset[] parameterPresets;

	float normalFireRate;

	public Player player;

	void Start () {
		useGUILayout = false;

		normalFireRate = player.fireRate;
		parameterPresets = GetComponent<Player>().ParameterPresets;

	}
	
	void OnGUI()
	{
		if(GUI.Button(new Rect(0, Screen.height * 0.5f - 50, 100, 100), player.AttackMode.ToString()))
		{
			if(player.AttackMode == Player.AttackType.AccuracyBased)
			{
				player.AttackMode = Player.AttackType.NormalAttack;
				// Going back to normal divides the captured rate by the selected player's preset
				// scale factor. For example, 0.5 / 2 gives 0.25.
				player.fireRate = normalFireRate / parameterPresets[GameParameters.Instance.inParameters.selectedPlayer].fireRateScaleFactor;
			}
			else
			{
				player.AttackMode = Player.AttackType.AccuracyBased;
				player.fireRate = accruacyBasedFireRate;
			}
		}
	}
}
