/*
 * Enums for tween play direction, whether to enable an object before playing, and whether to
 * disable it after forward or reverse play.
 */
using UnityEngine;

namespace AnimationOrTween
{
	public enum Direction
	{
		Reverse		= -1,
		Toggle		= 0,
		Forward		= 1,
	}
	
	public enum DisableCondition
	{
		DisableAfterReverse      = -1,
		DoNotDisable             = 0,
		DisableAfterForward      = 1,
	}
	
	public enum EnableCondition
	{
		DoNothing				= 0,
		EnableThenPlay			= 1,
	}
}
