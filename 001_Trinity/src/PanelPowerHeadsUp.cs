/*
 * Shows the player's XP and IGC bonus levels as two rotating gauges, percentage texts and boost
 * frames, recomputed from the user record whenever user info is loaded or refreshed. On enable it
 * first asks whether the user is already loaded, so values appear without waiting for an event,
 * and then subscribes to both update events. OnLoadUserInfoComplete fetches the record, derives
 * bonus and multiplier values, updates texts and frames, and stores target fills. The gauges
 * animate from current to target fill when the panel is brought in, or at once if it is visible
 * and a target changed.
 */
using System;
using UnityEngine;

public class PanelPowerHeadsUp : PanelUtility
{
	public UIGaugeRotate _gaugeXpBonus;
	public UIGaugeRotate _gaugeIgcBonus;
		
	public PackedSprite _XpBonusBoostFrame;
	public PackedSprite _IgcBonusBoostFrame;

	
	public SpriteText _XpBonusMeterText;
	public SpriteText _IgcBonusMeterText;
	
	public SpriteText _XpRewardMultiplierText;
	public SpriteText _IgcRewardMultiplierText;
	
	
	/// <summary>
	/// Fill fractions last sent to the gauges: DoGaugeAnimations copies the Next values here after
	/// starting a rotation, and OnDismissEnd zeroes them so the next bring-in fills from empty.
	/// </summary>
	protected float _CurrentXpMeterValue = 0.0f;
	protected float _CurrentIgcMeterValue = 0.0f;
	protected float _NextXpMeterValue = 0.0f;
	protected float _NextIgcMeterValue = 0.0f;
	protected float _MeterFillTime = 2.0f;
	
	
	public override void OnEnable()
	{
		base.OnEnable();
		
		bool bIsUserLoaded = false;
		// A listener answers by writing through the ref argument; if none answers, the flag stays
		// false and the panel waits for the events.
		Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref bIsUserLoaded);
		
		if (bIsUserLoaded) {
			OnLoadUserInfoComplete();
		}
		
		Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfoComplete);
		Messenger.AddListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserInfoComplete);
	}
	
	
	public override void OnDisable()
	{
		base.OnDisable();
		
		Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfoComplete);
		Messenger.RemoveListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserInfoComplete);
	}
	
	
	private void OnLoadUserInfoComplete()
	{
		QuavaVoAPIModels.UserRecord MyUserData = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref MyUserData);
	
		if (MyUserData != null) 
		{
			// A boost counts as active while its expiry lies in the future or while its count is
			// above zero; either one is enough.
			bool XpHasWinBoost = (MyUserData.XPExpire.HasValue && MyUserData.XPExpire.Value > DateTime.UtcNow) || MyUserData.XPCount > 0;
			bool IgcHasWinBoost = (MyUserData.IgcExpire.HasValue && MyUserData.IgcExpire.Value > DateTime.UtcNow) || MyUserData.IgcCount > 0;

			float fTotalXpBonus = (float)MyUserData.Bonus * 0.001f;
			float fXpBonus = XpHasWinBoost ? XpRewards.WIN_BOOST : fTotalXpBonus;
			float fIgcBonus = IgcHasWinBoost ? XpRewards.WIN_BOOST : fTotalXpBonus;
			
			// Without a boost, the multiplier caps the bonus at 0.25 and scales it to 0..1: Bonus
			// 150 gives 0.15, shown as 15% on the meter and 0.15/0.25 = 60% as multiplier.
			float fXpMult = XpHasWinBoost ? XpRewards.WIN_BOOST : Mathf.Min(fXpBonus, 0.25f) / 0.25f;
			float fIgcMult = IgcHasWinBoost ? XpRewards.WIN_BOOST : Mathf.Min(fIgcBonus, 0.25f) / 0.25f;
			
			
			//powerUp frames
			if (null != _XpBonusBoostFrame) 
			{
				_XpBonusBoostFrame.Hide(!XpHasWinBoost);
			}
			if (null != _IgcBonusBoostFrame) 
			{
				_IgcBonusBoostFrame.Hide(!IgcHasWinBoost);
			}
			
			
			//meter numbers
			Utilities.UpdateTextOnParentAndChildren(_XpBonusMeterText, (fXpBonus * 100.0f).ToString("N0") + "%", false);
			Utilities.UpdateTextOnParentAndChildren(_IgcBonusMeterText, (fIgcBonus * 100.0f).ToString("N0") + "%", false);
			
			//multiplier numbers
			Utilities.UpdateTextOnParentAndChildren(_XpRewardMultiplierText, (fXpMult * 100.0f).ToString("N0") + "%", false);
			Utilities.UpdateTextOnParentAndChildren(_IgcRewardMultiplierText, (fIgcMult * 100.0f).ToString("N0") + "%", false);
		
			//meter fills
			_NextXpMeterValue = Mathf.Min(fXpBonus, 1.0f);
			_NextIgcMeterValue = Mathf.Min(fIgcBonus, 1.0f);
			
			if (m_IsVisible) 
			{
				// Approximately avoids restarting a two-second fill when a refresh brings the same
				// values.
				if (!Mathf.Approximately(_NextXpMeterValue, _CurrentXpMeterValue) || !Mathf.Approximately(_NextIgcMeterValue, _CurrentIgcMeterValue)) 
				{
					DoGaugeAnimations();
				}
			}
		}
	}
	
	
	public override void OnBringInStart(EZTransition EZTFinished)
	{
		base.OnBringInStart(EZTFinished);
		DoGaugeAnimations();
	}
	
	
	public override void OnDismissEnd(EZTransition EZTFinished)
	{
		base.OnDismissEnd(EZTFinished);
		
		_CurrentXpMeterValue = 0.0f;
		_CurrentIgcMeterValue = 0.0f;
	}
	
	
	private void InitGaugeAnimations()
	{
		if (null != _gaugeXpBonus) 
		{
			_gaugeXpBonus.BeginRotate(_CurrentXpMeterValue, _CurrentXpMeterValue, 0.0f);
		}
		if (null != _gaugeIgcBonus) 
		{
			_gaugeIgcBonus.BeginRotate(_CurrentIgcMeterValue, _CurrentIgcMeterValue, 0.0f);
		}
	}


	private void DoGaugeAnimations()
	{
		if (null != _gaugeXpBonus) 
		{
			_gaugeXpBonus.BeginRotate(_CurrentXpMeterValue, _NextXpMeterValue, _MeterFillTime);
		}
		if (null != _gaugeIgcBonus) 
		{
			_gaugeIgcBonus.BeginRotate(_CurrentIgcMeterValue, _NextIgcMeterValue, _MeterFillTime);
		}
		
		_CurrentXpMeterValue = _NextXpMeterValue;
		_CurrentIgcMeterValue = _NextIgcMeterValue;
	}
}
