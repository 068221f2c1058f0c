// The game's web API data model: reply to a purchase, sell-back, use or refresh.
using System.Collections.Generic;

namespace QuavaVoAPIModels
{
    public class UserOptionsTransactionResponse : EndApiResponse
    {
        public List<UserOption> UserOptions;
        public TransactionResult Transaction;
    }
}
