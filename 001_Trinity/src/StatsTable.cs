/*
 * Base class for scoreboard tables. It holds the scroll controls and the row prefab. CreateRows
 * does nothing here and is overridden by subclasses, while DestroyRows empties the scroll list.
 */
using System.Collections;
using UnityEngine;

public class StatsTable : MonoBehaviour
{
    public UIButton m_ButtonScrollUp;
    public UIButton m_ButtonScrollDown;
    public UIScrollList m_RowsScrollList;
    public UISlider m_RowsSlider;

    // The prefab to be instantiated for each row:
    public GameObject m_DataRowTemplatePrefab;

    public virtual void CreateRows(ArrayList Stats, string Gamedata ) { }
    public virtual void DestroyRows()
    {
        if(null != m_RowsScrollList)
        {
            m_RowsScrollList.ClearList(true);
        }
    }
}
