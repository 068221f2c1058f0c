/*
 * Draws arrow textures in a camera's GUI pass for every object carrying each descriptor's tag. A
 * point offset from the object along the hover direction is projected into the viewport. When that
 * point is off-screen or behind the camera, an arrow is drawn on the screen border, aimed using
 * CalculateAngle and placed by ProjectToEdge; otherwise an arrow can hover beside it. Messages
 * gate drawing: nothing shows after the match ends, and on an adventure map nothing shows until
 * the welcome panel is dismissed.
 */
using System;
using UnityEngine;

public class RadarArrows : MonoBehaviour
{
	[Serializable]
	public class ArrowDiscriptor
	{
		public Texture friendlyArrow;

		public Texture enemyArrow;

		public string tagToFind = "Enemy";

		public bool TestForTeam = true;
	}

	public float size = 30f;

	public bool hoverOnScreen = true;

	public float distanceAbove = 20f;

	public ArrowDiscriptor[] ArrowList;

	public float blindSpot = 0.5f;

	public float hoverAngle = 270f;

	/// <summary>
	/// xCenter, yCenter, halfSize and screenSlope are recomputed at the start of each repaint in
	/// OnGUI and read by ProjectToEdge, so that method relies on OnGUI having set them first.
	/// </summary>
	private float xCenter;

	private float yCenter;

	private float halfSize;

	private float screenSlope;

	private bool errorless;

	/// <summary>
	/// Set by either match-end message; nothing here clears it.
	/// </summary>
	private bool matchOver;

	private Camera cam;

	private bool showArrows;

	/// <summary>
	/// Listeners follow the enable state, so a disabled component receives none of these messages.
	/// </summary>
	private void OnEnable()
	{
		Messenger.AddListener(base.gameObject, "MatchOver", OnMatchOver);
		Messenger<int, string, string>.AddListener(base.gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
		Messenger.AddListener(base.gameObject, "WelcomePanelDismissed", OnWelcomePanelDismissed);
	}

	private void OnDisable()
	{
		Messenger.RemoveListener(base.gameObject, "MatchOver", OnMatchOver);
		Messenger<int, string, string>.RemoveListener(base.gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
		Messenger.RemoveListener(base.gameObject, "WelcomePanelDismissed", OnWelcomePanelDismissed);
	}

	private void Start()
	{
		cam = GetComponent<Camera>();
		if (null == cam)
		{
			Debug.LogError("RadarArrows must be attach to a camera.");
			errorless = false;
		}
		else
		{
			errorless = true;
		}
	}

	private void OnGUI()
	{
		// While the welcome panel is still up on an adventure map, nothing is drawn.
		if (!showArrows && !string.IsNullOrEmpty(GlobalSettings.sAdventureMapName))
		{
			return;
		}
		// OnGUI runs once per GUI event; drawing only on Repaint draws each arrow once per frame.
		// errorless is false when Start found no camera.
		if (!Event.current.type.Equals(EventType.Repaint) || !errorless || matchOver)
		{
			return;
		}
		xCenter = (float)cam.pixelWidth / 2f;
		yCenter = (float)cam.pixelHeight / 2f;
		screenSlope = (float)cam.pixelHeight / (float)cam.pixelWidth;
		halfSize = size / 2f;
		int LocalTeam = -1;
		// Local team stays -1 if no listener answers.
		Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref LocalTeam);
		for (int i = 0; i < ArrowList.Length; i++)
		{
			GameObject[] targets = GameObject.FindGameObjectsWithTag(ArrowList[i].tagToFind);
			for (int j = 0; j < targets.Length; j++)
			{
				// The default hoverAngle of 270 gives an offset of 90 degrees, so hoverDirection
				// is cam.transform.up and the tracked point sits distanceAbove (20) units above
				// the target.
				float hoverOffset = hoverAngle - 180f;
				float hoverRadians = hoverOffset * ((float)Math.PI / 180f);
				Vector3 hoverDirection = cam.transform.right * Mathf.Cos(hoverRadians) + cam.transform.up * Mathf.Sin(hoverRadians);
				Vector3 position = targets[j].transform.position + hoverDirection * distanceAbove;
				// Objects with every coordinate below -9000 are skipped.
				if (position.x < -9000f && position.y < -9000f && position.z < -9000f)
				{
					continue;
				}
				Vector3 viewportPoint = cam.WorldToViewportPoint(position);
				if (viewportPoint.z < 0f)
				{
					viewportPoint.x *= -1f;
					viewportPoint.y *= -1f;
				}
				// Skips points exactly on the camera plane (z == 0), and behind-camera points
				// whose negated x or y lies within blindSpot/2 of 0.5 (0.25 to 0.75 by default).
				if (viewportPoint.z <= 0f && (viewportPoint.z >= 0f || (viewportPoint.x <= 0.5f + blindSpot / 2f && viewportPoint.x >= 0.5f - blindSpot / 2f) || (viewportPoint.y >= 0.5f - blindSpot / 2f && viewportPoint.y <= 0.5f + blindSpot / 2f)))
				{
					continue;
				}
				float screenX = viewportPoint.x * (float)cam.pixelWidth;
				// GUI y grows downward while viewport y grows upward, hence the flip.
				float screenY = (float)cam.pixelHeight - viewportPoint.y * (float)cam.pixelHeight;
				if (viewportPoint.z < 0f || screenY < 0f || screenY > (float)cam.pixelHeight || screenX < 0f || screenX > (float)cam.pixelWidth)
				{
					// The angle runs from the screen centre to the point. The rotation is undone
					// after drawing so later draws are unrotated.
					float angle = CalculateAngle((float)cam.pixelWidth / 2f, (float)cam.pixelHeight / 2f, screenX, screenY);
					Vector2 edgePoint = ProjectToEdge(screenX, screenY);
					Texture objectTexture = GetObjectTexture(LocalTeam, targets[j], ArrowList[i]);
					if (objectTexture == null)
					{
						continue;
					}
					GUIUtility.RotateAroundPivot(angle, edgePoint);
					Graphics.DrawTexture(new Rect(edgePoint.x - halfSize, edgePoint.y - halfSize, size, size), objectTexture);
					GUIUtility.RotateAroundPivot(0f - angle, edgePoint);
					continue;
				}
				if (!hoverOnScreen)
				{
					continue;
				}
				// The on-screen arrow is offset by size along the hover direction. With defaults,
				// hoverY is 30, hoverX is 0, and the rotation is 180 - 90 = 90 degrees around
				// (screenX, screenY - 30).
				float hoverY = Mathf.Sin(hoverRadians) * size;
				float hoverX = Mathf.Cos(hoverRadians) * size;
				Texture objectTexture2 = GetObjectTexture(LocalTeam, targets[j], ArrowList[i]);
				if (!(objectTexture2 == null))
				{
					GUIUtility.RotateAroundPivot(0f - hoverOffset + 180f, new Vector2(screenX + hoverX, screenY - hoverY));
					Graphics.DrawTexture(new Rect(screenX + hoverX, screenY - hoverY - halfSize, size, size), objectTexture2);
					GUIUtility.RotateAroundPivot(hoverOffset - 180f, new Vector2(screenX + hoverX, screenY - hoverY));
				}
			}
		}
	}

	private Texture GetObjectTexture(int localTeamID, GameObject obj, ArrowDiscriptor thisArrow)
	{
		int team = -1;
		// If the object answers nothing, team stays -1; when the local team is also -1, the
		// friendly arrow is chosen.
		Messenger<int>.Broadcast(obj, "GetTeam", ref team, true);
		if (!thisArrow.TestForTeam)
		{
			return thisArrow.friendlyArrow;
		}
		return (localTeamID == team) ? thisArrow.friendlyArrow : thisArrow.enemyArrow;
	}

	private float CalculateAngle(float x1, float y1, float x2, float y2)
	{
		float dx = x2 - x1;
		float dy = y2 - y1;
		// Atan alone returns -90 to 90 degrees; adding 180 when dx is negative covers the left
		// half, e.g. dx = -10, dy = 0 gives 180.
		float radians = Mathf.Atan(dy / dx);
		float degrees = radians * 180f / (float)Math.PI;
		if (dx < 0f)
		{
			degrees += 180f;
		}
		return degrees;
	}

	/// <summary>
	/// Slides the centre-to-point line out to the screen border, inset by halfSize. Slopes steeper
	/// than the screen diagonal hit the top or bottom: on 800x600 with size 30, point (500, 0)
	/// gives dx 100, dy -300, slope -3, scale 285/300 = 0.95, result (495, 15).
	/// </summary>
	private Vector2 ProjectToEdge(float x2, float y2)
	{
		float dx = x2 - (float)cam.pixelWidth / 2f;
		float dy = y2 - (float)cam.pixelHeight / 2f;
		float slope = dy / dx;
		Vector2 result = new Vector2(0f, 0f);
		if (slope > screenSlope || slope < 0f - screenSlope)
		{
			float scale = (yCenter - halfSize) / dy;
			if (dy < 0f)
			{
				result.y = halfSize;
				scale *= -1f;
			}
			else
			{
				result.y = (float)cam.pixelHeight - halfSize;
			}
			result.x = xCenter + dx * scale;
		}
		else
		{
			float scale2 = (xCenter - halfSize) / dx;
			if (dx < 0f)
			{
				result.x = halfSize;
				scale2 *= -1f;
			}
			else
			{
				result.x = (float)cam.pixelWidth - halfSize;
			}
			result.y = yCenter + dy * scale2;
		}
		return result;
	}

	private void OnMatchOver()
	{
		matchOver = true;
	}

	public void OnDisplayVictoryOrDefeat(ref int WinningTeam, ref string PlayerStatsString, ref string Gamedata)
	{
		matchOver = true;
	}

	private void OnWelcomePanelDismissed()
	{
		showArrows = true;
	}
}
