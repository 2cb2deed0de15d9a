/*
 * Base for screen panels: AttachToUI parents the object to its layer's camera, then offsets it
 * along local Z.
 */
using UnityEngine;

public class StaticUI : MonoBehaviour {
	
	protected void AttachToUI(float zPos = 0) {
		Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);
        GameUtil.Attach(cam.transform, transform, true);
		GameUtil.MoveZAxis(transform, zPos, Space.Self);
	}
}
