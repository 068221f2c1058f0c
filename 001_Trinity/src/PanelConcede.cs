/*
 * Shows a surrender vote during a match. The panel appears when a vote starts, shows live tallies
 * and the result, and removes itself 5 seconds after the vote ends. _IsActive tracks whether the
 * panel is brought in, so SetActive only calls BringIn or Dismiss on a real change. The vote
 * buttons broadcast the local choice and hide the voting controls.
 */
using UnityEngine;

public class PanelConcede : PanelUtility {
    public bool _ActiveAtStart;
    public SpriteText _Details;
    public SpriteText _VotesFor;
    public SpriteText _VotesAgainst;
    public SpriteText _VotesUndecided;
    public GameObject[] _ObjectsVisibleWhenVoting;
    public GameObject[] _ObjectsVisibleWhenNotVoting;
    protected bool _IsActive;
    public PanelConcede() {
    }
    public override void OnEnable() {
        Messenger<bool>.AddListener(base.gameObject, "ConcedeInitiated", new Callback<bool>(OnConcedeInitiated));
        Messenger<int, int, int>.AddListener(base.gameObject, "ConcedeStatus", new Callback<int, int, int>(OnConcedeStatus));
        Messenger<bool, bool>.AddListener(base.gameObject, "ConcedeFinish", new Callback<bool, bool>(OnConcedeFinish));
        base.OnEnable();
    }
    public override void OnDisable() {
        Messenger<bool>.RemoveListener(base.gameObject, "ConcedeInitiated", new Callback<bool>(OnConcedeInitiated));
        Messenger<int, int, int>.RemoveListener(base.gameObject, "ConcedeStatus", new Callback<int, int, int>(OnConcedeStatus));
        Messenger<bool, bool>.RemoveListener(base.gameObject, "ConcedeFinish", new Callback<bool, bool>(OnConcedeFinish));
        base.OnDisable();
    }
    /// <summary>
    /// _IsActive must reflect the starting state before the base setup runs, or the first SetActive
    /// could skip a needed BringIn or Dismiss.
    /// </summary>
    public override void Start() {
        _IsActive = _ActiveAtStart;
        base.Start();
    }
    public void OnVoteAccept() {
        bool arg = true;
        Messenger<bool>.BroadcastToAllListeners("SendConcedeVote", ref arg);
        ShowVotingObjects(false);
    }
    public void OnVoteDeny() {
        bool arg = false;
        Messenger<bool>.BroadcastToAllListeners("SendConcedeVote", ref arg);
        ShowVotingObjects(false);
    }
    /// <summary>
    /// A pending RemovePanel is cancelled first, so a vote started within 5 seconds of the last one
    /// ending isn't dismissed by the old timer.
    /// </summary>
    public void SetActive(bool active) {
        CancelInvoke("RemovePanel");
        if (_IsActive != active) {
            _IsActive = active;
            if (active) {
                m_MyUIPanel.BringIn();
            } else {
                m_MyUIPanel.Dismiss();
            }
        }
    }
    public void RemovePanel() {
        SetActive(false);
    }
    /// <summary>
    /// The two object groups are opposites: voting controls show when votingEnabled is true, and
    /// the not-voting objects show when it is false.
    /// </summary>
    public void ShowVotingObjects(bool votingEnabled) {
        for (int i = 0; i < _ObjectsVisibleWhenVoting.Length; i++) {
            Utilities.HideParentAndChildrenButtonsSpritesAndText(_ObjectsVisibleWhenVoting[i], !votingEnabled);
        }
        for (int j = 0; j < _ObjectsVisibleWhenNotVoting.Length; j++) {
            Utilities.HideParentAndChildrenButtonsSpritesAndText(_ObjectsVisibleWhenNotVoting[j], votingEnabled);
        }
    }
    public void OnConcedeInitiated(ref bool isLocalTeam) {
        string text;
        if (isLocalTeam) {
            text = "Your Team started a vote to Surrender";
        } else {
            text = "Enemy Team started a vote to Surrender";
        }
        Utilities.UpdateTextOnParentAndChildren(_Details, text, false);
        // Only the team that started the vote gets the vote controls. The other team sees the
        // not-voting objects.
        ShowVotingObjects(isLocalTeam);
        SetActive(true);
    }
    public void OnConcedeStatus(ref int votesFor, ref int votesAgainst, ref int undecided) {
        Utilities.UpdateTextOnParentAndChildren(_VotesFor, votesFor.ToString(), false);
        Utilities.UpdateTextOnParentAndChildren(_VotesAgainst, votesAgainst.ToString(), false);
        Utilities.UpdateTextOnParentAndChildren(_VotesUndecided, undecided.ToString(), false);
    }
    public void OnConcedeFinish(ref bool isLocalTeam, ref bool concedePassed) {
        ShowVotingObjects(false);
        string text;
        if (concedePassed) {
            if (isLocalTeam) {
                text = "The vote passed. Defeat imminent...";
            } else {
                text = "The vote passed. Victory is yours!";
            }
        } else {
            text = "The vote failed. Game on!";
        }
        Utilities.UpdateTextOnParentAndChildren(_Details, text, false);
        // The result stays on screen for 5 seconds before RemovePanel dismisses the panel.
        Invoke("RemovePanel", 5f);
    }
}
