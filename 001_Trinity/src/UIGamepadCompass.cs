using UnityEngine;


/// <summary>
/// Per-control navigation links. GetNext tries the list on this object first, then the explicit
/// links, then the parent compass.
/// </summary>
public class UIGamepadCompass : MonoBehaviour
{
	public GameObject nextUp;
	public GameObject nextLeft;
	public GameObject nextRight;
	public GameObject nextDown;

	public bool startHovered;

	public string hotkey;

	private UIGamepadCompass _parentCompass;
	
	// the parent compass of the UI control, looked up in Start; null if none was found
	public UIGamepadCompass parentCompass
	{
		get { return _parentCompass; }
		set { _parentCompass = value; }
	}

	private UIScrollList _scrollList;	// should be set on start and be null otherwise
	// there's a list that's autoSet at the start of the UI, if this regards any kind of list (which notably doesn't handle 'hovers'
	// in the same fashion, for now at least
	public UIScrollList scrollList
	{
		get {return _scrollList;}
		set { _scrollList = value;}
	}

	// Ensures proper reverse auto navigation is available if needed       -- should work fine, as long as we
	// indeed lead back to the original node
	public virtual void MirrorSender(GameObject sendingObject, UIGamepadManager.GAMEPAD_DIRECTION sendingDirection)
	{
		// Writes the reverse link into the target. After moving down from A to B, B's nextUp
		// becomes A, overwriting B's own setting. List items never get mirrored links.
		if (!isListItem && UIGamepadManager.instance.mirrorCompasses)
		{
			switch (sendingDirection)
			{
			case  UIGamepadManager.GAMEPAD_DIRECTION.DOWN:
				nextUp = sendingObject;
				break;
			case UIGamepadManager.GAMEPAD_DIRECTION.UP:
				nextDown = sendingObject;
				break;
			case UIGamepadManager.GAMEPAD_DIRECTION.LEFT:
				nextRight = sendingObject;
				break;
			case UIGamepadManager.GAMEPAD_DIRECTION.RIGHT:
				nextLeft = sendingObject;
				break;
			}
		}

	}

	private GameObject GetNextListItem(int dir)
	{
		if (scrollList != null)
		{
			UIGamepadManager.UIGamepadInfo ginfo = UIGamepadManager.instance.GetUIGamepadInfo(gameObject);
			// Needs lastHoveredListButton recorded for this list. A null item at either end makes
			// GetNext fall back to the explicit links.
			IUIListObject child = scrollList.GetItem(ginfo.lastHoveredListButton.Index + dir);
			if (child != null) {
				return child.gameObject;
			}
		}
		return null;
	}

	// Ensures proper auto navigation is setting along the path
	public GameObject GetNext(UIGamepadManager.GAMEPAD_DIRECTION dir)
	{
		GameObject retObj = null;
		if (scrollList != null)
		{
			if (scrollList.orientation == UIScrollList.ORIENTATION.HORIZONTAL)
			{
				// In a horizontal list, RIGHT steps to the higher index and LEFT to the lower.
				if (dir == UIGamepadManager.GAMEPAD_DIRECTION.RIGHT)
				{
					retObj = GetNextListItem(1);
				}
				else if (dir == UIGamepadManager.GAMEPAD_DIRECTION.LEFT)
				{
					retObj = GetNextListItem(-1);
				}
			}
			if (scrollList.orientation == UIScrollList.ORIENTATION.VERTICAL)
			{
				if (dir == UIGamepadManager.GAMEPAD_DIRECTION.UP)
				{
					retObj = GetNextListItem(-1);
				}
				else if (dir == UIGamepadManager.GAMEPAD_DIRECTION.DOWN)
				{
					retObj = GetNextListItem(1);
				}
			}
		}

		// This bool says whether the next object was found through the list path;
		// if it was not, the target gets mirrored back to this compass below
		bool nextObjExists = false;
		if (retObj != null) 
		{
			nextObjExists = true;
		}

		if (retObj == null)
		{
			switch (dir)
			{
			case UIGamepadManager.GAMEPAD_DIRECTION.UP:
				retObj = nextUp;
				break;
			case UIGamepadManager.GAMEPAD_DIRECTION.DOWN:
				retObj = nextDown;
				break;
			case UIGamepadManager.GAMEPAD_DIRECTION.LEFT:
				retObj = nextLeft;
				break;
			case UIGamepadManager.GAMEPAD_DIRECTION.RIGHT:
				retObj = nextRight;
				break;
			}
		}
		
		// this check just defers to the parent compass otherwise 
		if (retObj == null)
		{
			if (parentCompass != null)
			{
				// The parent's own GetNext does any mirroring, with the parent as sender.
				return parentCompass.GetNext(dir);
			}
		}

		if (retObj != null && nextObjExists == false)
		{
			// The target must carry a UIGamepadCompass.
			retObj.GetComponent<UIGamepadCompass>().MirrorSender(gameObject, dir);
		}

		return retObj;
	}

	bool isListItem;

	void Start()
	{
		// scrollList is set only when this same object holds a UIScrollList.
		this.scrollList = gameObject.GetComponent<UIScrollList>();

		this.isListItem = (null != gameObject.GetComponent<UIListItem>()) ? true : false;

		Transform parent = gameObject.transform.parent;
		if (parent != null)
		{
			// PARENT = parent compass = first compass object in the type hierarchy going up
			parentCompass = parent.gameObject.GetComponent<UIGamepadCompass>();
			// The parent search goes up at most two levels.
			if (parentCompass == null)
			{
				Transform parent2 = parent.parent;
				if (parent2 != null)
				{
					parentCompass = parent2.gameObject.GetComponent<UIGamepadCompass>();
				}
			}
		}

		if (hotkey != null && hotkey.Length > 0)
		{
			// The control may be null if this object has no AutoSpriteControlBase. HandleTap then
			// ignores the hotkey.
			UIGamepadManager.instance.RegisterHotkey(hotkey, gameObject.GetComponent<AutoSpriteControlBase>());
		}

		if (startHovered)
		{
			// When several compasses start hovered, whichever Start runs last ends up focused.
			UIGamepadManager.instance.HoverFocusTo(gameObject);
		}
	}


}
