/*
 * Character preset asset that sets a player's life, scales its movement, animation and firing
 * values, and sizes its box collider.
 */
using LitJson; 
using UnityEngine;

public class PlayerParameterPreset : ScriptableObject {

    public float maxLife;

    public float speedScaleFactor;
    public float fireRateScaleFactor;

    public float speedRating;
    public float attackSpeedRating;

    public float boundaryHeightAdjust;

    public bool robot;

    public Vector3 center;
    public Vector3 size;

    public GameObject model;
    public string name;
    public GameObject effect;

    public void SetStartLife(Player player) {
        // Sets both current and maximum life, so the player starts at full life.
        player.currentLife = maxLife;
        player.maxLife = maxLife;

    }

    /// <summary>
    /// Scales values in place, so calling it twice compounds. With speedScaleFactor 1.25,
    /// speedStrafe 4 becomes 5 and animSpeedScale 1 becomes 0.8. The player needs a BoxCollider.
    /// </summary>
    public void ApplyPreset(Player player) {
        player.fireRate /= fireRateScaleFactor;

        player.animSpeedDodge *= speedScaleFactor;
        player.animSpeedStrafe *= speedScaleFactor;
        player.animSpeedJump *= speedScaleFactor;

        player.speedJump.x *= speedScaleFactor;
        player.speedStrafe *= speedScaleFactor;
        player.speedDodge *= speedScaleFactor;
        player.animSpeedScale /= speedScaleFactor;

        player.boundaryHeightAdjust = boundaryHeightAdjust;

        player.robot = robot;

        BoxCollider collider = player.GetComponent<BoxCollider>();

        collider.center = center;
        collider.size = size;
    }
}
