/*
 * Sends purchase, sellback, use, in-app-purchase, promo-code and social-request calls to the
 * backend as coroutines, and loads the option catalog. Each public or message-handler entry point
 * starts a coroutine that builds a Hashtable of query parameters (and sometimes post data), waits
 * on ApiGet or ApiPost, then deserializes the reply. Transaction replies funnel into
 * ProcessPurchaseResponse, which stores the returned user options, reloads the account, logs
 * metrics and broadcasts "EndAPI:PurchaseResponse"; most failure paths broadcast the same event
 * with FAILED. InitPurchaseAsync and FinalizePurchaseAsync share m_PendingPaymentOptionID, so an
 * init must come before its finalize. LoadOptionsAsync rebuilds m_Options, links each option to
 * the local user's values and to its parent, and the Get handlers read from those dictionaries.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using QuavaVo.Localization;
using QuavaVoAPIModels;

public partial class QuavaVoAPI : UnityEngine.MonoBehaviour
{
    #region Sending Requests

    // ---------------------
    // *** SEND REQUESTS ***
    // ---------------------

    private IEnumerator LogSocialRequest(JavaScriptCommunicator.SocialRequest request, string platformUserID, Dictionary<string, string> to, SocialRequestSource source)
    {
        // Query parameters identify the sender by platform user ID, with IdType telling the server
        // how to read PlayerID; the recipient list and payload go in the post body instead.
        Hashtable paramList = new Hashtable();
        paramList.Add("PlayerID", platformUserID);
        paramList.Add("IdType", PlayerIDType.PlatformUserID.ToString());
        paramList.Add("Type", request.type.ToString());
        paramList.Add("OptionID", request.OptionID.ToString());
        paramList.Add("Source", source.ToString());

        Hashtable postData = new Hashtable();
        // The recipient dictionary is serialized to JSON as one field, so even an empty dictionary
        // still sends a Requests entry.
        postData.Add("Requests", JsonWrapper.Serialize(to));
        // Data is sent only when it holds at least one entry; null or empty data leaves the field
        // out.
        if (request.data != null && request.data.Count > 0)
        {
            postData.Add("Data", JsonWrapper.Serialize(request.data));
        }
        // Replacement text wins over the raw title: when titleReplacements is set, title is not
        // sent at all, and when both are empty no Title field is added. Message below follows the
        // same rule.
        if (!String.IsNullOrEmpty(request.titleReplacements))
        {
            postData.Add("Title", request.titleReplacements);
        }
        else if (!String.IsNullOrEmpty(request.title))
        {
            postData.Add("Title", request.title);
        }
        if (!String.IsNullOrEmpty(request.messageReplacements))
        {
            postData.Add("Message", request.messageReplacements);
        }
        else if (!String.IsNullOrEmpty(request.message))
        {
            postData.Add("Message", request.message);
        }
        EndApiRequest apiReq = new EndApiRequest("account/logsocialrequest".ToString(), paramList, postData);
        apiReq.MaxTries = 1;
        // The coroutine waits until ApiPost finishes, so apiReq already holds the reply when
        // deserialization runs.
        yield return StartCoroutine(ApiPost(apiReq));
        
        // Errors here are only logged; no event or callback tells the caller that logging the
        // request failed.
        try
        {
            EndApiResponse response = apiReq.Deserialize<EndApiResponse>();
            if (!response.success) throw new Exception(response.error + ":" + response.error_description);
        }
        catch (Exception e)
        {
            ApiLog(LogLevel.WARNING, "EndAPI:LogSocialRequestError: " + e.Message);
        }
    }

    /// <summary>
    /// Message handler: the ref parameters are only read, and the request is always made for
    /// m_LocalUserID, with no check here that a user is set.
    /// </summary>
    public void OnAcceptSocialRequest(ref string requestID, ref SocialRequestAction action, ref QuavaVoAPIModels.ResponseDelegate callback)
    {
        StartCoroutine(AcceptSocialRequest(requestID, m_LocalUserID, action, callback));
    }

    private IEnumerator AcceptSocialRequest(string requestID, long endAccountID, SocialRequestAction action, ResponseDelegate callback = null)
    {
        #region Request
        Hashtable paramList = new Hashtable();
        paramList.Add("ID", endAccountID.ToString());
        paramList.Add("RequestID", requestID);
        paramList.Add("sAction", action.ToString());
        EndApiRequest apiReq = new EndApiRequest("account/acceptsocialrequest".ToString(), paramList, null);
        apiReq.MaxTries = 1;
        // The callback is attached before the request runs so that DoCallback below can hand it
        // the parsed reply.
        if (callback != null) apiReq.Callback += callback;

        #endregion

        yield return StartCoroutine(ApiGet(apiReq));
        try
        {
            // DoCallback parses the reply as EndApiResponse and invokes any attached callback; an
            // exception from either step is only logged.
            apiReq.DoCallback<EndApiResponse>();
        }
        catch (Exception e)
        {
            ApiLog(LogLevel.WARNING, "EndAPI:AcceptSocialRequestError: " + e.Message);
        }

    }

    #endregion

    #region Receiving Responses

    // -------------------------
    // *** RECEIVE RESPONSES ***
    // -------------------------

    public void OnPurchaseOption(ref int optionID, ref int parentOptionID, ref CurrencyType currencyType)
    {
        // Nothing happens, not even a failure broadcast, when no local user ID is set; the
        // sellback and use handlers below use the same guard.
        if (m_LocalUserID > 0)
        {
            StartCoroutine(PurchaseOptionAsync(m_LocalUserID, optionID, parentOptionID, currencyType, m_LocalUser.m_UserToken));
        }
    }

    private IEnumerator PurchaseOptionAsync(long EndAccountID, int optionID, int parentOptionID, CurrencyType currencyType, string UserToken)
    {
        // Account IDs of zero or below end the coroutine before any request is built.
        if (EndAccountID <= 0) yield break;
        Hashtable parameters = new Hashtable();
        parameters.Add("ID", EndAccountID.ToString());
        parameters.Add("UserToken", UserToken);
        parameters.Add("OptionID", optionID);
        parameters.Add("ParentOptionID", parentOptionID);
        // Only PC and IGC add a pAgent parameter; any other currency type sends the purchase with
        // no agent.
        if (currencyType == CurrencyType.PC)
            parameters.Add("pAgent", Agent.PcStore.ToString());
        else if (currencyType == CurrencyType.IGC)
            parameters.Add("pAgent", Agent.IgcStore.ToString());
        EndApiRequest apiReq = new EndApiRequest("iap/purchase".ToString(), parameters);
        apiReq.MaxTries = 1;
        // Encryption is turned on only when the setting is SENSITIVE_REQUESTS; the other iap calls
        // in this file use the same rule.
        apiReq.Encrypt = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
        yield return StartCoroutine(ApiPost(apiReq));
        
        try
        {
            UserOptionsTransactionResponse response = apiReq.Deserialize<UserOptionsTransactionResponse>();
            // ProcessPurchaseResponse throws on an unsuccessful reply or an empty option list,
            // which lands in the catch below and becomes a FAILED broadcast.
            ProcessPurchaseResponse(EndAccountID, optionID, currencyType, response);
        }
        catch (Exception e)
        {
            string err = e.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:PurchaseOptionError: " + "[accountID: " + EndAccountID + "] (optionID: " + optionID + ") " + err);
            PurchaseResponse purchaseResponse = PurchaseResponse.FAILED;
            TransactionResult result = null;
            // Listeners get the option ID, FAILED, the exception message as error text and a null
            // TransactionResult.
            Messenger<int, PurchaseResponse, string, TransactionResult>.BroadcastToAllListeners("EndAPI:PurchaseResponse", ref optionID, ref purchaseResponse, ref err, ref result);
        }
    }

    public void OnSellbackOption(ref int optionID, ref int parentOptionID)
    {
        if (m_LocalUserID > 0)
        {
            StartCoroutine(SellbackOptionAsync(m_LocalUserID, optionID, parentOptionID, m_LocalUser.m_UserToken));
        }
    }

    private IEnumerator SellbackOptionAsync(long EndAccountID, int optionID, int parentOptionID, string UserToken)
    {
        if (EndAccountID <= 0) yield break;
        Hashtable parameters = new Hashtable();
        parameters.Add("ID", EndAccountID.ToString());
        parameters.Add("UserToken", UserToken);
        parameters.Add("OptionID", optionID);
        parameters.Add("ParentOptionID", parentOptionID);
        EndApiRequest apiReq = new EndApiRequest("iap/sellback".ToString(), parameters);
        apiReq.MaxTries = 1;
        apiReq.Encrypt = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
        yield return StartCoroutine(ApiPost(apiReq));
        
        try
        {
            UserOptionsTransactionResponse response = apiReq.Deserialize<UserOptionsTransactionResponse>();
            // Sellbacks pass IGC, so a successful one is reported to metrics as an in-game
            // purchase of this option.
            ProcessPurchaseResponse(EndAccountID, optionID, CurrencyType.IGC, response);
        }
        catch (Exception e)
        {
            string err = e.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:SellbackOptionError: " + "[accountID: " + EndAccountID + "] (optionID: " + optionID + ") " + err);
            PurchaseResponse purchaseResponse = PurchaseResponse.FAILED;
            TransactionResult result = null;
            Messenger<int, PurchaseResponse, string, TransactionResult>.BroadcastToAllListeners("EndAPI:PurchaseResponse", ref optionID, ref purchaseResponse, ref err, ref result);
        }
    }

    public void OnUseOption(ref int optionID, ref int parentOptionID)
    {
        if (m_LocalUserID > 0)
        {
            StartCoroutine(UseOptionAsync(m_LocalUserID, optionID, parentOptionID, m_LocalUser.m_UserToken));
        }
    }

    private IEnumerator UseOptionAsync(long EndAccountID, int optionID, int parentOptionID, string UserToken)
    {
        if (EndAccountID <= 0) yield break;
        Hashtable parameters = new Hashtable();
        parameters.Add("ID", EndAccountID.ToString());
        parameters.Add("UserToken", UserToken);
        parameters.Add("OptionID", optionID);
        parameters.Add("ParentOptionID", parentOptionID);
        EndApiRequest apiReq = new EndApiRequest("iap/use".ToString(), parameters);
        apiReq.MaxTries = 1;
        apiReq.Encrypt = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
        yield return StartCoroutine(ApiPost(apiReq));
        
        try
        {
            UserOptionsTransactionResponse response = apiReq.Deserialize<UserOptionsTransactionResponse>();
            // CurrencyType.NONE skips both metrics calls in ProcessPurchaseResponse, while the
            // success broadcast still fires.
            ProcessPurchaseResponse(EndAccountID, optionID, CurrencyType.NONE, response);
        }
        catch (Exception e)
        {
            string err = e.Message;
            // On failure only a warning is logged; unlike purchase and sellback, no FAILED event
            // is broadcast.
            ApiLog(LogLevel.WARNING, "EndAPI:UseOptionError: " + "[accountID: " + EndAccountID + "] (optionID: " + optionID + ") " + err);
        }
    }

    /// <summary>
    /// This handler checks m_LocalUser rather than m_LocalUserID; a zero or negative ID still ends
    /// quietly inside InitPurchaseAsync.
    /// </summary>
    private void OnInitPurchase(ref int optionID)
    {
        if (m_LocalUser == null)
        {
            ApiLog(LogLevel.WARNING, "EndAPI: Trying to InitPurchase before setting Account ID");
            return;
        }
        InitPurchase(m_LocalUserID, optionID);
    }

    public void InitPurchase(long EndAccountID, int optionID)
    {
        StartCoroutine(InitPurchaseAsync(EndAccountID, optionID));
    }

    private IEnumerator InitPurchaseAsync(long EndAccountID, int optionID)
    {
        if (EndAccountID <= 0) yield break;
        // Stored before the request so FinalizePurchaseAsync can report which option was bought; a
        // second init before a finalize overwrites it.
        m_PendingPaymentOptionID = optionID;
        
        Hashtable parameters = new Hashtable();
        parameters.Add("ID", EndAccountID.ToString());
        parameters.Add("OptionID", optionID);
        EndApiRequest apiReq = new EndApiRequest("iap/init".ToString(), parameters);
        apiReq.Encrypt = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
        apiReq.MaxTries = 1;
        
        yield return StartCoroutine(ApiPost(apiReq));
        try
        {
            EndApiResponse response = apiReq.Deserialize<EndApiResponse>();
            // Init carries no user options, so only the success flag is checked; a successful
            // reply broadcasts nothing.
            if (!response.success) throw new Exception(response.error + ": " + response.error_description);
        }
        catch (Exception e)
        {
            string err = e.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:InitPurchaseError:" + EndAccountID + " " + err);
            PurchaseResponse purchaseResponse = PurchaseResponse.FAILED;
            TransactionResult result = null;
            // A failed init is reported through the same event as a failed purchase, using the
            // requested option ID.
            Messenger<int, PurchaseResponse, string, TransactionResult>.BroadcastToAllListeners("EndAPI:PurchaseResponse", ref optionID, ref purchaseResponse, ref err, ref result);
        }
    }

    private void OnFinalizePurchase(ref IapFinalizeRequest request)
    {
        ApiLog(LogLevel.NOTIFICATION, "EndAPI: OnFinalizePurchase");
        if (m_LocalUser == null)
        {
            ApiLog(LogLevel.WARNING, "EndAPI: Trying to FinalizePurchase before setting Account ID");
            return;
        }
        FinalizePurchase(m_LocalUserID, request);
    }

    public void FinalizePurchase(long EndAccountID, IapFinalizeRequest request)
    {
        StartCoroutine(FinalizePurchaseAsync(EndAccountID, request));
    }

    private IEnumerator FinalizePurchaseAsync(long EndAccountID, IapFinalizeRequest request)
    {
        if (EndAccountID <= 0) yield break;

        Hashtable parameters = new Hashtable();
        parameters.Add("ID", EndAccountID.ToString());

        Hashtable postData = new Hashtable();
        // OrderID, OptionID and Data are always posted; Timestamp is added only when the nullable
        // value is present.
        postData.Add("OrderID", request.OrderID);
        postData.Add("OptionID", request.OptionID);
        postData.Add("Data", request.Data);
        if (request.Timestamp != null)
        {
            postData.Add("Timestamp", request.Timestamp.Value);
        }

        EndApiRequest apiReq = new EndApiRequest("iap/finalize".ToString(), parameters, postData);
        apiReq.Encrypt = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
        apiReq.MaxTries = 1;

        yield return StartCoroutine(ApiPost(apiReq));
        
        try
        {
            UserOptionsTransactionResponse response = apiReq.Deserialize<UserOptionsTransactionResponse>();
            // The option ID comes from the pending value set by InitPurchaseAsync, not from
            // request.OptionID, so an init must have run first; otherwise the value may be the -1
            // left by an earlier finalize.
            ProcessPurchaseResponse(EndAccountID, m_PendingPaymentOptionID, CurrencyType.IAP, response);
        }
        catch (Exception e)
        {
            string err = e.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:FinalizePurchaseError:" + request.OrderID + " " + err);
            PurchaseResponse purchaseResponse = PurchaseResponse.FAILED;
            TransactionResult result = null;
            
            // The field itself is passed by ref, so a listener that changes the option ID changes
            // m_PendingPaymentOptionID until the reset below.
            Messenger<int, PurchaseResponse, string, TransactionResult>.BroadcastToAllListeners("EndAPI:PurchaseResponse", ref m_PendingPaymentOptionID, ref purchaseResponse, ref err, ref result);
        }
        // Cleared after both success and failure, so a later finalize without a fresh init reports
        // -1.
        m_PendingPaymentOptionID = -1;
    }

    private void OnVerifyPurchase(ref int optionID, ref string data)
    {
        if (m_LocalUser == null)
        {
            ApiLog(LogLevel.WARNING, "EndAPI: Trying to VerifyPurchase before setting Account ID");
            return;
        }
        // An empty token only logs a warning; the verify request is still sent.
        if (m_LocalUser.m_UserToken.Length == 0)
        {
            ApiLog(LogLevel.WARNING, "EndAPI: Trying to VerifyPurchase without User Token");
        }
        VerifyPurchase(m_LocalUserID, m_LocalUser.m_UserToken, optionID, data);
    }

    public void VerifyPurchase(long EndAccountID, string UserToken, int optionID, string data)
    {
        StartCoroutine(VerifyPurchaseAsync(EndAccountID, UserToken, optionID, data));
    }

    private IEnumerator VerifyPurchaseAsync(long EndAccountID, string UserToken, int optionID, string data)
    {
        if (EndAccountID <= 0) yield break;

        Hashtable parameters = new Hashtable();
        parameters.Add("ID", EndAccountID.ToString());
        parameters.Add("UserToken", UserToken);
        parameters.Add("OptionID", optionID);

        Hashtable postData = new Hashtable();
        parameters.Add("Data", data);

        EndApiRequest apiReq = new EndApiRequest("iap/verify".ToString(), parameters, postData);
        apiReq.Encrypt = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
        apiReq.MaxTries = 1;

        yield return StartCoroutine(ApiPost(apiReq));
        
        try
        {
            UserOptionsTransactionResponse response = apiReq.Deserialize<UserOptionsTransactionResponse>();
            // Verified purchases are logged to metrics as IAP under the option ID the caller
            // passed in.
            ProcessPurchaseResponse(EndAccountID, optionID, CurrencyType.IAP, response);
        }
        catch (Exception e)
        {
            string err = e.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:VerifyPurchaseError:" + EndAccountID + " " + err);
            PurchaseResponse purchaseResponse = PurchaseResponse.FAILED;
            TransactionResult result = null;
            
            Messenger<int, PurchaseResponse, string, TransactionResult>.BroadcastToAllListeners("EndAPI:PurchaseResponse", ref optionID, ref purchaseResponse, ref err, ref result);
        }
    }

    #endregion

    private void OnRefreshPurchases()
    {
        if (m_LocalUser == null)
        {
            ApiLog(LogLevel.WARNING, "EndAPI: Trying to RefreshPurchases before setting Account ID");
            return;
        }
        // Same guard pattern as verify: a missing user stops here, while an empty token only
        // warns.
        if (m_LocalUser.m_UserToken.Length == 0)
        {
            ApiLog(LogLevel.WARNING, "EndAPI: Trying to RefreshPurchases without User Token");
        }
        RefreshPurchases(m_LocalUserID, m_LocalUser.m_UserToken);
    }

    public void RefreshPurchases(long EndAccountID, string UserToken)
    {
        StartCoroutine(RefreshPurchasesAsync(EndAccountID, UserToken));
    }

    private IEnumerator RefreshPurchasesAsync(long EndAccountID, string UserToken)
    {
        if (EndAccountID <= 0) yield break;

        Hashtable parameters = new Hashtable();
        parameters.Add("ID", EndAccountID.ToString());
        parameters.Add("UserToken", UserToken);

        EndApiRequest apiReq = new EndApiRequest("iap/refresh".ToString(), parameters);
        apiReq.Encrypt = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
        apiReq.MaxTries = 1;

        // Refresh is sent as a GET, not a POST.
        yield return StartCoroutine(ApiGet(apiReq));
        
        try
        {
            UserOptionsTransactionResponse response = apiReq.Deserialize<UserOptionsTransactionResponse>();
            // Passing -1 with NONE means no metrics are logged, and the success broadcast carries
            // option ID -1, so the change is not tied to a single option.
            ProcessPurchaseResponse(EndAccountID, -1, CurrencyType.NONE, response);
        }
        catch (Exception e)
        {
            string err = e.Message;
            // Failures are only logged, with no broadcast.
            ApiLog(LogLevel.WARNING, "EndAPI:RefreshPurchasesError:" + EndAccountID +  " " + err);
        }
    }

    private void OnUsePromoCode(ref string promoCode)
    {
        if (m_LocalUser == null)
        {
            ApiLog(LogLevel.WARNING, "EndAPI: Trying to UsePromoCode before setting Account ID");
            return;
        }
        if (m_LocalUser.m_UserToken.Length == 0)
        {
            ApiLog(LogLevel.WARNING, "EndAPI: Trying to UsePromoCode without User Token");
        }
        UsePromoCode(m_LocalUserID, m_LocalUser.m_UserToken, promoCode);
    }

    public void UsePromoCode(long EndAccountID, string UserToken, string promoCode)
    {
        StartCoroutine(UsePromoCodeAsync(EndAccountID, UserToken, promoCode));
    }

    private IEnumerator UsePromoCodeAsync(long EndAccountID, string UserToken, string PromoCode)
    {
        if (EndAccountID <= 0) yield break;

        Hashtable parameters = new Hashtable();
        parameters.Add("ID", EndAccountID.ToString());
        parameters.Add("UserToken", UserToken);
        parameters.Add("PromoCode", PromoCode);

        // We need to get the latest UserOption otherwise the option value can be lost
        parameters.Add("GetUserOptions", "true");
        
        EndApiRequest apiReq = new EndApiRequest("iap/usepromocode".ToString(), parameters);
        apiReq.Encrypt = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
        apiReq.MaxTries = 1;

        yield return StartCoroutine(ApiGet(apiReq));
        
        try
        {
            UserOptionsTransactionResponse response = apiReq.Deserialize<UserOptionsTransactionResponse>();
            // A promo code is not tied to one known option here, so the broadcast uses -1, and
            // NONE keeps metrics silent.
            ProcessPurchaseResponse(EndAccountID, -1, CurrencyType.NONE, response);
        }
        catch (Exception e)
        {
            string err = e.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:UsePromoCodeError:" + EndAccountID + " " + err);
            PurchaseResponse purchaseResponse = PurchaseResponse.FAILED;
            TransactionResult result = null;
            // The failure broadcast uses -1 too, matching the success case.
            int optionID = -1;
            
            Messenger<int, PurchaseResponse, string, TransactionResult>.BroadcastToAllListeners("EndAPI:PurchaseResponse", ref optionID, ref purchaseResponse, ref err, ref result);
        }
    }

    /// <summary>
    /// Shared tail of every transaction call. It throws on failure, so each caller's catch block
    /// decides whether to broadcast FAILED.
    /// </summary>
    private void ProcessPurchaseResponse(long EndAccountID, int optionID, CurrencyType currencyType, UserOptionsTransactionResponse response)
    {
        if (!response.success) throw new Exception(response.error + ": " + response.error_description);
        // A successful reply with no user options is treated as error -10001.
        if (response.UserOptions == null || response.UserOptions.Count == 0)
            throw new Exception("-10001: No User Options returned");
        // The options are stored first, so the success broadcast below always follows the store.
        SetUserOptions(EndAccountID, response.UserOptions);

        LoadAccount(EndAccountID);  // Refresh account to get the latest information (Otherwise it shows the old Igc)

        //NOTE: To send IGC analytics, it has to be done AFTER the options are set
        if (currencyType == CurrencyType.IAP)
            MetricsAPI.LogIapPurchase(optionID);
        else if (currencyType != CurrencyType.NONE)
            MetricsAPI.LogInGamePurchase(optionID, currencyType);

        PurchaseResponse purchaseResponse = PurchaseResponse.SUCCESS;
        string err = string.Empty;
        // The response's Transaction field is passed by ref, so listeners may read or replace it
        // in place; err is empty on success.
        Messenger<int, PurchaseResponse, string, TransactionResult>.BroadcastToAllListeners("EndAPI:PurchaseResponse", ref optionID, ref purchaseResponse, ref err, ref response.Transaction);
    }

    #region Options

    // ------------------
    // *** LOAD OPTIONS ***
    // ------------------

    public void LoadOptions()
    {
        StartCoroutine(LoadOptionsAsync());
    }

    private IEnumerator LoadOptionsAsync()
    {
        // IsLoading guards against overlapping loads: a call made while one is running returns at
        // once without queueing, and LoadStarted is paired with one of the two LoadFinished calls
        // below.
        if (IsLoading(LoadType.OPTIONS)) yield break;
        LoadStarted(LoadType.OPTIONS);

        #region Request
        Hashtable getParams = new Hashtable();
        // The currency code is sent only when a local user with currency info exists.
        if (m_LocalUser != null && m_LocalUser.m_UserInfo.CurrencyInfo != null) getParams.Add("currency", m_LocalUser.m_UserInfo.CurrencyInfo.Code);
        // With caching on, the options reply may be served from cache for up to 86400 seconds, one
        // day; the localized variant uses m_CacheMaxSeconds instead.
        EndApiRequest apiReq = new EndApiRequest("options".ToString(), getParams, null, m_CacheOptions ? 86400 : 0);
        #endregion

        yield return StartCoroutine(ApiGet(apiReq));
        try
        {
            OptionList response = apiReq.Deserialize<OptionList>();
            if (!response.success) throw new Exception(response.error + ":" + response.error_description);
            if (response.Options == null || response.Options.Length == 0)
                throw new Exception("-10002:No options returned");

            // Both dictionaries are replaced here, so the per-type cache built by
            // OnGetOptionsByType is dropped on each successful reply; an exception after this
            // point leaves m_Options only partly filled.
            m_Options = new Dictionary<int, Option>();
            m_OptionsByType = new Dictionary<string, Dictionary<int, Option>>();

            foreach (Option option in response.Options)
            {
                // Dictionary.Add throws on a repeated OptionID, which fails the whole load.
                m_Options.Add(option.OptionID, option);
            }            
            //link userValues to Options
            if (m_LocalUser != null)
            {
                if (m_LocalUser.m_UserOptions == null)
                    m_LocalUser.m_UserOptions = new Dictionary<int, UserOption>();
                foreach (Option option in response.Options)
                {
                    if (m_LocalUser.m_UserOptions.ContainsKey(option.OptionID))
                    {
                        // The option and the local user share the same UserOption instance, so
                        // later changes to the user's values show through option.UserValues.
                        option.UserValues = m_LocalUser.m_UserOptions[option.OptionID];
                    }
                    else
                    {
                        // Options the user has no record for get a fresh UserOption, which is also
                        // added to the user's dictionary so both stay in step.
                        option.UserValues = new UserOption(option.OptionID);
                        m_LocalUser.m_UserOptions.Add(option.OptionID, option.UserValues);
                    }
                }
            }

            // Parents are linked in a separate pass after every option is in m_Options, so a child
            // listed before its parent still finds it; options whose ParentOptionID is zero or
            // unknown stay unlinked.
            foreach (Option option in response.Options)
            {
                if (option.ParentOptionID > 0
                    && m_Options.ContainsKey(option.ParentOptionID))
                {
                    option.Parent = m_Options[option.ParentOptionID];
                    if (option.Parent.Children == null)
                        option.Parent.Children = new Dictionary<int, Option>();
                    // An existing child with the same ID is replaced rather than added twice.
                    if (option.Parent.Children.ContainsKey(option.OptionID))
                        option.Parent.Children[option.OptionID] = option;
                    else
                        option.Parent.Children.Add(option.OptionID, option);
                }
            }

            // The account is loaded here only when user info for the local user has not loaded
            // yet.
            if (m_LocalUserID > 0 && !HasLoaded(m_LocalUserID, LoadType.USER_INFO))
                LoadAccount(m_LocalUserID, new LoadAccountFlags(true, m_LoadForgeLoadouts));

            // Success is reported only after options, user values and parent links are all set.
            LoadFinished(LoadType.OPTIONS, true, null);
        }
        catch (Exception e)
        {
            string err = e.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:LoadOptionsError: " + err);
            LoadFinished(LoadType.OPTIONS, false, err);
        }
    }

    public void LoadOptionsLocal(ref string type, ref Locale locale)
    {
        StartCoroutine(LoadOptionsLocalAsync(type, locale));
    }

    private IEnumerator LoadOptionsLocalAsync(string type, Locale locale)
    {
        Hashtable paramList = new Hashtable();
        paramList.Add("Category", type);
        paramList.Add("Lang", locale.ToString());
        EndApiRequest apiReq = new EndApiRequest("options".ToString(), paramList, null, m_CacheOptions ? m_CacheMaxSeconds : 0);
        yield return StartCoroutine(ApiGet(apiReq));
        try
        {
            OptionList response = apiReq.Deserialize<OptionList>();
            if (!response.success) throw new Exception(response.error + ":" + response.error_description);
            if (response.Options == null || response.Options.Length == 0)
                throw new Exception("-10002:No options returned");
            // Localized options are kept apart from m_Options, keyed first by locale and then by
            // OptionID; nothing here links user values or parents.
            if (m_OptionsLocal == null)
                m_OptionsLocal = new Dictionary<Locale, Dictionary<int, Option>>();
            foreach (Option option in response.Options)
            {
                if (!m_OptionsLocal.ContainsKey(locale))
                    m_OptionsLocal.Add(locale, new Dictionary<int, Option>());
                // The first option stored for an ID in a locale is kept, so later loads for the
                // same locale only add IDs not yet present.
                if (!m_OptionsLocal[locale].ContainsKey(option.OptionID))
                    m_OptionsLocal[locale].Add(option.OptionID, option);

            }
        }
        catch (Exception e)
        {
            // Failures are only logged; localized loads have no load-state tracking.
            ApiLog(LogLevel.WARNING, "EndAPI:LoadOptionsLocalError: " + e.Message);
        }
    }
    #endregion

    #region GetOptions

    // -----------------------
    // ** GET Option Values **
    // -----------------------
    private void OnGetOption(ref int optionID, ref Option option)
    {
        // Leaves option untouched when options have not loaded; when they have but the ID is
        // missing, TryGetValue sets it to null.
        if (m_Options != null) m_Options.TryGetValue(optionID, out option);
    }

    private void OnGetUserOption(ref int optionID, ref UserOption uOption)
    {
        if (m_LocalUser == null)
        {
            ApiLog(LogLevel.WARNING, "EndAPI: Trying to get UserOption before setting Account ID");
            return;
        }
        // TryGetValue sets uOption to null when the user has no record for this ID.
        m_LocalUser.m_UserOptions.TryGetValue(optionID, out uOption);
    }

    private void OnGetSpecificUserOption(ref long EndAccountID, ref int optionID, ref UserOption uOption)
    {
        UserInfo userInfo = GetUserInfo(EndAccountID);
        userInfo.m_UserOptions.TryGetValue(optionID, out uOption);
    }

    /// <summary>
    /// Builds the list for each lower-cased type once, by scanning m_Options with a
    /// case-insensitive match, then serves it from m_OptionsByType until LoadOptionsAsync resets
    /// the cache. For example, asking for "Hat" and then "HAT" scans once and reuses the "hat"
    /// entry.
    /// </summary>
    private void OnGetOptionsByType(ref string type, ref Dictionary<int, Option> options)
    {
        if (m_Options != null)
        {
            if (m_OptionsByType == null)
                m_OptionsByType = new Dictionary<string, Dictionary<int, Option>>();

            Dictionary<int, Option> byType = null;
            if (!m_OptionsByType.TryGetValue(type.ToLower(), out byType))
            {
                byType = new Dictionary<int, Option>();
                foreach (Option option in m_Options.Values)
                {
                    if (option.Type.Equals(type, StringComparison.OrdinalIgnoreCase))
                        byType.Add(option.OptionID, option);
                }
                m_OptionsByType.Add(type.ToLower(), byType);
            }
            // A null options receives the cached dictionary itself; a non-null one gets the
            // entries copied in with Add, which throws if the caller's dictionary already holds
            // one of the IDs.
            if (options == null)
                options = byType;
            else
            {
                foreach (var kvp in byType)
                {
                    options.Add(kvp.Key, kvp.Value);
                }
            }
        }
    }

    private void OnGetAllOptions(ref Dictionary<int, Option> options)
    {
        // Hands out m_Options itself, or null before any load has succeeded.
        options = m_Options;
    }

    #endregion

}
