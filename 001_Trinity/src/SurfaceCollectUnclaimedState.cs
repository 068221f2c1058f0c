/*
 * Marks one cost layout of the rank-up panel with its flags and labels.
 */
using UnityEngine;

public class SurfaceCollectUnclaimedState : MonoBehaviour
{
	public bool m_CostsIAP;
	public bool m_CostsPC;
	public bool m_CostsWarMarks;
		
	public SpriteText m_TextIAP;
	public SpriteText m_TextPC;
	public SpriteText m_TextWarMarks;
}
