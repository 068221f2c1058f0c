/// <summary>
/// Trail manager.  
/// The purpose of this script is to manage when trails restart. Most trail effects
/// respawn on re-enable but we don't want that (particularly for respawning ships).
/// Instead this class makes trails behave a normal(ish) particle. It respawns on 
/// enable and is killed manually, never respawning on it's own.
/// </summary>
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(TrailRenderer))]
public class TrailManager : MonoBehaviour 
{
    protected TrailRenderer	_trail;
	protected bool			_updateInProgress;
	protected bool			_originallyEnabled = true;

    private void Awake()
    {
        _trail = GetComponent<TrailRenderer>();
        // Remembered so OnDisable can switch the renderer back on if this is disabled while a
        // respawn has it off.
        _originallyEnabled = _trail.enabled;
		_trail.autodestruct = false;
    }

	private void OnDisable()
	{
		if (_trail.enabled != _originallyEnabled)
		{
			_trail.enabled = _originallyEnabled;
		}
	}

	 // Call coroutine to sequence around destroying.
	public void KillExistingTrails()
    {
		// A disabled manager ignores kill requests, and the existing trail stays visible.
		if (!enabled)
		{
			return;
		}
	 	StartCoroutine(ProcessTrailRespawn());
    }

	// Disable the trail component. Wait for the length of the trail time to get
	// the trail to fade off. Enable and it should respawn the trail.
	private IEnumerator ProcessTrailRespawn()
    {
        _trail.enabled = false;
        // The renderer stays off for the full trail time plus one frame, so old points age out
        // before re-enabling starts a fresh trail.
        yield return new WaitForSeconds(_trail.time);
        yield return null;
        _trail.enabled = true;
    }
}
