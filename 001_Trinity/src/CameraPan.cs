/*
 * Map-style control of Camera.main. The mouse wheel and a two-finger pinch change the field of
 * view within minFov..maxFov, and a left-button drag slides the camera across a ground plane,
 * optionally clamped to worldExtents. After timeResumeFromIdle seconds with no button held, or
 * while camera blur is active, PlayWanderingCamera plays the "menu-camera2" clip on
 * cameraAnimation, and any press or smoothed move stops it. The "POIPositionNotification" and
 * "PullCameraPanOut" messages start the MoveCameraToPosition coroutine, and cameraMoving blocks
 * dragging while it runs. Other messages report whether the camera has arrived and whether
 * controls are enabled.
 */
using UnityEngine;
using System.Collections;


public class CameraPan : MonoBehaviour
{
	/// <summary>
	/// Seconds without a held button before the wandering clip starts again.
	/// </summary>
	private float timeResumeFromIdle = 60.0f;
	
	protected bool cameraMoving;			// Are we in the middle of a smoothed move?
	public bool controlsEnabled;			// master control on/off
	protected bool dialogOpen;
	protected bool cameraBlurActive;
	
	public Animation cameraAnimation;
	public float minFov = 30.0f;
	public float maxFov = 60.0f;
	public float sensitivity = -20.0f;
	public float tSensitivity = -20.0f;
	
	
	private float timeSinceIdleStart;
	
	private bool cameraIsWandering;
	
	public Vector3 groundPoint = Vector3.zero;
	public Vector3 groundNormal = Vector3.forward;
	private Plane groundPlane;
	private bool dragging;
	private Vector3 mouseDownPos;

	public bool useWorldExtents;
	public Rect worldExtents = new Rect();
	private Vector3 dragVector;
	
	void Awake ()
	{
		timeSinceIdleStart = Time.time;
		groundNormal.Normalize();
		// Drag positions are found by raycasting onto this plane through groundPoint, so the
		// normal is normalized before the plane is built.
		groundPlane = new Plane(groundNormal, groundPoint);
		
		if(GlobalSettings.UseTouch())
		{
			Input.multiTouchEnabled = true;
		}
	}

	void OnEnable()
	{
		Messenger<float, float, float, float>.AddListener(gameObject, "POIPositionNotification", OnPOIPositionNotification);
		Messenger<float>.AddListener(gameObject, "PullCameraPanOut", OnPullCameraPanOut);
		Messenger<bool>.AddListener(gameObject, "IsCameraAtDestination", OnIsCameraAtDestination);
		Messenger<bool>.AddListener(gameObject, "MapControlsEnabled", OnEnableMapControls);
		Messenger<bool>.AddListener(gameObject, "AreMapControlsEnabled", OnAreMapControlsEnabled);
	}

	void OnDisable()
	{
		Messenger<float, float, float, float>.RemoveListener(gameObject, "POIPositionNotification", OnPOIPositionNotification);
		Messenger<float>.RemoveListener(gameObject, "PullCameraPanOut", OnPullCameraPanOut);
		Messenger<bool>.RemoveListener(gameObject, "IsCameraAtDestination", OnIsCameraAtDestination);
		Messenger<bool>.RemoveListener(gameObject, "MapControlsEnabled", OnEnableMapControls);
		Messenger<bool>.RemoveListener(gameObject, "AreMapControlsEnabled", OnAreMapControlsEnabled);
	}
	
	void Update()
	{
		// update state
		bool worldBlurActive = false;
		// Blur state is polled every frame. When blur turns on the wandering clip starts, and when
		// it turns off the clip stops.
		Messenger<bool>.BroadcastToAllListeners("IsCameraBlurActive", ref worldBlurActive);
		if (worldBlurActive != cameraBlurActive)
		{
			cameraBlurActive = worldBlurActive;
			PlayWanderingCamera(worldBlurActive);
		}
		
		// don't do controls if the controls are disabled
		if (!controlsEnabled || dialogOpen || cameraBlurActive)
			return;
		
		// don't do anything with the ui module no longer exists
		if (!UIManager.Exists())
			return;
		
		// don't do anything without the camera
		Camera mainCam = Camera.main;
		if (null == mainCam)
			return;
		
		// is the mouse over the UI?
		bool isMouseOverUI = UIManager.instance.DidAnyPointerHitUI();
		
		// zoom will work, even if there is no animation playing
		float distance;
		if (!isMouseOverUI)
		{
			float fov = mainCam.fieldOfView;
			// With the default sensitivity of -20, a wheel value of 0.1 lowers the field of view
			// by 2 degrees, which zooms in.
			fov += Input.GetAxis("Mouse ScrollWheel") * sensitivity;
			fov = Mathf.Clamp(fov, minFov, maxFov);
			mainCam.fieldOfView = fov;
			
			if(Input.multiTouchEnabled && Input.touchCount == 2)
			{
				Touch tOne = Input.GetTouch(0);
				Touch tTwo = Input.GetTouch(1);
				Vector2 touchZeroBeforeMove = tOne.position - tOne.deltaPosition;
				Vector2 touchOneBeforeMove = tTwo.position - tTwo.deltaPosition;
				
				// The change in finger spread is divided by 10 and subtracted, so spreading the
				// fingers 50 pixels apart lowers the field of view by 5 degrees before clamping.
				float changeInDistance = ((tOne.position - tTwo.position).magnitude - (touchZeroBeforeMove - touchOneBeforeMove).magnitude)/10.0f;
				Debug.Log("Delta pinch change " + changeInDistance);
				
				fov = fov  - changeInDistance;
				fov = Mathf.Clamp(fov, minFov, maxFov);
				mainCam.fieldOfView = fov;
				
			}
		}

		// left mouse button down
		if (Input.GetMouseButton(0) && (!Input.multiTouchEnabled || (Input.multiTouchEnabled && Input.touchCount < 2)))
		{
			PlayWanderingCamera(false);		// stop wandering
			if (!cameraMoving)	// must not be in a smoothed move to execute this
			{
				// calculate drag position
				Ray mouseRay = mainCam.ScreenPointToRay(Input.mousePosition);
				if (dragging)
				{
					// The world point grabbed at press time stays fixed. The camera moves by the
					// difference between that point and the point now under the cursor, which
					// keeps the grabbed spot under the pointer.
					groundPlane.Raycast(mouseRay, out distance);
					Vector3 curPos = mouseRay.GetPoint(distance);             
					
					dragVector = mouseDownPos - curPos;
					mainCam.transform.position += dragVector;
					
					// Only x and y are clamped to the rectangle; z stays free.
					if(useWorldExtents)
					{
						Vector3 clampedPos = mainCam.transform.position;
						if(clampedPos.x < worldExtents.xMin)
						{
							clampedPos.x = worldExtents.xMin;
						}
						else if(clampedPos.x > worldExtents.xMax)
						{
							clampedPos.x = worldExtents.xMax;
						}
						
						if(clampedPos.y < worldExtents.yMin)
						{
							clampedPos.y = worldExtents.yMin;
						}
						else if(clampedPos.y > worldExtents.yMax)
						{
							clampedPos.y = worldExtents.yMax;
						}
						
						
						mainCam.transform.position = clampedPos;
					}
				}
				// start dragging
				else if (Input.GetMouseButtonDown(0) && !isMouseOverUI)
				{
					dragging = true;
					groundPlane.Raycast(mouseRay, out distance);
					mouseDownPos = mouseRay.GetPoint(distance);
				}
			}
		}
		// left mouse button released
		else
		{
			dragging = false;
			
			// The idle timer counts from the last time wandering was stopped.
			if (Time.time - timeSinceIdleStart >= timeResumeFromIdle)
				PlayWanderingCamera(true);
		}
	}
	
	private void OnPOIPositionNotification(ref float POIPositionX, ref float POIPositionY, ref float ActivationSmoothTimeRemaining, ref float Dampening)
	{
		// The point lies on the plane z = groundPoint.z. A ray from it, pointing back along the
		// screen-center view direction, hits a plane through the camera parallel to the ground,
		// which gives a camera position that centers the point on screen.
		Vector3 poiWorldPosition = new Vector3(POIPositionX, POIPositionY, groundPoint.z);
		Ray mouseScreenRay =  Camera.main.ScreenPointToRay(new Vector3(Screen.width /2, Screen.height/2, 0));
		mouseScreenRay.direction *= -1.0f;	// look away from the screen
		mouseScreenRay.origin = poiWorldPosition;
		Vector3 cameraPosition =  Camera.main.transform.position;
		
		Plane plane = new Plane(-groundNormal, cameraPosition);
		
		float Enter;
		plane.Raycast(mouseScreenRay, out Enter);
		// ray hit the plane, so set the new position
		Vector3 dest = mouseScreenRay.GetPoint(Enter) ;
		
		// The move is restarted by name so a new target replaces one already in flight.
		StopCoroutine("MoveCameraToPosition");
		StartCoroutine("MoveCameraToPosition", dest);
	}
	
	IEnumerator MoveCameraToPosition(Vector3 desired)
	{
		// smoothed move to the desired position
		Transform cameraTrans = Camera.main.transform;
		Vector3 vel = Vector3.zero;
		
		cameraMoving = true;
		
		// SmoothDamp with a 0.25 s smoothing time runs until the camera is within about 0.032
		// units of the target (a squared distance of 0.001). Wandering is stopped on every step.
		while ((cameraTrans.position - desired).sqrMagnitude > 0.001f)
		{
			PlayWanderingCamera(false);
			cameraTrans.position = Vector3.SmoothDamp(cameraTrans.position, desired, ref vel, 0.25f);
			yield return null;
		}
		cameraMoving = false;
	}
	
	private void OnPullCameraPanOut(ref float delta)
	{
		// pull the camera back
		Vector3 cameraPosition = Camera.main.transform.position;
		// The camera jumps back along its forward axis by delta, then glides back to where it was.
		Vector3 dest = cameraPosition - Camera.main.transform.forward * delta;
		Camera.main.transform.position = dest;
		StopCoroutine("MoveCameraToPosition");
		StartCoroutine("MoveCameraToPosition", cameraPosition);
	}
	
	private void OnIsCameraAtDestination(ref bool atDest)
	{
		atDest = !cameraMoving;
	}
	
	private void OnEnableMapControls(ref bool isEnabled)
	{
	
	}
	
	private void OnAreMapControlsEnabled(ref bool isEnabled)
	{
		isEnabled = controlsEnabled;
	}

	
	private void PlayWanderingCamera(bool doPlay)
	{	
		// The clip is only started or stopped when the wandering state actually changes, and a
		// null cameraAnimation just updates the flags.
		if(cameraAnimation != null && doPlay != cameraIsWandering)
		{			
			if(doPlay)
			{
				cameraAnimation.CrossFade("menu-camera2");
			}
			else
			{
				cameraAnimation.Stop("menu-camera2");
			}
		}
			
		
		if(doPlay)
		{
			// Starting to wander sets the timer to 0, and stopping it sets the timer to the
			// current time, which starts a new idle period.
			timeSinceIdleStart = 0;
		}
		else
		{
			timeSinceIdleStart = Time.time;
		}
		
		
		cameraIsWandering = doPlay;
	}
}
