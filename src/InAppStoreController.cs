/*
 * Drives the in-app purchase panel on top of GoogleIAB. Instance lazily creates the panel, and
 * Init slides it down from above. Only when that slide finishes does Init subscribe to the
 * GoogleIABManager events and then either replay the static product cache or query the store.
 * Product lists become StoreItem rows stacked by Attach. A buy button starts a purchase, a
 * successful purchase is consumed straight away, and only a successful consume credits coins
 * through SuccessPurchase. OnDisable destroys the rows and unsubscribes, so handlers are attached
 * only while the panel is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

public class InAppStoreController : StaticUI
{
    #region Serialized Fields

    [SerializeField]
    private GameObject loader;
    [SerializeField]
    private InAppPurchaseParameters inAppParamatersIOS;
    [SerializeField]
    private InAppPurchaseParameters inAppParamatersAndroid;
    [SerializeField]
    private StoreItem storeItemPrefab;
    [SerializeField]
    private MenuText menuText;
    
    #endregion

    /// <summary>
    /// Rows currently shown; Init, OnDisable and each product-list rebuild clear them, so old rows
    /// never stack with new ones.
    /// </summary>
    private List<GameObject> _storeItems = new List<GameObject>();

    private UITable _table;
    private UIDraggablePanel _dragPanel;

    private Action _onClose;
    private Action _onPurchased;

    private MainMenuController _menuController;

    /// <summary>
    /// This flag is static, so it outlives any one panel: after the first successful list, every
    /// later Init replays _cachedProducts instead of querying the store again.
    /// </summary>
    private static bool _hasCachedItems = false;

    private static InAppStoreController _instance;

    #region Callbacks

    public void Init(Action onClose, Action onPurchased)
    {
        // Cleanup previous items
        foreach (GameObject item in _storeItems)
        {
            Destroy(item.gameObject);
        }
        _storeItems.Clear();

        _onClose = onClose;
        _onPurchased = onPurchased;

        _menuController = FindObjectOfType(typeof (MainMenuController)) as MainMenuController;

        AttachToUI();

        gameObject.SetActive(true);

        // The panel starts one NGUI height above its resting spot and eases down; for a height of
        // 800 at y 0 it starts at y 800 and reaches 0 after 0.5 seconds.
        Vector3 fromPos = transform.localPosition + GameUtil.GetNGUIHeight(gameObject) * Vector3.up;
        Vector3 toPos = transform.localPosition;
        gameObject.transform.localPosition = fromPos;
        TweenPosition spring = TweenPosition.Begin(gameObject, 0.5f, toPos);
        spring.method = UITweener.Method.EaseInOut;
        spring.onFinished = delegate
        {
            // Handlers are attached only once the slide-in ends, so store events arriving before
            // then are not seen here; OnDisable removes these same six.
            GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
            GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
            GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
            GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
            GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
            GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;

            // Fetch IAP from server
            if (_hasCachedItems)
            {
                // The replay passes null purchases, so the consume loop is skipped and only the
                // rows are rebuilt.
                queryInventorySucceededEvent(null, _cachedProducts);
            }
            else
            {
                ShowLoader();

                GoogleIAB.queryInventory(InAppParameters.ProductIDs);
            }
        };
    }

    private void OnDestroy()
    {
        if (Instance != null)
            Destroy(Instance.gameObject);
    }

    void FakeDelay(System.Action runAction)
    {
        StartCoroutine(FakeDelayCR(runAction));
    }

    /// <summary>
    /// Counts down one second of unscaled real time, frame by frame, so it still finishes when
    /// Time.timeScale is zero, then runs runAction.
    /// </summary>
    IEnumerator FakeDelayCR(System.Action runAction)
    {
        float lastTime = Time.realtimeSinceStartup;
        float timer = 1.0f;

        while(timer > 0)
        {
            float delta = Time.realtimeSinceStartup - lastTime;
            lastTime = Time.realtimeSinceStartup;

            timer -= delta;
            yield return null;
        }

        runAction();
    }

    
    #endregion

    #region Interface

    /// <summary>
    /// Both the inventory query and the binding lookups go through this property, and it returns
    /// the Android set on every platform.
    /// </summary>
    private InAppPurchaseParameters InAppParameters
    {
        get {
            return inAppParamatersAndroid;
        }
    }

    #endregion

    #region Implementations

    /// <summary>
    /// Lazy singleton: the first read loads and instantiates the panel prefab from Resources and
    /// marks its direct children DontSave; later reads return the same component.
    /// </summary>
    public static InAppStoreController Instance
    {
        get
        {
            if (_instance == null)
            {
                UnityEngine.Object prefab = Resources.Load("Prefabs/Menu/Panel IAP Store");
                GameObject item = Instantiate(prefab) as GameObject;
                foreach (Transform child in item.transform)
                    child.gameObject.hideFlags = HideFlags.DontSave;

                _instance = item.GetComponent<InAppStoreController>();
            }
            return _instance;
        }
    }
    
    private void ShowLoader()
    {
        loader.SetActive(true);
    }

    private void HideLoader()
    {
        loader.SetActive(false);
    }

    private void Awake()
    {
        _table = GetComponentInChildren<UITable>();
        _dragPanel = GetComponentInChildren<UIDraggablePanel>();
    }

    /// <summary>
    /// Hiding the panel tears down the rows and unsubscribes every GoogleIABManager handler that
    /// Init attached.
    /// </summary>
    private void OnDisable()
    {
        HideLoader();

        if (_storeItems != null)
        {
            foreach (GameObject item in _storeItems)
            {
                if (item != null && item.gameObject != null)
                    Destroy(item.gameObject);
            }
            _storeItems.Clear();
        }

        GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
        GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
        GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
    }

    /// <summary>
    /// Static product list paired with _hasCachedItems; SuccessProductListReceived iterates it, so
    /// it must be assigned before that call.
    /// </summary>
    private static List<GoogleSkuInfo> _cachedProducts = null;

    private void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        _cachedProducts = skus;

        SuccessProductListReceived();

        // Consume All Consumeable Purchases
        if (purchases != null)
        {
            // Every owned purchase still in the Purchased state is consumed, and each consume
            // success then credits its coins, so purchases left unconsumed earlier are paid out
            // now.
            foreach (GooglePurchase purchase in purchases)
            {
                if (purchase.purchaseState == GooglePurchase.GooglePurchaseState.Purchased)
                {
                    GoogleIAB.consumeProduct(purchase.productId);
                }
            }
        }
    }

    private void queryInventoryFailedEvent(string error)
    {
        ClickBlocker.Instance.HideBlocker(null);
        HideLoader();
        ConfirmPanel.Instance.ShowConfirm(menuText.noInternetText + error, menuText.closeText);
    }

    /// <summary>
    /// Coins are not granted here: the product is consumed first, and credit happens only in
    /// consumePurchaseSucceededEvent.
    /// </summary>
    private void purchaseSucceededEvent(GooglePurchase purchase)
    {
        GoogleIAB.consumeProduct(purchase.productId);
    }

    private void purchaseFailedEvent(string error)
    {
        // Each failure path lowers the click blocker and the loader before reporting, so the UI is
        // not left locked.
        ClickBlocker.Instance.HideBlocker(null);
        HideLoader();
        ConfirmPanel.Instance.ShowConfirm(menuText.failToPurchaseText, menuText.closeText);
    }

    private void consumePurchaseSucceededEvent(GooglePurchase purchase)
    {
        SuccessPurchase(purchase.productId);
    }

    private void consumePurchaseFailedEvent(string error)
    {
        ClickBlocker.Instance.HideBlocker(null);
        HideLoader();
        ConfirmPanel.Instance.ShowConfirm(menuText.failToPurchaseText + error, menuText.closeText);
    }

    private void SuccessProductListReceived()
    {
        HideLoader();

        if (_storeItems != null)
        {
            foreach (GameObject item in _storeItems)
            {
                if (item != null && item.gameObject != null)
                    Destroy(item.gameObject);
            }
            _storeItems.Clear();
        }
        // Resetting the running offset makes Attach stack the new rows from the top again.
        _itemOffset = 0;

        _menuController.CoinRoot.SetActive(true);

        _table.repositionNow = true;

        foreach (GoogleSkuInfo productInfo in _cachedProducts)
        {
            // A copy made on each pass, so each buy button's closure keeps its own product rather
            // than the loop variable.
            GoogleSkuInfo currentProduct = productInfo;
            StoreItem storeItem = Instantiate(storeItemPrefab) as StoreItem;

            Attach(storeItem.gameObject);

            storeItem.Init(currentProduct, InAppParameters);

            storeItem.ButtonBuy.OnReleased = delegate
            {
                ClickBlocker.Instance.ShowBlocker(transform, "Loading", null);
                GoogleIAB.purchaseProduct(currentProduct.productId);
            };
        }

        _hasCachedItems = true;
    }

    private void SuccessPurchase(string productIdentifier)
    {
        ClickBlocker.Instance.HideBlocker(null);

        // The product id must have a binding in the Android parameters; its amount is the number
        // of coins credited.
        InAppPurchaseParameters.ProductBinding binding = InAppParameters[productIdentifier];
        _menuController.AddCoins(binding.amount);

        // The first purchase of any product also sets adPurchased and saves the session, and the
        // confirmation text differs to match.
        if (UserSession.Instance.GameState.adPurchased == false)
        {
            UserSession.Instance.GameState.adPurchased = true;
            UserSession.Instance.Save();

            ConfirmPanel.Instance.ShowConfirm(string.Format(menuText.addCoinAndRemoveAdText, binding.amount), menuText.closeText);
        }
        else
        {
            ConfirmPanel.Instance.ShowConfirm(string.Format(menuText.addCoinToInventoryText, binding.amount), menuText.closeText);
        }

        if (_onPurchased != null)
        {
            _onPurchased();
        }
    }

    /// <summary>
    /// Stacks rows downward by their measured heights, then shifts each row by half the clip size.
    /// With rows 100 and 120 tall and a 640 by 960 clip range, the second row sits at y -100 before
    /// both rows move by (-320, -480), and the offset ends at 220.
    /// </summary>
    private void Attach(GameObject item)
    {
        GameUtil.Attach(_table.gameObject, item.gameObject, true);
        _storeItems.Add(item);

        Bounds localBounds = NGUIMath.CalculateRelativeWidgetBounds(item.transform);
        item.transform.localPosition -= new Vector3(0, _itemOffset, 0);

        _itemOffset += localBounds.size.y;

        UIPanel localPanel = _dragPanel.GetComponent<UIPanel>();

        item.transform.localPosition += new Vector3(
            -localPanel.clipRange.z,
            -localPanel.clipRange.w,
            0.0f
        ) * 0.5f;

        // Stretches the row's background to the panel's clip width and the row's own height.
        item.GetComponentInChildren<UIPixelStretch>().transform.localScale = new Vector3(localPanel.clipRange.z, localBounds.size.y, 1.0f);
    }

    private float _itemOffset;

    /// <summary>
    /// _onClose runs at once rather than after the slide-out, and it is cleared so it fires only
    /// once per Init.
    /// </summary>
    private void Hide(GameObject go)
    {
        _onPurchased = null;

        TweenPosition spring = TweenPosition.Begin(gameObject, 0.5f, gameObject.transform.localPosition + GameUtil.GetNGUIHeight(gameObject) * Vector3.down);
        spring.method = UITweener.Method.EaseInOut;
        spring.onFinished = delegate
        {
            gameObject.SetActive(false);
        };

        if (_onClose != null)
        {
            _onClose();
            _onClose = null;
        }
    }


    #endregion
}
