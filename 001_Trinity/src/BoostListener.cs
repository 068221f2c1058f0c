/*
 * Shows or hides a boost indicator for the user's Igc or XP boost. At Start and on user-info
 * refresh or load messages, it gets the user record through a broadcast and checks for a remaining
 * count or an unexpired expiry. It then switches all child renderers on or off and writes either
 * the days left or the count left. _ListenIGC wins when both flags are set.
 */
using UnityEngine;
using System;

public class BoostListener : MonoBehaviour {
	
	public bool _ListenXP;
	public bool _ListenIGC;
	public SpriteText _textDisplay;
	
	void Awake () {

	}
	
	void Start() {
		OnUserRecordLoaded();
	}
	
	public void OnEnable() {
		Messenger.AddListener(gameObject,"EndAPI:UserInfoRefreshed",OnUserRecordLoaded);
		Messenger.AddListener(gameObject,"EndAPI:LoadUserInfoComplete",OnUserRecordLoaded);
	}
	
	public void OnDisable() {
		Messenger.RemoveListener(gameObject,"EndAPI:UserInfoRefreshed",OnUserRecordLoaded);
		Messenger.RemoveListener(gameObject,"EndAPI:LoadUserInfoComplete",OnUserRecordLoaded);
	}
	
	private void OnUserRecordLoaded() {
		QuavaVoAPIModels.UserRecord user = null;
		// The record comes back through the ref argument; null means no listener supplied one.
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo",ref user);
		
		if (user == null)
		{
			Debug.LogWarning("User record not found");
			return;
		}

		int days;
		TimeSpan timeSpan;
		if (_ListenIGC) 
		{
			if (user.IgcCount > 0 || (user.IgcExpire != null && user.IgcExpire.Value > DateTime.UtcNow)) 
			{
				SetVisible(true);
				if(null!=_textDisplay)
				{
					// An unexpired time boost is shown in place of the count.
					if (user.IgcExpire != null && user.IgcExpire.Value > DateTime.UtcNow)
					{
						timeSpan = new TimeSpan(user.IgcExpire.Value.Ticks - DateTime.UtcNow.Ticks);
						days = (int)timeSpan.TotalDays;
						// Days are truncated: 1.9 days left shows "1 day", under one day shows "<1
						// day", and 2 or more shows "N days".
						_textDisplay.Text = (days > 0 ? days.ToString() : "<1") + (days > 1 ? " days" : " day");
					}
					else
					{
						_textDisplay.Text = user.IgcCount + (user.IgcCount > 1 ? " LEFT" : " LEFT");
					}
				}
			} 
			else 
			{
				SetVisible(false);
			}

		} 
		else if(_ListenXP) 
		{
			if (user.XPCount > 0 || (user.XPExpire != null && user.XPExpire.Value > DateTime.UtcNow))
			{
				SetVisible(true);
				if(null!=_textDisplay)
				{
					if (user.XPExpire != null && user.XPExpire.Value > DateTime.UtcNow)
					{
						timeSpan = new TimeSpan(user.XPExpire.Value.Ticks - DateTime.UtcNow.Ticks);
						days = (int)timeSpan.TotalDays;
						_textDisplay.Text = (days > 0 ? days.ToString() : "<1") + (days > 1 ? " days" : " day");
					}
					else
					{
						_textDisplay.Text = user.XPCount + (user.XPCount > 1 ? " LEFT" : " LEFT");
					}

				}
			} 
			else 
			{
				SetVisible(false);
			}
		} 
	}
	
	private void SetVisible(bool visible) {
		// Checks only this object's own renderer; if it already matches, children are not touched.
		if(visible==renderer.enabled) return;
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		foreach(Renderer r1 in renderers) {
			r1.enabled = visible;
		}
	}
}
