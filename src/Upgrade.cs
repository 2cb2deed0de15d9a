/*
 * Shows one upgrade row. Render finds the game parameter named by the upgrade's binding through
 * reflection, and UpdateGUI turns its current value into a level that lights the bars and sets the
 * next price. The buy button advances the level, writes the new value back into the parameter and
 * redraws the row. CheckRange locks the button and sets ReachMaxLevel once the last tier is
 * reached.
 */
using UnityEngine;
using System;
using System.Reflection;

public class Upgrade : BaseShopItem
{
    [SerializeField]
    private UISprite[] upgradeBars;
    [SerializeField]
    private UIGrid grid;

    [SerializeField]
    private string spriteNameActive;
    [SerializeField]
    private string spriteNameInactive;

    private bool _reachMaxLevel;

    [SerializeField]
    private UILabel labelPrice;

    /// <summary>
    /// The level is the index of the first entry in values equal to val, compared exactly as a
    /// float. With values {1, 2, 3}, five bars and val 2, the level is 1: bars 0 and 1 are active,
    /// bar 2 is inactive, and bars 3 and 4 are disabled.
    /// </summary>
    protected int UpdateGUI(float val, StoreParameters.Upgrades upgrade)
    {
        int currentLevel = -1;
        for (int i = 0; i < upgrade.values.Length; i++)
        {
            if (val == upgrade.values[i])
            {
                currentLevel = i;
                break;
            }
        }

        // No matching value means no level has been bought: every used bar shows inactive and the
        // price shows the first tier.
        if (currentLevel == -1)
        {
            for (int i=0; i < upgradeBars.Length; i++)
            {
                if (i < upgrade.values.Length)
                {
                    upgradeBars[i].spriteName = spriteNameInactive;
                }
                else
                {
                    upgradeBars[i].enabled = false;
                }
            }

            // The n0 format adds group separators and drops decimals.
            labelPrice.text = string.Format("{0:n0}", upgrade.priceTiers[0]);
            return currentLevel;
        }

        if (upgrade.values.Length < upgradeBars.Length)
        {
            for (int i = upgrade.values.Length; i < upgradeBars.Length; i++)
            {
                upgradeBars[i].enabled = false;
            }
        }

        for (int i = 0; i <= currentLevel; i++)
        {
            upgradeBars[i].spriteName = spriteNameActive;
        }
        if (currentLevel < upgrade.values.Length - 1)
        {
            for (int i = currentLevel + 1; i < upgrade.values.Length; i++)
            {
                upgradeBars[i].spriteName = spriteNameInactive;
            }
        }

        // At the last tier the buy button is hidden and the label reads Max; otherwise the label
        // shows the next tier's price.
        if (currentLevel == upgrade.Tiers - 1) 
        {
            labelPrice.text = "Max";
            buttonBuy.gameObject.SetActive(false);
        }
        else
        {
            labelPrice.text = string.Format("{0:n0}", upgrade.priceTiers[currentLevel + 1]);
            buttonBuy.gameObject.SetActive(true);
        }

        currentLevel = Mathf.Clamp(currentLevel, -1, upgrade.Tiers - 1);
        return currentLevel;
    }

    /// <summary>
    /// At the last tier this returns false and disables the button for good, giving it the pressed
    /// look and an empty release handler; at any other level it returns true.
    /// </summary>
    protected bool CheckRange(int level, StoreParameters.Upgrades upgrade)
    {
        if (level == upgrade.Tiers - 1)
        {
            UIImageButton button = buttonBuy.GetComponent<UIImageButton>();
            button.normalSprite = button.pressedSprite;
            button.collider.enabled = false;
            buttonBuy.OnReleased = () => {};
            _reachMaxLevel = true;

            return false;
        }
        return true;
    }

    public override void Render(StoreParameters.Data description, GameParameters parameters)
    {
        base.Render(description, parameters);

        StoreParameters.Upgrades upgrade = description as StoreParameters.Upgrades;
        if (upgrade != null)
        {
            int currentLevel = -1;
            // GetField finds only a public field of exactly this name. Int, float and enum fields
            // are supported, and enums are read as their int value.
            FieldInfo info = parameters.inParameters.GetType().GetField(upgrade.binding);
            if (info.FieldType == typeof(int))
            {
                currentLevel = UpdateGUI((int)info.GetValue(parameters.inParameters), upgrade);
            }
            if (info.FieldType == typeof(float))
            {
                currentLevel = UpdateGUI((float)info.GetValue(parameters.inParameters), upgrade);
            }
            if (info.FieldType.IsEnum)
            {
                currentLevel = UpdateGUI((int)info.GetValue(parameters.inParameters), upgrade);
            }

            buttonBuy.OnReleased = delegate
            {
                // The closure shares currentLevel, so each purchase charges
                // priceTiers[currentLevel + 1], then raises the level, stores values at that level
                // into the field and works the level out again from the stored value.
                onBuy(upgrade.description, upgrade.priceTiers[currentLevel + 1], delegate{
                    currentLevel++;
                    if (info.FieldType == typeof(int))
                    {
                        info.SetValue(parameters.inParameters, (int) upgrade.values[currentLevel]);
                        currentLevel = UpdateGUI((int)info.GetValue(parameters.inParameters), upgrade);
                    }
                    if (info.FieldType == typeof(float))
                    {
                        info.SetValue(parameters.inParameters, (float) upgrade.values[currentLevel]);
                        currentLevel = UpdateGUI((float)info.GetValue(parameters.inParameters), upgrade);
                    }
                    if (info.FieldType.IsEnum)
                    {
                        info.SetValue(parameters.inParameters, Enum.ToObject(info.FieldType, (int) upgrade.values[currentLevel]));
                        currentLevel = UpdateGUI((int)info.GetValue(parameters.inParameters), upgrade);
                    }

                    CheckRange(currentLevel, upgrade);
                });
            };

            CheckRange(currentLevel, upgrade);
        }
    }

    public UIGrid Grid
    {
        get
        {
            return grid;
        }
    }

    public bool ReachMaxLevel
    {
        get { return _reachMaxLevel; }
    }
}
