/*
 * Tracks the combo level from accumulated score. AddComboGauge raises the level through thresholds
 * and ResetCombo drops it. The level reaches shaders through the global _Combo vector and reaches
 * scoring through Multiplier.
 */
using UnityEngine;

public class ScoreCombo : MonoBehaviour {

    [SerializeField]
    private ScoreComboParameters parameters;

    private int _currentScore;
    /// <summary>
    /// -1 means below the first level; Multiplier then returns the default level.
    /// </summary>
    private int _currentLevel = -1; //combo的等級
    private GameManager _gameManager;

    private ScoreComboParameters.Level defaultLevel;

    public int CurrentLevel {
        get { return _currentLevel; }
    }

    public ScoreComboParameters.Level Multiplier {
        get {
            if (_currentLevel == -1)
                return parameters.defaultLevel;
            return parameters.levels[_currentLevel];
        }
    }

    public void Init(GameManager gameManager) {
        _gameManager = gameManager;
    }
    //重置combo
    public void ResetCombo() {
        _currentScore = 0;
        _currentLevel = -1;
        Shader.SetGlobalVector("_Combo", new Vector4(0.0f,0.0f,0.0f,0.0f ));
    }

    //推動combo機制 自動計分
    public void AddComboGauge(int score) {
        // At the top level, further score is ignored and the gauge stops growing.
        if (_currentLevel == parameters.levels.Length - 1) { return; }

        _currentScore += score;

        bool isUp = false;

        // Loops so one large gain can pass several levels. With thresholds 100, 300 and 600 and a
        // total of 350 starting from level -1, it rises to level 1 and stops below 600.
        while (_currentLevel + 1 < parameters.levels.Length 
            && _currentScore >= parameters.levels[_currentLevel + 1].score) {
            _currentLevel++;
            isUp = true;
        }

        if (isUp) {
            Player player = _gameManager.Player;
            GameObject effect = _gameManager.ParticleManager.CreateEffect(ParticleManager.ParticleType.PlayerComboLevelUpdate, player.transform.position, Quaternion.AngleAxis(90.0f, Vector3.right))[0];
            effect.transform.parent = player.transform;

            Shader.SetGlobalVector("_Combo", new Vector4(1.0f, _currentLevel, 0.0f, 0.0f));
        }
    }

    private void OnDestroy() {
        Shader.SetGlobalVector("_Combo", new Vector4(0.0f,0.0f,0.0f,0.0f));
    }
}
