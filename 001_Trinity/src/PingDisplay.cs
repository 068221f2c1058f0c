/*
 * Places ping effects on a minimap panel. A modifier-key press on the panel, throttled to one per
 * _secondsBetweenPings, is either sent to the team as an offset from the panel's position or, when
 * not networked, shown at once. ShowPing messages carry such offsets. ShowPingFromWorldSpace
 * messages carry world points, which are projected through the minimap camera into the panel's
 * texture and then converted to offsets before the same display path runs.
 */
using UnityEngine;
using uLink;
using MonoBehaviour = UnityEngine.MonoBehaviour;

public class PingDisplay : MonoBehaviour
{
    private float _lastPingTime;
    public float _secondsBetweenPings = 1f;
    public BasicEffect _PingFX;
    public BasicEffect _PingFXSilent;

    private void Start()
    {
        UIInteractivePanel panel = GetComponent<UIInteractivePanel>();
        if (panel == null)
        {
            Debug.LogError("This needs a UIInteractivePanel to work right now");
        }
        else
        {
            panel.AddInputDelegate(HandleMouseTick);
        }
    }
    private void OnEnable()
    {
        Messenger<Vector3, bool>.AddListener(gameObject, MsgKeys.ShowPing, OnShowPing);
        Messenger<Vector3, bool>.AddListener(gameObject, MsgKeys.ShowPingFromWorldSpace, OnShowPingFromWorldSpace);
    }

    private void OnDisable()
    {
        Messenger<Vector3, bool>.RemoveListener(gameObject, MsgKeys.ShowPing, OnShowPing);
        Messenger<Vector3, bool>.RemoveListener(gameObject, MsgKeys.ShowPingFromWorldSpace, OnShowPingFromWorldSpace);
    }

    private void OnShowPingFromWorldSpace(ref Vector3 pingLoc, ref bool silent)
    {
        Camera miniMapCamera = null;
        Messenger<Camera>.BroadcastToAllListeners(MsgKeys.GetMinimapCamera, ref miniMapCamera);

        if (miniMapCamera == null)
        {
            Debug.LogError("No minimap camera found for displaying a ping.");
            return;
        }

        Vector3 pointInScreenSpace = miniMapCamera.WorldToScreenPoint(pingLoc);
        Vector3 textureSpacePoint = Vector3.zero;
        // Normalises the point to 0..1 across the render texture: x 256 on a 512-wide texture
        // gives 0.5.
        textureSpacePoint.x = pointInScreenSpace.x / miniMapCamera.targetTexture.width;
        textureSpacePoint.y = pointInScreenSpace.y / miniMapCamera.targetTexture.height;

        // Compensate for scrolling, if the minimap needs it.
        if(null != renderer && null != renderer.material)
        {
            Vector2 offset = renderer.material.mainTextureOffset;
            Vector2 tileing = renderer.material.mainTextureScale;
            // Undoes the material's scroll: with offset 0.25 and scale 0.5, texture x 0.75 becomes
            // (0.75 - 0.25) / 0.5 = 1.0.
            textureSpacePoint.x = (textureSpacePoint.x - offset.x) / tileing.x;
            textureSpacePoint.y = (textureSpacePoint.y - offset.y) / tileing.y;
        }

        Camera cam = GetUIRenderCamera();
        if (cam == null)
        {
            Debug.LogError("No UI render camera found for displaying a ping.");
            return;
        }

        Vector3 worldLocation = Vector3.zero;
        // Re-centres on the panel and scales by its size: texture x 1.0 on a panel scaled 10 wide
        // gives an offset of (1.0 - 0.5) * 10 = 5.
        worldLocation.x = (textureSpacePoint.x - 0.5f) * transform.localScale.x;
        worldLocation.y = (textureSpacePoint.y - 0.5f) * transform.localScale.y;

        OnShowPing(ref worldLocation, ref silent);
    }

    private void OnShowPing(ref Vector3 pingLoc, ref bool silent)
    {
        // Setting z to -0.1 before the panel position is added puts the effect at the panel's z
        // minus 0.1, whatever z the caller sent.
        pingLoc.z = -0.1f;
        BasicEffect fx = _PingFX;
        // The silent effect is used only when it is both requested and assigned; otherwise the
        // normal one plays.
        if (silent && null != _PingFXSilent)
        {
            fx = _PingFXSilent;
        }

        if (null != fx)
        {
            pingLoc = pingLoc + transform.position;
            BasicEffect effect = BasicEffect.PlayEffect(gameObject, fx);
            if (null != effect)
            {
                effect.transform.position = pingLoc;
            }
        }
    }

	void HandleMouseTick(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS && InputAdapter.GetKey(Constants.KeyBindID.KeyClickModifierPingMiniMap))
		{
			// realtimeSinceStartup keeps counting while Time.timeScale is 0, so the throttle still
			// holds when the game is paused.
			if (Time.realtimeSinceStartup - _lastPingTime < _secondsBetweenPings)
			{
				return;
			}

			Camera cam = GetUIRenderCamera();
			Vector3 pingLoc = cam.ScreenToWorldPoint(ptr.devicePos);
			// Kept as an offset from the panel, so OnShowPing can add the position back later.
			pingLoc -= transform.position;

			if ((uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected) || uLink.Network.isServerOrCellServer)
			{
				Messenger<Vector3>.BroadcastToAllListeners("SendPingToTeam", ref pingLoc);
			}
			else
			{
				bool silent = false;
				OnShowPing(ref pingLoc, ref silent);
			}

			_lastPingTime = Time.realtimeSinceStartup;
		}
	}

    Camera GetUIRenderCamera()
    {
		// If the UI manager exists and it has cameras, try to render on its main camera.
		// Otherwise, Camera.main is returning the camera from our UI prefab rather than Scene.
		if (UIManager.Exists() && UIManager.instance.uiCameras[0].camera != null)
		{
			return UIManager.instance.uiCameras[0].camera;
		}
		else
		{
			return Camera.main;
		}
    }
}
