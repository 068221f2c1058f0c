/*
 * Scrolls a SpriteText sideways inside a clipping rectangle when its full width is wider than
 * maxWidth. UpdateClip measures the text, decides whether scrolling is needed and builds a
 * world-space clip rectangle from the anchor. Update reruns UpdateClip when the text, position or
 * visibility changes, and drives a START, SCROLLING, END cycle: it waits, moves offsetX left,
 * waits again, then snaps back. Reset and ResetAll restart that cycle at zero offset.
 */
using UnityEngine;

public class AutoTextScroll : MonoBehaviour {
	
	public SpriteText _SpriteText;
	
	private Transform _SpriteTransform;
	
	private string _LastString = string.Empty;
	private Vector3 _LastPosition = Vector3.zero;
	
	/// <summary>
	/// Set by UpdateClip; while false, Update leaves offsetX alone.
	/// </summary>
	private bool _RequiresXScroll;
	
	private Renderer _Renderer;
	/// <summary>
	/// Set when this object's renderer was invisible at measure time, so Update measures again each
	/// frame until it becomes visible.
	/// </summary>
	private bool _NeedsClipping;
	
	private float _MaxPossibleWidth;
	/// <summary>
	/// How far the text must move left for its end to reach the edge of maxWidth; a full width of
	/// 12 and a maxWidth of 8 give 4.
	/// </summary>
	private float _OffsetDeltaX;
	
	public float _ScrollSpeedX = 0.5f;
	public float _DelayAtStart = 2.0f;
	public float _DelayAtEnd = 2.0f;
	
	private enum ScrollState {
		START,
		SCROLLING,
		END
	};
	
	private ScrollState _ScrollState;
	private float _ScrollTime;
	
	void Start() {
		Reset();
	}
	
	public void Reset() {
		// Caches this GameObject's own renderer, which UpdateClip uses as the visibility check.
		_Renderer = renderer;

		if(null!=_SpriteText) {
			_SpriteTransform = _SpriteText.transform;
			
			_SpriteText.offsetX = 0;
			
			UpdateClip();
		}
		
		_ScrollState = ScrollState.START;
		_ScrollTime = Time.time;
	}
	
	public void UpdateClip() {
		
		if(null!=_SpriteText) {
			// Measuring is skipped while invisible; _NeedsClipping makes Update try again.
			if(null!=_Renderer && !_Renderer.isVisible) {
				_RequiresXScroll = false;
				_NeedsClipping = true;
				return;
			}
			
			_NeedsClipping = false;
			_LastPosition = _SpriteTransform.position;
			_LastString = _SpriteText.text;
			
			_MaxPossibleWidth = _SpriteText.GetFullWidth();
			_OffsetDeltaX = _MaxPossibleWidth - _SpriteText.maxWidth;
			
			// A maxWidth of zero or less never scrolls.
			_RequiresXScroll = _SpriteText.maxWidth>0 && _MaxPossibleWidth>_SpriteText.maxWidth;
			
			if(_RequiresXScroll) {
	
				int lineCount = _SpriteText.multiline ? _SpriteText.GetDisplayLineCount() : 1;
				float lineAdvanceDeltaY = _SpriteText.LineSpan-_SpriteText.characterSize;
				// Height is the line count times characterSize plus the gaps between lines; 2
				// lines of size 10 with LineSpan 12 give 10*2 + 2*1 = 22.
				float maxPossibleHeight = _SpriteText.characterSize*lineCount + lineAdvanceDeltaY*(lineCount-1);
				float halfMaxPossibleHeight = maxPossibleHeight*0.5f;
				float halfMaxWidth = _SpriteText.maxWidth*0.5f;
			

				float minX = 0;
				float maxX = 0;
		
				float minY = 0;
				float maxY = 0;

				
				
				// For left, centre and right anchors, the horizontal bounds of width maxWidth
				// start at, centre on or end at the transform origin.
				switch(_SpriteText.anchor) {
					case SpriteText.Anchor_Pos.Upper_Left:
					case SpriteText.Anchor_Pos.Middle_Left:
					case SpriteText.Anchor_Pos.Lower_Left:
						minX = 0;
						maxX = halfMaxWidth*2;
						break;
					
					case SpriteText.Anchor_Pos.Upper_Center:
					case SpriteText.Anchor_Pos.Middle_Center:
					case SpriteText.Anchor_Pos.Lower_Center:
						minX = -halfMaxWidth;
						maxX = halfMaxWidth;
						break;
					
					case SpriteText.Anchor_Pos.Upper_Right:
					case SpriteText.Anchor_Pos.Middle_Right:
					case SpriteText.Anchor_Pos.Lower_Right:
						minX = -halfMaxWidth*2;
						maxX = 0;
						break;
				}
				
				// minY is the top edge and maxY the bottom edge, placed so the anchor's row
				// (lower, middle or upper) sits at the origin.
				switch(_SpriteText.anchor) {
					case SpriteText.Anchor_Pos.Lower_Left:
					case SpriteText.Anchor_Pos.Lower_Center:
					case SpriteText.Anchor_Pos.Lower_Right:
						minY = halfMaxPossibleHeight*2;
						maxY = 0;
						break;
					
					case SpriteText.Anchor_Pos.Middle_Left:
					case SpriteText.Anchor_Pos.Middle_Center:
					case SpriteText.Anchor_Pos.Middle_Right:
						minY = halfMaxPossibleHeight;
						maxY = -halfMaxPossibleHeight;
						break;
					
					case SpriteText.Anchor_Pos.Upper_Left:
					case SpriteText.Anchor_Pos.Upper_Center:
					case SpriteText.Anchor_Pos.Upper_Right:
						minY = 0;
						maxY = -halfMaxPossibleHeight*2;
						break;
				}
				
				// Built from the top-left, top-right and bottom-left corners in local space, then
				// carried into world space by the transform matrix.
				Rect3D localRect		= new Rect3D(new Vector3(minX,minY,0),new Vector3(maxX,minY,0),new Vector3(minX,maxY,0));
				Rect3D worldRect 		= Rect3D.MultFast(localRect, _SpriteText.transform.localToWorldMatrix);
				_SpriteText.ClippingRectText 		= worldRect;
			}
			else {
				// Text that fits has any earlier clipping removed.
				_SpriteText.UnclipText();
			}
		}
	}
	
	public void Update() {
	
		if(null!=_SpriteText) {
			// Changed text restarts from zero offset and the start delay.
			if(_SpriteText.text != _LastString) {
				_SpriteText.offsetX = 0;
				UpdateClip();
				_ScrollState = ScrollState.START;
				_ScrollTime = Time.time;
			}
			else if(_LastPosition != _SpriteTransform.position || _NeedsClipping) {
				UpdateClip();
			}
			
			if(_RequiresXScroll) {
				switch(_ScrollState) {
					case ScrollState.START:
						if(Time.time-_ScrollTime>_DelayAtStart) {
							_ScrollState = ScrollState.SCROLLING;
							_ScrollTime = Time.time;
						}
						break;
						
					case ScrollState.SCROLLING:
						// Moves left at _ScrollSpeedX local units per second until the offset
						// passes -_OffsetDeltaX, where it is clamped.
						_SpriteText.offsetX -= _ScrollSpeedX*Time.deltaTime;
						if(_SpriteText.offsetX < -_OffsetDeltaX) {
							_SpriteText.offsetX = -_OffsetDeltaX;
							_ScrollState = ScrollState.END;
							_ScrollTime = Time.time;
						}
						_SpriteText.UpdateMesh();
						break;
						
					case ScrollState.END:
						if(Time.time-_ScrollTime>_DelayAtEnd) {
							// After the end delay the text jumps back to its start instead of
							// scrolling back.
							_SpriteText.offsetX = 0;
							_SpriteText.UpdateMesh();
							_ScrollState = ScrollState.START;
							_ScrollTime = Time.time;
						}
						break;
				}
			}
		}	
	}
	
	public static void ResetAll(GameObject obj) {
		if(null!=obj) {
			// Includes inactive children, so hidden panels are restarted too.
			AutoTextScroll[] scrollers = obj.GetComponentsInChildren<AutoTextScroll>(true);
			foreach(AutoTextScroll scroller in scrollers) {
				scroller.Reset();
			}
		}
	}
}
