/*
 * Tracks whether the pointer is over a UIButton and broadcasts "MouseOverBoosts" with the _igc
 * flag and the new state on entry and on exit. Entry comes from the button's MOVE input events. On
 * MOVE_OFF, a raycast against the button's collider decides whether the pointer really left.
 * Subclasses can override the two virtual hooks to react as well.
 */
using UnityEngine;

public class RollOver : MonoBehaviour
{
	private bool _isMouseOver;
	public bool _igc = false;
	public UIButton _buttonMain;
	
	private void Start()
	{
		if( null == _buttonMain )
		{
			_buttonMain = this.GetComponent< UIButton >();
		}
		if( null != _buttonMain )
		{
			_buttonMain.AddInputDelegate( this.OnMainButtonInputDelegate );
		}
	}
	
	public void OnMainButtonInputDelegate( ref POINTER_INFO ptr )
	{
		if( ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE )
		{
			if( false == _isMouseOver )
			{
				OnMouseEnter();
			}
		}
		else if( ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF )
		{
			if( _isMouseOver )
			{
				CheckIfMouseExited();
			}
		}
	}
	
	public void OnMouseEnter()
	{
		// Entry is ignored while the button is missing, its control is disabled or its renderer is
		// hidden.
		if( null == _buttonMain || _buttonMain.controlIsEnabled == false || ( null != _buttonMain.renderer && _buttonMain.renderer.enabled == false ) )
		{
			return;
		}
		
		_isMouseOver = true;
		ShowOrHideControlsBasedOnMouseOver();
		ShowMouseOver( true );
	}
	
	public void OnMouseExit()
	{
		// When this guard blocks an exit, _isMouseOver stays true, so later MOVE events do not
		// signal entry again.
		if( null == _buttonMain || _buttonMain.controlIsEnabled == false || ( null != _buttonMain.renderer && _buttonMain.renderer.enabled == false ) )
		{
			return;
		}
		
		_isMouseOver = false;
		ShowOrHideControlsBasedOnMouseOver();
		ShowMouseOver( false );
	}
	
	protected virtual void ShowOrHideControlsBasedOnMouseOver()
	{
		
	}
	
	protected virtual void ShowMouseOver( bool show )
	{
		if( show )
		{
			Messenger<bool, bool>.BroadcastToAllListeners( "MouseOverBoosts", ref _igc, ref show );
		}
		else
		{
			Messenger<bool, bool>.BroadcastToAllListeners( "MouseOverBoosts", ref _igc, ref show );
		}
	}
	
	private void CheckIfMouseExited()
	{
        if (null != _buttonMain)
        {
            Vector3 stereoscopicCameraMousePosition = VelsaZoUtilities.GetStereoscopicCameraMousePosition( );
            Ray mouseRay = _buttonMain.RenderCamera.ScreenPointToRay( stereoscopicCameraMousePosition );
            RaycastHit hit;
            // Exit is reported only when the ray from the mouse position, cast through the
            // button's render camera, misses the button's collider.
            if( _buttonMain.collider.Raycast( mouseRay, out hit, Mathf.Infinity) == false )
            {
                OnMouseExit();
            }
        }
    }
}
