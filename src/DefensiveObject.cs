/*
 * Counts trigger contacts down from lifePoint. At exactly zero it runs the Init callback, if that
 * callback has a Target, and destroys its game object; calling Destroy directly does the same.
 */
using UnityEngine;

public class DefensiveObject : MonoBehaviour {
    public enum Type {
        Bamboo
    }
    
    public Type defensiveObjectType;
    public int lifePoint;
    
    System.Action<DefensiveObject> _onDestroy;
    
    public void Destroy() {
        if (_onDestroy != null && _onDestroy.Target != null) {
            _onDestroy.Invoke(this);
        }
        
        Destroy( gameObject );
    }
    
    void OnTriggerEnter(Collider collider) {
        lifePoint--;
        // A starting lifePoint of 0 or less goes negative and never equals zero, so hits alone do
        // not destroy the object.
        if (lifePoint == 0) {
            Destroy();
        }
    }
    
    public void Init(System.Action<DefensiveObject> onDestroy) {
        _onDestroy = onDestroy;
    }
    
}
