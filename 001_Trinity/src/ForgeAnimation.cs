/*
 * Plays an idle clip or a forging clip, depending on whether the current forge loadout has any
 * non-empty entry. It starts idle and listens for loadout changes only while enabled. A clip that
 * is already current is not restarted. The first clip is played directly, and each later change
 * crossfades over m_CrossFadeTime.
 */
using UnityEngine;

public class ForgeAnimation : MonoBehaviour
{
	private enum State
	{
		IDLE,
		FORGING
	}

	public string m_AnimIdle;
	public string m_AnimForging;
	public float m_CrossFadeTime = 1.0f;

	protected Animation m_Animation;
	protected string m_CurrentAnimation;


	void Awake()
	{
		m_Animation = GetComponent<Animation>();
	}

	void Start()
	{
		SetAnimation( State.IDLE );
	}
	
	void OnEnable()
	{
		Messenger<ForgeLoadout>.AddListener( gameObject, "SetCurrentForgeLoadout", OnSetCurrentForgeLoadout );
	}
	
	void OnDisable()
	{
		Messenger<ForgeLoadout>.RemoveListener( gameObject, "SetCurrentForgeLoadout", OnSetCurrentForgeLoadout );
	}
	
	void OnSetCurrentForgeLoadout(ref ForgeLoadout currentLoadout)
	{
		bool hasModules = false;
		// A loadout with no entries, or only null or empty ones, selects idle.
		foreach( string e in currentLoadout.Entries.Values )
		{
			if( !string.IsNullOrEmpty( e ) )
			{
				hasModules = true;
				break;
			}
		}

		SetAnimation(hasModules ? State.FORGING : State.IDLE);
	}

	void SetAnimation(State animState)
	{
		switch(animState)
		{
		case State.IDLE:
			PlayAnimation(m_AnimIdle);
			break;
		case State.FORGING:
			PlayAnimation(m_AnimForging);
			break;
		}
	}

	void PlayAnimation(string clipName)
	{
		if( null != m_Animation && m_CurrentAnimation != clipName )
		{
			// No clip has played yet, so there is nothing to crossfade from.
			if (null != m_CurrentAnimation)
				m_Animation.CrossFade(clipName, m_CrossFadeTime);
			else
				m_Animation.Play( clipName );
			
			m_CurrentAnimation = clipName;
		}
	}
}
