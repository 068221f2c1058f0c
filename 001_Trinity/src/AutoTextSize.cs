/*
 * Shrinks a SpriteText's character size until its displayed lines fit in _MaxHeight, and runs
 * again whenever the text changes. Each pass first restores the size recorded by Reset, so the
 * text can grow back after it gets shorter.
 */
using UnityEngine;

public class AutoTextSize : MonoBehaviour {
	
	public SpriteText _SpriteText;
	
	public float _MaxHeight;
	private float _OriginalCharacterSize;
	
	public bool _OnlyShrink = true;
	
	private string _LastString = string.Empty;
	
	void Awake() {

		if(null==_SpriteText) {
			_SpriteText = GetComponent<SpriteText>();
		}
	}
	
	void Start() {
	
		if(null!=_SpriteText) {
			// Starts the SpriteText explicitly before Reset records its characterSize.
			_SpriteText.Start();
		}
		
		Reset();
	}
	
	public void Reset() {
		if(null!=_SpriteText) {
			_OriginalCharacterSize = _SpriteText.characterSize;
			UpdateSize();
		}
	}
	
	public void UpdateSize() {
		if(null!=_SpriteText) {
			_LastString = _SpriteText.text;
			
			if(_MaxHeight>0) {
				if(!Utilities.AreFloatsEqual(_SpriteText.characterSize, _OriginalCharacterSize)) {
					_SpriteText.SetCharacterSize(_OriginalCharacterSize);
				}
				// Each step uses 95% of the previous size, repeated while the lines are still too
				// tall.
				while((_SpriteText.LineSpan*_SpriteText.GetDisplayLineCount()) > _MaxHeight) {
					_SpriteText.SetCharacterSize(_SpriteText.characterSize*0.95f);
				}
			}
		}
	}
	
	public void Update() {
		if(null!=_SpriteText && _SpriteText.text != _LastString) {
			UpdateSize();
		}
	}
}
