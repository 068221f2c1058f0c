// The game's web API data model: reply to account/create.
namespace QuavaVoAPIModels
{
    public class AccountCreateResponse : EndApiResponse
    {
        public long EndAccountID;
        public TransactionResult Transaction;
    }
}
