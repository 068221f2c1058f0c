/// <summary>
/// When m_DeselectSkinOnClose is set and the panel starts to dismiss, broadcasts
/// "StoreSkinSelected" with -1 so that no skin stays selected.
/// </summary>
public class SkinsPanelHelper : PanelUtility
{
    public bool m_DeselectSkinOnClose = false;

    public override void OnDismissStart( EZTransition EZTFinished)
    {
        base.OnDismissStart(EZTFinished);

        if (m_DeselectSkinOnClose)
        {
            int SelectSkinIndex = -1;
            Messenger<int>.BroadcastToAllListeners("StoreSkinSelected", ref SelectSkinIndex);
        }
    }
}
