/*
 * Holds the radio button and web image for one profile picture entry.
 */
using UnityEngine;

public class ProfileImageItem : MonoBehaviour {
	public UIRadioBtn m_RadioBtn;
	public WebUIImage m_Image;
}
