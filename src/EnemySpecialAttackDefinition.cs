/*
 * Tuning data asset for enemy special attacks: wait times, speeds and spacing for the cannon,
 * shotgun and machine gun, plus values for elite enemies. It holds no logic, so other code reads
 * these fields directly.
 */
using UnityEngine;

public class EnemySpecialAttackDefinition : ScriptableObject {
    //炮台攻擊的等待時間
    public float cannonWaitTime;
    //炮台攻擊的速度
    public float cannonSpeed;

    //霰彈槍等待時間
    public float shotGunWaitTime;
    //霰彈槍射擊的角度
    public float shotGunAngleInterval;
    //霰彈槍速度
    public float shotGunSpeed;

    //機關槍等待時間
    public float machineGunWaitTime;
    //機關槍的間隔時間
    public float machineGunInterval;
    //機關槍速度
    public float machineGunSpeed;
    //機關槍動畫播放速度倍率
    public float machineMachineGunAnimationSpeedScale;

    public float elitePowerUp;

    public float elitePowerUpSpeicalAttack;

    public float cannonScale = 2.0f; 

    public Color eliteColorTint = new Color(1.0f,1.0f,1.0f,1.0f);
}
