/*
 * Spawn marker carrying per-point settings in SpawnData, plus a shared static defaultData.
 */
using System;

using UnityEngine;

//定義由哪裡來的並生出物件(共用定義)
public class SpawnPoint : MonoBehaviour {

    [Serializable]
    public class SpawnData {
        public Vector3 throwDirection;
        public bool fixedThrow;
        public float lastTime;
        public Enemy.EnemyType[] enemyTypes;
        public bool speificType;
        public bool isHang;

        public float weaponSpeedModify = 1.0f;
    }

    public SpawnData data;

    /// <summary>
    /// One shared instance, so changing its fields changes them for every user.
    /// </summary>
    public static SpawnData defaultData = new SpawnData { throwDirection = Vector3.zero };

    public void Awake() {
        foreach (Transform child in transform) {
            // Destroy takes effect at the end of the frame, so removing children here does not
            // disturb the loop's enumeration.
            Destroy(child.gameObject);
        }
    }
}
