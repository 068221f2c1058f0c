// The kinds of social request the send-request menu can send; the values are their option IDs (as Constants.Requests).
namespace QuavaVo.Request
{
    public enum Type
    {
        IgcGift = 105,
        EndorsementRequest = 174,
        FriendInvite = 175,
        EndorsementGift = 176,
        IgcRequest = 177,
        ForgeElement = 4349
    }
}
