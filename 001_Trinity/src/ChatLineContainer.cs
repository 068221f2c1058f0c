using UnityEngine;
using QuavaVo.Localization;
using System.Text;
using System.Text.RegularExpressions;
using PlatformModel;

public class ChatLineContainer : UIListItemContainer
{
	public SpriteText myText;
	public PackedSprite myTextBG;

	public float timeUntilFadeNewLine = 8.0f;
	public float timeUntilFade = 2.0f;
	public float fadeDuration = 3.0f;

	private bool isNewLine = true;
	private Timer timerVisible = null;
	private Timer timerFader = null;
	private bool remainVisible = false;
	private bool removeAfterFade = false;
    
    private long endIDOfSender = -1;
	private string nameOfSender = "";
    private string platformUserID = string.Empty;
    private PlatformExtraInfo.Platform platform = PlatformExtraInfo.Platform.UNKNOWN;
    private static Color s_colorUsername = new Color(0.71f, 0.71f, 0.71f);
    private static Color s_colorUid = new Color(0.36f, 0.36f, 0.36f);
    private static Color s_colorGmAnnounce = Color.magenta;
    private static Color s_colorTo = new Color(0.71f, 0.91f, 1.0f);
    private static Color s_colorNotif = Color.grey;
    private static Color s_colorNotifDeath = Color.red;
    private static Color s_colorNotifSystem = Color.cyan;
    private static Color s_colorNotifTeamRequest = Color.yellow;
    private static Color s_colorNotifReward = new Color(1.0f, 0.43f, 0.0f);
    private static Color s_colorChatGlobal = Color.white;
    private static Color s_colorChatTeam = Color.green;
    private static Color s_colorChatWhisper = Color.blue;
    private static Color s_colorChatDev = new Color(0.8f, 0.5f, 0.9f, 1.0f);
    private static Color s_colorChatAdmin = new Color(0.96f, 0.42f, 0.0f, 1.0f);
    private static Color s_colorChatPremium = new Color(0.9333333f, 0.78431374f, 0.2901961f, 1.0f);
    private static Color s_colorChatAnnounce = new Color(0.6310f, 0.7922f, 0.9451f);

    protected override void Awake()
	{
        base.Awake();
        #if UNITY_EDITOR
        if( !Application.isPlaying )
        {
            return;
        }
        #endif
        
        timerVisible = new Timer(timeUntilFadeNewLine);
		timerFader = new Timer(fadeDuration);
	}

	public override void OnEnable()
	{
        base.OnEnable();
        #if UNITY_EDITOR
        if( !Application.isPlaying )
        {
            return;
        }
        #endif
        
        Messenger.AddListener(this.gameObject, MsgKeys.UnFadeAllMessages, OnUnFadeAllMessages);
		Messenger.AddListener(this.gameObject, MsgKeys.HideAllMessages, OnHideAllMessages);

        // Overriding UnityGUI... bad... Magic number region.
        Rect inputFieldRect = mySprite.GetScreenRect();
        if( uLink.Network.isOfflineMode )
        {
            inputFieldRect.xMin = 0.0f;
            inputFieldRect.yMin = 0.0f;
            inputFieldRect.yMax = 33.0f;
            inputFieldRect.xMax = 82.0f + myText.TotalWidth;
        }
        else
        {
            inputFieldRect.yMax += 1.0f;
            inputFieldRect.xMax += 1.0f;
            inputFieldRect.yMin -= 0.0f;
            inputFieldRect.xMin -= 1.0f;
        }
        AddHitboxesForScreenRect( inputFieldRect, 0.0f );
    }

	public override void OnDisable()
	{
        base.OnDisable();
        #if UNITY_EDITOR
        if( !Application.isPlaying )
        {
            return;
        }
        #endif
        
        Messenger.RemoveListener(this.gameObject, MsgKeys.UnFadeAllMessages, OnUnFadeAllMessages);
		Messenger.RemoveListener(this.gameObject, MsgKeys.HideAllMessages, OnHideAllMessages);
	}

	void Update()
	{
        #if UNITY_EDITOR
        if( !Application.isPlaying )
        {
            return;
        }
        #endif
        
        if ( !remainVisible )
		{
			if( timerVisible != null && !timerVisible.GetIsElapsed() )
			{
				timerVisible.Update(Time.deltaTime);
            
				if( timerVisible.GetIsElapsed() )
				{
					OnBeginFade();
				}
			}
			else if( timerFader != null && !timerFader.GetIsElapsed() )
			{
				timerFader.Update(Time.deltaTime);
            
				if( timerFader.GetIsElapsed() )
				{
					if( removeAfterFade )
					{
						GetScrollList().RemoveItem(this);
					}
					else
                    {
                        Utilities.HideParentAndChildrenButtonsSpritesAndText(gameObject, true);
					}
				}
				else
				{
                    Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(gameObject, Mathf.Lerp(1.0f, 0.0f, timerFader.GetElapsedAsPercent()));
				}
			}
		}
    }

	private void OnHideAllMessages()
	{
		if ( timerVisible != null )
		{
			timerVisible.SetLength(isNewLine ? timeUntilFadeNewLine : timeUntilFade);
			timerVisible.Reset();
			remainVisible = false;
		}
	}

	private void OnUnFadeAllMessages()
	{
        Utilities.HideParentAndChildrenButtonsSpritesAndText(gameObject, false);
        Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(gameObject, 1.0f);
		remainVisible = true;
	}

	void OnBeginFade()
	{
		isNewLine = false;
		if ( timerFader != null )
		{
			timerFader.Reset();
		}
	}

    public float GetTextCharacterSize()
	{
        if( null != myText )
        {
            return myText.characterSize;
        }

        return 0.0f;
	}

    public void SetTextCharacterSize( float characterSize )
    {
        if( null != myText )
        {
            Utilities.UpdateCharacterSizeOnParentAndChildren(myText, characterSize);
            RefreshTextBG();
        }
    }
    
    public void SetText( string newText )
	{
        if( null != myText )
        {
            Utilities.UpdateTextOnParentAndChildren(myText, newText );
            RefreshTextBG();
        }
	}

    public void RefreshTextBG()
    {
        if( null != myText && null != myTextBG )
        {
            myTextBG.width = myText.TotalWidth;
        }
    }

	public void SetText( ChatEntry newChatLine )
	{
        if( null != myText && null != newChatLine )
        {
            endIDOfSender = newChatLine.EndID;
			nameOfSender = newChatLine.Name;
            platformUserID = newChatLine.PlatformUserID;
            platform = newChatLine.Platform;

            if( !newChatLine.ChatProcessed )
            {
                StringBuilder stringBuilder = new StringBuilder();

                if( GlobalSettings.GetProfanityFilterEnabled() )
                {
                    newChatLine.Text = ProfanityFilter.ReplaceForProfanity( newChatLine.Text );
                }

                if (GlobalSettings.IsDevOrAdmin && endIDOfSender > 0)
                {
                    stringBuilder.AppendFormat("[#{0}#][{1}:{2}] ", Utilities.ColorToHex(s_colorUid), PlatformExtraInfo.GetPlatformAbbrev(platform), endIDOfSender);
                }
                if( newChatLine.Name != string.Empty )
                {
                    Color nameColor = s_colorUsername;
                    if( newChatLine.Developer )
                    {
                        nameColor = s_colorChatDev;
                    }
                    else if( newChatLine.Admin )
                    {
                        nameColor = s_colorChatAdmin;
                    }
                    else if( newChatLine.Premium )
                    {
                        nameColor = s_colorChatPremium;
                    }

                    stringBuilder.AppendFormat("[#{0}#]{1} ", Utilities.ColorToHex(nameColor), nameOfSender);
					
					string sendTo = "ALL";
					Color sendToColor = s_colorTo;
					
					if( newChatLine.Type == ChatManager.MessageType.CHAT_TEAM )
					{
						sendTo = "TEAM";
                        sendToColor = s_colorChatTeam;
					}
					
					stringBuilder.AppendFormat("[#{0}#]({1}): ", Utilities.ColorToHex(sendToColor), sendTo );
                }

                // If 'newChatLine.Text' has an embedded color, it will override the color set below.
                Color textColor = s_colorChatGlobal;
                switch( newChatLine.Type )
                {
                case ChatManager.MessageType.ANNOUNCEMENT_GM:
                    textColor = s_colorGmAnnounce;
                    break;
                case ChatManager.MessageType.NOTIFICATION_PLAYER_DEATH:
                    newChatLine.Text = FormatDeathMessage(newChatLine.Text);
                    textColor = Color.clear;
                    break;
                case ChatManager.MessageType.NOTIFICATION_SYSTEM:
                    textColor = s_colorNotifSystem;
                    break;
                case ChatManager.MessageType.NOTIFICATION_GENERAL:
                    textColor = s_colorNotif;
                    break;
                case ChatManager.MessageType.CHAT_TEAM:
                    textColor = s_colorChatTeam;
                    break;
                case ChatManager.MessageType.CHAT_WHISPER:
                    textColor = s_colorChatWhisper;
                    break;
                case ChatManager.MessageType.NOTIFICATION_TEAM_REQUEST:
                    textColor = s_colorNotifTeamRequest;
                    break;
                case ChatManager.MessageType.NOTIFICATION_REWARD:
                    textColor = s_colorNotifReward;
                    break;
                case ChatManager.MessageType.CHAT_GLOBAL:
                default:
                    if (newChatLine.Developer)
                    {
                        textColor = s_colorChatDev;
                    }
                    else if (newChatLine.Admin)
                    {
                        textColor = s_colorChatAdmin;
                    }
                    else if (newChatLine.Premium)
                    {
                        textColor = s_colorChatPremium;
                    }
                    else if( newChatLine.EndID == -999 )
                    {
                        textColor = s_colorChatAnnounce;
                    }
                    break;
                }
                
                if( textColor != Color.clear )
                {
                    stringBuilder.AppendFormat("[#{0}#]{1}", Utilities.ColorToHex(textColor), newChatLine.Text);
                }
                else
                {
                    stringBuilder.Append(newChatLine.Text);
                }
				
				newChatLine.Text = stringBuilder.ToString();
                newChatLine.ChatProcessed = true;
            }
            
            SetText(newChatLine.Text);
		}
	}

	public void FadeAndRemove(float delay)
	{
		isNewLine = false;
		removeAfterFade = true;
        timeUntilFade = delay;
        OnHideAllMessages();
	}

    public void OnNameClick()
    {
        bool bIsDevOrAdmin = GlobalSettings.IsDevOrAdmin;
        string localPlatformUserID = platformUserID;
        Messenger<long, bool, string, string, PlatformExtraInfo.Platform>.BroadcastToAllListeners("OnShowChatOptions", ref endIDOfSender,
            ref bIsDevOrAdmin, ref nameOfSender, ref localPlatformUserID, ref platform);
    }

	private string FormatDeathMessage(string message)
	{
		Regex r = new Regex(@"(.+)(<[^>]+>)(.+)");
		Match m = r.Match(message);
		if(m.Success && m.Groups.Count == 4)
		{
            message = string.Format("[#{0}#]{1}[#{2}#]{3}[#{4}#]{5}",
                Utilities.ColorToHex(s_colorUsername),
                m.Groups[1],
                Utilities.ColorToHex(s_colorNotifDeath),
                m.Groups[2],
                Utilities.ColorToHex(s_colorUsername),
                m.Groups[3]);
		}
		return message;
	}
}
