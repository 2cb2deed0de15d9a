/*
 * Saves and loads player data in PlayerPrefs as JSON, one key per type: the GameState, the game's
 * in-parameters and the achievement progress. Instance creates the session on first use, and the
 * constructor loads at once. Save writes all three keys and then flushes them.
 */
using System;
using System.Collections.Generic;

using LitJson;
using UnityEngine;

/// <summary>
/// 存檔類
/// </summary>
public class UserSession {

    public const string cryptoKey = "CRYPTO_KEY_PLACEHOLDER";

    private static UserSession _instance; 
    private GameState _gameState;

    public UserSession() {
        Load();
    }

    public static UserSession Instance {
        get {
            if(_instance == null){
                _instance = new UserSession();
            }
            return _instance;
        }
    }

    //遊戲狀態初始化
    public GameState GameState {
        get {
            if(_gameState == null){
                // Reached when no state was loaded, for example when parsing threw; such a state
                // has adPurchasedInitialized and adPurchased both false.
                _gameState = new GameState();
            }
            return _gameState;
        }
    }

    public void Save<T>() { }

    //存檔
    public void Save(){
        //導出遊戲狀態
        Serialize<GameState>(GameState);
        //導出遊戲參數
        Serialize<GameParameters.InParameters>(GameParameters.Instance.inParameters);
        //導出成就
        Serialize<List<Achievements.AchievementProgress>>(Achievements.Instance.AchievementsProgress);
        //將PlayerPrefs寫入
        PlayerPrefs.Save();
    }

    //召回資料
    public void Load() {
        try {
            if (CheckKey<GameState>()) {
                _gameState = JsonMapper.ToObject<GameState>(PlayerPrefs.GetString(ClassKey<GameState>()));
                if(!_gameState.adPurchasedInitialized) _gameState.adPurchased = true; //set to true if the previous owner doesn't have this attr
            }
            else {
                _gameState = new GameState();
                _gameState.adPurchasedInitialized = true;
                _gameState.adPurchased = false;
            }
        }
        catch (Exception e) { }
        // Each key loads on its own, so one that fails to parse leaves the others loaded.
        try {
            if (CheckKey<GameParameters.InParameters>())
                GameParameters.Instance.inParameters = JsonMapper.ToObject<GameParameters.InParameters>(PlayerPrefs.GetString(ClassKey<GameParameters.InParameters>()));
        }
        catch (Exception e) { }
        try {
            if (CheckKey<List<Achievements.AchievementProgress>>()) {
                Achievements.Instance.AchievementsProgress = JsonMapper.ToObject<List<Achievements.AchievementProgress>>(PlayerPrefs.GetString(ClassKey<List<Achievements.AchievementProgress>>()));
            }
        }
        catch (Exception e) { }

    }
    /// <summary>
    /// 刪除指定類型的存檔
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public void RemoveKey<T>() {
        // Deletes the key without calling PlayerPrefs.Save, so the deletion reaches disk only at
        // the next save or on quit.
        PlayerPrefs.DeleteKey(ClassKey<T>());
    }

    private bool CheckKey<T>() {
        return PlayerPrefs.HasKey(ClassKey<T>());
    }

    private void Serialize<T>(T item) {
        PlayerPrefs.SetString(ClassKey<T>(), JsonMapper.ToJson(item));
    }

    private static string ClassKey<T>() {
        // The key uses the type's full name, such as UserInfo.GameParameters+InParameters for a
        // nested class. Renaming or moving a type leaves its saved data under the old key.
        return "UserInfo." + typeof(T);
    }
}
