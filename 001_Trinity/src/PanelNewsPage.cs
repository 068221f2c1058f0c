/*
 * Shows one news item (title, summary, HTML body and image) and reads the item's Extra field as
 * either a link or an option id whose purchase buttons it fills in. Content is set in two steps:
 * ProcessNews stores the item and clears m_NewsDisplayed, and DisplayNews writes it into the
 * widgets once, on Start, on bring-in or when the owner calls it. CycleTo dismisses a visible page
 * first and loads m_PendingItem in OnDismissEnd, so new content arrives only after the outgoing
 * transition finishes. Button handlers are bound by method name in Awake.
 */
using QuavaVoAPIModels;
using QuavaVo.Localization;
using System.Collections;
using UnityEngine;

public class PanelNewsPage : PanelUtility
{
    public WebUIImage m_MainImage;
    public SpriteText m_NewsText;
    public SpriteText m_NewsTitle;
    public SpriteText m_NewsSummary;

    public UIListItemContainer m_NewsTextContainer;

    public UIButton m_ExpandButton;
    public UIButton m_CloseButton;
    public UIButton m_MainButton;
    public UIButton m_BuyButtonIap;
    public UIButton m_BuyButtonIgc;
    public UIButton m_BuyButtonPc;

    /// <summary>
    /// Second page that the expand button fills with the same item; IsExpanded reports its
    /// visibility.
    /// </summary>
    public PanelNewsPage m_ExpandedPage;

    protected Option m_ExtraOption;
    /// <summary>
    /// Option id parsed from Extra; -1 or any value of zero or less means there is none, and
    /// ProcessOptionID stops polling once it drops that low.
    /// </summary>
    protected int m_ExtraOptionID = -1;
    /// <summary>
    /// Link taken from Extra; when it is non-empty, OnMainButton uses it ahead of the option.
    /// </summary>
    protected string m_ExtraUrl = string.Empty;
    /// <summary>
    /// Set once the content is written, so a second DisplayNews call (from Start and again from
    /// bring-in) does nothing; ProcessNews clears it.
    /// </summary>
    protected bool m_NewsDisplayed;
    protected NewsItem m_NewsItem;
    /// <summary>
    /// Item waiting to be shown once a dismiss ends; ProcessNews clears it.
    /// </summary>
    protected NewsItem m_PendingItem;

    //------------------------------------------------------------------------------------------------------
    public override void Awake()
    {
        base.Awake();

        // The expand button is only wired when there is an expanded page to show.
        if (m_ExpandButton != null && m_ExpandedPage != null)
        {
            // The button calls the method named by this string on this script, so each string must
            // stay in step with the handler names below.
            m_ExpandButton.scriptWithMethodToInvoke = this;
            m_ExpandButton.methodToInvoke = "OnExpand";
        }

        if (m_CloseButton != null)
        {
            m_CloseButton.scriptWithMethodToInvoke = this;
            m_CloseButton.methodToInvoke = "OnClose";
        }

        if (m_MainButton != null)
        {
            m_MainButton.scriptWithMethodToInvoke = this;
            m_MainButton.methodToInvoke = "OnMainButton";
        }

        if (m_BuyButtonIap != null)
        {
            m_BuyButtonIap.scriptWithMethodToInvoke = this;
            m_BuyButtonIap.methodToInvoke = "OnBuyIap";
        }

        if (m_BuyButtonIgc != null)
        {
            m_BuyButtonIgc.scriptWithMethodToInvoke = this;
            m_BuyButtonIgc.methodToInvoke = "OnBuyIgc";
        }

        if (m_BuyButtonPc != null)
        {
            m_BuyButtonPc.scriptWithMethodToInvoke = this;
            m_BuyButtonPc.methodToInvoke = "OnBuyPc";
        }
    }

    //------------------------------------------------------------------------------------------------------
    public override void Start()
    {
        base.Start();
        DisplayNews();
    }

    //------------------------------------------------------------------------------------------------------
    public override void OnBringInStart(EZTransition EZTFinished)
    {
        base.OnBringInStart(EZTFinished);
        DisplayNews();
    }

    //------------------------------------------------------------------------------------------------------
    public override void OnDismissEnd(EZTransition EZTFinished)
    {
        base.OnDismissEnd(EZTFinished);
        // Completes the swap started by CycleTo: the pending item is loaded and the page is
        // brought back in.
        if (m_PendingItem != null)
            ProcessNews(m_PendingItem, true);
    }

    //------------------------------------------------------------------------------------------------------
    public void HideButtons()
    {
        if (m_BuyButtonIap != null)
            Utilities.HideParentAndChildrenButtonsSpritesAndText(m_BuyButtonIap.gameObject, true);

        if (m_BuyButtonIgc != null)
            Utilities.HideParentAndChildrenButtonsSpritesAndText(m_BuyButtonIgc.gameObject, true);

        if (m_BuyButtonPc != null)
            Utilities.HideParentAndChildrenButtonsSpritesAndText(m_BuyButtonPc.gameObject, true);
    }

    //------------------------------------------------------------------------------------------------------
    public void HideAll()
    {
        HideButtons();

        if (m_MainImage != null)
            m_MainImage.Hide(true);

        if (m_NewsTitle != null)
            m_NewsTitle.Text = string.Empty;

        if (m_NewsSummary != null)
            m_NewsSummary.Text = string.Empty;

        if (m_NewsText != null)
            m_NewsText.Text = string.Empty;
    }

    //------------------------------------------------------------------------------------------------------
    public void ProcessNews(NewsItem news, bool bringIn = false)
    {
        // Clearing this flag makes the next DisplayNews call write the new content.
        m_NewsDisplayed = false;

        // A null item clears the widgets at once instead of waiting for DisplayNews.
        if (news == null)
        {
            m_NewsItem = null;
            HideAll();
            return;
        }

        m_NewsItem = news;
        m_PendingItem = null;

        // Without bringIn, the content waits for a later DisplayNews call.
        if (bringIn)
            BringIn();
    }

    //------------------------------------------------------------------------------------------------------
    public void CycleTo(NewsItem news)
    {
        m_PendingItem = news;
        // A visible page is dismissed first, and OnDismissEnd then processes the pending item; a
        // hidden page takes the item at once.
        if (m_IsVisible)
            Dismiss();
        else
            ProcessNews(m_PendingItem, true);
    }

    //------------------------------------------------------------------------------------------------------
    public void DisplayNews()
    {
        if (m_NewsDisplayed)
            return;

        m_NewsDisplayed = true;

        if (m_NewsItem == null)
        {
            HideAll();
            return;
        }

        if (m_NewsTitle != null)
            m_NewsTitle.Text = m_NewsItem.Subject;

        if (m_NewsSummary != null)
            m_NewsSummary.Text = m_NewsItem.Summary;

        if (m_NewsText != null)
        {
            // The HTML body is converted into markup that SpriteText can show.
            string text = Utilities.ConvertHtmlForSpriteText(m_NewsItem.Body);
            m_NewsText.Text = text;

            // The container is remeasured after the body text changes.
            if (m_NewsTextContainer != null)
                m_NewsTextContainer.FindOuterEdges();

            Utilities.ScanChildrenUpward(m_NewsText.transform);

            // Every scroll list under this page, inactive ones included, is reset to the top for
            // the new text.
            UIScrollList[] lists = GetComponentsInChildren<UIScrollList>(true);
            foreach (UIScrollList list in lists)
            {
                list.ScrollPosition = 0.0f;
                list.PositionItems();
            }
        }

        // The image is shown and loaded only when the item has a non-empty image URL; otherwise it
        // is hidden.
        if (m_MainImage != null && !string.IsNullOrEmpty(m_NewsItem.Image))
        {
            m_MainImage.Hide(false);
            m_MainImage.LoadImage(m_NewsItem.Image);
        }
        else if (m_MainImage != null)
            m_MainImage.Hide(true);

        // Buttons and the extra state are reset before Extra is parsed, so a previous item's link
        // or option does not carry over.
        HideButtons();
        m_ExtraOptionID = -1;
        m_ExtraOption = null;
        m_ExtraUrl = string.Empty;

        if (!string.IsNullOrEmpty(m_NewsItem.Extra))
        {
            // Any value containing "http" counts as a link; otherwise it must parse as a positive
            // integer, for example "42" starts the option lookup for id 42, while "0" or "abc"
            // gives no extra (a failed TryParse sets the id to 0).
            if (m_NewsItem.Extra.Contains("http"))
                m_ExtraUrl = m_NewsItem.Extra;
            else if (int.TryParse(m_NewsItem.Extra, out m_ExtraOptionID) && m_ExtraOptionID > 0)
                StartCoroutine(ProcessOptionID());
        }
    }

    //------------------------------------------------------------------------------------------------------
    private IEnumerator ProcessOptionID()
    {
        m_ExtraOption = null;
        // Calls GetOption once per frame until it succeeds, and gives up if the id is reset to
        // zero or less in the meantime.
        while (!QuavaVoAPIUtilities.GetOption(m_ExtraOptionID, out m_ExtraOption, Locale.xx))
        {
            yield return null;
            if (m_ExtraOptionID <= 0)
                yield break;
        }

        if (m_BuyButtonIgc != null)
        {
            // Each buy button is hidden when its cost is zero; its label shows the cost with group
            // separators, for example 1500 as "1,500" under an English culture.
            Utilities.HideParentAndChildrenButtonsSpritesAndText(m_BuyButtonIgc.gameObject, (m_ExtraOption.IgcCost == 0));
            SpriteText text = m_BuyButtonIgc.GetComponentInChildren<SpriteText>();
            if (text != null)
                text.Text = m_ExtraOption.IgcCost.ToString("N0");
        }

        if (m_BuyButtonPc != null)
        {
            Utilities.HideParentAndChildrenButtonsSpritesAndText(m_BuyButtonPc.gameObject, (m_ExtraOption.PcCost == 0));
            SpriteText text = m_BuyButtonPc.GetComponentInChildren<SpriteText>();
            if (text != null)
            {
                // The PC label shows the sale price when the option is on sale, but the button's
                // visibility still depends on the regular PcCost.
                double cost = (m_ExtraOption.IsOnSale ? m_ExtraOption.PcSaleCost : m_ExtraOption.PcCost);
                text.Text = cost.ToString("N0");
            }
        }
    
        if (m_BuyButtonIap != null)
        {
            Utilities.HideParentAndChildrenButtonsSpritesAndText(m_BuyButtonIap.gameObject, (m_ExtraOption.IapCost == 0));
            SpriteText text = m_BuyButtonIap.GetComponentInChildren<SpriteText>();
            if (text != null)
                text.Text = LocalizationManager.GetLocalizedPrice(m_ExtraOption.IapCost);
        }
    }

    //------------------------------------------------------------------------------------------------------
    private void OnExpand()
    {
        if (m_ExpandedPage != null)
        {
            // The expanded page gets the same item without the bringIn flag and is then brought in
            // explicitly.
            m_ExpandedPage.ProcessNews(m_NewsItem);
            m_ExpandedPage.BringIn();
        }
    }

    //------------------------------------------------------------------------------------------------------
    private void OnClose()
    {
        Dismiss();
    }

    //------------------------------------------------------------------------------------------------------
    public bool IsExpanded()
    {   
        // Returns false when no expanded page is assigned.
        return (m_ExpandedPage == null ? false : m_ExpandedPage.m_IsVisible);
    }

    //------------------------------------------------------------------------------------------------------
    private void OnMainButton()
    {
        // Order of choice: the link first, then the web details for a ship or weapon option, then
        // the first visible buy button in the order IGC, PC, IAP.
        if (!string.IsNullOrEmpty(m_ExtraUrl))
            DoURL(m_ExtraUrl);
        else if (m_ExtraOption != null)
        {
            if (m_ExtraOption.Type == "ship" || m_ExtraOption.Type == "weapon")
                Messenger<int>.BroadcastToAllListeners("OpenWebDetails", ref m_ExtraOptionID);
            else if (m_BuyButtonIgc != null && !m_BuyButtonIgc.IsHidden())
                OnBuyIgc();
            else if (m_BuyButtonPc != null && !m_BuyButtonPc.IsHidden())
                OnBuyPc();
            else if (m_BuyButtonIap != null && !m_BuyButtonIap.IsHidden())
                OnBuyIap();
        }
    }

    //------------------------------------------------------------------------------------------------------
    private void OnBuyIap()
    {
        // Each buy handler broadcasts only when a positive option id is set; the currency tells
        // the purchase dialog which price to use.
        if (m_ExtraOptionID > 0)
        {
            PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.IAP;
            Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref m_ExtraOptionID, ref currency);
        }
    }

    //------------------------------------------------------------------------------------------------------
    private void OnBuyIgc()
    {
        if (m_ExtraOptionID > 0)
        {
            PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.IGC;
            Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref m_ExtraOptionID, ref currency);
        }
    }

    //------------------------------------------------------------------------------------------------------
    private void OnBuyPc()
    {
        if (m_ExtraOptionID > 0)
        {
            PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.PC;
            Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref m_ExtraOptionID, ref currency);
        }
    }

    //------------------------------------------------------------------------------------------------------   
    protected void DoURL(string URL)
    {
        // The URL is opened only when the internet is reachable; otherwise the click does nothing.
        if (PlatformExtraInfo.IsInternetReachable())
            Application.OpenURL(URL);
    }
}
