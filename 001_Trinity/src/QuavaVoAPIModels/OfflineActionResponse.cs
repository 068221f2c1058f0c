// The game's web API data model: reply to account/offlineaction (a daily game bought with an option reads as a purchase).
namespace QuavaVoAPIModels
{
    public class OfflineActionResponse : UserOptionsTransactionResponse
    {
        public double Igc;
        public int XP;
        public string MatchToken;
    }
}
