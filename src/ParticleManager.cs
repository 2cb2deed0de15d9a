/*
 * Creates visual effects from groups of prefabs keyed by ParticleType. During preloading it
 * instantiates every prefab once at a given position with its audio disabled and hands the
 * instances to the caller's list. At play time CreateEffect finds the group for a type and
 * instantiates either all its prefabs or one chosen at random, returning the new objects.
 */
using System.Collections.Generic;

using UnityEngine;

public class ParticleManager : PreloadObject {
    public ParticleGroup[] particleGroups;

    public override void Preload(Vector3 preloadPos, List<UnityEngine.Object> objs, List<AudioSource> sounds) {
        base.Preload(preloadPos, objs, sounds);

        //迴圈載入每個粒子
        foreach (ParticleGroup pGroup in particleGroups) {
            // Each prefab gets its own instance, so a group with three prefabs adds three objects
            // to objs.
            foreach(GameObject prefab in pGroup.prefabs) {
                //實例化每個粒子到指定位置
                GameObject preloadInstance = Instantiate(prefab, preloadPos, Quaternion.identity) as GameObject;

                //取出音源
                AudioSource[] preloadAudio = preloadInstance.GetComponentsInChildren<AudioSource>(true);

                //將該音源關閉
                foreach (AudioSource audio in preloadAudio) {
                    // Disabled so the preloaded copies make no sound; the sounds list is only
                    // passed on to the base class.
                    audio.enabled = false;
                }
                
                //存入清單中
                objs.Add(preloadInstance);
            }
        }
    }
    //產生特效
    public GameObject[] CreateEffect(ParticleType effectType, Vector3 position) {
        return CreateEffect(effectType, position, Quaternion.identity);
    }

    //依據粒子的位置和角度去產生特效
    public GameObject[] CreateEffect(ParticleType effectType, Vector3 position, Quaternion orientation) {
        ParticleGroup pGroup = null;

        //取得當前特效
        foreach (ParticleGroup group in particleGroups) {
            // Only the first group with a matching type is used; later groups with the same type
            // are never reached.
            if (group.particleType == effectType) {
                pGroup = group;
                break;
            }
        }

        //條件防呆
        if (pGroup == null) {
            // Callers get null, not an empty array, when no group matches. A caller that indexes
            // the result directly relies on the group existing.
            return null;
        }

        List<GameObject> particles = new List<GameObject>();

        if (pGroup.spawnType == SpawnType.All) {

            foreach (GameObject prefab in pGroup.prefabs) {
                GameObject particle = Instantiate(prefab, position, orientation) as GameObject;
                // This hides the object only from the Hierarchy window. The object still exists
                // and runs in the scene, and nothing here destroys it.
                particle.hideFlags = HideFlags.HideInHierarchy;

                particles.Add(particle);
            }
        }
        else {
            // Random.Range with ints excludes the upper bound, so each prefab is equally likely; a
            // Choose group needs at least one prefab.
            GameObject prefab = pGroup.prefabs[Random.Range(0, pGroup.prefabs.Length)];
            GameObject particle = Instantiate(prefab, position, orientation) as GameObject;
            particle.hideFlags = HideFlags.HideInHierarchy;

            particles.Add(particle);
        }

        return particles.ToArray();
    }

    [System.Serializable]
    public class ParticleGroup {
        public ParticleType particleType;
        public SpawnType spawnType;
        public GameObject[] prefabs;
    }

    public enum ParticleType {
        PlayerSpawn,            //玩家生出      
        PlayerGetHit,           //玩家被擊中
        PlayerDeath,            //玩家死亡
        PlayerDodge,            //玩家閃避
        PlayerGetHitRobot,      //玩家(機器人)被擊中
        PlayerComboLevelUpdate, //玩家combo等級更新
        PlayerSuperMove,        //玩家超級技
        PlayerSuperMoveRobot,   //玩家(機器人)超級技
        PlayerIncreaseHealth,   //玩家生命增加
        PlayerGetBonusPoint,    //玩家增加分數
        EnemySpawn,             //敵人生出
        EnemyGetHit,            //敵人被擊中
        EnemyDeath,             //敵人死亡
        ShurikenHitWater,       //飛鏢擊中水
        GetCoin,                //取得金幣
        HittingTreasureChest,   //擊中寶箱
        BombExplosion,          //炸彈爆炸
        BirdDropPoo,            //鳥掉下排泄物
        PooHitGround,           //排泄物摔到地上
        BananaDisappear,        //香蕉消失
        PlayerFell,             //玩家倒下
        SnowBallHitGround,      //雪球打到地上
        SnowBallRolling,        //雪球滾動
        FallingRoofHitGround,   //屋頂掉到地上
        SnowBallHitPlayer,      //雪球打到玩家
        ShurikenDisappear,      //手裡劍消失
        EnemyFireShuriken,      //敵人發射手裡劍
        EnemySuperMove,         //敵人超級技
        KangarooPunch,          //袋鼠打拳
        KangarooDust,            //袋鼠灰塵
    }

    public enum SpawnType {
        All,
        Choose
    }
}
