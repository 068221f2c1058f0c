using UnityEngine;

/// <summary>
/// This class is for excluding objects from certian platforms
/// 
/// Putting here because it is more generic for all platform types such as this
/// </summary>
public class PlatformExcluder : MonoBehaviour 
{
	public PlatformExtraInfo.Platform[] m_ExcludeFromPlatforms;
	public bool							m_ExcludeAllStandaloneClients;
	public bool 						m_ObeyTestModeOverride = true;
	public bool							m_InvertExclusion;
	
	public bool							m_DisableInsteadofDelete;
	public bool							m_OverrideIfAdmin;
	
	PlatformExtraInfo.Platform m_Current;
	
	public void Awake()
	{
		// In dev builds an override-if-admin object is always kept.
		if (GlobalSettings.IsDev && m_OverrideIfAdmin)
		{
			return;
		}
		
		// With a null list nothing is ever removed, even when m_ExcludeAllStandaloneClients is
		// set.
		if (null != m_ExcludeFromPlatforms)
		{
			m_Current = PlatformExtraInfo.GetPlatform(m_ObeyTestModeOverride);
			
			// Inverted, the object survives only on the listed platforms or standalone clients.
			if ( m_InvertExclusion )
			{
				Include();
			}
			else
				Exclude();
		}
	}
	
	void Exclude()
	{
		if (DoesPlatformMatch())
		{
			RemoveObject();
		}
	}
	
	void Include()
	{
		if (!DoesPlatformMatch())
		{
			RemoveObject();
		}
	}
	
	bool DoesPlatformMatch()
	{
		//in this case, we don't care what the platform is, just that it's a client and not an overlord (cell, host, whatever)
		if ( m_ExcludeAllStandaloneClients && PlatformExtraInfo.IsStandaloneClient() )
		{
			return true;
		}
		
		for (int i = 0, count = m_ExcludeFromPlatforms.Length; i < count; ++i)
		{
			if (m_ExcludeFromPlatforms[i] == m_Current)
			{
				return true;	
			}
		}
		
		return false;
	}
	
	void RemoveObject()
	{
		// Disabling keeps the object around so other code can still reference it.
		if (m_DisableInsteadofDelete)
		{
			gameObject.SetActive(false);
		}
		else
		{
			Destroy(gameObject);	
		}
	}
}
