/*
 * Process-wide holder for the parameters passed into a game session and the results it produces,
 * created lazily on first access to Instance. inParameters can be replaced whole, as the save
 * loader does. outParameters is fixed, but its fields are written directly; EventTimeline sets
 * win, for example.
 */
using UnityEngine;

public class GameParameters {

    /// <summary>
    /// 遊戲參數
    /// </summary>
    public const int maxRestart = 5;

    protected InParameters _inParameters;
    protected OutParameters _outParameters;
    protected static GameParameters gGameParameters = null;

    public InParameters inParameters {
        get { return _inParameters; }
        set { _inParameters = value; }
    }

    public OutParameters outParameters {
        get { return _outParameters; }
    }

    public static GameParameters Instance {
        get {
            if (gGameParameters == null) gGameParameters = new GameParameters();
            return gGameParameters;
        }
    }

    /// <summary>
    /// Protected, so instances come only through Instance or a subclass. Both parameter objects
    /// exist from the start, so neither property returns null unless inParameters is later set to
    /// null.
    /// </summary>
    protected GameParameters() {
        _inParameters = new InParameters();
        _outParameters = new OutParameters();
    }

    public class InParameters {
        /// <summary>
        /// Store In app data
        /// </summary>
        public int selectedPlayer;
        public Shuriken.ShurikenType shurikenType;
        public int superMoveFillLevel;
        public int maxComboLevel;
        public float optionSensitivity = 2.0f;
        public float optionAccuracyNormal = 30.0f;
        public float optionAccuracyAccuracy = 30.0f;
        public float extraLife;
        public int extraJump;
        public float moveSpeedBonus;
        public int coinAlreadyEarned;
        public int numOfRestart;
        public float accuracyBonus;
        public float treasureChestElaps;

        public InParameters() {
            selectedPlayer = 0;
            maxComboLevel = 0;
            shurikenType = Shuriken.ShurikenType.Normal;
            superMoveFillLevel = 0;
            // New sessions start with 10 here. Fields not set here, such as extraJump, keep their
            // initializer or the type default.
            coinAlreadyEarned = 10;
            extraLife = 0;
            moveSpeedBonus = 0;
            accuracyBonus = 0;
            numOfRestart = 0;
            treasureChestElaps = 0;
        }
    }

    public class OutParameters {
        public int coinGet;
        public int scoreGet;
        public int numOfResart;
        public float time;
        public bool win;
        public LevelDefinition.GameType gameType;
    }

}
