/*
 * Shows a background image for the option OptionID on the WebUIImage on this object, fetching the
 * option at Start and retrying until it is available.
 */
using UnityEngine;
using QuavaVo.Localization;

[RequireComponent(typeof(WebUIImage))]
public class PanelWorldMap : MonoBehaviour
{
	public int OptionID;

	private WebUIImage m_MainImage = null;

	// Use this for initialization
	public void Awake()
	{
		m_MainImage = GetComponent<WebUIImage>();
	}
	public void Start()
	{
		ApplyImage();
	}

	/// <summary>
	/// Apply info to the WebUIImage
	/// </summary>
	public void ApplyImage()
	{
		// Display background Image.
		if (null != m_MainImage)
		{
			QuavaVoAPIModels.Option backgroundOption = null;
			// When GetOption fails, Invoke with no delay reschedules this method, so it keeps
			// retrying on later updates.
			if (!QuavaVoAPIUtilities.GetOption(OptionID, out backgroundOption, Locale.xx))
			{
				this.Invoke("ApplyImage", 0.0F);
				return;
			}

			m_MainImage.Hide(false);
			if (null != backgroundOption && !string.IsNullOrEmpty(backgroundOption.ImageUrl))
			{
				m_MainImage.LoadImage(backgroundOption.ImageUrl);
			}
		}
	}
}
