// The game's web API data model: a player report sent to metrics/dragon/playerreport.
namespace QuavaVoAPIModels
{
    public class PlayerReportData
    {
        public long? ReportedEndAccountID;
        public long? MatchID;
        public long? SessionID;
        public short? Subtype;
        public byte Type;
        public string Message;
    }
}
