using UnityEngine;

public class ScrollListIndicator : MonoBehaviour {

	public bool m_MoreIndicator = true;
	public float m_PulseRate = 6.0f;
	
	private UIScrollList m_ScrollList;
	private SpriteText m_Text;
	
	private bool m_Visible = false;
	private float m_WaveVal = 1.0f;
	
	// Use this for initialization
	void Awake () {
		//the text should be right inside the scroll list
		m_ScrollList = transform.parent.GetComponent<UIScrollList>();
		m_Text = GetComponent<SpriteText>();
		
		//set waveval to our phase so indictors can be out of sync;
		m_WaveVal = Random.value;
	}
	
	// Update is called once per frame
	void Update () {

		//check if this indicator is worth displaying
		if (m_ScrollList.ContentExtents > m_ScrollList.viewableArea.x)
		{
			//check if we should show this indicator
			if (m_MoreIndicator && m_ScrollList.ScrollPosition < 1.0f)
			{
				m_Visible = true;
			}
			else if (!m_MoreIndicator && m_ScrollList.ScrollPosition > 0.0f)
			{
				m_Visible = true;
			}
			else
			{
				//turn it off
				m_Visible = false;
			}
		}
		else
		{
			m_Visible = false;
		}
		
		//doo do some wave fun
		if (m_Visible)
		{
			Color color = m_Text.color;
			// This maps the sine range of -1 to 1 onto an alpha of 0 to 1. At the default rate of
			// 6, one pulse takes about 2π/6, roughly 1.05 seconds.
			color.a = (Mathf.Sin(m_WaveVal) + 1.0f) / 2.0f;
			m_Text.SetColor(color);
		}
		else
		{
			Color color = m_Text.color;
			color.a = 0.0f;
			
			//prevent text redrawing over and over if not visible
			if (color != m_Text.color)
			{
				m_Text.SetColor(color);
			}
		}
		
		m_WaveVal += Time.deltaTime * m_PulseRate;

	}
}
