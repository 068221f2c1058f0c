/*
 * Extends a UIButton so that pointer events call methods by name on other behaviours. Each entry
 * names the event, the method and a delay, and runs after the base button has handled the input.
 */
using UnityEngine;

public class UIButtonMultipleInvoke : UIButton
{
    [System.Serializable]
    public class InvokeStruct
    {
        public MonoBehaviour Behavior;
        public string Method;
        public POINTER_INFO.INPUT_EVENT whenToInvoke;
        public float Delay;
    }

    public InvokeStruct[] m_InvokeActions = null;

    public override void OnInput(ref POINTER_INFO ptr)
    {
        base.OnInput(ref ptr);

        // Nothing is invoked once the control is deleted, disabled or hidden. Several entries may
        // match one event, and entries with no behaviour are skipped.
        if (deleted)
            return;

        if (!m_controlIsEnabled || IsHidden())
            return;

        foreach(InvokeStruct ivInfo in m_InvokeActions)
        {
            if(ptr.evt == ivInfo.whenToInvoke && ivInfo.Behavior != null)
                ivInfo.Behavior.Invoke(ivInfo.Method, ivInfo.Delay);
        }
    }
}
