/*
 * Holds inspector-assigned prefabs and maps enemy, defensive-object, bonus-item and shuriken type
 * enums to them through serializable pair classes. Lookups scan the matching array with
 * Array.Find, so the first entry with a given type wins. Preload overrides the base hook: it
 * instantiates the shuriken, enemy-shuriken, enemy and ramen prefabs at the given position and
 * appends them to the caller's list. Audio sources on GameObject copies are switched off so they
 * stay silent.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ActiveObjectManager : PreloadObject
{
    [SerializeField]
    private Ramen ramenPrefab;

    [SerializeField]
    private Coin coinPrefab;

    [SerializeField]
    private ShurikenPrefab[] shurikenPrefabs;

    [SerializeField]
    private ShurikenPrefab[] enemyShurikenPrefabs;

    [SerializeField]
    private EnemyPrefab[] enemyPrefabs;

    [SerializeField]
    private DefensiveObjectPrefab[] defensiveObjectPrefabs;

    [SerializeField]
    private BonusItemPrefab[] bonusItemPrefabs;

    [Serializable]
    public class EnemyPrefab
    {
        public Enemy.EnemyType enemyType;
        public GameObject enemyPrefab;
    }

    [Serializable]
    public class DefensiveObjectPrefab
    {
        public DefensiveObject.Type type;
        public GameObject defensiveObjectPrefab;
    }
 
    [Serializable]
    public class BonusItemPrefab
    {
        public BonusItem.BonusType bonusItemType;
        public BonusItem bonusItemPrefab;
    }

    [Serializable]
    public class ShurikenPrefab
    {
        /// <summary>
        /// Looked up by GetShurikenModelKey and GetShurikenPrefab when the entry sits in
        /// shurikenPrefabs.
        /// </summary>
        public Shuriken.ShurikenType shurikenType;
        public string modelKey;
        public Shuriken shurikenPrefab;
    }

    public Ramen RamenPrefab
    {
        get
        {
            return ramenPrefab;
        }
    }
    public Coin CoinPrefab
    {
        get
        {
            return coinPrefab;
        }
    }


    /// <summary>
    /// Array.Find returns the first entry whose type matches; if none matches it returns null and
    /// reading enemyPrefab throws a NullReferenceException. The other prefab getters below follow
    /// the same pattern.
    /// </summary>
    public GameObject GetEnemyPrefab(Enemy.EnemyType enemyType)
    {
        return Array.Find(enemyPrefabs, item => item.enemyType == enemyType).enemyPrefab;
    }

    public GameObject GetDefensiveObjectPrefab(DefensiveObject.Type defensiveObjectType)
    {
        return Array.Find(defensiveObjectPrefabs, item => item.type == defensiveObjectType).defensiveObjectPrefab;
    }

    public string GetShurikenModelKey(Shuriken.ShurikenType shurikenType)
    {
        var item = Array.Find(shurikenPrefabs, prefab => prefab.shurikenType == shurikenType);

        // Unlike the other lookups, a missing type yields string.Empty instead of an exception.
        return item != null ? item.modelKey : string.Empty;
    }

    public Shuriken GetShurikenPrefab(Shuriken.ShurikenType shurikenType)
    {
        return Array.Find(shurikenPrefabs, item => item.shurikenType == shurikenType).shurikenPrefab;
    }

    public Shuriken GetEnemyShurikenPrefab(Shuriken.ShurikenType shurikenType)
    {
        return Array.Find(enemyShurikenPrefabs, item => item.shurikenType == shurikenType).shurikenPrefab;
    }

    public BonusItem GetBonusItemPrefab(BonusItem.BonusType bonusItemType)
    {
        return Array.Find(bonusItemPrefabs, item => item.bonusItemType == bonusItemType).bonusItemPrefab;
    }

    /// <summary>
    /// Each created instance is added to objs in array order: player shurikens, enemy shurikens,
    /// enemies, then the ramen.
    /// </summary>
    public override void Preload(Vector3 preloadPos, List<UnityEngine.Object> objs, List<AudioSource> sounds)
    {
        // Instantiate returns the prefab's own type, so only GameObject prefabs, such as the enemy
        // entries, reach the audio block; passing true to GetComponentsInChildren also reaches
        // inactive children.
        Func<UnityEngine.Object, UnityEngine.Object> instantiate = delegate(UnityEngine.Object prefab)
        {
            var createdObj = Instantiate(prefab, preloadPos, Quaternion.identity);

            var go = createdObj as GameObject;
            if (go != null)
            {
                //sound は初期化時に鳴ってしまう
                var soundSources = go.GetComponentsInChildren<AudioSource>(true);
                foreach (var soundSource in soundSources)
                {
                    soundSource.enabled = false;
                }
            }

            return createdObj;
        };
    
        foreach (var item in shurikenPrefabs)
        {
            objs.Add(instantiate(item.shurikenPrefab));
        }

        foreach (var item in enemyShurikenPrefabs)
        {
            objs.Add(instantiate(item.shurikenPrefab));
        }

        foreach (var item in enemyPrefabs)
        {
            objs.Add(instantiate(item.enemyPrefab));
        }

        // Coin, defensive-object and bonus-item prefabs are not preloaded.
        objs.Add(instantiate(ramenPrefab));
    }


}
