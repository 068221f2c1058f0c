/*
 * Turns off every collider under this object, inactive ones included, while the render quality
 * level is 0. Turns them back on when a SetRenderQualityLevel message moves to another level.
 */
using UnityEngine;

public class RemoveAllColliders : MonoBehaviour
{
	private int m_PreviousQualityLevel = -1;

	public void OnEnable()
	{
		Messenger<int>.AddListener(base.gameObject, MsgKeys.SetRenderQualityLevel, OnQualitySettingsChanged);
	}

	public void OnDisable()
	{
		Messenger<int>.RemoveListener(base.gameObject, MsgKeys.SetRenderQualityLevel, OnQualitySettingsChanged);
	}

	private void Start()
	{
		int renderQualityLevel = GlobalSettings.GetRenderQualityLevel();
		// At start, colliders are only ever disabled; other levels leave them as they are.
		if (renderQualityLevel == 0)
		{
			Collider[] componentsInChildren = GetComponentsInChildren<Collider>(true);
			foreach (Collider collider in componentsInChildren)
			{
				collider.enabled = false;
			}
		}
		m_PreviousQualityLevel = renderQualityLevel;
	}

	private void OnQualitySettingsChanged(ref int RenderQualityLevel)
	{
		// A repeat of the current level is ignored, so colliders are not toggled again.
		if (m_PreviousQualityLevel == RenderQualityLevel)
		{
			return;
		}
		if (RenderQualityLevel == 0)
		{
			Collider[] componentsInChildren = GetComponentsInChildren<Collider>(true);
			foreach (Collider collider in componentsInChildren)
			{
				collider.enabled = false;
			}
		}
		else
		{
			Collider[] componentsInChildren2 = GetComponentsInChildren<Collider>(true);
			foreach (Collider collider2 in componentsInChildren2)
			{
				collider2.enabled = true;
			}
		}
		m_PreviousQualityLevel = RenderQualityLevel;
	}
}
