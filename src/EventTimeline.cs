/*
 * Drives a level through the stages of its LevelDefinition. Each stage's parameters become
 * current, set the enemy cap, start a repeating ramen throw and are pushed to every managed
 * hazard. After the stage length the next stage follows with a level-up message, and after the
 * last stage the game is marked as won. Init must be called first, since it supplies the
 * GameManager and starts the sequence. In dummy mode only the first stage's parameters are exposed
 * and nothing runs.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class EventTimeline : MonoBehaviour {

    public LevelDefinition levelDefinition;
    public LevelUpMessage levelUpMessage;

    /// <summary>
    /// gameobject管理器
    /// </summary>
    private GameManager _gameManager;

    /// <summary>
    /// 當前等級參數
    /// </summary>
    private LevelDefinition.LevelParameters _currentParameters;
    /// <summary>
    /// Scales the ramen delay and is passed to each hazard with the stage parameters; 2.0 turns a
    /// 5-second ramen interval into 10 seconds.
    /// </summary>
    public float timeMultiplier = 1.0f;
    private GameObject _coroutineRunner;

    public void Init(GameManager gameManager, bool dummyMode = false) {
        _gameManager = gameManager;

        if (dummyMode) {
            _currentParameters = levelDefinition.valueInfos[0].levelParameters;
        } else {
            // StartCoroutine runs Run up to its first yield before returning, so the first stage
            // is already applied when the probabilities are normalized.
            StartCoroutine(Run());
            levelDefinition.NormalizeAllEnemyProbability();
        }
    }

    /// <summary>
    /// 呼叫當前等級參數
    /// </summary>
    public LevelDefinition.LevelParameters GetCurrentLevelParameter() {
        return _currentParameters;
    }
    

    /// <summary>
    /// 每隔一段時間讓一個隨機敵人丟拉麵
    /// </summary>
    public IEnumerator Ramen(float delay) {
        while (true) {
            yield return new WaitForSeconds(delay);

            List<Enemy> enemies = _gameManager.Enemies;
            for (int i = 0; i < enemies.Count; ++i) {
                // Makes up to Count random picks, with repeats allowed, looking for an enemy that
                // is not cooling down. If every pick misses, no ramen is thrown this round, and an
                // empty list skips the round.
                Enemy randomEnemy = enemies[Random.Range(0, enemies.Count)];
                if (randomEnemy != null && !randomEnemy.InAttackCoolDown) {
                    randomEnemy.ThrowRamen();
                    break;
                }
            }

        }
    }

    /// <summary>
    /// 流程幾分幾秒跑到第幾階段
    /// </summary>
    /// <returns></returns>
    private IEnumerator Run() {
        // Ramen loops run on this separate object, so the StopAllCoroutines below ends them
        // without stopping Run. The runner of an earlier run goes with its loops; this one goes
        // when the timeline ends or with its owner.
        if (_coroutineRunner != null) Destroy(_coroutineRunner);
        _coroutineRunner = new GameObject("timeline runner");
        _coroutineRunner.transform.parent = transform;
        CoroutineRunner runner = _coroutineRunner.AddComponent<CoroutineRunner>();

        int currentStage = 0;
        while (currentStage < levelDefinition.valueInfos.Length) {
            _currentParameters = levelDefinition.valueInfos[currentStage].levelParameters;
            _gameManager.MaxEnemyNum = _currentParameters.maxEnemyOnField;

            if (_currentParameters.ramenRate > 0.0f) {
                runner.StartCoroutine(Ramen(_currentParameters.ramenRate * timeMultiplier));
            }

            foreach (GameManagable hazards in _gameManager.ManagableObjects) {
                hazards.ProcessEventTimeline(_currentParameters, timeMultiplier);
            }

            // A length of zero or less waits float.MaxValue, so that stage never ends on its own
            // and the win after the loop is not reached.
            float length = (levelDefinition.valueInfos[currentStage].length <= 0.0f) ? float.MaxValue : levelDefinition.valueInfos[currentStage].length;
            yield return new WaitForSeconds(length);
            // Ends this stage's ramen loop before the next stage starts its own, so the loops
            // never stack.
            runner.StopAllCoroutines();
            // The final stage gets no level-up message and goes straight to the win.
            if (currentStage < levelDefinition.valueInfos.Length - 1) {
                StartCoroutine(_gameManager.InGameHUD.NextLevel(levelUpMessage.levelUpMessages[_currentParameters.levelUpTextIndex]));
            }

            currentStage++;
        }
        Destroy(_coroutineRunner);

        GameParameters.Instance.outParameters.win = true;
        _gameManager.GameFlow.StateMachine.Fire(GameFlow.Trigger.FinishWin);

    }
}
