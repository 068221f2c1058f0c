/*
 * Keeps a UISlider and the global render quality level in step, mapping the slider's 0 to 1 value
 * linearly onto levels 0 to sNumberOfQualityLevels minus 1. Moving the slider writes the new level
 * to GlobalSettings. A SetRenderQualityLevel message moves the slider only when the stored level
 * differs from the one this slider last read or wrote.
 */
using UnityEngine;

[RequireComponent(typeof(UISlider))]
public class RenderQualitySlider : MonoBehaviour
{
	protected UISlider m_SliderRenderQuality = null;
	protected int m_CurrentQualityLevel = -1;


	public void Awake()
	{
		m_SliderRenderQuality = this.GetComponent<UISlider>();
	}



	public virtual void OnEnable()
	{
		Messenger<int>.AddListener( gameObject, MsgKeys.SetRenderQualityLevel, OnSetRenderQualityLevel );
	}

	public virtual void OnDisable()
	{
		Messenger<int>.RemoveListener( gameObject, MsgKeys.SetRenderQualityLevel, OnSetRenderQualityLevel );
	}



	public void Start()
	{
		m_CurrentQualityLevel = GlobalSettings.GetRenderQualityLevel();

		if( null != m_SliderRenderQuality )
		{
			float newValue = GetFloatFromQuality( m_CurrentQualityLevel );
			m_SliderRenderQuality.defaultValue = newValue;
			m_SliderRenderQuality.Value = newValue;
			// The handler is registered after the initial value is assigned, so that assignment
			// does not reach it.
			m_SliderRenderQuality.AddValueChangedDelegate( this.OnSliderRenderQualityChanged );
		}
		RefreshControls();
	}

	private void OnSetRenderQualityLevel( ref int NewLevel )
	{
		RefreshControls();
	}

	public void OnSliderRenderQualityChanged( IUIObject obj )
	{
		m_CurrentQualityLevel = GetQualityFromFloat( m_SliderRenderQuality.Value );
		GlobalSettings.SetRenderQualityLevel( m_CurrentQualityLevel );
	}

	private void RefreshControls()
	{
		int renderQuality = GlobalSettings.GetRenderQualityLevel();

		if( renderQuality == m_CurrentQualityLevel )
		{
			return;
		}

		if( null != m_SliderRenderQuality )
		{
			float newValue = GetFloatFromQuality( renderQuality );
			m_SliderRenderQuality.Value = newValue;
		}
	}


	private float GetFloatFromQuality( int Quality )
	{
		float normValue = (float)Quality / (float)(GlobalSettings.sNumberOfQualityLevels - 1);		// -1 because we want to press a number.
		return normValue;
	}

	private int GetQualityFromFloat( float Quality )
	{
		// The value is clamped to 0 to 1 and then truncated; with four levels, 0.5 gives 1.5 and
		// so level 1, and 1.0 gives level 3.
		int newQuality = (int)(Mathf.Clamp( Quality, 0.0f, 1.0f ) * (float)( GlobalSettings.sNumberOfQualityLevels - 1 ));
		return newQuality;
	}
}
