/*
 * Asset holding in-app product bindings, each pairing a product identifier with an icon sprite and
 * an amount, with lookups by identifier.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityAdapter;

public class InAppPurchaseParameters : ScriptableObject {

    public ProductBinding[] bindings;

    /// <summary>
    /// Builds a new array on every read, in the order of bindings.
    /// </summary>
    public string[] ProductIDs
    {
        get
        {
            string[] results = new string[bindings.Length];
            for (int i = 0; i < bindings.Length; i++)
            {
                results[i] = bindings[i].productIdentifier;
            }
            return results;
        }
    }

    /// <summary>
    /// Array.Find returns the first match, so a later binding with a duplicate identifier is never
    /// returned; an unknown id throws.
    /// </summary>
    public ProductBinding this[string id]
    {
        get
        {
            var result = Array.Find(bindings, (ProductBinding item) => item.productIdentifier == id);
            if (result == null)
            {
                throw new Exception("Could not find binding for product " + id);
            }
            return result;
        }
    }

    [Serializable]
    public class ProductBinding
    {
        public string productIdentifier;
        public string iconSprite;
        public int amount;

        /// <summary>
        /// The identifier is written under two keys. Price and description are the same constant
        /// strings for every binding, and amount is not included.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            var dict = new Dictionary<string, object>();
            dict["productIdentifier"] = productIdentifier;
            dict["productId"] = productIdentifier;
            dict["price"] = "$100.00";
            dict["description"] = "Some test description";
            dict["iconSprite"] = iconSprite;
            return dict;
        }
    }
}
