/*
 * Shows one option's name, images, mastery frame and title, XP text and bar, and owned or
 * not-owned labels. Load fetches the option by broadcast for name and images; RefreshOwnedStatus
 * reads ownership and mastery info; both mark the controls dirty so LateUpdate redraws name and
 * ownership colours at most once per frame. SetFromOption changes the option and reruns Start once
 * the object has started.
 */
using UnityEngine;
using QuavaVo.Localization;

public class MasteryThumbnail : MonoBehaviour
{
	/// <summary>
	/// -1 means no option assigned; Start and option-load messages skip Load while it stays -1.
	/// </summary>
	public int optionID = -1;
	
	public SpriteText textName;
	public SpriteText textMasteryTitle;
	public SpriteText textDescription;
	public SpriteText textOwned;
	public SpriteText textNotOwned;
	public SpriteText textXp;
	
	public UIProgressBar pbXp;
	public WebUIImage webThumbnail;
	public WebUIImage webMiniThumbnail;
	
	public GameObject[] masteryFrames;
	public Vector3 masteryFrameOffset;
	
	public string[] masteryTitles;
	public string[] descriptions;
	
	private int curMasteryFrameLevel = -1;
	private bool controlsAreDirty = true;
	private string strName;
	/// <summary>
	/// Guards against adding or removing the listeners twice in a row.
	/// </summary>
	private bool objIsEnabled = false;
	private Color colorOwned;
	private Color colorNotOwned;
	private GameObject masteryFrameInstance;
	private bool isOwned;
	private bool started = false;
	
	public void Awake()
	{
		// The labels' designed colours are kept so RefreshControls can restore them after hiding a
		// label with Color.clear.
		if(null != textOwned)
			colorOwned = textOwned.color;
		
		if(null != textNotOwned)
			colorNotOwned = textNotOwned.color;
	}
	
	public void Start()
	{
		if(optionID != -1)
			Load();
		
		bool isUserLoaded = false;
		// Ownership is read only if the user is already loaded; otherwise the user-info messages
		// trigger it later.
		Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded",ref isUserLoaded);
		
		if(isUserLoaded)
			RefreshOwnedStatus();
		
		started = true;
	}
	
	public void OnEnable()
	{
		if(!objIsEnabled)
		{
			objIsEnabled = true;
			Messenger.AddListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserOptions);
			Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserOptions);
			Messenger.AddListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadOptionsComplete);
			Messenger<int, QuavaVoAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.AddListener(gameObject, "EndAPI:PurchaseResponse", OnMadePurchase);
			
			controlsAreDirty = true;
		}
	}
	
	public void OnDisable()
	{
		if(objIsEnabled)
		{
			objIsEnabled = false;
			Messenger.RemoveListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserOptions);
			Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserOptions);
			Messenger.RemoveListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadOptionsComplete);
			Messenger<int, QuavaVoAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.RemoveListener(gameObject, "EndAPI:PurchaseResponse", OnMadePurchase);
		}
	}
	
	public void LateUpdate()
	{
		if(controlsAreDirty)
			RefreshControls();
	}
	
	void OnLoadUserOptions()
	{
		RefreshOwnedStatus();
	}

	void OnLoadOptionsComplete()
	{
		// Before Start has run, Load is left to Start itself.
		if(optionID != -1 && started)
			Load();
	}
	
	void OnMadePurchase(ref int optionID, ref QuavaVoAPI.PurchaseResponse response, ref string message, ref QuavaVoAPIModels.TransactionResult result)
	{
		RefreshOwnedStatus();
	}
	
	public void RefreshControls()
	{
		if(strName != null)
			Utilities.UpdateTextOnParentAndChildren(textName, strName, false);
		
		if(null != textOwned)
			textOwned.Color = (isOwned)?colorOwned:Color.clear;

		if(null != textNotOwned)
			textNotOwned.Color = (isOwned)?Color.clear:colorNotOwned;
		
		controlsAreDirty = false;
	}
	
	public void RefreshOwnedStatus()
	{
		// Shadows the field; the field and dirty flag change only when ownership actually differs.
		bool isOwned = false;
		
		if(optionID >= 0)
		{
			QuavaVoAPIModels.Option option = null;
			
			if(QuavaVoAPIUtilities.GetOption(optionID, out option, Locale.xx))
				if(QuavaVoAPIUtilities.HasAnyTier(option.UserValues))
					isOwned = true;
			
			int xp,curLevel,min,max;
			
			QuavaVoAPIUtilities.GetMasteryInfo(optionID, out xp, out curLevel, out min, out max);
			
			SetMasteryLevel(curLevel);
				
			if(null != textXp)
			{
				// XP is shown within the current level band: xp 150, min 100, max 300 gives 50/200
				// and a bar of 0.25. A max of zero or below blanks the text and fills the bar.
				if(max > 0)
					textXp.Text = (xp - min).ToString()+"/"+(max-min).ToString();
				else
					textXp.Text = string.Empty;
			}
			
			if(null != pbXp)
			{
				if(max > 0)
				{
					pbXp.Value = (float)(xp-min)/(float)(max-min);
				} else
				{
					pbXp.Value = 1.0f;
				}
			}
		}
		
		if(isOwned != this.isOwned)
		{
			this.isOwned = isOwned;
			controlsAreDirty = true;
		}
	}
	
	public void SetFromOption(int ID)
	{
		optionID = ID;
		
		// Before Start has run, Unity's own Start call picks up the new ID.
		if(started)
			Start();
	}
	
	public void SetDescription(int index)
	{
		if(null == textDescription)
			return;
		
		// An out-of-range index blanks the description instead of throwing.
		if(index < 0 || index >= descriptions.Length)
		{
			textDescription.Text = string.Empty;
			return;
		}
		
		textDescription.Text = LocalizationManager.TryTranslate(descriptions[index]);
	}
	
	public void SetMasteryLevel(int level)
	{
		// The same level again keeps the existing frame instance.
		if(level == curMasteryFrameLevel)
			return;
		
		curMasteryFrameLevel = level;
		
		// The previous frame is removed before any new one is made, so a level with no prefab ends
		// with no frame.
		if(null != masteryFrameInstance)
		{
			GameObject.Destroy(masteryFrameInstance);
			masteryFrameInstance = null;
		}

		if(null != masteryFrames && level < masteryFrames.Length)
		{
			if(null != masteryFrames[level])
			{
				// The new frame sits at the configured offset, is parented to this object and
				// keeps the prefab's scale.
				masteryFrameInstance = Instantiate(masteryFrames[level],(transform.position+masteryFrameOffset),transform.rotation) as GameObject;
				
				masteryFrameInstance.transform.parent = transform;
				masteryFrameInstance.transform.localScale = masteryFrames[level].transform.localScale;
				
				Utilities.ScanChildrenUpward(transform);
			}
		}
		
		if (level < masteryTitles.Length)
		{
			if(null != textMasteryTitle)
			{
				textMasteryTitle.Text = LocalizationManager.TryTranslate(masteryTitles[level]);
			}
		}
	}

	void Load()
	{
		QuavaVoAPIModels.Option option = null;
		Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("EndAPI:GetOption",ref optionID, ref option);
		
		if(option == null)
			return;
		
		strName = option.Name;
		
		if(null != webThumbnail)
		{
			if(!string.IsNullOrEmpty(option.ImageUrl))
			{
				webThumbnail.LoadImage(option.ImageUrl);
			}
		}
		
		if(null != webMiniThumbnail)
		{
			if(!string.IsNullOrEmpty(option.ThumbnailUrl))
			{
				webMiniThumbnail.LoadImage(option.ThumbnailUrl);
			}
		}
		
		controlsAreDirty = true;
	}
	
	void OpenDetails()
	{
		if(optionID >= 0)
		{
			Messenger<int>.BroadcastToAllListeners("OpenWebDetails", ref optionID);
		}
	}
}
