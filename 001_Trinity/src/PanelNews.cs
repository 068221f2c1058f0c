/*
 * Requests news items for one category once the API URL is set, then shows them in one of two
 * ways: spread over a fixed set of page panels with one item per page, or one at a time through a
 * single template page that cycles. The request is broadcast as a message carrying OnNewsLoaded as
 * its callback. In template mode, Next, Previous and GoTo move a wrapping index, and each move
 * rearms a timed call to Next when m_AutoCycleSeconds is positive, so the carousel keeps
 * advancing.
 */
using QuavaVoAPIModels;
using System.Collections;
using UnityEngine;

public class PanelNews : PanelUtility
{
    /// <summary>
    /// When this array is non-empty the panel is in fixed-page mode: its length sets how many items
    /// are requested, and OnNewsLoaded and OnBringInStart ignore m_PageTemplate.
    /// </summary>
    public PanelNewsPage[] m_Pages;
    public PanelNewsPage m_PageTemplate;
    public SpriteText m_PageNumber;
    /// <summary>
    /// Seconds between automatic Next calls in template mode; zero or less turns auto-cycling off.
    /// </summary>
    public int m_AutoCycleSeconds;

    public string m_NewsCategory = "unity_featured";
    /// <summary>
    /// Used only when m_Pages is empty.
    /// </summary>
    public int m_ItemsToQuery = 3;

    private NewsList m_News;
    /// <summary>
    /// Index into m_News.NewsItems of the item the template page shows.
    /// </summary>
    private int m_CurrentIndex;

    //------------------------------------------------------------------------------------------------------
    public override void Start()
    {
        base.Start();
        StartCoroutine(RequestNewsWhenReady());
    }

    //------------------------------------------------------------------------------------------------------
    private IEnumerator RequestNewsWhenReady()
    {
        // Polls once per frame with no timeout until the API URL has been assigned.
        while (QuavaVoAPI.m_Url == null)
            yield return null;

        // newsID stays null, so the request is made by category rather than for one item.
        int? MaxNewsItemResults, newsID = null;

        // For example, 4 pages request 4 items, while no pages request m_ItemsToQuery (3 by
        // default).
        MaxNewsItemResults = (m_Pages.Length > 0 ? m_Pages.Length : m_ItemsToQuery);

        int cacheLifetime = -1;

        ResponseDelegate callback = OnNewsLoaded;
        // The result does not come back from this call; it arrives later through OnNewsLoaded.
        Messenger<string, int?, int?, int, ResponseDelegate>.BroadcastToAllListeners("EndAPI:GetNewsByCategory", ref m_NewsCategory, ref MaxNewsItemResults, ref newsID, ref cacheLifetime, ref callback);
    }

    //------------------------------------------------------------------------------------------------------
    private void OnNewsLoaded(object response)
    {
        if (response != null)
        {
            // A response of another type casts to null and is handled like a failed request.
            m_News = (response as NewsList); 
            if (m_News != null && m_News.success)
            {
                if (m_Pages.Length > 0)
                {
                    for (int i = 0; i < m_Pages.Length; ++i)
                    {
                        // Pages beyond the returned item count get null, which makes ProcessNews
                        // clear them.
                        NewsItem item = (i < m_News.NewsItems.Count ? m_News.NewsItems[i] : null);
                        m_Pages[i].ProcessNews(item);
                        
                        // The first page is drawn here only if the panel is already visible;
                        // otherwise OnBringInStart draws it when the panel comes in.
                        if (i == 0 && m_IsVisible)
                            m_Pages[0].DisplayNews();
                    }
                }
                else if (m_PageTemplate != null)
                    GoTo(0);
            }
        }
        // Broadcast after null and unsuccessful responses as well, so listeners hear back in every
        // case.
        Messenger.BroadcastToAllListeners("NewsPanelLoaded");
    }

    //------------------------------------------------------------------------------------------------------
    public override void OnBringInStart(EZTransition EZTFinished)
    {
        base.OnBringInStart(EZTFinished);
        if (m_Pages.Length > 0)
            m_Pages[0].DisplayNews();
        else if (m_PageTemplate != null)
            GoTo(0);
    }

    //------------------------------------------------------------------------------------------------------
    public void Next()
    {
        if (m_PageTemplate == null || m_News == null)
            return;

        int newIndex = m_CurrentIndex + 1;
        // Wraps forward: with 3 items, index 2 becomes 3 and then 0.
        if (newIndex >= m_News.NewsItems.Count)
            newIndex = 0;

        GoTo(newIndex);
    }

    //------------------------------------------------------------------------------------------------------
    public void Previous()
    {
        if (m_PageTemplate == null || m_News == null)
            return;

        int newIndex = m_CurrentIndex - 1;
        // Wraps backward: with 3 items, index 0 becomes -1 and then 2.
        if (newIndex < 0)
            newIndex = m_News.NewsItems.Count - 1;

        GoTo(newIndex);
    }

    //------------------------------------------------------------------------------------------------------
    public void GoTo(int index)
    {
        // Next and Previous do not check for an empty list, but this guard stops them from doing
        // anything when it is empty.
        if (m_PageTemplate == null || m_News == null || m_News.NewsItems.Count == 0)
            return;

        // An out-of-range index resets to the first item rather than being clamped.
        if (index < 0 || index >= m_News.NewsItems.Count)
            index = 0;

        // Drops any pending auto-advance, so a manual move restarts the full interval.
        CancelInvoke("Next");

        // While the expanded view is open the index stays where it is, but the timer below is
        // still rearmed.
        if (!m_PageTemplate.IsExpanded())
        {
            m_CurrentIndex = index;
            m_PageTemplate.CycleTo(m_News.NewsItems[m_CurrentIndex]);
            // The label is 1-based: index 1 of 3 items shows "2/3".
            if (m_PageNumber != null)
                m_PageNumber.Text = string.Format("{0}/{1}", m_CurrentIndex + 1, m_News.NewsItems.Count);
        }

        if (m_AutoCycleSeconds > 0)
            Invoke("Next", m_AutoCycleSeconds);
    }

    //------------------------------------------------------------------------------------------------------
}
