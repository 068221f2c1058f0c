/*
 * Connects the game's purchasable options to Google Play in-app billing on Android. Awake copies
 * the inspector settings into statics and, unless force-disabled, hooks the billing events and
 * initialises billing. The item query can be triggered either by the preload-complete message or
 * by the billing-supported event, and the _ItemsQueried guard lets only one of them send it. A
 * purchase goes out under a product ID built from the bundle ID prefix and an option ID. A
 * successful purchase is turned back into an IapFinalizeRequest, broadcast on
 * "EndAPI:FinalizePurchase", and then consumed.
 */
using UnityEngine;
using System.Collections.Generic;


public class IAPInterface : MonoBehaviour {

    /// <summary>
    /// This inspector value is copied into _ForceDisabled in Awake, so the static methods can read
    /// it.
    /// </summary>
    public bool m_ForceDisabled = false;
    /// <summary>
    /// the reason for this is because unity doesn't like statics from before the scene has loaded
    /// </summary>
    private static bool _ForceDisabled = false;

    public QuavaVoAPI.LogLevel m_LogLevel = QuavaVoAPI.LogLevel.NOTIFICATION;
    /// <summary>
    /// Filled from m_LogLevel in Awake. Log drops any message whose level compares greater than
    /// this one.
    /// </summary>
    private static QuavaVoAPI.LogLevel _LogLevel;

    /// <summary>
    /// Set only by the billing supported and not-supported events, so it stays false until one of
    /// them arrives.
    /// </summary>
    private static bool _BillingEnabled;

    private static string _itemIDPrefix;
    /// <summary>
		/// Gets the general prefix for the product IDs in game. This is the bundle ID
		/// followed by a dot.
		/// </summary>
		/// <value>The prefix.</value>
		public static string ItemIDPrefix
		{
			get {
				// The prefix is built on first access and then cached. For a bundle ID B it is
				// "B.", and every product ID is that prefix followed by the option number.
				if (_itemIDPrefix == null)
					_itemIDPrefix = PlatformExtraInfo.GetBundleID() + ".";
				
				return _itemIDPrefix;
			}
		}

    /// <summary>
    /// Set only when a query is actually sent. Calls that find no options, or no paid options,
    /// leave it false so that a later trigger can try again.
    /// </summary>
    private static bool _ItemsQueried = false;

    #region Client Methods

    void Awake()
    {
        _ForceDisabled = m_ForceDisabled;
        _LogLevel = m_LogLevel;

        if (!m_ForceDisabled)
        {

            // When force-disabled, no billing events are hooked and billing is never initialised,
            // so CanMakePayments stays false outside the editor.
            Awake_Android(PlatformExtraInfo.GetGooglePlayPublicKey());  
        }
    }

    void OnEnable()
    {
        // The options catalogue becomes available once preload completes, and that is when the
        // paid items can be listed.
        Messenger.AddListener(gameObject, "EndAPI:PreloadComplete", OnOptionsFinished);
        
    }

    void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "EndAPI:PreloadComplete", OnOptionsFinished);
    }

    void OnOptionsFinished()
    {
        QueryIAPItems();
    }

    /// <summary>
    /// Queries the IAP Items
    /// </summary>
    private static void QueryIAPItems()
    {
        if (_ItemsQueried)
            return;

        Log(QuavaVoAPI.LogLevel.DEBUG, "IAP QueryItems");

        Dictionary<int, QuavaVoAPIModels.Option> options = null;
        // The options dictionary is filled by reference by whichever listener answers the request.
        // If nobody answers, it stays null and the query is skipped.
        Messenger<Dictionary<int,QuavaVoAPIModels.Option>>.BroadcastToAllListeners("EndAPI:GetAllOptions", ref options);

        if (options != null && options.Count > 0)
        {
            List<string> iapIDs = new List<string>();

            //create a list of the IDs of the IAPs
            foreach (QuavaVoAPIModels.Option option in options.Values)
            {
                // Only options with a positive IapCost become product IDs. For example, option 12
                // becomes the prefix followed by "12".
                if (option.IapCost > 0)
                    iapIDs.Add(GetProductIDFromOptionID(option.OptionID));
            }

            if (iapIDs.Count > 0)
            {
                // The flag is set before the query is sent, so the second trigger, whether preload
                // or billing-supported, returns at the guard.
                _ItemsQueried = true;

                //Query the IAP Items
                QueryItems_Android(iapIDs);
            }
        }
    }


    public static bool CanMakePayments()
    {
        // With force-disable on, this returns false before any platform check. Otherwise, on the
        // Google path, it reflects _BillingEnabled.
        if (_ForceDisabled)
            return false;
        return CanMakePayments_Android();
    }

    /// <summary>
    /// Purchases the specified item
    /// </summary>
    /// <param name="productID"></param>
    public static void Purchase(string productID)
    {
        // In the editor the availability check is skipped and the purchase request is sent anyway.
        if (!Application.isEditor && !CanMakePayments())
        {
            // An unavailable purchase is only logged as an error; nothing is broadcast to
            // listeners.
            OnPurchaseFail("Billing is not available.");
            return;
        }

        Log(QuavaVoAPI.LogLevel.NOTIFICATION, "IAP Purchase: " + productID);

        Purchase_Android(productID);
    }

    /// <summary>
    /// Purchases the specified Options
    /// </summary>
    /// <param name="optionID"></param>
    public static void Purchase(int optionID)
    {
        // An option ID is mapped to its product ID, e.g. 7 becomes "B.7" for bundle ID B.
        Purchase(GetProductIDFromOptionID(optionID));
    }

    /// <summary>
    /// Called on success
    /// </summary>
    /// <param name="purchase"></param>
    private static void OnPurchaseSuccess(QuavaVoAPIModels.IapFinalizeRequest purchase)
    {
        // The finalize request is passed by ref to every listener of "EndAPI:FinalizePurchase",
        // which takes over the purchase from here.
        Messenger<QuavaVoAPIModels.IapFinalizeRequest>.BroadcastToAllListeners("EndAPI:FinalizePurchase", ref purchase);
    }

    /// <summary>
    /// Called on failure
    /// </summary>
    /// <param name="error"></param>
    private static void OnPurchaseFail(string error)
    {
        Log(QuavaVoAPI.LogLevel.ERROR, "IAP Purchase Failed: " + error);
    }

    /// <summary>
    /// Called on cancellation
    /// </summary>
    /// <param name="error"></param>
    private static void OnPurchaseCancelled(string error)
    {
        Log(QuavaVoAPI.LogLevel.WARNING, "IAP Purchase Cancelled: " + error);
    }

    #endregion

    /// <summary>
    /// Gets the product ID from the optionID
    /// </summary>
    /// <param name="optionID"></param>
    /// <returns></returns>
    private static string GetProductIDFromOptionID(int optionID)
    {
        return ItemIDPrefix + optionID;
    }

    /// <summary>
    /// Gets the option ID from the product ID
    /// </summary>
    /// <param name="productID"></param>
    /// <returns></returns>
    private static int GetOptionIDFromProductID(string productID)
    {
        // Throws for a null or empty ID instead of returning a sentinel value.
        if (string.IsNullOrEmpty(productID))
            throw new System.Exception("ProductID not valid");

        int optionID = -1;

        // Removes the prefix wherever it appears, so "B.7" becomes "7" and then 7. An ID that uses
        // another prefix leaves non-numeric text, and the parse then throws.
        string strID = productID.Replace(ItemIDPrefix, string.Empty);

        if (!int.TryParse(strID, out optionID))
            throw new System.Exception("ProductID not valid");

        return optionID;
    }

    private static void Log(QuavaVoAPI.LogLevel lvl, object message)
    {
        if (lvl > _LogLevel)
            return;

        switch (lvl)
        {
            // These three levels all go to Debug.Log. A level not listed in this switch passes the
            // filter but prints nothing.
            case QuavaVoAPI.LogLevel.IMPORTANT:
            case QuavaVoAPI.LogLevel.NOTIFICATION:
            case QuavaVoAPI.LogLevel.DEBUG:
                Debug.Log(message);
                break;

            case QuavaVoAPI.LogLevel.WARNING:
                Debug.LogWarning(message);
                break;

            case QuavaVoAPI.LogLevel.ERROR:
                Debug.LogError(message);
                break;
        }
    }


#region Android

    /// <summary>
    /// Initialises the service
    /// </summary>
    /// <param name="googlePlayKey"></param>
    private static void Awake_Android(string googlePlayKey)
    {
        // The Amazon branch is chosen here, so none of the Google events are hooked on that
        // platform.
        if (PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.AMAZON_ANDROID)
        {
            Awake_Amazon();
        }
        else
        {

	        Log(QuavaVoAPI.LogLevel.DEBUG, "IAP: GoogleIAB: Awake");

	        GoogleIABManager.queryInventorySucceededEvent += GoogleIABManager_queryInventorySucceededEvent;
	        GoogleIABManager.queryInventoryFailedEvent += GoogleIABManager_queryInventoryFailedEvent;

	        GoogleIABManager.billingSupportedEvent += GoogleIABManager_billingSupportedEvent;
	        GoogleIABManager.billingNotSupportedEvent += GoogleIABManager_billingNotSupportedEvent;

	        GoogleIABManager.purchaseSucceededEvent += GoogleIABManager_purchaseSucceededEvent;
	        GoogleIABManager.purchaseFailedEvent += GoogleIABManager_purchaseFailedEvent;

	        GoogleIABManager.consumePurchaseSucceededEvent += GoogleIABManager_consumePurchaseSucceededEvent;
	        GoogleIABManager.consumePurchaseFailedEvent += GoogleIABManager_consumePurchaseFailedEvent;

	        // Signature auto-verification is switched on right after initialisation, before any
	        // purchase or query can run.
	        GoogleIAB.init(googlePlayKey);
	        GoogleIAB.setAutoVerifySignatures(true);
        }
    }

    /// <summary>
    /// Determines if this device can currently make IAP purchases
    /// </summary>
    /// <returns></returns>
    private static bool CanMakePayments_Android()
    {
		// On the Google path, the result is only as current as the last billing supported or
		// not-supported event.
		if (PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.AMAZON_ANDROID)
		{
			return CanMakePayments_Amazon();
		}
		else {

			return _BillingEnabled;
		}
    }

    #region GoogleIAB Methods

    private static void GoogleIABManager_billingSupportedEvent()
    {
        Log(QuavaVoAPI.LogLevel.DEBUG, "IAP: GoogleIAB: BillingSupported");
        
        // The enabled flag is set before querying, so a purchase attempted during or after the
        // query sees billing as available.
        _BillingEnabled = true;

        QueryIAPItems();
    }

    private static void GoogleIABManager_billingNotSupportedEvent(string obj)
    {
        Log(QuavaVoAPI.LogLevel.WARNING, "IAP: GoogleIAB: BillingNotSupported");

        _BillingEnabled = false;
    }

    #endregion

    /// <summary>
    /// Query items
    /// </summary>
    /// <param name="iapIDs"></param>
    private static void QueryItems_Android(List<string> iapIDs)
    {
		if (PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.AMAZON_ANDROID)
		{
			QueryItems_Amazon(iapIDs);
		}
		else {
			Log(QuavaVoAPI.LogLevel.DEBUG, "IAP: GoogleIAB: QueryItems. " + iapIDs.Count);
			// The product IDs are passed as an array, because queryInventory takes one.
			GoogleIAB.queryInventory(iapIDs.ToArray());
		}
    }

	#region GoogleIAB Methods

    /// <summary>
    /// Every purchase returned in the inventory goes through the same success handler, so it is
    /// finalised and consumed just like a fresh purchase.
    /// </summary>
    private static void GoogleIABManager_queryInventorySucceededEvent(List<GooglePurchase> arg1, List<GoogleSkuInfo> arg2)
    {
        Log(QuavaVoAPI.LogLevel.DEBUG,
            string.Format("IAP: GoogleIAB: Inventory query success: {0} items, {1} skus",
                          arg1 == null ? 0 : arg1.Count,
                          arg2 == null ? 0 : arg2.Count));

        // A null or empty purchase list is skipped. The SKU list is only counted for the log.
        if (arg1 != null && arg1.Count > 0)
            foreach (GooglePurchase item in arg1)
            {
                GoogleIABManager_purchaseSucceededEvent(item);
            }
        
    }

    private static void GoogleIABManager_queryInventoryFailedEvent(string obj)
    {
        Log(QuavaVoAPI.LogLevel.ERROR, "IAP: GoogleIAB: Inventory query failed. " + obj);
    }

    #endregion
    
    /// <summary>
    /// Purchases the product on the user's account
    /// </summary>
    /// <param name="productID"></param>
    private static void Purchase_Android(string productID)
    {
		if (PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.AMAZON_ANDROID)
		{
			Purchase_Amazon(productID);
		}
		else {
        	GoogleIAB.purchaseProduct(productID);
		}
    }

    private static void GoogleIABManager_purchaseSucceededEvent(GooglePurchase obj)
    {
        // This runs both for new purchases and for purchases found by the inventory query.
        Log(QuavaVoAPI.LogLevel.DEBUG, "IAP: GoogleIAB: Purchase successful. " + obj);

        //Check purchase is acceptable
        if (obj.purchaseState == GooglePurchase.GooglePurchaseState.Purchased)
        {
            // Only purchases in the Purchased state are finalised and consumed. If
            // GetOptionIDFromProductID throws on an unparsable ID, the broadcast and the consume
            // are never reached. The timestamp is converted from Unix time.
            OnPurchaseSuccess(new QuavaVoAPIModels.IapFinalizeRequest()
            {
                OrderID = obj.orderId,
                OptionID = GetOptionIDFromProductID(obj.productId),
                Data = obj.signature,
                Timestamp = Utilities.GetDateTimeFromUnixTime(obj.purchaseTime)
            });

            //Consume purchase
            GoogleIAB.consumeProduct(obj.productId);
        }
    }

    private static void GoogleIABManager_purchaseFailedEvent(string obj)
    {
        // A failed purchase goes through the same error logging as unavailable billing.
        OnPurchaseFail(obj);
    }

    private static void GoogleIABManager_consumePurchaseSucceededEvent(GooglePurchase obj)
    {
        // Consume results are only logged. Finalisation has already been broadcast by this point.
        Log(QuavaVoAPI.LogLevel.DEBUG, "IAP: GoogleIAB: ConsumePurchaseSuccess");
    }

    private static void GoogleIABManager_consumePurchaseFailedEvent(string obj)
    {
        Log(QuavaVoAPI.LogLevel.ERROR, "IAP: GoogleIAB: ConsumePurchaseFailed: " + obj);
    }

    #endregion

    #region Amazon

    private static void Awake_Amazon()
    {
		if (PlatformExtraInfo.GetPlatform(true) != PlatformExtraInfo.Platform.AMAZON_ANDROID) return;


    }

	private static void QueryItems_Amazon(List<string> iapIDs)  {

        if (PlatformExtraInfo.GetPlatform(true) != PlatformExtraInfo.Platform.AMAZON_ANDROID) return;


    }

	private static bool CanMakePayments_Amazon()  {
		
        if (PlatformExtraInfo.GetPlatform(true) != PlatformExtraInfo.Platform.AMAZON_ANDROID) return false;


		return false;
    }

	private static void Purchase_Amazon(string productID) {

        if (PlatformExtraInfo.GetPlatform(true) != PlatformExtraInfo.Platform.AMAZON_ANDROID) return;


    }


    #endregion
}
