/*
 * Shows a purchase confirmation panel with the cost, the item title and one of two currency icons.
 * It then reports the user's choice by sending the configured callback method to the callback
 * object, with true for accept and false for cancel.
 */
using UnityEngine;

public class ConfirmPurchase : MonoBehaviour
{
    public SpriteText m_Cost;
    public SpriteText m_Item;
    public PackedSprite m_BangPic;
    public PackedSprite m_CreditsPic;
	
    public GameObject m_CallbackObject;
    public string m_CallbackMethod;
	
    public UIButton m_CancelButton;	
    public UIButton m_AcceptButton;


    #region Monobehaviour

    private void Start ()
    {
        // Both buttons are wired in Start to call back into this component by method name, so the
        // inspector settings for them are replaced.
        m_CancelButton.scriptWithMethodToInvoke = this;
        m_AcceptButton.scriptWithMethodToInvoke = this;
        m_CancelButton.methodToInvoke = "UserCancel";
        m_AcceptButton.methodToInvoke = "UserAccept";
    }
	
    #endregion


    public void ShowDialog (string Cost, string Title, bool Bang)
    {
        //Set Texts
        m_Cost.Text = Cost;
        m_Item.Text = Title;
		
        // Bang picks which currency icon shows and hides the other; CalcSize runs on the shown
        // sprite after it is unhidden.
        if(Bang)
        {
            m_CreditsPic.Hide( true );
            m_BangPic.Hide( false );
            m_BangPic.CalcSize();
        }
        else
        {
            m_BangPic.Hide( true );
            m_CreditsPic.Hide( false );
            m_CreditsPic.CalcSize();
        }
		
        //Raise Panel... O.o
        var panel = GetComponent<UIPanel>();
        panel.BringIn();
    }

    public void UserCancel()
    {
        m_CallbackObject.SendMessage( m_CallbackMethod, false );
    }
    public void UserAccept()
    {
        m_CallbackObject.SendMessage( m_CallbackMethod, true );
    }
}
