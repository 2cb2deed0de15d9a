/*
 * Holds inspector-assigned references to a prefab's labels, buttons, sprites, collider, animation
 * and texture, and exposes them read-only. Code such as ConfirmPanel can then set button captions
 * on a panel without searching its hierarchy. Any reference left unassigned in the inspector is
 * returned as null.
 */
using UnityEngine;

public class GenericObject : MonoBehaviour {

	#region Inspector
	[SerializeField]
	private UILabel label;
	
	[SerializeField]
	private UILabel labelB;
	
	[SerializeField]
	private UIButtonMessage buttonA;		
	
	[SerializeField]
	private UIButtonMessage buttonB;		
	
	[SerializeField]
	private UISprite sprite;
	
	[SerializeField]
	private UISprite spriteB;
	
	[SerializeField]
	private Collider objCollider;
	
	[SerializeField]
	private Animation objAnimation;
	#endregion
	#region Inspector	
	[SerializeField]
	private UITexture texture;
	#endregion

	#region Public Accessor
	public Animation ObjAnimation
	{
		get{
			return objAnimation;
		}
	}

	public Collider ObjCollider
	{
		get{
			return objCollider;
		}
	}

	public UILabel Label {
		get {
			return label;
		}
	}
	
	public UILabel LabelB {
		get {
			return labelB;
		}
	}
	
	public UISprite Sprite {
		get {
			return sprite;
		}
	}
	
	public UISprite SpriteB {
		get {
			return spriteB;
		}
	}
	
	public UITexture Texture {
		get {
			return texture;
		}
	}
	
	public UIButtonMessage ButtonA {
		get {
			return buttonA;
		}
	}
	
	public UIButtonMessage ButtonB {
		get {
			return buttonB;
		}
	}
	#endregion
}
