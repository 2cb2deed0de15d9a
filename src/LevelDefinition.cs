/*
 * Level asset holding an ordered list of stages, each with a length in seconds and the parameters
 * active during it. It answers questions over all stages: total time, which stage covers a given
 * moment, the highest hazard counts, and whether the definition is usable. Stage parameters also
 * pick enemy types by weighted chance once their weights are normalized to sum to one.
 */
using System;

using UnityEngine;

public class LevelDefinition : ScriptableObject {
    public ValueInfo[] valueInfos;
    public bool isTutorial, showAd;
    public string levelName;
    public GameType gameType;
    public Color shurikenOutlineColor = Color.black;

    public float TotalTime {
        get {
            float time = 0;
            foreach (ValueInfo info in valueInfos) {
                time += info.length;
            }

            return time;
        }
    }

    public void NormalizeAllEnemyProbability() {
        foreach (ValueInfo info in valueInfos) {
            info.levelParameters.NormalizeEnemySpawnProbability();
        }
    }

    public bool IsValid() {
        if (valueInfos == null || valueInfos.Length == 0) {
            return false;
        }

        if (valueInfos[0].length != 0f) return false;

        return true;
    }

    /// <summary>
    /// Walks the cumulative stage ends and returns the first stage whose end lies past time. With
    /// lengths 0, 30 and 60, time 10 skips the first stage (10 &lt; 0 fails) and returns the
    /// second. Time 100 passes every end and gets the last stage.
    /// </summary>
    public LevelParameters GetLevelParameters(float time) {
        float currentTime = 0.0f;

        foreach (ValueInfo info in valueInfos) {
            currentTime += info.length;
            if (time < currentTime) {
                return info.levelParameters;
            }
        }

        return valueInfos[valueInfos.Length - 1].levelParameters;
    }

    public int GetMaxSnakes() {
        // Starting at -1 means an empty stage list returns -1; otherwise the result is the largest
        // snakeCount of any stage. The three methods below follow the same pattern.
        int maxSnakes = -1;
        for (int i = 0; i < valueInfos.Length; i++) {
            if (valueInfos[i].levelParameters.snakeCount >= maxSnakes)
                maxSnakes = valueInfos[i].levelParameters.snakeCount;
        }
        return maxSnakes;
    }
    public int GetMaxKangaroos() {
        int maxKangaroos = -1;
        for (int i = 0; i < valueInfos.Length; i++) {
            if (valueInfos[i].levelParameters.kangarooCount >= maxKangaroos)
                maxKangaroos = valueInfos[i].levelParameters.kangarooCount;
        }
        return maxKangaroos;
    }
    public int GetMaxFallingRoofs() {
        int maxFallings = -1;
        for (int i = 0; i < valueInfos.Length; i++) {
            if (valueInfos[i].levelParameters.fallingRoofCount >= maxFallings)
                maxFallings = valueInfos[i].levelParameters.fallingRoofCount;
        }
        return maxFallings;
    }
    public int GetMaxBomb() {
        int maxBomb = -1;
        for (int i = 0; i < valueInfos.Length; i++) {
            if (valueInfos[i].levelParameters.airBombCount >= maxBomb)
                maxBomb = valueInfos[i].levelParameters.airBombCount;
        }
        return maxBomb;
    }

    [System.Serializable]
    public class LevelParameters {
        public float treasureChestEnemyPossiblity = 0.2f;
        public float airBombRate;
        public int airBombCount;
        public float snowBallRate;
        public int snowBallCount;
        public int snakeCount;
        public float birdRate;
        public int pooCount;
        public float snakeRate;
        public float kangarooRate;
        public int kangarooCount;
        public float monkeyRate;
        public int maxTreasureCount;
        public float treasureSpawnSpan;
        public int maxCoin =3;
        public float spikeTrapRate;
        public int spikeCount;
        public float fallingRoofRate;
        public int fallingRoofCount;
        public float ramenRate;
        public float burgerShurikenProbability;
        public float enemyPowerUp = 1.0f;
        public int maxEnemyOnField;
        public float enemyGenerateRate;
        public EnemySpawnProbability[] enemyProbabilties;
        public int levelUpTextIndex;

        /// <summary>
        /// Divides each weight by their total, so weights 2, 1 and 1 become 0.5, 0.25 and 0.25.
        /// Calling it again leaves them about the same.
        /// </summary>
        public void NormalizeEnemySpawnProbability() {
            float sum = 0;
            foreach (EnemySpawnProbability prob in enemyProbabilties) {
                sum += prob.probability;
            }

            foreach (EnemySpawnProbability prob in enemyProbabilties) {
                prob.probability = prob.probability / sum;
            }
        }

        /// <summary>
        /// Treats the weights as consecutive ranges from 0 to 1 and returns the type whose range
        /// holds the random value. With weights 0.5, 0.3 and 0.2 and a roll of 0.6, the first range
        /// (0 to 0.5) misses and the second (0.5 to 0.8) matches. A roll of exactly 0 matches no
        /// range, and neither does a roll past the total when weights are not normalized; both fall
        /// back to the first type.
        /// </summary>
        public Enemy.EnemyType GetRandomEnemyType() {
            float rand = UnityEngine.Random.Range(0f, 1f);
            float comparison = 0f;
            foreach (EnemySpawnProbability enemy in enemyProbabilties) {
                if (comparison < rand && comparison + enemy.probability >= rand) {
                    return enemy.type;
                }

                comparison += enemy.probability;
            }

            return enemyProbabilties[0].type;
        }
    }

    [System.Serializable]
    public class ValueInfo {
        public float length;
        public LevelParameters levelParameters;
    }

    [System.Serializable]
    public class EnemySpawnProbability {
        public Enemy.EnemyType type;
        public float probability;
    }

    public enum GameType {
        Story,
        Survival
    }
}
