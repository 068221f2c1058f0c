/*
 * Routes a UIButton's pointer input to configured methods. Each InputEvent pairs an input type
 * with a script, a method name, a delay and an optional sound. On a matching event the sound plays
 * and the method runs through MonoBehaviour.Invoke after its delay. A press followed by a release,
 * tap or release-off is reported as a single RELEASE.
 */
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class ButtonControl : MonoBehaviour
{
    [System.Serializable]
    public class InputEvent
    {
        public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
        public MonoBehaviour scriptWithMethodToInvoke;
        public string methodToInvoke = string.Empty;
        public float methodInvokeDelay;
        public AudioSource soundOnEvent;
    }
    public InputEvent[] _events;
    protected UIButton _button;
    /// <summary>
    /// Set by PRESS and cleared by the first release-like event, so one press yields at most one
    /// RELEASE dispatch.
    /// </summary>
    protected bool _pressed;

    void Awake()
    {
        _button = GetComponent(typeof(UIButton)) as UIButton;
        _button.AddInputDelegate(InputDelegate);
    }

    void InputDelegate(ref POINTER_INFO info)
    {
        if (info.evt != POINTER_INFO.INPUT_EVENT.NO_CHANGE && info.evt != POINTER_INFO.INPUT_EVENT.MOVE && info.evt != POINTER_INFO.INPUT_EVENT.DRAG)
        {
            bool invokeTapUp = false;
            switch (info.evt)
            {
                case POINTER_INFO.INPUT_EVENT.PRESS:
                    _pressed = true;
                    break;
                case POINTER_INFO.INPUT_EVENT.RELEASE:
                case POINTER_INFO.INPUT_EVENT.TAP:
                case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
                    if (_pressed)
                    {
                        _pressed = false;
                        invokeTapUp = true;
                    }
                    break;
            }

            // Example: PRESS then TAP runs the RELEASE handlers first, then the TAP handlers. A
            // release-like event with no earlier press dispatches only its own type, and RELEASE
            // dispatches nothing.
            if (invokeTapUp)
            {
                ProcessEvent(POINTER_INFO.INPUT_EVENT.RELEASE);
            }

            // A real RELEASE is skipped here so its handlers never run twice for one press.
            if (info.evt != POINTER_INFO.INPUT_EVENT.RELEASE)
            {
                ProcessEvent(info.evt);
            }
        }
    }

    protected void ProcessEvent(POINTER_INFO.INPUT_EVENT type)
    {
        foreach (InputEvent curInputEvent in _events)
        {
            if (curInputEvent.whenToInvoke == type && curInputEvent.scriptWithMethodToInvoke != null)
            {
                if (curInputEvent.soundOnEvent != null)
                {
                    curInputEvent.soundOnEvent.PlayOneShot(curInputEvent.soundOnEvent.clip, AudioListener.volume);
                }

                curInputEvent.scriptWithMethodToInvoke.Invoke(curInputEvent.methodToInvoke, curInputEvent.methodInvokeDelay);
            }
        }
    }
}
