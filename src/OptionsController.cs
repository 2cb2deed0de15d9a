/*
 * Menu screen that springs its main panel in on Enter and out on Leave.
 */
using UnityEngine;

public class OptionsController : BaseMenuController 
{
	[SerializeField]
	private GameObject panelMain;

	public override void Enter()
	{
		SpringIn(panelMain, null);
	}

	public override void Leave()
	{
		SpringOut(panelMain, null);
	}
}
