/*
 * Follows the player at a fixed height and offset, and twists its view as the player drifts
 * sideways. Set must be called before LateUpdate does anything. SetToPlayer is an editor menu
 * action that snaps the camera once.
 */
using UnityEngine;

public class SmoothCamera : MonoBehaviour
{
	[SerializeField]
	float rotateAmount = 20;

	[SerializeField]
	Vector3 vel;
	[SerializeField]
	Vector3 offset;
	
	Transform _target;
	Vector3 _actualOffset;
	float _yPos;
	Vector3 _startPos;
	float _twistScale = 0.5f;
	bool _hasInit;

	[ContextMenu("SetToPlayer")]
	public void SetToPlayer ()
	{
		Player player = (Player)FindObjectOfType (typeof(Player));
		var pos = player.transform.position;
		_actualOffset = player.transform.TransformDirection (offset);
		pos.y = transform.position.y;
		transform.position = pos + _actualOffset;

		transform.rotation = Quaternion.LookRotation (-player.transform.forward);
	}
	
	public void Set (GameManager manager)
	{
		float sizeX = manager.LevelSettings.stageBounds.bounds.size.x;
		// Twist in degrees per unit of sideways drift. A rotateAmount of 20 over a 40-wide stage
		// gives 0.5.
		_twistScale = rotateAmount /sizeX;

		_target = manager.Player.transform;
		_actualOffset = _target.TransformDirection (offset);

		// Only the first Set records the camera height and start position, so later calls keep the
		// original reference.
		if (!_hasInit) {
			_hasInit = true;
			_yPos = transform.position.y;
			_startPos = _target.position;
		}
	}


	public void LateUpdate()
	{
		if (_target != null && Time.timeScale != 0) {
			var pos = _target.position;
			pos.y = _yPos;
			// The smooth time is scaled by timeScale so the follow lag stays about constant in
			// real time during slow motion.
			transform.position = Vector3.SmoothDamp (transform.position, pos + _actualOffset, ref vel, 0.5f * Time.timeScale);
			// Pass the camera position to shaders.
			Shader.SetGlobalVector ("CameraWorldPos", camera.transform.position);

			var cross = Vector3.Cross (-_target.forward, _startPos - transform.position + _actualOffset);

			var angleRot = Quaternion.AngleAxis (cross.y * _twistScale, Vector3.up);
			transform.forward = angleRot * -_target.forward;
		}
	}
}
