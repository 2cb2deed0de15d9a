/*
 * Base end-of-level results screen. Init hides it and lets a subclass wire its buttons through
 * SetupButton. Show records the result through SaveLastLevelRecord and then saves the session.
 * HasNewPurchaseAvailable uses reflection to read each store upgrade's current value from the
 * input parameters and reports whether the player can afford any next tier. Subclasses override
 * the virtual methods and call the base versions so the rating counter and save still happen.
 */
using System.Reflection;
using UnityEngine;

public class ResultsScreen : MonoBehaviour
{
	/// <summary>
	/// Summary of a finished level, handed to Show. ToParams packs every field except won, in
	/// constructor order.
	/// </summary>
	public struct ResultsContext
	{
		public bool won;
		public float timePlayed;
		public int enemiesKilled;
		public int coins;
        public int score;
        public int totalCoins;

		public ResultsContext(bool won, float timePlayed, int enemiesKilled, int coins, int score, int totalCoins)
		{
			this.won = won;
			this.timePlayed = timePlayed;
			this.enemiesKilled = enemiesKilled;
            this.coins = coins;
            this.score = score;
            this.totalCoins = totalCoins;
        }

		public object[] ToParams()
		{
			return new object[] { timePlayed, enemiesKilled, coins, score, totalCoins};
		}
	}

    [SerializeField]
    protected UILabel labelTotalScore;

    [SerializeField]
    protected UILabel labelResults;

    [SerializeField]
    protected UISprite newIndicator;

    [SerializeField]
    protected StoreParameters _storeParameters;

    protected GameManager _gameManager;

    public virtual void Show(ResultsContext context)
    {
        SaveLastLevelRecord();

        UserSession.Instance.Save();
    }

    protected virtual void SetupButton()
    {
    }

    /// <summary>
    /// Each results screen shown increments the rating counter.
    /// </summary>
    protected virtual void SaveLastLevelRecord()
    {
        GameState gameState = UserSession.Instance.GameState;
        gameState.ratingTime++;
    }

    /// <summary>
    /// Must run before Show, so the manager is set when a button callback fires.
    /// </summary>
    public void Init (GameManager manager)
    {
        gameObject.SetActive(false);
        _gameManager = manager;
        SetupButton();
    }

    public bool HasNewPurchaseAvailable
    {
        get
        {
            GameParameters.InParameters inparam = GameParameters.Instance.inParameters;
            int coins = UserSession.Instance.GameState.coins;

            foreach (StoreParameters.Upgrades upgrade in _storeParameters.upgrades)
            {
                int currentLevel = -1;
                // upgrade.binding names a public field of InParameters holding the player's
                // current value for that upgrade.
                FieldInfo fieldInfo = inparam.GetType().GetField(upgrade.binding);
                string fieldValue = string.Empty;
                // Enum fields are cast to int first, so the text parses as a number rather than an
                // enum name.
                if (fieldInfo.FieldType.IsEnum)
                {
                    fieldValue = ((int)fieldInfo.GetValue(inparam)).ToString(); // workaround for enum with int representation
                }
                else
                {
                    fieldValue = fieldInfo.GetValue(inparam).ToString();
                }

                float floatVal = float.Parse(fieldValue);

                // The current tier is the index of the exactly matching entry in upgrade.values.
                // For example, values {1, 1.5, 2} and a field of 1.5 give tier 1. With no match it
                // stays -1, so the first price tier counts as next.
                for (int j = 0; j < upgrade.values.Length; j++)
                {
                    if (floatVal == upgrade.values[j])
                    {
                        currentLevel = j;
                        break;
                    }
                }

                // At the last price tier nothing more can be bought. Otherwise the price of the
                // next tier decides: for example, tier 1 with priceTiers {0, 100, 250} returns
                // true from 250 coins up.
                if (currentLevel < upgrade.priceTiers.Length - 1)
                {
                    if (coins >= upgrade.priceTiers[currentLevel + 1])
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
