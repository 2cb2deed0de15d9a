/*
 * Adds dodge and hit points to the running Score, scaled by the current combo bonus and the static
 * scoreMultiply, and shows each award on the HUD. Tutorial levels award nothing.
 */
using UnityEngine;

public class ScoreTracker {
    private GameManager _gameManager;
    private bool canAddScore = true;

    public ScoreTracker(GameManager gameManager) {
        _gameManager = gameManager;
        canAddScore = !_gameManager.Timeline.levelDefinition.isTutorial;
    }

    public int Score { get; set; }         //分數

    /// <summary>
    /// Static, so one value applies to every ScoreTracker.
    /// </summary>
    public static int scoreMultiply = 1;

    //增加閃避分數
    public void AddDodgeScore(Vector3 worldPos) {
        if (!canAddScore) {
            return;
        }

        // With a combo bonus of 3 and scoreMultiply 1, a dodge is worth 60.
        int score = 20 * _gameManager.ScoreCombo.Multiplier.bonusMultiplier * scoreMultiply;
        float showTime = 1.0f;
        _gameManager.InGameHUD.AddScore(worldPos, score, showTime);         //在指定世界座標顯示分數
        this.Score += score;
    }

    //增加擊中分數
    public void AddHitScore(int baseScore, Vector3 worldPos) {
        if (!canAddScore) {
            return;
        }

        int score = baseScore * _gameManager.ScoreCombo.Multiplier.bonusMultiplier * scoreMultiply;
        float showTime = 2.0f;

        _gameManager.InGameHUD.AddScore(worldPos, score, showTime);         //在指定世界座標顯示分數
        this.Score += score;
    }
}
