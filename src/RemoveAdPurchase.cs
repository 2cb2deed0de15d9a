/*
 * Offers a remove-ads purchase behind a confirmation dialog and hides itself once ads are removed.
 * Awake hides the object at once if the saved game state already records the purchase. Otherwise
 * the button opens the dialog, and choosing yes purchases and then consumes the product before the
 * flag is saved.
 */
using UnityEngine;

public class RemoveAdPurchase : MonoBehaviour 
{
	public static GoogleSkuInfo removeAdSkuInfo = null;
	
	[SerializeField]
	private UIButtonMessage		_purchaseButton;
	
	[SerializeField]
	private MenuText			_menuText;

	private void Awake()
	{
		InGamePurchase purchase = InGamePurchase.Instance;
		
		bool adPurchased = UserSession.Instance.GameState.adPurchased;
		
		if (adPurchased) {
			gameObject.SetActive(false);
			return;
		}
		
		// The purchase check is repeated when the button is pressed, and while the static SKU info
		// is still null a press does nothing.
		_purchaseButton.OnReleased = delegate() 
		{
			if (UserSession.Instance.GameState.adPurchased == false && removeAdSkuInfo != null) {
				PurchaseDialog();
			}
		};
	}
	
	protected void PurchaseDialog()
	{
		if (removeAdSkuInfo != null) {
			
			string productIdentifier = InGamePurchase.Instance.storeParameter.RemoveAdProductIdentifier;
			
			// The localized template receives the store price as its {0} argument.
			string description = string.Format(_menuText.purchaseRemoveAdText,removeAdSkuInfo.price);
			
			ConfirmPanel.Instance.ShowChoice(true,description,delegate() 
			{
				InGamePurchase.Instance.PurchaseProduct(productIdentifier,delegate(GooglePurchase purchase) 
				{
					// The flag is set and saved only after consume succeeds. A failure in either
					// purchase or consume shows the same failure message.
					InGamePurchase.Instance.ConsumeProduct(productIdentifier,delegate(GooglePurchase consume) 
					{
						UserSession.Instance.GameState.adPurchased = true;
						UserSession.Instance.Save();
						gameObject.SetActive(false);
						ConfirmPanel.Instance.ShowConfirm(_menuText.purchaseRemoveAdSuccessText,_menuText.okText);
					},
					delegate(string error) 
					{
						ConfirmPanel.Instance.ShowConfirm(_menuText.failToPurchaseRemoveAdText,_menuText.okText);
					});
				},delegate(string error) 
				{
					ConfirmPanel.Instance.ShowConfirm(_menuText.failToPurchaseRemoveAdText,_menuText.okText);
				});
			},delegate() 
			{
			},_menuText.yesText,_menuText.noText,true);
		}
		else {
			ConfirmPanel.Instance.ShowConfirm(_menuText.failToPurchaseRemoveAdText,_menuText.okText);
		}
	}
}
