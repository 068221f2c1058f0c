/// <summary>
/// Swaps other panels in and out around this one: at bring-in it dismisses PanelsToRemove,
/// dismisses PanelsToRemoveExceptInLobby when the player is not in a lobby, and brings in
/// PanelsToActivate, and at dismiss it reverses each step. Lobby state is read once in Start and
/// then kept current by JoinedLobbyRoom messages. Shortly after bring-in, the position of
/// m_InitialPositionGameObject is broadcast as a point-of-interest notification.
/// </summary>
public class PanelAdventureMode : PanelUtility
{
    public UIPanel[] PanelsToRemove;
    public UIPanel[] PanelsToRemoveExceptInLobby;
    public UIPanel[] PanelsToActivate;
    public UnityEngine.GameObject m_InitialPositionGameObject;
    protected bool m_InLobby;
    private bool m_DismissedExceptInLobby;
    
    public override void OnEnable()
    {
        base.OnEnable();
        Messenger<bool>.AddListener(base.gameObject, MsgKeys.JoinedLobbyRoom, this.OnJoinedLobbyRoom);
    }
    
    public override void OnDisable()
    {
        base.OnDisable();
        Messenger<bool>.RemoveListener(base.gameObject, MsgKeys.JoinedLobbyRoom, this.OnJoinedLobbyRoom);
    }
    
    public override void Start()
    {
        // Listeners may fill m_InLobby through the ref; if none answers, it keeps its default of
        // false.
        Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref this.m_InLobby);
    }
    
    public void OnJoinedLobbyRoom(ref bool joinedRoom)
    {
        this.m_InLobby = joinedRoom;
    }
    
    public override void OnBringInStart(EZTransition EZTFinished)
    {
        base.OnBringInStart(EZTFinished);
        foreach (UIPanel panel in this.PanelsToRemove)
        {
            panel.Dismiss();
        }
        // Recorded at bring-in so that OnDismissStart restores exactly the panels dismissed here,
        // even if m_InLobby changes while this panel is shown.
        this.m_DismissedExceptInLobby = !this.m_InLobby;
        if (this.m_DismissedExceptInLobby)
        {
            foreach (UIPanel panel in this.PanelsToRemoveExceptInLobby)
            {
                panel.Dismiss();
            }
        }
        foreach (UIPanel panel in this.PanelsToActivate)
        {
            panel.BringIn();
        }
        // Invoke finds the method by its name string, so renaming MoveToInitialPosition requires
        // changing this call too; the 0.1 second delay runs after the panel swaps above have
        // started.
        base.Invoke("MoveToInitialPosition", 0.1f);
    }
    
    public override void OnDismissStart(EZTransition EZTFinished)
    {
        base.OnDismissStart(EZTFinished);
        // PanelsToRemove are always brought back, while PanelsToRemoveExceptInLobby are
        // brought back only if they were dismissed at bring-in.
        foreach (UIPanel panel in this.PanelsToRemove)
        {
            panel.BringIn();
        }
        if (this.m_DismissedExceptInLobby)
        {
            foreach (UIPanel panel in this.PanelsToRemoveExceptInLobby)
            {
                panel.BringIn();
            }
        }
        foreach (UIPanel panel in this.PanelsToActivate)
        {
            panel.Dismiss();
        }
    }
    
    private void MoveToInitialPosition()
    {
        if (this.m_InitialPositionGameObject != null)
        {
            float x = this.m_InitialPositionGameObject.transform.position.x;
            float y = this.m_InitialPositionGameObject.transform.position.y;
            float z = 0f;
            float w = 0f;
            // Only x and y of the world position are sent; z and w are always zero.
            Messenger<float, float, float, float>.BroadcastToAllListeners("POIPositionNotification", ref x, ref y, ref z, ref w);
        }
    }
}
