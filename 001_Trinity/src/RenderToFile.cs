/*
 * Saves screenshots as PNGs named with the frame count, e.g. render_120.png. Takes one per key
 * press when CaptureFramerate is 0; otherwise the key toggles a capture every frame.
 */
using System.IO;
using UnityEngine;

public class RenderToFile : MonoBehaviour
{
	public enum CaptureSize
	{
		x1 = 1,
		x2 = 2,
		x3 = 3,
		x4 = 4
	}

	private bool Rendering;

	public string SaveDirectory = "c:\\render\\";

	public string FileName = "render_";

	public int CaptureFramerate = 30;

	public KeyCode CaptureKey = KeyCode.Space;

	public CaptureSize RenderSize = CaptureSize.x1;

	private void Update()
	{
		if (Input.GetKeyDown(CaptureKey))
		{
			if (CaptureFramerate == 0)
			{
				TakeScreenshot();
			}
			else
			{
				ToggleRendering();
			}
		}
	}

	private void LateUpdate()
	{
		if (Rendering)
		{
			TakeScreenshot();
		}
	}

	public void TakeScreenshot()
	{
		string path = Path.Combine(SaveDirectory, FileName + Time.frameCount + ".png");
		Application.CaptureScreenshot(path, (int)RenderSize);
	}

	private void ToggleRendering()
	{
		if (!Rendering)
		{
			Rendering = true;
			// Time.captureFramerate makes game time advance 1/30 s per frame by default, whatever
			// the real frame time; 0 restores normal timing.
			Time.captureFramerate = CaptureFramerate;
		}
		else
		{
			Rendering = false;
			Time.captureFramerate = 0;
		}
	}
}
