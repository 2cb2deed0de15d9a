/*
 * Tracks whether this object's renderer is seen by any camera, through Unity's visibility
 * callbacks; the value is false until the first callback.
 */
using UnityEngine;

//玩家是否可看見狀態
public class VisibilityState : MonoBehaviour {
    //玩家是否可看見狀態事件
    private bool _isVisible; 

        public bool IsVisible {
        get { return _isVisible; } 
    }

    //變成可視時
    void OnBecameVisible() {
        _isVisible = true; 
    }

    //變成不可視時
    void OnBecameInvisible() {
        _isVisible = false;
    }
}
