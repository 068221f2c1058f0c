// The game's web API data model: the daily reward calendar, read from an option's "daily" extra.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QuavaVoAPIModels
{
    public class DailyProperties
    {
        public class DayReward
        {
            public int Count;
        }

        /// <summary>
        /// Keyed by the 1-based day number.
        /// </summary>
        public Dictionary<int, DayReward> Rewards = new Dictionary<int, DayReward>();

        /// <summary>
        /// json is {"Rewards":{"1":{"Count":..},...}}.
        /// </summary>
        public DailyProperties(string json)
        {
            if (!string.IsNullOrEmpty(json))
            {
                JsonConvert.PopulateObject(json, this);
            }
        }
    }
}
