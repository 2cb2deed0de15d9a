/*
 * Wraps Google in-app billing behind one component that stores a single pending success and
 * failure callback per kind of operation. Awake subscribes to the GoogleIABManager events and
 * OnDestroy unsubscribes. GetProductData, PurchaseProduct and ConsumeProduct store the caller's
 * callbacks and start the GoogleIAB request, and the matching event handler later invokes them.
 * Only the latest callbacks are kept, so a second purchase or consume started before the first
 * answers replaces the first's callbacks, while inventory queries refuse to overlap.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class InGamePurchase : MonoBehaviour {

	private static InGamePurchase _instance;
	
	public StoreParameters storeParameter;
	
	/// <summary>
	/// Uses an existing component in the scene if there is one, otherwise creates a hidden
	/// GameObject that is not saved to hold it. It then loads StoreParameters from Resources if
	/// none is assigned.
	/// </summary>
	public static InGamePurchase Instance {

		get {

			if (_instance == null) {

				_instance = FindObjectOfType(typeof(InGamePurchase)) as InGamePurchase;
				if (_instance == null) {

					GameObject obj = new GameObject("InGamePurchase");
					obj.hideFlags = HideFlags.HideAndDontSave;
					_instance = obj.AddComponent<InGamePurchase>();
				}
			}

			if (_instance.storeParameter == null) {

				_instance.storeParameter = Resources.Load("StoreParameters") as StoreParameters;

			}
			return _instance;


		}

	}

	/// <summary>
	/// True from the start of an inventory query until its success or failure event arrives;
	/// GetProductData uses it to reject overlapping queries.
	/// </summary>
	protected bool _inGettingProductInfo;
	
	private Action<List<GooglePurchase>,List<GoogleSkuInfo>> _onSuccessGetProductData;
	private Action<string> _onFailGetProductData;

	private Action<GooglePurchase> _onSuccessPurchase;
	private Action<string> _onFailPurchase;
	
	private Action <GooglePurchase>_onSuccessConsume;
	private Action<string> _onFailConsume;
	
	#region Initialize
	
	private void Awake(){
		GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
		
	}
	
	/// <summary>
	/// Start runs after Awake, so the event handlers are already attached before the preload
	/// query's results can arrive.
	/// </summary>
	void Start ()
	{
		PreCachePurchase ();
	}
	
	//SecondLifePurchase
	protected void PreCachePurchase ()
	{	
		string[] identifiers = {storeParameter.InGameCoinProductIdentifier, storeParameter.RemoveAdProductIdentifier};
		// Queries only when either cached SKU info is still missing; a failed query is ignored.
		if(DeathSecondLifePurchase.secondLifeSkuInfo == null || RemoveAdPurchase.removeAdSkuInfo == null)
		{
			Instance.GetProductData (identifiers, (List<GooglePurchase> purchaseList, List<GoogleSkuInfo> productList) => {
				for( int i = 0 ; i < productList.Count ; i ++ )
				{
					if( productList[i].productId == storeParameter.InGameCoinProductIdentifier )
					{
						DeathSecondLifePurchase.secondLifeSkuInfo = productList[i];
					}
					else if( productList[i].productId == storeParameter.RemoveAdProductIdentifier )
					{
						RemoveAdPurchase.removeAdSkuInfo = productList[i];
					}
				}
				
				// Every owned purchase is consumed; a remove-ads purchase also sets adPurchased
				// and saves the user session.
				for( int i = 0 ; i < purchaseList.Count ; i ++ )
				{
					if(purchaseList[i].purchaseState == GooglePurchase.GooglePurchaseState.Purchased)
					{
						GoogleIAB.consumeProduct(purchaseList[i].productId);
						if(purchaseList[i].productId == storeParameter.RemoveAdProductIdentifier)
						{
							UserSession.Instance.GameState.adPurchased = true;
							UserSession.Instance.Save();
						}
					}
				}

			}, (string failedReason) => {
			});
		}
	}
	
	private void OnDestroy(){
		GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
	}
	#endregion
	
	#region IInGamePurchase implementation
	
	public bool CanMakePayments {
		
		get {
			
			return GoogleIAB.areSubscriptionsSupported();
		}
	
	}
	
	public bool InGettingProductInfo {

		get {
			return _inGettingProductInfo;
		}

	}
	
	public void GetProductData (string[] productIdentifier, Action<List<GooglePurchase>,List<GoogleSkuInfo>> onSuccess, Action<string> onFailed)
	{
		// While a query is running, a new request fails at once through onFailed and leaves the
		// running query's callbacks in place.
		if (_inGettingProductInfo) {

			if (onFailed != null) {
				onFailed("getting product data.");
			}

			return;

		}
		
		_onSuccessGetProductData = onSuccess;
		_onFailGetProductData = onFailed;
		
		_inGettingProductInfo = true;
		// Handle success or failure in listeners
		
		GoogleIAB.queryInventory( productIdentifier );
	}

	/// <summary>
	/// Replaces any earlier purchase callbacks; the result arrives later through
	/// purchaseSucceededEvent or purchaseFailedEvent.
	/// </summary>
	public void PurchaseProduct (string productIdentifier, Action<GooglePurchase> onSuccessPurchase, Action<string> onFailPurchase)	{
		
		_onSuccessPurchase = onSuccessPurchase;
		_onFailPurchase = onFailPurchase;

		GoogleIAB.purchaseProduct( productIdentifier );
	}
	
	public void ConsumeProduct (string productIdentifier, Action<GooglePurchase> onSuccessConsume, Action<string> onFailConsume) 	{

		_onSuccessConsume = onSuccessConsume;
		_onFailConsume = onFailConsume;
		
		GoogleIAB.consumeProduct(productIdentifier);
	}
	
	#endregion
	
	#region GoogleIABManager Listener
	
	/// <summary>
	/// Clears the busy flag before calling back, so the success callback may start another query.
	/// </summary>
	private void queryInventorySucceededEvent( List<GooglePurchase> purchases, List<GoogleSkuInfo> skus )
	{
		_inGettingProductInfo = false;
		_onSuccessGetProductData( purchases, skus );
	}
	
	private void queryInventoryFailedEvent( string error )
	{
		_inGettingProductInfo = false;
		if (_onFailGetProductData != null) {
			
			_onFailGetProductData( error );

		}
	}
	
	private void purchaseSucceededEvent(GooglePurchase purchase)
	{

		if (_onSuccessPurchase != null) {

			_onSuccessPurchase(purchase);

		}
	}
	
	private void purchaseFailedEvent( string error )
	{
		
		if (_onFailPurchase != null) {
			
			_onFailPurchase(error);
			
		}
	
	}
	
	private void consumePurchaseSucceededEvent( GooglePurchase purchase ) {
		
		if (_onSuccessConsume != null) {
			
			_onSuccessConsume(purchase);
			
		}

	}
	
	private void consumePurchaseFailedEvent( string error )	{

		if (_onFailConsume != null) {
			
			_onFailConsume(error);
			
		}

	}
	#endregion
}
