// The game's web API data model: a store purchase to finalize through iap/finalize.
using System;

namespace QuavaVoAPIModels
{
    public class IapFinalizeRequest
    {
        public string OrderID;
        public int OptionID;
        public string Data;
        public DateTime? Timestamp;
    }
}
