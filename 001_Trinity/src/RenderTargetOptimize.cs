/*
 * Turns render-texture cameras off when nothing showing their texture is visible. On a renderer
 * whose material uses a RenderTexture, the component records isVisible each frame into a static
 * table keyed by that texture. On a camera targeting the same texture, it polls the table each
 * frame and enables the camera only while a registered renderer is visible.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RenderTargetOptimize : MonoBehaviour
{
	protected class RenderState
	{
		public bool Visible;
	}

	protected class RenderEntry
	{
		public Dictionary<RenderTargetOptimize, RenderState> state = new Dictionary<RenderTargetOptimize, RenderState>();
	}

	/// <summary>
	/// Shared by all instances; the renderer and camera sides find the same entry whichever is
	/// enabled first.
	/// </summary>
	protected static Dictionary<RenderTexture, RenderEntry> entries = new Dictionary<RenderTexture, RenderEntry>();

	protected MeshRenderer _Renderer;

	protected RenderTexture _RenderTexture;

	protected Camera _Camera;

	protected RenderState _RenderState;

	protected RenderEntry _RenderEntry;

	private void Awake()
	{
		_Renderer = GetComponent<Renderer>() as MeshRenderer;
		_Camera = GetComponent<Camera>();
		if (null != _Renderer && null != _Renderer.material)
		{
			_RenderTexture = (_Renderer.material.mainTexture as RenderTexture);
		}
		if (null != _Camera)
		{
			// A camera's target texture overrides any material texture found above.
			_RenderTexture = _Camera.targetTexture;
		}
	}

	private void OnEnable()
	{
		if (null == _RenderTexture)
		{
			return;
		}
		if (null != _Renderer)
		{
			RenderEntry value = null;
			if (!entries.TryGetValue(_RenderTexture, out value))
			{
				value = new RenderEntry();
				entries.Add(_RenderTexture, value);
			}
			// The same RenderState object is reused across disable and enable cycles.
			if (!value.state.ContainsKey(this))
			{
				if (_RenderState == null)
				{
					_RenderState = new RenderState();
				}
				value.state.Add(this, _RenderState);
			}
			StartCoroutine("CheckRenderState");
		}
		else if (null != _Camera)
		{
			if (!entries.TryGetValue(_RenderTexture, out _RenderEntry))
			{
				_RenderEntry = new RenderEntry();
				entries.Add(_RenderTexture, _RenderEntry);
			}
			StartCoroutine("CheckCameraState");
		}
	}

	private void OnDisable()
	{
		RenderEntry value = null;
		if (null != _RenderTexture && entries.TryGetValue(_RenderTexture, out value) && value.state.TryGetValue(this, out _RenderState))
		{
			value.state.Remove(this);
		}
	}

	private IEnumerator CheckRenderState()
	{
		while (true)
		{
			_RenderState.Visible = _Renderer.isVisible;
			yield return null;
		}
	}

	private IEnumerator CheckCameraState()
	{
		while (true)
		{
			// With no registered renderers the camera ends up disabled; CameraCrashPreventer is
			// called only when the state actually differs.
			bool ShouldBeEnabled = false;
			foreach (RenderState value in _RenderEntry.state.Values)
			{
				if (value.Visible)
				{
					ShouldBeEnabled = true;
					break;
				}
			}
			if (_Camera.enabled != ShouldBeEnabled)
			{
				CameraCrashPreventer.SetCameraEnabled(_Camera, ShouldBeEnabled);
			}
			yield return null;
		}
	}
}
