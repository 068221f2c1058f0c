/*
 * Detail panel for perks: Start fills it from the perk at index 0, fetched with a broadcast query,
 * and "MouseOverOps" messages refill it, bringing it in or dismissing it. panelActive records
 * whether this class brought the panel in, so repeated hover messages do not restart transitions.
 * objIsEnabled makes the base calls and the listener registration happen once for each enable and
 * disable pair.
 */
using Lobby;
using UnityEngine;

public class PanelOpsDetails : PanelUtility 
{
    public SpriteText textName;
    public SpriteText textDescription;
    public SpriteText textCooldown;
    public SpriteText textDuration;
    private bool objIsEnabled;
    private bool panelActive;

    //------------------------------------------------------------------------------------------------------
    public override void OnEnable()
    {
        if (!objIsEnabled)
        {
            objIsEnabled = true;
            base.OnEnable();
            Messenger<PerkListUI.SPerkInfo>.AddListener(gameObject, "MouseOverOps", OnMouseOverOps);
        }
    }

    //------------------------------------------------------------------------------------------------------
    public override void OnDisable()
    {
        if (objIsEnabled)
        {
            objIsEnabled = false;
            base.OnDisable();
            Messenger<PerkListUI.SPerkInfo>.RemoveListener(gameObject, "MouseOverOps", OnMouseOverOps);
        }
    }

    //------------------------------------------------------------------------------------------------------
    public override void Start()
    {
        base.Start();

        int index = 0;
        // perk starts as null and is passed by ref for a listener to fill; if it is still null
        // afterwards, the panel keeps its current text.
        PerkListUI.SPerkInfo perk = null;
        Messenger<int, PerkListUI.SPerkInfo>.BroadcastToAllListeners("GetPerkInfoFromIndex", ref index, ref perk); 
        if (perk != null)
            UpdateFromPerk(perk);
    }

    //------------------------------------------------------------------------------------------------------
    public void OnMouseOverOps(ref PerkListUI.SPerkInfo op)
    {
        // A non-null perk updates the text and brings the panel in only the first time; a null
        // perk dismisses the panel if this class brought it in.
        if (op != null)
        {
            UpdateFromPerk(op);
            if (!panelActive)
            {
                BringIn();
                panelActive = true;
            }
        }
        else if (panelActive)
        {
            Dismiss();
            panelActive = false;
        }
    }

    //------------------------------------------------------------------------------------------------------
    protected void UpdateFromPerk(PerkListUI.SPerkInfo op)
    {
        Utilities.UpdateTextOnParentAndChildren(textName, op.option.Name, false);
        Utilities.UpdateTextOnParentAndChildren(textDescription, op.option.Description, false);
        Utilities.UpdateTextOnParentAndChildren(textCooldown, op.cooldown.ToString(), false);
        Utilities.UpdateTextOnParentAndChildren(textDuration, GetDuration(op), false);
    }

    //------------------------------------------------------------------------------------------------------
    protected string GetDuration(PerkListUI.SPerkInfo op)
    {
        // A duration of zero or less shows the translated "Misc_NA" text, while the cooldown above
        // is always shown as its raw number.
        return (op.duration > 0.0f ? op.duration.ToString() : LocalizationManager.Translate("Misc_NA"));
    }
}
