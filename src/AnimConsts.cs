/// <summary>
/// Defines public string constants, one per movement or combat state (idle, attack, dodges,
/// strafes, jumps, hit, walks, fell and three rope states). Referencing them instead of literals
/// keeps each string spelled one way across every caller.
/// </summary>
public class AnimConsts
{
	public const string IDLE = "idle";
	public const string ATTACK = "attack";
	public const string DODGE_RIGHT = "dodge right";
	public const string DODGE_LEFT = "dodge left";
	public const string STRAFE_LEFT = "strafe left";
	public const string STRAFE_RIGHT = "strafe right";
	public const string JUMP_UP = "jump up";
	public const string JUMP_LEFT = "jump left";
	public const string JUMP_RIGHT = "jump right";
	public const string SPECIAL = "special";
	public const string HIT = "hit";
	public const string WALK_LEFT = "walk left";
	public const string WALK_RIGHT = "walk right";
	public const string FELL = "fell";
	public const string ROPE_ATTACK = "rope attack";
	public const string ROPE_IDLE = "rope idle";
	public const string ROPE_HIT = "rope hit";
}
