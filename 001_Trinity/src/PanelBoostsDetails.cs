/// <summary>
/// Fills name and description from the hovered boost. A null boost keeps the last texts and only
/// clears panelActive.
/// </summary>
public class PanelBoostsDetails : PanelUtility
{
    public SpriteText textName;
    public SpriteText textDescription;
    public SpriteText textCooldown;
    public SpriteText textDuration;

	private bool	objIsEnabled;
    private bool panelActive; // panelActive is used so that if the user mouses over nothing, it doesn't cause the values to change
	
	public override void OnEnable()
	{
		if (!objIsEnabled)
		{
			// OnEnable is also called OnAwake, so we have to make sure it's not called a second time after manually calling it in Start
			objIsEnabled = true; 
			
			base.OnEnable();
			Messenger<BoostListUI.SBoostInfo>.AddListener(gameObject, "MouseOverBoost", OnMouseOverBoost);
		}
	}
	
	public override void OnDisable()
	{
		if (objIsEnabled)
		{
			objIsEnabled = false;
			base.OnDisable();
			Messenger<BoostListUI.SBoostInfo>.RemoveListener(gameObject, "MouseOverBoost", OnMouseOverBoost);
		}
	}
    
    public void OnMouseOverBoost(ref BoostListUI.SBoostInfo boost)
    {
        if (null != boost)
        {
            // boost.option must be non-null. Only name and description are updated here.
            Utilities.UpdateTextOnParentAndChildren(textName, boost.option.Name, false);
            Utilities.UpdateTextOnParentAndChildren(textDescription, boost.option.Description, false);

            if (!panelActive)
            {
                panelActive = true;
            }
        }
        else
        {
            if (panelActive)
            {
                panelActive = false;
            }
        }
    }
}
