/*
 * Keeps this object attached to a target object each frame, either in world space or, in UI mode,
 * projected into the orthographic space of the first UI camera. Visibility combines three flags:
 * the target's renderer is enabled, the target is on screen, and it is not hidden by a keeper. All
 * child renderers are switched only when that combination changes. When the target is gone or
 * inactive, the owner destroys the follower, over the network on a server or back into the pool.
 * PoolAwake resets a reused instance, and the camera-rotation check mirrors the offset and scale
 * for teams whose camera is rotated.
 */
using UnityEngine;

public class FollowShip : MonoBehaviour 
{
	public GameObject m_FollowObject;         // Make this public because we want to follow a ship that is placed into the game.
	public Vector3 m_PositionOffset;
	public float m_ForwardOffset = 10;
	public bool m_FullOrienationFollow;		// If true, everything is follow, including the orientation. If false, then only the position is followed.
	/// <summary>
	/// Copies only the target's Z Euler angle. It is ignored when full orientation follow is also
	/// set.
	/// </summary>
	public bool m_ZOrientationFollow;
	/// <summary>
	/// When the camera is rotated, X and Y of the offset and of the local scale are negated.
	/// </summary>
	public bool m_FlipWhenCameraRotated;
	public bool m_UseUICamera;

    /// <summary>
    /// Last seen enabled state of the target's renderer, compared each frame to detect a change.
    /// </summary>
    protected bool m_RendererVisible = true;
    protected bool m_IsOnScreen = true;
    private bool m_IsRotated;
    private bool m_HiddenByKeeper;
    /// <summary>
    /// The visibility last applied to the renderers. It is checked against ShouldBeVisible so
    /// renderers are only switched on a change.
    /// </summary>
    private bool m_IsVisible = true;
	private Transform m_Transform;
	
	/// <summary>
	/// The target set before play, kept so a pooled instance can tell it apart from a target
	/// assigned later by ForceFollow.
	/// </summary>
	private GameObject m_OriginalFollowObject;
    private Renderer m_FollowRenderer;
    private Transform m_FollowTransform;
	private Collider m_Collider;


    public Collider FollowCollider
    {
        get { return m_Collider; }
    }


	void Awake() 
	{
		// Captured before anything can call ForceFollow.
		m_OriginalFollowObject = m_FollowObject;

		m_Transform = transform;
		m_Collider = collider;

		if (null != m_FollowObject)
		{
			// A skinned mesh renderer is preferred, then a mesh renderer. If neither exists, the
			// renderer counts as always visible.
			m_FollowRenderer = m_FollowObject.GetComponentInChildren<SkinnedMeshRenderer>();
			if( null == m_FollowRenderer )
				m_FollowRenderer = m_FollowObject.GetComponentInChildren<MeshRenderer>();

			m_FollowTransform = m_FollowObject.transform;
		}
	}

	void PoolAwake()
	{
		// A reused instance keeps its target only if it still equals the original one. A
		// runtime-assigned target is dropped, and without a target LateUpdate destroys the object
		// again.
		if( m_OriginalFollowObject == null || m_FollowObject != m_OriginalFollowObject )
		{
			m_FollowObject = null;
			m_FollowRenderer = null;
			m_FollowTransform = null;
		}
		
		m_RendererVisible = (null != m_FollowRenderer) ? m_FollowRenderer.enabled : true;
		m_IsOnScreen = true;
        m_HiddenByKeeper = false;
		UpdateRenderState();
	}
	
	void Start()
	{
		if (m_FullOrienationFollow && m_ZOrientationFollow)
			Debug.LogWarning("Object " + name + " has FollowShip with both Full Orientation Follow and Z Orientation Follow (ignoring Z Orientation)");

		// Runs once 0.1 s after Start, besides each RotateCameraForTeam message when flipping is
		// on.
		Invoke("CheckCameraRotation", 0.1f);
	}

	void OnEnable()
	{
		Messenger<GameObject>.AddListener(base.gameObject, "ForceFollow", OnForceFollow);
		if( m_FlipWhenCameraRotated )
			Messenger.AddListener(base.gameObject, MsgKeys.RotateCameraForTeam, CheckCameraRotation);
		// Collision queries are answered only by world-space followers that have a collider.
		if( !m_UseUICamera && null != m_Collider )
			Messenger<GameObject, GameObject>.AddListener(base.gameObject, "GetAttachedToCollision", OnGetAttachedToCollision);
		if( m_UseUICamera )
			Messenger.AddListener(base.gameObject, "UICameraPreCull", OnUICameraPreCull);
	}
	
	void OnDisable()
	{
		Messenger<GameObject>.RemoveListener(base.gameObject, "ForceFollow", OnForceFollow);
		if( m_FlipWhenCameraRotated )
			Messenger.RemoveListener(base.gameObject, MsgKeys.RotateCameraForTeam, CheckCameraRotation);
		if( !m_UseUICamera && null != m_Collider )
			Messenger<GameObject, GameObject>.RemoveListener(base.gameObject, "GetAttachedToCollision", OnGetAttachedToCollision);
		if (m_UseUICamera)
			Messenger.RemoveListener(base.gameObject, "UICameraPreCull", OnUICameraPreCull);

        // The keeper flag is cleared, but the renderers keep their last state until the next
        // update.
        m_HiddenByKeeper = false;
	}

	void CheckCameraRotation()
	{
        if (!m_FlipWhenCameraRotated)
            return;

		bool IsRotated = false;
		// Stays false if no listener answers.
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetIsCameraRotated, ref IsRotated);
		// Flips only when the state changes, so repeated messages do not undo each other. Example:
		// offset (2,1,0) becomes (-2,-1,0), and scale (1,1,1) becomes (-1,-1,1).
		if( IsRotated != m_IsRotated )
		{
			m_PositionOffset.x *= -1f;
			m_PositionOffset.y *= -1f;
			m_Transform.localScale = new Vector3(m_Transform.localScale.x*-1f, m_Transform.localScale.y*-1f, m_Transform.localScale.z);
		}

		m_IsRotated = IsRotated;
	}

	void OnGetAttachedToCollision(ref GameObject AttachedTo, ref GameObject AttachedObject)
	{
		if (AttachedTo == m_FollowObject && null != m_Collider)
			AttachedObject = gameObject;
	}

	void OnForceFollow(ref GameObject NewFollowObject)
	{
		ForceFollow(NewFollowObject);
	}

	public void ForceFollow(GameObject NewFollowObject)
	{
		m_FollowObject = NewFollowObject;
		// The argument must not be null, since it is dereferenced at once.
		m_FollowRenderer = m_FollowObject.GetComponentInChildren<SkinnedMeshRenderer>();

		if( null == m_FollowRenderer )
			m_FollowRenderer = m_FollowObject.GetComponentInChildren<MeshRenderer>();

		m_FollowTransform = m_FollowObject.transform;
		m_RendererVisible = (null != m_FollowRenderer) ? m_FollowRenderer.enabled : true;
		UpdateRenderState();
	}

	void LateUpdate() 
	{
        // UI-mode followers skip positioning here; OnUICameraPreCull moves them instead.
        if (null != m_FollowObject && m_FollowObject.activeInHierarchy)
        {
            if( !m_UseUICamera )
    			UpdatePosition();
        }
        else if (null == GetComponent<uLink.NetworkView>() || GetComponent<uLink.NetworkView>().isMine)
        {
            // Only the owner removes a follower whose target is gone or inactive, and an object
            // without a NetworkView counts as its owner. A server destroys networked followers
            // over the network; otherwise the object goes back to the pool.
            if (uLink.Network.isServerOrCellServer && null != GetComponent<uLink.NetworkView>())
                uLink.Network.Destroy(gameObject);
    		else
	    		GameObjectPoolManager.Destroy(gameObject, true);
        }
	}

	private void UpdatePosition()
	{
        if (null == m_FollowObject)
            return;

        // Check if the renderer has changed visibility state
        if (null != m_FollowRenderer && m_RendererVisible != m_FollowRenderer.enabled)
        {
            m_RendererVisible = m_FollowRenderer.enabled;
            if (m_IsVisible != ShouldBeVisible())
                UpdateRenderState();
        }
        // While the target's renderer is disabled, the position is frozen.
        if (!m_RendererVisible)
            return;

        // If this follower tracks UI, then we need to check whether it is offscreen
        if (m_UseUICamera && null != m_FollowRenderer && !m_FollowRenderer.isVisible)
        {
            // In UI mode, a target that its camera does not render hides the follower once and
            // freezes it where it was.
            if (m_IsOnScreen)
            {
                m_IsOnScreen = false;
                if (m_IsVisible != ShouldBeVisible())
                    UpdateRenderState();
            }
            return;
        }

		Vector3 FollowPosition = m_FollowTransform.position;

		if (m_FullOrienationFollow)
		{
			// These two modes offset along the target's right axis and ignore m_PositionOffset. A
			// forward offset of 0 or less adds nothing.
			if (m_ForwardOffset > 0)
				FollowPosition += m_FollowTransform.right * m_ForwardOffset;
			m_Transform.rotation = m_FollowTransform.rotation;
		}
		else if (m_ZOrientationFollow)
		{
			if (m_ForwardOffset > 0)
				FollowPosition += m_FollowTransform.right * m_ForwardOffset;
			Vector3 Euler = m_Transform.eulerAngles;
			Euler.z = m_FollowTransform.eulerAngles.z;
			m_Transform.eulerAngles = Euler;
		}
		else
		{
			FollowPosition += m_PositionOffset;
		}

        // Let's make sure we aren't working with an invalid UICamera.
        if (m_UseUICamera && UIManager.Exists() && null != UIManager.instance.uiCameras[0].camera)
        {
            // The first UI camera is used as the target space.
            Camera UICam = UIManager.instance.uiCameras[0].camera;
            Camera Cam = Camera.main;
            if (null == Cam)
            {
                // No main camera, scan the list of available cameras for one that is properly rendering
                //  this is a bit hazardous (e.g. there might be a preview camera going)
                Camera[] AllCameras = Camera.allCameras;
                for (int i = 0; i < AllCameras.Length; ++i)
                {
                    Camera AltCam = AllCameras[i];
                    if (null != AltCam && AltCam.enabled && AltCam.gameObject.activeInHierarchy && null == AltCam.targetTexture && AltCam != UICam)
                    {
                        Cam = AltCam;
                        break;
                    }
                }
            }


            // Starts as true, so if no world camera is found the follower counts as offscreen and
            // is hidden.
            bool isOffscreen = true;
            if (null != Cam && null != UICam)
            {
                FollowPosition = Cam.WorldToViewportPoint(FollowPosition);
                // The screen counts as viewport 0 to 1 with a 10% margin, so a point at x = 1.05
                // still counts as on screen.
                isOffscreen = FollowPosition.x < -0.1f || FollowPosition.x > 1.1f || FollowPosition.y < -0.1f || FollowPosition.y > 1.1f;

                // Maps the viewport range 0..1 to ortho units centred on the UI camera. Example: x
                // = 0.75, aspect 1.5 and size 5 give (1.5 - 1) × 1.5 × 5 = 3.75; y = 0.25 gives
                // (0.5 - 1) × 5 = -2.5.
                FollowPosition.x = (FollowPosition.x * 2f - 1f) * UICam.aspect * UICam.orthographicSize; 
                FollowPosition.y = (FollowPosition.y * 2f - 1f) * UICam.orthographicSize;
            }

            // Check if the sprite has crossed the screen boundary
            if (m_IsOnScreen != !isOffscreen)
            {
                m_IsOnScreen = !isOffscreen;
                if (m_IsVisible != ShouldBeVisible())
                    UpdateRenderState();
            }
        }

        // Otherwise, if this object is 'jumping' it's okay to kill existing trail effects.
        else if ((FollowPosition - m_Transform.position).sqrMagnitude > 10000f)
        {
            // A jump of more than 100 units (squared distance 10000) clears trail effects, so no
            // streak is drawn across the gap.
            TrailEffect.KillExistingTrailEffects(this.gameObject);
        }

        // Set the post-calculation position
		m_Transform.position = FollowPosition;
	}

    public void UpdateRenderState()
    {
        m_IsVisible = ShouldBeVisible();
        // Includes this object's own renderers and those of inactive children.
        SetVisibleRecursively(m_Transform, m_IsVisible);
    }

    private void SetVisibleRecursively(Transform t, bool visible)
    {
        Renderer[] renderers = t.GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < renderers.Length; ++i)
            renderers[i].enabled = visible;
    }
	
    /// <summary>
    /// UI-mode followers are positioned on this message instead of in LateUpdate.
    /// </summary>
    void OnUICameraPreCull()
    {
        if (m_UseUICamera)
            UpdatePosition();
    }


    public bool ShouldBeVisible()
    {
        return m_RendererVisible && m_IsOnScreen && !m_HiddenByKeeper;
    }

    public void SetHiddenByKeeper(bool hidden)
    {
        // Renderers are touched only if the combined visibility actually changes.
        if (m_HiddenByKeeper != hidden)
        {
            m_HiddenByKeeper = hidden;
            if (m_IsVisible != ShouldBeVisible())
                UpdateRenderState();
        }
    }
}
