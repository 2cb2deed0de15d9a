/*
 * Career totals for a player, converted to and from JSON by LitJson; the public fields are what
 * get written and read.
 */
using LitJson;
using UnityEngine;

public class PlayerStatistics {
    //記錄總共遊戲時間
    public float totalGameTime;
    //記錄總共遊戲次數
    public int numOfGame;
    //記錄總死亡次數
    public int numOfDeath;
    //記錄總共殺死敵人次數
    public int numOfEnemyKilled;
    //記錄總共打開寶箱次數
    public int chestOpen;
    //記錄總共拿到硬幣數
    public int coinGet;
    //記錄總分數
    public int score;

    //解析統計資料 Json字串
    public static PlayerStatistics ParseStatistics(string jsonStr) {
        // Fields missing from the JSON keep their defaults.
        return JsonMapper.ToObject<PlayerStatistics>(jsonStr);
    }

    //取得資料用Json來表示
    public string GetStatisticsAsJson() {
        return JsonMapper.ToJson(this);
    }
}
