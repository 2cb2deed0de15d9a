/*
 * Shared log of gameplay events, each stamped with the seconds since the last Reset and an
 * optional parameter. Callers reach it through Instance, call Reset at the start of a run and add
 * events while isActive is true. Afterwards they query counts or sums per event type; every query
 * scans the whole list.
 */
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// 遊戲事件記錄器
/// 主要是記錄玩家比較重要的動作
/// </summary>
public class GameplayEventRecorder {
    public float startTime;
    //true開啟運作，false就關閉
    public bool isActive = true;
    //用來管理遊戲中較為重要的事件
    protected List<GameplayEvent> _gameplayEvents = new List<GameplayEvent>();
    protected static GameplayEventRecorder gGameplayEventRecorder = null;
    /// <summary>
    /// Returns the live list, not a copy, so changes made by callers affect the log.
    /// </summary>
    public List<GameplayEvent> gameplayEvents { get { return _gameplayEvents; } }

    public GameplayEventRecorder() { }
    //重置陣列(所有記錄資料)
    public void Reset() {
        startTime = Time.time;
        _gameplayEvents.Clear();
    }

    //新增事件
    public void AddEvent(EventType eventType, object param = null) {
        // The stamp is Time.time minus startTime: an event at 75.5 s after a Reset at 70 s is
        // stored as 5.5.
        if (isActive) _gameplayEvents.Add(new GameplayEvent(eventType, Time.time - startTime, param));
    }

    //計算該事件發生的次數
    public int this[EventType eventType] {
        get {
            int sum = 0;
            for (int i = 0; i < gameplayEvents.Count; i++) {
                if (gameplayEvents[i].type == eventType) sum++;
            }
            return sum;
        }
    }

    //加總該事件的浮點參數
    public float SumFloat(EventType eventType) {
        float sum = 0;
        for (int i = 0; i < gameplayEvents.Count; i++) {
            if (gameplayEvents[i].type == eventType) {
                // The cast unboxes, so every event of this type must carry a boxed float; a null
                // param or an int param throws.
                sum += (float)gameplayEvents[i].param;
            }
        }
        return sum;
    }

    //加總該事件的整數參數
    public int SumInt(EventType eventType) {
        int sum = 0;
        for (int i = 0; i < gameplayEvents.Count; i++) {
            if (gameplayEvents[i].type == eventType) {
                // The same rule as SumFloat applies: each matching param must be a boxed int.
                sum += (int)gameplayEvents[i].param;
            }
        }
        return sum;
    }

    /// <summary>
    /// 取得唯一的記錄器實例
    /// </summary>
    public static GameplayEventRecorder Instance {
        get {
            if (gGameplayEventRecorder == null) gGameplayEventRecorder = new GameplayEventRecorder();
            return gGameplayEventRecorder;
        }
    }

    /// <summary>
    /// A plain record; param keeps whatever the caller passed, so its type for each event type is
    /// set by convention.
    /// </summary>
    public class GameplayEvent {
        public EventType type;
        public float time;
        public object param;

        public GameplayEvent(EventType type, float time, object param) {
            this.type = type;
            this.time = time;
            this.param = param;
        }
    }

    /// <summary>
    /// 事件種類分為
    /// 1.玩家 2.敵人 3.地圖
    /// </summary>
    public enum EventType {
        //玩家
        Dodge,
        Strafe,
        PerformJump,
        Killed,
        KillEnemy,
        FireShuriken,
        EnemyGetHit,
        //敵人
        HitByShuriken,
        HitByEnviromentTrap,
        //地圖
        OpenChest,
        GetCoin,
        GainHealth,

        //Level Event trigger
        EnemyThrowRamen,        //丟拉麵
        EnemyThrowShuriken,     //丟飛鏢
        EnemySpawned,           //生出敵人
    }
}
