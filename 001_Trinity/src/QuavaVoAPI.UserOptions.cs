/*
 * Keeps each account's profile data and option tree in step with the server and, when enabled,
 * with PlayerPrefs, and answers messenger queries about them. Loads and saves run as coroutines
 * bracketed by LoadStarted and LoadFinished on a per-account LoadType, so callers learn results
 * from broadcast messages rather than return values. Loading reads the local copy first and then
 * the remote one into one shared ResponseObj, so the remote outcome decides when both are enabled.
 * Saving sends only options flagged Dirty, clears those flags before the request and sets them
 * again if it fails. SetUserOptions merges incoming options into a two-level dictionary keyed by
 * option ID and reports per-option changes once the account's m_HasLoaded already holds
 * USER_OPTIONS.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using HTTP;
using _root.Code.Scripts.Utils;

public partial class QuavaVoAPI : MonoBehaviour {

    /// <summary>
    /// Saves in a fixed order: user info first, without the handle, then a wait until no options
    /// save is running for this account, so the options save that follows normally runs instead of
    /// only being queued. The request is marked finished whether or not either save succeeded.
    /// </summary>
    IEnumerator SafeSaveUser(long EndAccountID, QueuedRequest request) {
        ApiLog(LogLevel.NOTIFICATION, "Safe save started for:" + EndAccountID);
        yield return StartCoroutine(SaveUserInfoAsync(EndAccountID, false));

        while (IsLoading(EndAccountID, LoadType.SAVE_USER_OPTIONS))
        {
            yield return null;
        }

        yield return StartCoroutine(SaveUserOptionsAsync(EndAccountID));

        request.finished = true;
        ApiLog(LogLevel.NOTIFICATION, "Safe save completed for:" + EndAccountID);
    }

    /***********************
     * USER INFO
     **********************/
    public void SaveUserInfo(long EndAccountID, bool SaveHandle) {
        StartCoroutine(SaveUserInfoAsync(EndAccountID, SaveHandle));
    }

    /// <summary>
    /// Posts the cached UserInfo to account/modify. Accounts missing from m_Users are skipped
    /// silently, with no LoadFinished call. No LoadStarted or IsLoading check happens here, so
    /// overlapping saves each send their own request.
    /// </summary>
    IEnumerator SaveUserInfoAsync(long EndAccountID, bool SaveHandle) {
        UserInfo uInfo;
        if(!m_Users.TryGetValue(EndAccountID,out uInfo))
            yield break;

        Hashtable parameters = new Hashtable();
        parameters.Add("ID", EndAccountID.ToString());

        Hashtable postData = new Hashtable();
        postData.Add("AppSettings", uInfo.m_UserInfo.AppSettings);
        if (SaveHandle)
            postData.Add("Handle", uInfo.m_UserInfo.Handle);

        // Only a Server agent sends XP, XPCount, IgcCount and Rating; other agents send
        // AppSettings and, when SaveHandle is true, Handle.
        if (m_Agent == Agent.Server) {
            postData.Add("XP", uInfo.m_UserInfo.XP);
            postData.Add("XPCount", uInfo.m_UserInfo.XPCount);
            postData.Add("IgcCount", uInfo.m_UserInfo.IgcCount);
            postData.Add("Rating", uInfo.m_UserInfo.Rating);
        }

        QuavaVoAPIModels.EndApiRequest apiReq = new QuavaVoAPIModels.EndApiRequest("account/modify", parameters, postData);
        // Request-level encryption applies only in SENSITIVE_REQUESTS mode; the options save also
        // encrypts its payload in every mode other than NONE.
        apiReq.Encrypt = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;

        yield return StartCoroutine(ApiPost(apiReq));

        try
        {
            // A failed deserialize or a success of false both end in the catch, which reports
            // SAVE_USER_INFO as failed and leaves the cached info and IsDirty unchanged.
            QuavaVoAPIModels.AccountModifyResponse response = apiReq.Deserialize<QuavaVoAPIModels.AccountModifyResponse>();
            //Handle response object
            if (!response.success)
                throw new Exception(response.error + ":" + response.error_description);

            // The server's object replaces the cached one whole, so edits made to the old object
            // while the request was in flight are dropped with it.
            uInfo.m_UserInfo = response.UserInfo;
            uInfo.IsDirty = false;
            LoadFinished(EndAccountID, LoadType.SAVE_USER_INFO, true);

            if (response.DidLevelUp)
            {
                // The level-up message goes out after LoadFinished, so listeners already see the
                // saved info.
                Messenger<long>.BroadcastToAllListeners("EndApi:UserLeveledUp", ref EndAccountID);
            }

        }
        catch (Exception ex)
        {
            string err = ex.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:SaveUserInfoError:" + EndAccountID + " " + err);
            LoadFinished(EndAccountID, LoadType.SAVE_USER_INFO, false);
        }
    }

    /***********************
     * USER OPTIONS
     **********************/
    //Callbacks are through messaging
    public void LoadUserOptions(long EndAccountID) {
        StartCoroutine(LoadUserOptionsAsync(EndAccountID));
    }

    /// <summary>
    /// Does nothing while a USER_OPTIONS load is running for the account; unlike the save path, the
    /// duplicate is dropped, not queued. When neither local nor remote loading is enabled, Success
    /// keeps whatever the ResponseObj constructor set.
    /// </summary>
    IEnumerator LoadUserOptionsAsync(long EndAccountID) {
        if(!IsLoading(EndAccountID, LoadType.USER_OPTIONS)) {
            LoadStarted(EndAccountID, LoadType.USER_OPTIONS);

            QuavaVoAPIModels.ResponseObj resp = new QuavaVoAPIModels.ResponseObj();
            // Local data goes in first, so options stored on the device are in the cache even if
            // the remote call fails afterwards.
            LoadUserOptionsLocally(EndAccountID, resp);

            yield return StartCoroutine(LoadUserOptionsRemotely(EndAccountID, resp));

            LoadFinished(EndAccountID, LoadType.USER_OPTIONS, resp.Success, resp.Message);
        }
        yield return null;
    }

    /// <summary>
    /// Reads the options stored under a key built from the account ID, e.g. account 42 uses
    /// EndAPI:UserOptions:42, and passes them through SetUserOptions like a server response. A
    /// missing key returns without touching resp; a parse failure marks resp failed with the
    /// exception message.
    /// </summary>
    void LoadUserOptionsLocally(long EndAccountID, QuavaVoAPIModels.ResponseObj resp) {
        try {
            if (!m_SaveUserOptionsLocally)
                return;

            string userOptionsKey = "EndAPI:UserOptions:" + EndAccountID.ToString();
            if(!PlayerPrefs.HasKey(userOptionsKey))
                return;

            List<QuavaVoAPIModels.UserOption> userOptions = Utilities.DeserializeList<QuavaVoAPIModels.UserOption>(Utilities.Load<string>(userOptionsKey));

            ApiLog(LogLevel.NOTIFICATION, "===== loaded user options locally (" + EndAccountID + "): " + userOptions.Count);

            SetUserOptions(EndAccountID, userOptions);
            resp.Success = true;
        } catch (Exception ex) {
            string errString = ex.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:LoadUserOptionsError:" + EndAccountID + " " + errString);
            resp.Success = false;
            resp.Message = errString;
        }
    }

    IEnumerator LoadUserOptionsRemotely(long EndAccountID, QuavaVoAPIModels.ResponseObj resp) {
        // Non-positive account IDs never reach the server, and returning here leaves resp as the
        // local step set it.
        if(!m_SaveUserOptionsRemotely || EndAccountID <= 0)
            yield break;
        
        Hashtable parameters = new Hashtable();
        parameters.Add("ID", EndAccountID.ToString());

        QuavaVoAPIModels.EndApiRequest apiReq = new QuavaVoAPIModels.EndApiRequest("account/options", parameters);
        apiReq.Encrypt = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
        yield return StartCoroutine(ApiGet(apiReq));

        try
        {
            QuavaVoAPIModels.UserOptionsResponse response = apiReq.Deserialize<QuavaVoAPIModels.UserOptionsResponse>();

            //Handle response object
            if (!response.success)
                throw new Exception(response.error + ":" + response.error_description);

            // An empty option list counts as failure code -10001, so an account with no options on
            // the server reports an unsuccessful load.
            if (response.UserOptions == null || response.UserOptions.Count == 0)
                throw new Exception("-10001:No User Options returned");

            SetUserOptions(EndAccountID, response.UserOptions);
            resp.Success = true;
        }
        catch (Exception ex)
        {
            string err = ex.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:LoadUserOptionsError:" + EndAccountID + " " + err);
            resp.Success = false;
            resp.Message = err;
        }
    }

    /// <summary>
    /// Public entry points for saving the local user, one given account, or every cached account;
    /// IDs of zero or below are ignored in each.
    /// </summary>
    public void SaveUserOptions() {
        if(m_LocalUserID > 0L)
            StartCoroutine(SaveUserOptionsAsync(m_LocalUserID));
    }

    public void SaveSpecificUserOptions(ref long endAccountID) {
        if (endAccountID > 0L)
            StartCoroutine(SaveUserOptionsAsync(endAccountID));
    }

    public void SaveAllUserOptions() {
        if (m_Users != null) {
            // Each account gets its own coroutine; they run side by side, and SaveUserOptionsAsync
            // keeps to one running save per account.
            foreach(long id in m_Users.Keys) {
                if(id > 0L)
                    StartCoroutine(SaveUserOptionsAsync(id));
            }
        }
    }

    /// <summary>
    /// A call arriving while a save runs for the account is recorded with QueueLoad; when the
    /// running save ends, IsLoadQueued is checked and one more save is started, so edits made
    /// during a save go out in a follow-up request. resp starts as success so a save with nothing
    /// to send, or with both stores disabled, reports success.
    /// </summary>
    IEnumerator SaveUserOptionsAsync(long EndAccountID) {
        ApiLog(LogLevel.NOTIFICATION, "EndAPI: Saving User Options: " + EndAccountID);

        if(!IsLoading(EndAccountID, LoadType.SAVE_USER_OPTIONS)) {
            LoadStarted(EndAccountID, LoadType.SAVE_USER_OPTIONS);

            QuavaVoAPIModels.ResponseObj resp = new QuavaVoAPIModels.ResponseObj(); resp.Success = true;
            SaveUserOptionsLocally(EndAccountID, resp);

            yield return StartCoroutine(SaveUserOptionsRemotely(EndAccountID, resp));
            LoadFinished(EndAccountID, LoadType.SAVE_USER_OPTIONS, resp.Success, resp.Message);

            // A reload through LoadAccount follows only a successful remote save, since only that
            // path sets the Message to Updated.
            if (m_ReloadAfterSaveUserOptions && resp.Message == "Updated")
                LoadAccount(EndAccountID);

            if (IsLoadQueued(EndAccountID, LoadType.SAVE_USER_OPTIONS, true))
                StartCoroutine(SaveUserOptionsAsync(EndAccountID));
        }
        else {
            QueueLoad(EndAccountID, LoadType.SAVE_USER_OPTIONS);
        }
    }

    /// <summary>
    /// Writes the account's top-level options, as one list, to the PlayerPrefs key
    /// LoadUserOptionsLocally reads. With no options nothing is written, yet the step still counts
    /// as success, so an older stored copy stays in place.
    /// </summary>
    void SaveUserOptionsLocally(long EndAccountID, QuavaVoAPIModels.ResponseObj resp) {
        try {
            if (!m_SaveUserOptionsLocally)
                return;

            resp.Success = false;
            UserInfo uInfo = GetUserInfo(EndAccountID);
            if (uInfo.m_UserOptions != null && uInfo.m_UserOptions.Count > 0) {
                string userOptionsKey = "EndAPI:UserOptions:" + EndAccountID.ToString();
                Utilities.Save<string>(userOptionsKey, Utilities.SerializeList(new List<QuavaVoAPIModels.UserOption>(uInfo.m_UserOptions.Values)));

                ApiLog(LogLevel.NOTIFICATION, "EndAPI: User Option Local Save (" + EndAccountID + ")");
            }

            resp.Success = true;
        }
        catch (Exception ex) {
            string errString = ex.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:SaveUserOptionsError:" + EndAccountID + " " + errString);
            resp.Success = false;
            resp.Message = errString;
        }
    }

    /// <summary>
    /// When no option is dirty it returns before touching resp, so the local save's outcome stands
    /// and no request is made.
    /// </summary>
    IEnumerator SaveUserOptionsRemotely(long EndAccountID, QuavaVoAPIModels.ResponseObj resp) {
        if(!m_SaveUserOptionsRemotely || EndAccountID <= 0)
            yield break;
        
        List<QuavaVoAPIModels.UserOption> dirtyOptions = null;
        if (!GetDirtyUserOptions(EndAccountID, ref dirtyOptions))
            yield break;

        resp.Success = false;

        // AT THIS POINT, WE HAVE CHANGED THE DIRTY OPTION FLAG, so we need to be certain after this point
        // that we smartly handle any exit conditions/errors
        if (dirtyOptions != null && dirtyOptions.Count > 0) {
            foreach (QuavaVoAPIModels.UserOption uOption in dirtyOptions) {
                // Flags are cleared before the request, so a cached option marked dirty again
                // while the request is in flight keeps that flag after a success and goes out in
                // the next save.
                uOption.Dirty = false;
            }
        }

        Hashtable parameters = new Hashtable();
        parameters.Add("ID", EndAccountID.ToString());

        string saveData = JsonWrapper.Serialize(dirtyOptions);
        // The payload is encrypted with m_SecretKey in every mode but NONE, on top of the
        // request-level encryption used in SENSITIVE_REQUESTS mode.
        if (m_RequestEncryption != RequestEncryption.NONE) {
            saveData = Encrypt(saveData, m_SecretKey);
        }

        Hashtable postData = new Hashtable();
        postData.Add("UserOptions", saveData);

        QuavaVoAPIModels.EndApiRequest apiReq = new QuavaVoAPIModels.EndApiRequest("account/saveoptions", parameters, postData);
        // Only one attempt is made; on failure the catch marks the options dirty again so a later
        // save resends them.
        apiReq.MaxTries = 1;
        apiReq.Encrypt = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
        yield return StartCoroutine(ApiPost(apiReq));

        try
        {

            QuavaVoAPIModels.UserOptionsResponse response = apiReq.Deserialize<QuavaVoAPIModels.UserOptionsResponse>();
            //Handle response object
            if (!response.success)
                throw new Exception(response.error + ":" + response.error_description);

            if (response.UserOptions == null || response.UserOptions.Count == 0)
                throw new Exception("-10001:No User Options returned");

            // The server's list is merged back, so cached values end up matching what the server
            // stored.
            SetUserOptions(EndAccountID, response.UserOptions);
            resp.Success = true;
            resp.Message = "Updated";
        }
        catch (Exception ex)
        {
            string err = ex.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:SaveUserOptionsError:" + EndAccountID + " " + err);
            resp.Success = false;
            resp.Message = err;

            if (dirtyOptions != null && dirtyOptions.Count > 0)
            {
                foreach (QuavaVoAPIModels.UserOption uOption in dirtyOptions)
                {
                    // These are the same objects held in the account's dictionary, because
                    // GetDirtyUserOptions collected references, so restoring the flag here puts
                    // them back into the next save.
                    uOption.Dirty = true;
                }
            }
        }
    }

    /// <summary>
    /// Returns the recorded changes, or null when the list is null or the account's options have
    /// not loaded before, so the first load fills the cache without reporting updates. An option
    /// with ParentOptionID above zero lives in its parent's Children; a parent not yet cached gets
    /// an empty placeholder entry under its ID.
    /// </summary>
    QuavaVoAPIModels.UserOptionUpdateList SetUserOptions(long EndAccountID, List<QuavaVoAPIModels.UserOption> userOptions) {
        if(userOptions == null)
            return null;

        UserInfo uInfo = GetUserInfo(EndAccountID);

        QuavaVoAPIModels.UserOptionUpdateList updates = null;
        if (uInfo.m_HasLoaded.Contains(LoadType.USER_OPTIONS))
        {
            updates = new QuavaVoAPIModels.UserOptionUpdateList();
            updates.Updates = new List<QuavaVoAPIModels.UserOptionUpdate>();
        }

        for (int i = 0; i < userOptions.Count; ++i) {
            QuavaVoAPIModels.UserOption uOption = userOptions[i];
            bool newToOption = false;

            //If we have children, we have to find the parent, otherwise this wont work
            Dictionary<int, QuavaVoAPIModels.UserOption> parentOptionsList = uInfo.m_UserOptions;
            QuavaVoAPIModels.UserOption parent = null;
            if (uOption.ParentOptionID > 0) {
                if (!uInfo.m_UserOptions.TryGetValue(uOption.ParentOptionID, out parent))
                {
                    parent = new QuavaVoAPIModels.UserOption(uOption.ParentOptionID);
                    uInfo.m_UserOptions.Add(uOption.ParentOptionID, parent); // System allows for no value sub options without parent tier set
                }

                if (parent.Children == null) {
                    parent.Children = new Dictionary<int, QuavaVoAPIModels.UserOption>();
                }
                parentOptionsList = parent.Children;

            }

            QuavaVoAPIModels.UserOption uInfoOption;
            // An existing entry is updated in place rather than replaced, so references held
            // elsewhere, such as an Option's UserValues, stay valid. Cached Count 3 and incoming 5
            // give CountDelta 2; incoming 1 gives -2. A change to Data or DateObtained alone
            // records no update.
            if (parentOptionsList.TryGetValue(uOption.OptionID, out uInfoOption)) {

                if (updates != null) {
                    int countDelta = uOption.Count - uInfoOption.Count;
                    bool progressChanged = uOption.Progress != uInfoOption.Progress;
                    bool unlockChanged = uOption.Unlocked != uInfoOption.Unlocked;
                    if (countDelta != 0 || progressChanged || unlockChanged) {
                        QuavaVoAPIModels.UserOptionUpdate update = new QuavaVoAPIModels.UserOptionUpdate();
                        update.UserOption = uOption;
                        update.CountDelta = countDelta;
                        update.ProgressChanged = progressChanged;
                        update.UnlockChanged = unlockChanged;
                        updates.Updates.Add(update);
                    }
                }

                uInfoOption.Count = uOption.Count;
                uInfoOption.Progress = uOption.Progress;
                uInfoOption.Unlocked = uOption.Unlocked;
                uInfoOption.Data = uOption.Data;
                uInfoOption.DateObtained = uOption.DateObtained;
            }
            else {
                // A new option reports its whole Count as the delta and flags progress or unlock
                // as changed when they differ from zero and false, as if compared with an empty
                // option.
                if (updates != null) {
                    QuavaVoAPIModels.UserOptionUpdate update = new QuavaVoAPIModels.UserOptionUpdate();
                    update.UserOption = uOption;
                    update.CountDelta = uOption.Count;
                    update.ProgressChanged = uOption.Progress != 0f;
                    update.UnlockChanged = uOption.Unlocked != false;
                    updates.Updates.Add(update);
                }

                // Children go through BindUserOptionToParent so they also get their Parent
                // reference; top-level options are added directly.
                if (parent != null)
                    BindUserOptionToParent(uOption, parent);
                else
                    parentOptionsList.Add(uOption.OptionID, uOption);                            
                newToOption = true;
            }

            // Only for the local user and only for options added in this call is the catalogue
            // Option linked to the user's object, the parent for a child option; existing entries
            // keep the link made when they were added.
            if (EndAccountID == m_LocalUserID && m_Options != null && newToOption) {
                QuavaVoAPIModels.Option opt;
                if (parent != null) {
                    if (m_Options.TryGetValue(parent.OptionID, out opt)) {
                        opt.UserValues = parent;
                    }
                } else {
                    if (m_Options.TryGetValue(uOption.OptionID, out opt)) {
                        opt.UserValues = uOption;
                    }
                }
            }

            // Inserted objects become the cached ones, so they start clean; an existing cached
            // entry's Dirty flag is not changed by the copy above.
            uOption.Dirty = false;
        }

        if(updates != null) {
            // The local user's changes go out under one message name; other accounts use a second
            // name that also carries the account ID.
            if (EndAccountID == m_LocalUserID)
                Messenger<QuavaVoAPIModels.UserOptionUpdateList>.BroadcastToAllListeners("EndAPI:UserOptionsUpdated", ref updates);
            else
                Messenger<long, QuavaVoAPIModels.UserOptionUpdateList>.BroadcastToAllListeners("EndAPI:UserOptionsUpdatedForUser", ref EndAccountID, ref updates);
        }


        return updates;
    }

    /// <summary>
    /// Links the option to its parent in both directions and replaces any child with the same ID,
    /// so binding the same option twice does not throw.
    /// </summary>
    void BindUserOptionToParent(QuavaVoAPIModels.UserOption uOption, QuavaVoAPIModels.UserOption uParent) {
        uOption.Parent = uParent;
        if (uOption.Parent.Children == null) {
            uOption.Parent.Children = new Dictionary<int, QuavaVoAPIModels.UserOption>();
        }

        if (uOption.Parent.Children.ContainsKey(uOption.OptionID)) {
            uOption.Parent.Children[uOption.OptionID] = uOption;
        }
        else {
            uOption.Parent.Children.Add(uOption.OptionID, uOption);
        }
    }

    /// <summary>
    /// Gathers dirty options from the whole tree and reports whether any were found; options keeps
    /// any entries it already held.
    /// </summary>
    bool GetDirtyUserOptions(long EndAccountID, ref List<QuavaVoAPIModels.UserOption> options) {
        UserInfo uInfo = GetUserInfo(EndAccountID);
        GetDirtyUserOptions(ref options, ref uInfo.m_UserOptions);
        return options != null && options.Count > 0;
    }

    /// <summary>
    /// Walks depth-first, recursing into Children at any depth. An option is added once per
    /// OptionID and ParentOptionID pair, checked against everything collected so far, so the work
    /// grows with the list size. The list is created even when nothing is dirty.
    /// </summary>
    void GetDirtyUserOptions(ref List<QuavaVoAPIModels.UserOption> dirtyList, ref Dictionary<int, QuavaVoAPIModels.UserOption> checkList) {
        if(checkList == null || checkList.Count < 0)
            return;
        
        if(dirtyList == null) {
            dirtyList = new List<QuavaVoAPIModels.UserOption>();
        }

        foreach(QuavaVoAPIModels.UserOption uOption in checkList.Values) {
            if(uOption.Dirty) {
                bool uniqueDirty = true;
                foreach(QuavaVoAPIModels.UserOption uOption2 in dirtyList) {
                    if(uOption2.OptionID == uOption.OptionID && uOption2.ParentOptionID == uOption.ParentOptionID) {
                        uniqueDirty = false;
                        break;
                    }
                }

                if(uniqueDirty)
                    dirtyList.Add(uOption);
            }

            if(uOption.Children != null) {
                GetDirtyUserOptions(ref dirtyList, ref uOption.Children);
            }
        }
    }

    /// <summary>
    /// Handlers like this fill ref arguments in place of return values. The local user's live
    /// dictionary is handed out, so callers' changes go straight into the cache; with no local user
    /// the argument stays as it was.
    /// </summary>
    void OnGetUserOptions(ref Dictionary<int, QuavaVoAPIModels.UserOption> userOptions) {
        if (m_LocalUser == null) {
            ApiLog(LogLevel.WARNING, "EndAPI: Trying to get UserOptions before setting Account ID");
            return;
        }

        userOptions = m_LocalUser.m_UserOptions;
    }

    void OnGetSpecificUserOptions(ref long EndAccountID, ref Dictionary<int, QuavaVoAPIModels.UserOption> userOptions){
        UserInfo uInfo = GetUserInfo(EndAccountID);

        if (uInfo != null)
            userOptions = uInfo.m_UserOptions;
    }

    /// <summary>
    /// Answers for the local user by passing m_LocalUserID through.
    /// </summary>
    void OnHasOption(ref int optionID, ref int parentID, ref bool unlocked) {
        OnUserHasOption(ref m_LocalUserID, ref optionID, ref parentID, ref unlocked);
    }


    /// <summary>
    /// Sets unlocked to true only when every check passes and returns early otherwise, leaving it
    /// false. An option missing from the catalogue is never unlocked. A non-AutoSet option needs
    /// the user's entry to exist, be Unlocked and, if repeatable, have Count of at least 1; a
    /// catalogue Parent must then be AutoSet or unlocked in the user's top-level options.
    /// </summary>
    void OnUserHasOption(ref long EndAccountID, ref int optionID, ref int parentID, ref bool unlocked) {
        unlocked = false;

        QuavaVoAPIModels.Option opt;
        if(m_Options == null || !m_Options.TryGetValue(optionID, out opt))
            return;

        UserInfo uInfo = null;

        if(!opt.AutoSet) {
            uInfo = GetUserInfo(EndAccountID);

            QuavaVoAPIModels.UserOption uOption = null, parentOption = null;
            // parentID above zero searches that parent's children only; below zero uses the
            // catalogue ParentOptionID, then falls back to the top level; zero searches the top
            // level only. For example parentID -1 with catalogue parent 7 checks option 7's
            // children, then the top level, while parentID 7 never falls back.
            if (parentID > 0 || (parentID < 0 && opt.ParentOptionID > 0)) {
                if(uInfo.m_UserOptions.TryGetValue(parentID > 0 ? parentID : opt.ParentOptionID, out parentOption)) {
                    if(parentOption.Children != null)
                        parentOption.Children.TryGetValue(optionID, out uOption);
                }
            }

            if(parentID <= 0 && uOption == null)
                uInfo.m_UserOptions.TryGetValue(optionID, out uOption);

            if(uOption == null || !uOption.Unlocked || (opt.IsRepeatable && uOption.Count < 1))
                return;
        }

        if(opt.Parent != null) {
            bool parentResult = opt.Parent.AutoSet;

            if(!parentResult) {
                if(uInfo == null)
                    uInfo = GetUserInfo(EndAccountID);

                QuavaVoAPIModels.UserOption parentUOpt;
                // This check uses the catalogue's ParentOptionID, not the parentID argument.
                if(uInfo != null && uInfo.m_UserOptions != null && uInfo.m_UserOptions.TryGetValue(opt.ParentOptionID, out parentUOpt)) {
                    if(parentUOpt.Unlocked == true)
                        parentResult = true;
                }
            }

            if(!parentResult)
                return;
        }

        unlocked = true;
    }

    /// <summary>
    /// Returns the Children dictionary of the given parent, creating the parent entry or its
    /// Children when absent, so the result is never null and can be written into.
    /// </summary>
    public static Dictionary<int,QuavaVoAPIModels.UserOption> GetUserOptionChildren(int parentOptionID, ref Dictionary<int,QuavaVoAPIModels.UserOption> userOptions)
    {
        if(userOptions.ContainsKey(parentOptionID)){
            QuavaVoAPIModels.UserOption parent = userOptions[parentOptionID];

            if(parent.Children == null)
                parent.Children = new Dictionary<int, QuavaVoAPIModels.UserOption>();

            return parent.Children;
        } else {
            QuavaVoAPIModels.UserOption parent = new QuavaVoAPIModels.UserOption(parentOptionID);
            userOptions.Add(parentOptionID,parent);

            parent.Children = new Dictionary<int, QuavaVoAPIModels.UserOption>();

            return parent.Children;
        }
    }

    void OnUnloadUser(ref long endAccountID) {
        m_Users.Remove(endAccountID);
    }

    /// <summary>
    /// Only the cached balance changes, with no server call; a negative delta lowers it.
    /// </summary>
    void ModifyUserIgcBalance(long endAccountID, double delta) {
        UserInfo uInfo = GetUserInfo(endAccountID);
        uInfo.m_UserInfo.IgcBalance += delta;

        Messenger.BroadcastToAllListeners("EndAPI:UserInfoRefreshed");
    }

    void OnBanPlayer(ref long endAccountID, ref int banMinutes, ref int disciplineAction, ref string banMessage, ref PlatformExtraInfo.Platform platform) {
        StartCoroutine(BanPlayerAsync(endAccountID, banMinutes, disciplineAction, banMessage, platform));
    }

    /// <summary>
    /// Sends one attempt to record a discipline entry and broadcasts OnBannedPlayer only on
    /// success; failures are only logged. PlatformKey is sent only for a known platform.
    /// </summary>
    IEnumerator BanPlayerAsync(long endAccountID, int banMinutes, int disciplineAction, string banMessage, PlatformExtraInfo.Platform platform = PlatformExtraInfo.Platform.UNKNOWN) {
        Hashtable parameters = new Hashtable();
        parameters.Add("id", endAccountID);
        parameters.Add("BanTimeMinutes", banMinutes);
        parameters.Add("DisciplineAction", disciplineAction);
        // A client's user token: the server takes a player's discipline from a client only when that account is an admin's or developer's, or the one disciplined.
        if(!string.IsNullOrEmpty(m_LocalUserToken))
            parameters.Add("UserToken", m_LocalUserToken);
        if(platform != PlatformExtraInfo.Platform.UNKNOWN)
            parameters.Add("PlatformKey", platform.ToString());

        Hashtable postData = new Hashtable();
        postData.Add("BanMessage", banMessage);

        QuavaVoAPIModels.EndApiRequest apiReq = new QuavaVoAPIModels.EndApiRequest("account/AddDisciplineLog", parameters, postData);
        apiReq.MaxTries = 1;
        yield return StartCoroutine(ApiGet(apiReq));

        try
        {

            QuavaVoAPIModels.EndApiResponse response = apiReq.Deserialize<QuavaVoAPIModels.EndApiResponse>();
            //Handle response object
            if (!response.success)
                throw new Exception(response.error + ":" + response.error_description);

            Messenger<long>.BroadcastToAllListeners("OnBannedPlayer", ref endAccountID);

        }
        catch (Exception ex)
        {
            string err = ex.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:BanPlayerAsync: " + err);
        }
    }

    void OnAddNeighbor(ref string receiverPlatformID, ref string senderPlatformID) {
        StartCoroutine(AddNeighborAsync(m_LocalUserID, receiverPlatformID,senderPlatformID));
    }

    /// <summary>
    /// Failures are only logged and never reach the caller.
    /// </summary>
    IEnumerator AddNeighborAsync(long endAccountID, string receiverPlatformID, string senderPlatformID) {
        Hashtable parameters = new Hashtable();
        parameters.Add("id", endAccountID);
        parameters.Add("SenderPlatformID", senderPlatformID);
        parameters.Add("ReceiverPlatformID", receiverPlatformID);

        QuavaVoAPIModels.EndApiRequest apiReq = new QuavaVoAPIModels.EndApiRequest("friends/addneighbor", parameters);
        apiReq.MaxTries = 1;
        yield return StartCoroutine(ApiGet(apiReq));

        try
        {

            QuavaVoAPIModels.EndApiResponse response = apiReq.Deserialize<QuavaVoAPIModels.EndApiResponse>();
            //Handle response object
            if (!response.success)
                throw new Exception(response.error + ":" + response.error_description);
        }
        catch (Exception ex)
        {
            string err = ex.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:AddNeighborAsync: " + err);
        }
    }

    void OnRemoveNeighbor(ref string receiverPlatformID, ref string senderPlatformID) {
        StartCoroutine(RemoveNeighborAsync(m_LocalUserID, receiverPlatformID, senderPlatformID));
    }

    /// <summary>
    /// Unlike AddNeighborAsync, MaxTries keeps the request's default, and failures are only logged.
    /// </summary>
    IEnumerator RemoveNeighborAsync(long endAccountID, string receiverPlatformID, string senderPlatformID) {
        Hashtable parameters = new Hashtable();
        parameters.Add("id", endAccountID);
        parameters.Add("SenderPlatformID", senderPlatformID);
        parameters.Add("ReceiverPlatformID", receiverPlatformID);

        QuavaVoAPIModels.EndApiRequest apiReq = new QuavaVoAPIModels.EndApiRequest("friends/removeneighbor", parameters);
        yield return StartCoroutine(ApiGet(apiReq));

        try
        {

            QuavaVoAPIModels.EndApiResponse response = apiReq.Deserialize<QuavaVoAPIModels.EndApiResponse>();
            //Handle response object
            if (!response.success)
                throw new Exception(response.error + ":" + response.error_description);
        }
        catch (Exception ex)
        {
            string err = ex.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:RemoveNeighborAsync: " + err);
        }
    }

    /// <summary>
    /// Only the cached info changes here; no request is sent.
    /// </summary>
    void OnFavoriteOptionChanged(ref int newFavoriteWeapon, ref int newFavoriteDragon) {
        m_LocalUser.m_UserInfo.FavoriteDragonOption = newFavoriteDragon;
        m_LocalUser.m_UserInfo.FavoriteWeaponOption = newFavoriteWeapon;
    }

    void OnGetFavoriteOptions(ref int favoriteWeaponOption, ref int favoriteDragonOption) {
        // An unset favorite comes back as -1.
        favoriteWeaponOption = m_LocalUser.m_UserInfo.FavoriteWeaponOption.HasValue ? m_LocalUser.m_UserInfo.FavoriteWeaponOption.Value : -1;
        favoriteDragonOption = m_LocalUser.m_UserInfo.FavoriteDragonOption.HasValue ? m_LocalUser.m_UserInfo.FavoriteDragonOption.Value : -1;
    }

    void OnRequestTierCombineOption(ref long endAccountID, ref int optionIDToCombine, ref int parentOptionID) {
        StartCoroutine(CombineTierAsync(endAccountID, optionIDToCombine, parentOptionID));
    }

    /// <summary>
    /// Returned options are merged and the response broadcast before success is checked, so the
    /// controller receives failed responses too; the exception thrown afterwards only leads to a
    /// log line.
    /// </summary>
    IEnumerator CombineTierAsync(long endAccountID, int optionIDToCombine, int parentOptionID) {
        Hashtable parameters = new Hashtable();
        parameters.Add("id", endAccountID);
        parameters.Add("CombineTierOptionID", optionIDToCombine);
        parameters.Add("ParentOptionID", parentOptionID);

        QuavaVoAPIModels.EndApiRequest apiReq = new QuavaVoAPIModels.EndApiRequest("account/CombineTier", parameters);
        apiReq.MaxTries = 1;
        yield return StartCoroutine(ApiGet(apiReq));

        try
        {

            QuavaVoAPIModels.CombineTierResponse response = apiReq.Deserialize<QuavaVoAPIModels.CombineTierResponse>();

            //We need to add the returned user options
            SetUserOptions(endAccountID, response.UserOptions);

            //Send the object to the Controller so it can handle appropriately for the UI
            Messenger<QuavaVoAPIModels.CombineTierResponse, long, int, int>.BroadcastToAllListeners("EndAPI:CombineTierResponse", ref response, ref endAccountID, ref optionIDToCombine, ref parentOptionID);

            //Handle response object
            if (!response.success)
                throw new Exception(response.error + ":" + response.error_description);
        }
        catch (Exception ex)
        {
            string err = ex.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:RequestTierCombineOption: " + err);
        }
    }

    /// <summary>
    /// Does nothing until a local user exists.
    /// </summary>
    public void OnReconcileAdventureRewards() {
        if (m_LocalUser == null)
            return;

        ReconcileAdventureRewards(m_LocalUser);
    }

    public void OnGetSocialRequests(ref string requestID, ref QuavaVoAPIModels.ResponseDelegate callback) {
        StartCoroutine(GetSocialRequests(requestID, m_LocalUserID, callback));
    }

    /// <summary>
    /// RequestID is sent only when non-empty. Any callback is attached to the request and run
    /// through DoCallback once the GET returns; a failure there is only logged.
    /// </summary>
    IEnumerator GetSocialRequests(string requestID, long endAccountID, QuavaVoAPIModels.ResponseDelegate callback = null) {
        Hashtable paramList = new Hashtable();
        if(!string.IsNullOrEmpty(requestID))
            paramList.Add("RequestID", requestID);
        paramList.Add("ID", endAccountID);

        QuavaVoAPIModels.EndApiRequest apiReq = new QuavaVoAPIModels.EndApiRequest("account/getsocialrequests", paramList, null, 0f);
        apiReq.MaxTries = 1;
        if(callback != null)
            apiReq.Callback += callback;
            
        yield return StartCoroutine(ApiGet(apiReq));

        try
        {
            apiReq.DoCallback<QuavaVoAPIModels.GetSocialRequestsResponse>();
        }
        catch (Exception ex)
        {
            string err = ex.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:GetSocialRequestError: " + err);
        }
    }

    #region OnLogSocialRequest
    /// <summary>
    /// Reads the local user's PlatformUserID, so m_LocalUser must be set before this is called.
    /// </summary>
    public void OnLogSocialRequest(ref JavaScriptCommunicator.SocialRequest request, ref Dictionary<string, string> to, ref SocialRequestSource source) {
        StartCoroutine(LogSocialRequest(request, m_LocalUser.m_UserInfo.PlatformUserID, to, source));
    }
    #endregion OnLogSocialRequest
}
