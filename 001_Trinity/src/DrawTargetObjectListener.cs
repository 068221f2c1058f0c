/*
 * Shows a marker that follows the current target through FollowXY. The marker is hidden when the
 * target is cleared by message, or when FollowXY's target becomes null, for example after the
 * target object is destroyed.
 */
using UnityEngine;

[RequireComponent( typeof( Renderer ) )]
[RequireComponent( typeof( FollowXY ) )]
[RequireComponent( typeof( Animation ) )]
public class DrawTargetObjectListener : MonoBehaviour
{
    protected Renderer m_Renderer;
    protected FollowXY m_FollowXY;
    protected Animation m_Animation;

	public void Awake()
	{
		m_Renderer = renderer;
        m_Animation = animation;
        m_FollowXY = GetComponent<FollowXY>();

        ShowObject( false );
	}

    public void OnEnable()
    { 
        Messenger<GameObject>.AddListener( gameObject, MsgKeys.UpdateTargetObject, OnSetTarget );
    }

    public void OnDisable()
    {
        Messenger<GameObject>.RemoveListener( gameObject, MsgKeys.UpdateTargetObject, OnSetTarget );
    }
	
	public void Update()
	{
		// This is checked every frame because the target can vanish without an UpdateTargetObject
		// message.
		if(m_FollowXY != null && m_FollowXY.m_FollowTarget == null)
		{
			ShowObject(false);
		}
	}

    protected void OnSetTarget( ref GameObject FollowObject )
    {
        if ( FollowObject == null )
        {
            ShowObject( false );
            if ( m_FollowXY != null )
            {
                m_FollowXY.m_FollowTarget = null;
            }
            return;
        }

        ShowObject( true );
        PlayAnimation();
        if ( m_FollowXY != null )
        {
            m_FollowXY.m_FollowTarget = FollowObject.transform;
        }
    }

	private void ShowObject(bool show)
	{
        // Hides or shows the whole hierarchy, which is why the flag is inverted.
        Utilities.HideAllRecursively( gameObject, !show );
    }

    private void PlayAnimation()
    {
        // Each new target restarts the animation from its first frame.
        m_Animation.Rewind();
        m_Animation.Sample();
        m_Animation.Play();
    }
}
