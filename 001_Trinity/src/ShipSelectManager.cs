/*
 * Drives the ship select screen. It spawns a preview of the chosen ship, checks the ship options
 * and the player's unlocked options to decide whether the ship and current skin are owned, brings
 * in the matching buy panel, shows the balance and costs, and runs in-game-currency purchases
 * through a confirm dialog. Data arrives through Messenger broadcasts whose ref arguments
 * listeners fill in. Ship options and player options can load in either order, because whichever
 * finishes second refreshes the panels. Start defers panel setup by 0.1 s, and that setup defers
 * the background by a further 0.01 s.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShipSelectManager : MonoBehaviour
{
	//----------------------------------
	// Private classes
	//----------------------------------

	private enum PlayPanelStates
	{
		PlayPanelStatePlay = 1,
		PlayPanelStateNotOwned = 2,
		PlayPanelStateNothing = 3,
	}		
	
	/// <summary>
	/// Each value is cast to int and passed to BringIn, so it selects the buy panel manager's
	/// transition by that number.
	/// </summary>
	private enum PurchasePanelStates
	{
		PurchasePanelSkins = 1,
		PurchasePanelShips = 2,
		PurchasePanelOwned = 3,
		PurcahsePanelForecasting = 4,
		PurchasePanelNothing = 5,
	}
	
	public UIPanelManager m_PlayButtonPanel;
	public UIPanelManager m_BuyButtonsPanel;
	public SpriteText m_CurrentBangField;
	public SpriteText m_CurrentFBField;
	public SpriteText m_ShipBangCostField;
	public SpriteText m_ShipFBCostField;
	public SpriteText m_SkinBangCostField;
	public SpriteText m_SkinFBCostField;
	public UIPanel m_ConfirmPanel;
	public GameObject[] m_DisableDuringConfirm; 
	public bool m_DEBUGAllowAnyShip = false; // Enable to treat all ships as owned.
	
	private int m_CurrentBang = 0;
	private int m_CurrentFBCredits = 0;

	private bool m_ShipAvailable = false;
	private bool m_ShipOwned = false;
	private int m_SkinIndex = 0;
	/// <summary>
	/// -1 means there is no preview. Otherwise it holds the preview's SkinList option ID, which is
	/// the key into m_AvailableShips.
	/// </summary>
	private int m_ShipOptionID = -1;
	private	int m_SkinOptionID = -1;
	private GameObject m_ShipPreviewObject = null;

	/// <summary>
	/// Ship options keyed by option ID. Each ship option's Children map holds its skin options by
	/// their own option IDs.
	/// </summary>
	private Dictionary<int, QuavaVoAPIModels.Option> m_AvailableShips;
	/// <summary>
	/// The player's options keyed by option ID. An entry with Unlocked set counts as owned.
	/// </summary>
	private Dictionary<int, QuavaVoAPIModels.UserOption> m_PlayerOptions;

	private bool m_ShipsHaveBeenLoaded = false;
	private bool m_PlayerHasBeenLoaded = false;
	private bool m_ReadyToProceed = false;
	
	/// <summary>
	/// Records what the open confirm dialog is for, so UserChoice can pick the matching finish
	/// method. Ship true means the ship and false means the current skin.
	/// </summary>
	private struct ConfirmOptions
	{
		public bool Bang { get; set; }
		public bool Ship { get; set; }
	};
	
	private ConfirmOptions m_Confirming = new ConfirmOptions();
	
	// Ship select image shown in upper left at top level. 
	public GameObject m_ShipSelectImage;
	
	// Used to instance ships for previewing. 
	public PlayerShipList m_PlayerShipList;
	
	// The location to start the ship spinning. 
	public Vector3 m_StartingShipLocation = new Vector3(100.0f, 0.0f, 0.0f);
	
	void Start()
	{
		LoadAvailableShips();
		// If no listener answers, m_PlayerOptions stays null and the loaded flag waits for
		// OnUserRecordLoaded.
		Messenger<Dictionary<int, QuavaVoAPIModels.UserOption>>.BroadcastToAllListeners("EndAPI:GetUserOptions", ref m_PlayerOptions);
		if (null != m_PlayerOptions)
		{
			m_PlayerHasBeenLoaded = true;
		}

		// Force load currentBang from EndAPI.
		m_ReadyToProceed = true;
		// The balance comes back by ref and stays at its old value if nobody answers.
		Messenger<int>.BroadcastToAllListeners("GetCurrentBang", ref m_CurrentBang);
		UpdateTextFields();
		
		// Sleep for 100ms to allow the UIButtons to initialize themselves disabled (to avoid a click through bug).
		Invoke("SetupInitialPanels", 0.1f);
	}
	
	void OnEnable()
	{
		Messenger<int>.AddListener(this.gameObject, MsgKeys.SetUserShipType, OnSetUserShipType);
		Messenger.AddListener(this.gameObject, MsgKeys.AvailableShipsLoaded, LoadAvailableShips);
		Messenger<int>.AddListener(gameObject, MsgKeys.SetUserShipSkinType, OnSetUserShipSkinType);
		Messenger<bool, int>.AddListener(gameObject, MsgKeys.PurchaseResult, OnPurchaseResult);
		Messenger<int>.AddListener (gameObject, MsgKeys.SetCurrentBang, OnSetCurrentBang);
		Messenger.AddListener(this.gameObject, "EndAPI:LoadUserInfoComplete", OnUserRecordLoaded);
	}
	
	void OnDisable()
	{
		Messenger<int>.RemoveListener(this.gameObject, MsgKeys.SetUserShipType, OnSetUserShipType);
		Messenger.RemoveListener(this.gameObject, MsgKeys.AvailableShipsLoaded, LoadAvailableShips);
		Messenger<int>.RemoveListener(gameObject, MsgKeys.SetUserShipSkinType, OnSetUserShipSkinType);
		Messenger<bool, int>.RemoveListener(gameObject, MsgKeys.PurchaseResult, OnPurchaseResult);
		Messenger<int>.RemoveListener (gameObject, MsgKeys.SetCurrentBang, OnSetCurrentBang);
		Messenger.RemoveListener(this.gameObject, "EndAPI:LoadUserInfoComplete", OnUserRecordLoaded);
	}

	/// <summary>
	/// Takes a balance pushed from elsewhere and redraws the text fields.
	/// </summary>
	void OnSetCurrentBang(ref int Bang)
	{
		m_CurrentBang = Bang;
		UpdateTextFields();
	}

	void SetupInitialPanels()
	{
		int ShipType = 0;
		int SkinIndex = 0;
		// Reads the saved ship and skin, then rebroadcasts the ship under MsgKeys.SetUserShipType.
		// OnSetUserShipType here listens for that key and builds the preview and panels.
		Messenger<int>.BroadcastToAllListeners("GetUserShipType", ref ShipType);
		Messenger<int>.BroadcastToAllListeners("GetUserShipSkinType", ref SkinIndex);
		Messenger<int>.BroadcastToAllListeners(MsgKeys.SetUserShipType, ref ShipType);
		// Note: Ship skin needs to be set only once in the Ship Select screen and again in Pilot Settings, since the other panels will load the ship by themselves.
		Messenger<int>.BroadcastToAllListeners("SetUserShipSkinType", ref SkinIndex);
		
		// Hack around problem with UIPanelBase not processing enable button list in initialize for various reasons.
		Invoke("ShowBG", 0.01f);
	}
	
	void ShowBG()
	{
		int ShipType = 0;
		Messenger<int>.BroadcastToAllListeners("GetUserShipType", ref ShipType);
		ChooseBackground(ShipType);
	}
	
	void ChooseBackground(int ShipID)
	{
		// Looks up the prefab for ShipID. If it carries a ShipPurchaseTexture with a material,
		// that material goes on the select image.
		if ((null != m_ShipSelectImage) &&
		    (null != m_PlayerShipList) &&
		    (null != m_PlayerShipList.m_ShipPrefabs[ShipID])) 
		{
			ShipPurchaseTexture purchaseTexture = m_PlayerShipList.m_ShipPrefabs[ShipID].GetComponent<ShipPurchaseTexture>();
			
			if (null != purchaseTexture)
			{
				Material shipSelectMaterial = purchaseTexture.m_PurchaseTexture;
				
				if (null != shipSelectMaterial)
				{
					m_ShipSelectImage.renderer.material = shipSelectMaterial;
					// Resetting the colour to white shows the texture untinted.
					m_ShipSelectImage.renderer.material.color = Color.white;
				}
			}
		}
	}
	
	void LoadAvailableShips()
	{
		string type = "ship";
		// The type string and the result dictionary both go by ref, and a listener fills in the
		// ship options.
		Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref type, ref m_AvailableShips);
		m_ShipsHaveBeenLoaded = true;
		
		// The refresh waits for player options. If they are not loaded yet, OnUserRecordLoaded
		// refreshes when they arrive.
		if (m_PlayerHasBeenLoaded)
		{
			m_ReadyToProceed = true;
			RefreshPanels();
		}
	}
	
	void OnUserRecordLoaded()
	{
		Messenger<Dictionary<int, QuavaVoAPIModels.UserOption>>.BroadcastToAllListeners("EndAPI:GetUserOptions", ref m_PlayerOptions);
		
		m_PlayerHasBeenLoaded = true;
		
		Messenger<int>.BroadcastToAllListeners("GetCurrentBang", ref m_CurrentBang);
		
		if (m_ShipsHaveBeenLoaded)
		{
			m_ReadyToProceed = true;
			RefreshPanels();
		}
	}
	
	void OnSetUserShipType(ref int ShipType)
	{
		// Destroying the old preview first keeps at most one preview alive. Resetting the ID stops
		// the old ship's costs from being looked up.
		if (null != m_ShipPreviewObject)
		{
			Destroy(m_ShipPreviewObject);
			m_ShipPreviewObject = null;
			m_ShipOptionID = -1;
		}
		
		m_ShipAvailable = false;
		m_ShipOwned = false;

		Spawnable ship = null;
		// A listener maps the index to a prefab. An unknown index leaves ship null, and the else
		// branch then shows nothing as owned.
		Messenger<int, Spawnable>.BroadcastToAllListeners(MsgKeys.GetShipSpawnableFromIndex, ref ShipType, ref ship);

		if (null != ship)
		{
			ChooseBackground(ShipType);
			
			Spawnable spawnedShip = Instantiate(ship, m_StartingShipLocation, Quaternion.identity) as Spawnable;
			if (null != spawnedShip)
			{
				m_ShipPreviewObject = spawnedShip.gameObject;
				PrefabPointer.SetPrefab(m_ShipPreviewObject, ship.gameObject);
			}
			
			if (null == m_ShipPreviewObject)
			{
				Debug.Log("Couldn't create ship object for ship select!");
				return; // no ship
			}
			
			// Having broken things by attaching input handler, now detach them!
			InputHandler spawnedInputHandler = m_ShipPreviewObject.GetComponent<InputHandler>();
			if (null != spawnedInputHandler)
			{
				Destroy(spawnedInputHandler);	
			}
			
			// ... and remove energy generation
			EnergyPool[] EnergyPools = m_ShipPreviewObject.GetComponents<EnergyPool>();
			if (EnergyPools.Length > 0)
			{
				foreach (EnergyPool thingy in EnergyPools)
				{
					Destroy(thingy);
				}
			}
			
			// Remove achievement loader too.
			AchievementLoader currentAchievements = m_ShipPreviewObject.GetComponent<AchievementLoader>();
			if (null != currentAchievements)
			{
				Destroy(currentAchievements);
			}
			
			// Tell the ship it can dance like a monkey.
			int CoolWindowFlyingIsFun = 1;
			// The preview reports its skin count into the ref int, which stays 1 if it does not
			// answer, and that count is then broadcast along with the preview.
			Messenger<int>.Broadcast(m_ShipPreviewObject, "GetNumberAvailableSkins", ref CoolWindowFlyingIsFun);
			Messenger<int, GameObject>.BroadcastToAllListeners("SetNumberAvailableSkins", ref CoolWindowFlyingIsFun, ref m_ShipPreviewObject);
			
			SkinList SkinList = m_ShipPreviewObject.GetComponent<SkinList>();
			
			if ((null == m_AvailableShips) ||
			    (null == SkinList))
			{
				Debug.Log("Missing available ships, player options, or a ship doesn't have a SkinList component");
				DisplayShipAvailable(false);
				return;
			}
			
			m_ShipOptionID = SkinList.m_ShipOptionID;
			
			if (m_AvailableShips.ContainsKey(m_ShipOptionID))
			{
				QuavaVoAPIModels.Option shipOption = m_AvailableShips[m_ShipOptionID];
				// The ship counts as owned when its option is auto-granted, the debug flag is on,
				// or the player has an unlocked entry. The && chain stops before opt.Unlocked
				// whenever TryGetValue finds nothing.
				QuavaVoAPIModels.UserOption opt = null;
				// Have the option or should get it for free
				if (shipOption.AutoSet || m_DEBUGAllowAnyShip || ((null != m_PlayerOptions) && 
				    (m_PlayerOptions.TryGetValue(shipOption.OptionID, out opt)) && (opt.Unlocked)))
				{
					m_ShipOwned = true;
					DisplayShipAvailable(true);
					DisplaySkinPanel(true, false);
				}
				else
				{
					DisplayShipAvailable(false);
					DisplaySkinPanel(false, false);
				}
			}
			else
			{
				Debug.Log("NoKey");
				DisplayShipAvailable(false);
				DisplaySkinPanel(false, false);
			}
			
			// Every ship change resets the skin selection to index 0.
			int SkinStateTmp = 0;
			Messenger<int>.BroadcastToAllListeners("SetUserShipSkinType", ref SkinStateTmp);
			UpdateTextFields();
		}
		else
		{
			DisplayShipAvailable(false);
			DisplaySkinPanel(false, false);
		}
	}
		
	QuavaVoAPIModels.Option GetShipOption(int ShipOptionID)
	{
		if ((null != m_AvailableShips) &&
		    (m_AvailableShips.ContainsKey(ShipOptionID)))
		{
			return m_AvailableShips[ShipOptionID];
		}
		
		return null;
	}
		
	QuavaVoAPIModels.Option GetSkinOption(int ShipOptionID, int SkinOptionID)
	{
		if ((null != m_AvailableShips) &&
		    (m_AvailableShips.ContainsKey(ShipOptionID)))
		{
			QuavaVoAPIModels.Option shipOption = m_AvailableShips[ShipOptionID];
			
			if ((null != shipOption) &&
			    (null != shipOption.Children) &&
			    (shipOption.Children.ContainsKey(SkinOptionID)))
			{
				QuavaVoAPIModels.Option skinOption = shipOption.Children[SkinOptionID];
				return skinOption;
			}
		}
		
		return null;
	}
		
	/// <summary>
	/// Cost fields keep their previous text when the option can't be found, for example while
	/// m_ShipOptionID is -1.
	/// </summary>
	void UpdateTextFields()
	{
		if (null != m_CurrentBangField)
		{
			m_CurrentBangField.Text = m_CurrentBang.ToString();
		}
		
		if (null != m_CurrentFBField)
		{
			m_CurrentFBField.Text = m_CurrentFBCredits.ToString();	
		}
		
		QuavaVoAPIModels.Option shipOption = GetShipOption(m_ShipOptionID);
		
		if (null != shipOption)
		{
			if (null != m_ShipBangCostField)
			{
				m_ShipBangCostField.Text = shipOption.IgcCost.ToString();
			}
			
			if (null != m_ShipFBCostField)
			{
				m_ShipFBCostField.Text = shipOption.IapCost.ToString();
			}
		}
		
		QuavaVoAPIModels.Option skinOption = GetSkinOption(m_ShipOptionID, m_SkinOptionID);
		
		if (null != skinOption)
		{
			// Populate purchase fields
			if (null != m_SkinBangCostField)
			{
				m_SkinBangCostField.Text = skinOption.IgcCost.ToString();
			}
			
			
			if (null != m_SkinFBCostField)
			{
				m_SkinFBCostField.Text = skinOption.IapCost.ToString();
			}
			
		}
	}
		
	void OnSetUserShipSkinType(ref int SkinIndex)
	{
		if (null == m_ShipPreviewObject)
		{
			return; // no ship currently
		}
		
		SkinList SkinList = m_ShipPreviewObject.GetComponent<SkinList>();
		
		if ((null == SkinList) ||
		    (null == m_AvailableShips))
		{
			return;
		}
		
		m_SkinIndex = SkinIndex;
		
		// SkinIndex must be a valid index into m_Skins. It is stored so a later purchase can
		// refresh the same skin.
		SkinList.Skin Skin = SkinList.m_Skins[SkinIndex];
		m_SkinOptionID = Skin.m_OptionID;
		
		bool SkinAvailable = false;
		QuavaVoAPIModels.Option skinOption = GetSkinOption(SkinList.m_ShipOptionID, Skin.m_OptionID);
		if (null != skinOption)
		{
			QuavaVoAPIModels.UserOption opt = null;
			// Have the option or should get it for free
			if (skinOption.AutoSet || ((null != m_PlayerOptions) && 
			    (m_PlayerOptions.TryGetValue(skinOption.OptionID, out opt)) && (opt.Unlocked)))
			{
				SkinAvailable = true;
			}
		}
		
		// When the ship is owned, DisplaySkinPanel shows the owned state for an owned skin and the
		// skin purchase state otherwise.
		if (SkinAvailable)
		{
			DisplayShipAvailable(m_ShipOwned);
			DisplaySkinPanel(true, true);
		}
		else
		{
			DisplayShipAvailable(false);
			DisplaySkinPanel(true, false);
		}
		
		UpdateTextFields();
	}
	
	void DisplayShipAvailable(bool IsAvailable)
	{
		if (null != m_PlayButtonPanel)
		{
			m_PlayButtonPanel.BringIn(1);
		}
	}
	
	void DisplaySkinPanel(bool IsShowing, bool IsSkinPurchased)
	{
		if (null != m_BuyButtonsPanel)
		{
			// Until m_ReadyToProceed is set, only the empty purchase state is shown.
			if (!m_ReadyToProceed)
			{
				m_BuyButtonsPanel.BringIn((int)PurchasePanelStates.PurchasePanelNothing);
			}
			else
			{
			
				// When neither ownership flag is set, the forecasting state is shown. An owned
				// ship with an unowned skin (IsShowing true, IsSkinPurchased false) brings in
				// state 1, skins.
				if (!m_ShipOwned && !m_ShipAvailable)
				{
					m_BuyButtonsPanel.BringIn((int)PurchasePanelStates.PurcahsePanelForecasting);
				}
				else 
				{
					if (IsShowing && m_ShipOwned)
					{
						if (null != m_ShipPreviewObject)
						{
							// Tell the ship it can dance like a monkey.
							int CoolWindowFlyingIsFun = 1;
							Messenger<int>.Broadcast(m_ShipPreviewObject, "GetNumberAvailableSkins", ref CoolWindowFlyingIsFun);
							Messenger<int, GameObject>.BroadcastToAllListeners("SetNumberAvailableSkins", ref CoolWindowFlyingIsFun, ref m_ShipPreviewObject);
						}
						
						if (IsSkinPurchased)
						{
							m_BuyButtonsPanel.BringIn((int)PurchasePanelStates.PurchasePanelOwned);
						}
						else
						{
							m_BuyButtonsPanel.BringIn((int)PurchasePanelStates.PurchasePanelSkins);
						}
					}
					else
					{
						m_BuyButtonsPanel.BringIn((int)PurchasePanelStates.PurchasePanelShips);
					}
				}
			}
		}
	}
	
	void DisableConfirmControls(bool Enabled)
	{
		// Toggles the UIButton on each listed object, or its UIScrollList when it has no button.
		// Objects with neither are skipped, and passing true enables them.
		foreach (GameObject gObj in m_DisableDuringConfirm)
		{
			UIButton uiButton = gObj.GetComponent<UIButton>();
			
			if (uiButton)
			{
				uiButton.controlIsEnabled = Enabled;
			}
			else
			{
				UIScrollList uiScrollList = gObj.GetComponent<UIScrollList>();
				
				if (uiScrollList)
				{
					uiScrollList.controlIsEnabled = Enabled;
				}
			}
		}
	}
	
	void UserChoice(bool Ok)
	{
		// The dialog is dismissed and controls re-enabled before any purchase, whether or not the
		// user confirmed.
		m_ConfirmPanel.Dismiss();
		
		DisableConfirmControls(true);
		
		if (Ok)
		{
			if (m_Confirming.Bang)
			{
				if (m_Confirming.Ship)
				{
					BuyShipWithBangFinish();
				}
				else
				{
					BuySkinWithBangFinish();
				}
			}
		}
	}
	
	/// <summary>
	/// A ParentID means OptionID is a skin under that ship; no ParentID means OptionID is a ship.
	/// If the option is missing, the dialog stays closed and the controls stay enabled.
	/// </summary>
	void ShowConfirm(int OptionID, int? ParentID, bool Bang)
	{
		if (null != m_ConfirmPanel)
		{
			QuavaVoAPIModels.Option theThing = null;
			
			if (ParentID.HasValue)
			{
				theThing = GetSkinOption(ParentID.GetValueOrDefault(), OptionID);
			}
			else
			{
				theThing = GetShipOption(OptionID);
			}
				
			if (null == theThing)
			{
				Debug.Log("Bad Option:" + OptionID);
				return;
			}
				
			m_Confirming.Bang = Bang;
			m_Confirming.Ship = !ParentID.HasValue;
				
			ConfirmPurchase confirm = m_ConfirmPanel.GetComponent<ConfirmPurchase>();
			if (null != confirm)
			{	
				confirm.ShowDialog("Spend [#FF0000]" + (theThing.IgcCost).ToString(), "[#FFFFFF]on [#00FF00]" + theThing.Name + "[#FFFFFF]?", Bang);
			}
				
			DisableConfirmControls(false); // Just about to show dialog that could be displayed, disable controls as grid is already invisible		
		}
	}
	
	void BuyShipWithBang()
	{
		ShowConfirm(m_ShipOptionID, null, true);
	}
	
	void BuyShipWithBangFinish()
	{
		QuavaVoAPIModels.Option shipOption = GetShipOption(m_ShipOptionID);
		
		// The price is checked again at finish time. Nothing is sent if the option is gone or the
		// balance is short, for example a cost of 500 with 400 in hand.
		if ((null != shipOption) && 
		    (shipOption.IgcCost <= m_CurrentBang))
		{
			// A parent of -1 marks a top-level ship option, whereas skin purchases pass their
			// ship's ID as the parent.
			int ParentOptionID = -1;
			float ProgressPercent = QuavaVoAPIModels.UserOption.s_ProgressCompleted;
			string StatusJson = null;
			
			Messenger<int, int, float, string>.BroadcastToAllListeners("EndAPI:SetOption", ref m_ShipOptionID, ref ParentOptionID, ref ProgressPercent, ref StatusJson);
			
			// Assume success, refresh everything
			
			RefreshPanels();
		}
	}
	
	void BuyShipWithFB()
	{
		QuavaVoAPIModels.Option shipOption = GetShipOption(m_ShipOptionID);
		
		if (null != shipOption)
		{
		}
	}
	
	void BuySkinWithBang()
	{
		ShowConfirm(m_SkinOptionID, m_ShipOptionID, true);
	}
	
	void BuySkinWithBangFinish()
	{
		QuavaVoAPIModels.Option skinOption = GetSkinOption(m_ShipOptionID, m_SkinOptionID);
		
		if ((null != skinOption) &&
		    (skinOption.IgcCost <= m_CurrentBang))
		{
			float ProgressPercent = QuavaVoAPIModels.UserOption.s_ProgressCompleted;
			string StatusJson = null;
			
			// The skin is sent with its ship as parent, and then the skin handler reruns with the
			// stored index to refresh the panels.
			Messenger<int, int, float, string>.BroadcastToAllListeners("EndAPI:SetOption", ref m_SkinOptionID, ref m_ShipOptionID, ref ProgressPercent, ref StatusJson);
			
			// Assume success, refresh everything
			OnSetUserShipSkinType(ref m_SkinIndex);
		}
	}
	
	void BuySkinWithFB()
	{
		QuavaVoAPIModels.Option skinOption = GetSkinOption(m_ShipOptionID, m_SkinOptionID);
		
		if (null != skinOption)
		{
		}
	}
	
	void OnPurchaseResult(ref bool Success, ref int OptionID)
	{
		// The current skin is matched first, then the current ship. A failure, or a result for any
		// other option, changes nothing. Matches are saved with the purchased progress value
		// instead of the completed value used for in-game currency buys.
		Debug.Log("Purchase:" + Success + ":" + OptionID);
		
		if (Success)
		{
			if (OptionID == m_SkinOptionID)
			{
				float ProgressPercent = QuavaVoAPIModels.UserOption.s_ProgressPurchased;
				string StatusJson = null;
				
				Messenger<int, int, float, string>.BroadcastToAllListeners("EndAPI:SetOption", ref m_SkinOptionID, ref m_ShipOptionID, ref ProgressPercent, ref StatusJson);
				OnSetUserShipSkinType(ref m_SkinIndex);	
			}
			else if (OptionID == m_ShipOptionID)
			{
				int ParentOptionID = -1;
				float ProgressPercent = QuavaVoAPIModels.UserOption.s_ProgressPurchased;
				string StatusJson = null;
				
				Messenger<int, int, float, string>.BroadcastToAllListeners("EndAPI:SetOption", ref m_ShipOptionID, ref ParentOptionID, ref ProgressPercent, ref StatusJson);
				
				// Assume success, refresh everything
				
				RefreshPanels();
			}
		}
	}
	
	void RefreshPanels()
	{
		// Rereads the saved ship type and rebuilds the preview and panels as if that ship had just
		// been selected.
		int ShipStateTmp = 0;
		
		Messenger<int>.BroadcastToAllListeners("GetUserShipType", ref ShipStateTmp);
		OnSetUserShipType(ref ShipStateTmp);
	}
}
