/*
 * Builds the coin shop each time it is entered, with one row per upgrade and one per consumable
 * from StoreParameters. Each row gets an onBuy handler that offers the in-app store when coins
 * fall short, or else asks for confirmation, spends the coins, applies the purchase and plays
 * PurchaseAnimation. Rows stay in _shopItems until Leave destroys them after the panel springs
 * out. The table is repositioned at once and centered on its first row a frame later.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

using Holoville.HOTween;

public class StoreController : BaseMenuController
{
    #region Serialized Fields

    [SerializeField]
    private GameObject storePanel;
    [SerializeField]
    private MainMenuController menuController;
    [SerializeField]
    private UITable table;
    [SerializeField]
    private BaseShopItem consumablePrefab;
    [SerializeField]
    private BaseShopItem upgradePrefab;
    [SerializeField]
    private StoreParameters data;

    [SerializeField]
    private MenuText menuText;
    [SerializeField]
    private PurchaseAnimation purchaseAnimation;

    private GameParameters _gameParameters;

    private List<BaseShopItem> _shopItems;

    #endregion


    /// <summary>
    /// Indexed by an upgrade's Tiers minus one, so it needs as many entries as the largest tier
    /// count; a 3-tier upgrade shifts its grid by element 2.
    /// </summary>
    [SerializeField]
    private float[] upgradeGridOffset;

    #region Callbacks

    public override void Enter()
    {
        gameObject.SetActive(true);
        SpringIn(storePanel, delegate
        {
            menuController.CoinRoot.SetActive(true);
        });

        // Rebuilt on every Enter; Leave empties it only after the spring-out finishes.
        _shopItems = new List<BaseShopItem>();

        _gameParameters = GameParameters.Instance;
        foreach (StoreParameters.Upgrades upgrade in data.upgrades)
        {
            BaseShopItem item = Instantiate(upgradePrefab) as BaseShopItem;
            _shopItems.Add(item);

            GameUtil.Attach(table.gameObject, item.gameObject, true);

            // Copies made on each pass, so each onBuy closure keeps its own entry.
            StoreParameters.Upgrades currentUpgrade = upgrade;
            item.Render(upgrade, _gameParameters);

            item.onBuy = delegate(string description, int amount, Action bought)
            {
                // amount is the price passed in by the row; a price above the balance shows a
                // choice that opens the in-app store with no callbacks.
                if (amount > menuController.Coins)
                {
                    ConfirmPanel.Instance.ShowChoice(true, menuText.notEnoughCoinText, () => InAppStoreController.Instance.Init(null, null), menuText.yesText, menuText.noText);
                }
                else
                {
                    ConfirmPanel.Instance.ShowChoice(true, string.Format("Upgrade your {0} for {1} {2}?", currentUpgrade.title, amount, menuText.coinsText), delegate
                    {
                        if (menuController.RemoveCoins(amount) == false)
                            Debug.LogError("Removing coins failed");

                        bought();
                        purchaseAnimation.PlayPurchaseAnimation(description, currentUpgrade.IconName);
                        // After each upgrade purchase every row is checked, and once no Upgrade
                        // row is below its max level the ULS achievement is set to full progress.
                        if (AllUpgradePurchased())
                        {
                            Achievements.Instance.SetProgress("ULS", 1f);
                        }
                    }, menuText.upgradeText, menuText.cancelText);
                }
            };

            Upgrade upgradeItem = item as Upgrade;
            if (upgradeItem != null)
            {
                upgradeItem.Grid.transform.localPosition += new Vector3(upgradeGridOffset[upgrade.Tiers-1], 0, 0);
            }
        }

        foreach (StoreParameters.Consumables consumable in data.consumables)
        {
            BaseShopItem item = Instantiate(consumablePrefab) as BaseShopItem;
            _shopItems.Add(item);

            GameUtil.Attach(table.gameObject, item.gameObject, true);

            StoreParameters.Consumables currentConsumable = consumable;
            item.Render(consumable, _gameParameters);

            item.onBuy = delegate(string description, int amount, Action bought)
            {
                if (amount > menuController.Coins)
                {
                    ConfirmPanel.Instance.ShowChoice(true, menuText.notEnoughCoinText, () => InAppStoreController.Instance.Init(null, null), menuText.yesText, menuText.noText);
                }
                else
                {
                    ConfirmPanel.Instance.ShowChoice(true, string.Format("Buy a {0} for {1} {2}?", currentConsumable.title, amount, menuText.coinsText), delegate
                    {
                        // A consumable is applied and animated only when RemoveCoins succeeds.
                        if (menuController.RemoveCoins(amount) == false)
                            Debug.LogError("Removing coins failed");
                        else
                        {
                            bought();
                            purchaseAnimation.PlayPurchaseAnimation(description, currentConsumable.IconName);
                        }
                    }, menuText.buyText, menuText.cancelText);
                }
            };
        }

        table.Reposition();
        StartCoroutine(Recenter());
    }
    /// <summary>
    /// Waits one frame before centering the table on child index 0, so the repositioned rows are in
    /// place first.
    /// </summary>
    IEnumerator Recenter()
    {
        yield return null;
        table.GetComponent<UICenterOnChild>().CenterOnChild(0);
    }

    /// <summary>
    /// Returns true when no Upgrade row is below its max level; consumable rows are ignored, and an
    /// empty list also gives true.
    /// </summary>
    protected bool AllUpgradePurchased()
    {
        foreach (var item in _shopItems)
        {
            Upgrade upgrade = item as Upgrade;
            if (upgrade != null && upgrade.ReachMaxLevel == false)
            {
                return false;
            }
        }

        return true; 
    }

    /// <summary>
    /// The coin display hides at once, while the rows are destroyed only when the spring-out
    /// finishes.
    /// </summary>
    public override void Leave()
    {
        menuController.CoinRoot.SetActive(false);

        SpringOut(storePanel, delegate
        {
            foreach (BaseShopItem item in _shopItems)
            {
                Destroy(item.gameObject);
            }

            _shopItems.Clear();
        });
    }

    /// <summary>
    /// Hides this panel and the shared close button while the in-app store is open; the onClose
    /// passed in restores both and the coin display.
    /// </summary>
    private void ShowAppStore(GameObject go)
    {
        storePanel.SetActive(false);
        MenuController.Instance.CloseButton.gameObject.SetActive(false);

        InAppStoreController.Instance.Init(delegate
        {
            storePanel.SetActive(true);
            MenuController.Instance.CloseButton.gameObject.SetActive(true);

            menuController.CoinRoot.SetActive(true);
        }, null);
    }

    private void ShowSocial(GameObject go)
    {
        menuController.Social.Show();
    }
    #endregion
}
