/*
 * One row of the in-app store. Awake picks an ad variant or a standard variant depending on
 * whether ads were bought, and Init fills in the price, description and icon from a store product
 * and its binding.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

using Holoville.HOTween;

public class StoreItem : MonoBehaviour
{
    #region Serialized Fields
    
    [SerializeField]
    private GameObject standardRoot;
    [SerializeField]
    private GameObject adRoot;
    [SerializeField]
    private UILabel labelPrice;
    [SerializeField]
    private UILabel labelDescriptionAd;
    [SerializeField]
    private UILabel labelDescription;
    [SerializeField]
    private UIButtonMessage buttonBuy;
    [SerializeField]
    private UISprite imagePreview;

    #endregion

    private InAppPurchaseParameters.ProductBinding _binding;

    #region Interface

    public UIButtonMessage ButtonBuy
    {
        get
        {
            return buttonBuy;
        }
    }

    #endregion

    #region Callbacks

    private void Awake()
    {
        // Checked only once, when the row is created, so a row built before adPurchased changes
        // keeps its layout until the rows are rebuilt.
        if (UserSession.Instance.GameState.adPurchased == true)
        {
            adRoot.SetActive(false);
            standardRoot.SetActive(true);
        }
        else
        {
            adRoot.SetActive(true);
            standardRoot.SetActive(false);
        }
    }

    public void Init(GoogleSkuInfo product, InAppPurchaseParameters parameters)
    {
        // The indexer needs a binding for this product id; both description labels get the same
        // text so either variant reads correctly.
        _binding = parameters[product.productId];

        labelPrice.text = product.price;
        labelDescription.text = product.description;
        labelDescriptionAd.text = product.description;
        imagePreview.spriteName = _binding.iconSprite;
    }

    #endregion
}
