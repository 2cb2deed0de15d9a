using System;
using UnityEngine;

public class StoreParameters : ScriptableObject
{
    public string InGameCoinProductIdentifier
    {
        get
        {
#if UNITY_IOS
            return inGameCoinProductIdentifierIOS;
#else
            return inGameCoinProductIdentifierAndroid;
#endif
        }
    }

    public string RemoveAdProductIdentifier
    {
        get
        {
#if UNITY_IOS
            return removeAdProductIdentifierIOS;
#else
            return removeAdProductIdentifierAndroid;
#endif
        }
    }

    public Upgrades[] upgrades;

    public Consumables[] consumables;

    public Characters[] characters;

    public int secondLifeInGamePrice;

    public string inGameCoinProductIdentifierIOS;

    public string inGameCoinProductIdentifierAndroid;

    public int secondLifePurchaseItemNumber;

    public string removeAdProductIdentifierIOS;

    public string removeAdProductIdentifierAndroid;

#region storeClasses
    [Serializable]
    public class Upgrades : BaseConsumable
    {
        public int[] priceTiers;

        public float[] values;

        public int Tiers
        {
            get
            {
                return values.Length;
            }
        }
    }

    [Serializable]
    public class BaseConsumable : Data
    {
        public string title;

        public string description;

        public string binding;

        public string iconName;

        public string IconName
        {
            get
            {
                return iconName;
            }
        }
    }

    [Serializable]
    public class Characters : BaseConsumable
    {
        public int price;
    }

    [Serializable]
    public class Consumables : BaseConsumable
    {
        public int price;

        public int max;
    }

    public interface Data
    {
        string IconName
        {
            get;
        }
    }
    #endregion
}
