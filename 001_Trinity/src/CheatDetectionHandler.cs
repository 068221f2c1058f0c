/*
 * Keeps a single handler alive across scene loads. It starts the anti-cheat library's
 * obscured-type and speed-hack detectors and sends both kinds of detection to Process.
 */
using CodeStage.AntiCheat.Detectors;
using System;
using UnityEngine;

public class CheatDetectionHandler : MonoBehaviour
{
	private static CheatDetectionHandler sm_This = null;

	private void Awake()
	{
		if (null == CheatDetectionHandler.sm_This)
		{
			CheatDetectionHandler.sm_This = this;
			UnityEngine.Object.DontDestroyOnLoad(this);
		}
		else
		{
			// A later copy destroys its whole GameObject, so the first instance stays the only
			// one.
			UnityEngine.Object.DestroyObject(base.gameObject);
		}
	}

	private void Start()
	{
		ObscuredCheatingDetector.StartDetection(new Action(this.OnObscuredTypeCheatingDetected));
		SpeedHackDetector.StartDetection(new Action(this.OnSpeedHackDetected));
	}

	private void OnObscuredTypeCheatingDetected()
	{
		this.Process();
	}

	private void OnSpeedHackDetected()
	{
		this.Process();
	}

	private void Process()
	{
		// The loop never exits, so a detection blocks the thread that delivered the callback.
		while (true)
		{
		}
	}
}
