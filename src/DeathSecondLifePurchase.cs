/*
 * Offers a second life when the player dies and freezes time while the choices are shown.
 * DeathSecondLifeOffer resumes straight away if a restart is already banked. Otherwise it sells
 * one for in-game coins, falls back to the store purchase in PurchaseDialog, or ends the run.
 * Every decline or error path goes through FinishLose, which restores the time scale before firing
 * the lose trigger.
 */
using UnityEngine;

public class DeathSecondLifePurchase {
    /// <summary>
    /// Store listing for the second-life product. When it is null, the store path is skipped and
    /// the run is lost.
    /// </summary>
    public static GoogleSkuInfo secondLifeSkuInfo;
	public static int PriceMultiply = 1;

    private static void FinishLose(GameManager gameManager) {
        // The time scale must go back to 1 here because DeathSecondLifeOffer set it to 0.
        Time.timeScale = 1;
        gameManager.GameFlow.StateMachine.Fire(GameFlow.Trigger.FinishLose);
    }


    public static void DeathSecondLifeOffer(GameManager gameManager)
    {
        GameParameters.InParameters inParams = GameParameters.Instance.inParameters;
        Time.timeScale = 0;
        // A positive numOfRestart means a restart is already owned, so the else branch fires the
        // second-chance trigger with true and shows no prompt.
        if (inParams.numOfRestart<=0) {
			// The price is the base times 2^(PriceMultiply-1). With a base of 100 and
			// PriceMultiply 3, it costs 400.
			int secondLifePriceCoin = InGamePurchase.Instance.storeParameter.secondLifeInGamePrice
				* Mathf.FloorToInt(Mathf.Pow(2, PriceMultiply - 1));
            bool haveInGameCoin = UserSession.Instance.GameState.coins >= secondLifePriceCoin;
            if (haveInGameCoin) {
                string purchaseSecondLifeCoinText = string.Format(
                    gameManager.InGameHUD.menuText.purchaseSecondLifeCoinText,
                    UserSession.Instance.GameState.coins,
                    secondLifePriceCoin);
                ConfirmPanel.Instance.ShowChoice(
                    true,
                    purchaseSecondLifeCoinText,
                    () => {
                        // Accepting spends the coins, saves the session and adds one restart
                        // before firing the trigger with false.
                        UserSession.Instance.GameState.coins -= secondLifePriceCoin;
                        UserSession.Instance.Save();
                        inParams.numOfRestart++;
                        gameManager.GameFlow.StateMachine.Fire<bool>(gameManager.GameFlow.SecondChanceTrigger, false);
                    }, 
                    () => {
                        FinishLose(gameManager);
                    }, 
                    gameManager.InGameHUD.menuText.yesText, 
                    gameManager.InGameHUD.menuText.noText,
                    true);
            } else if (secondLifeSkuInfo == null) {
                FinishLose(gameManager);
            } else {
                PurchaseDialog(gameManager);
            }
        }
        else
        {
            gameManager.GameFlow.StateMachine.Fire<bool>(gameManager.GameFlow.SecondChanceTrigger, true);
        }
    }

    /// <summary>
    /// Buys the coin product and then consumes it. Only after both succeed are
    /// secondLifePurchaseItemNumber restarts added; any failure or decline ends the run.
    /// </summary>
    protected static void PurchaseDialog(GameManager gameManager) {
        if (secondLifeSkuInfo != null) {
            GameParameters.InParameters inParams = GameParameters.Instance.inParameters;
            string productIdentifier = InGamePurchase.Instance.storeParameter.InGameCoinProductIdentifier;
            int secondLifeNum = InGamePurchase.Instance.storeParameter.secondLifePurchaseItemNumber;
            string text = string.Format(
                gameManager.InGameHUD.menuText.purchaseSecondLifeStoreText, 
                secondLifeNum, 
                secondLifeSkuInfo.price);
            ConfirmPanel.Instance.ShowChoice(
                true,
                text,
                () => {
                    InGamePurchase.Instance.PurchaseProduct(
                        productIdentifier,
                        (purchase) => {
                            InGamePurchase.Instance.ConsumeProduct(
                                productIdentifier, 
                                (consume) => {
                                    inParams.numOfRestart += secondLifeNum ;
                                    gameManager.GameFlow.StateMachine.Fire<bool>(gameManager.GameFlow.SecondChanceTrigger, false);
                                }, 
                                (error) => {
                                    FinishLose(gameManager);
                                });
                        },
                        (errorMessage) => {
                            FinishLose(gameManager);
                        });
                }, 
                () => {
                    FinishLose(gameManager);
                }, 
                gameManager.InGameHUD.menuText.yesText, 
                gameManager.InGameHUD.menuText.noText,
                true);
        }
        else
        {
            FinishLose(gameManager);
        }
    }
}
