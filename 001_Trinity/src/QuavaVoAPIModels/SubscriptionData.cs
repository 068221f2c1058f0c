// The game's web API data model: a subscription, kept as JSON in its user option's Data.
using System;
using Newtonsoft.Json;

namespace QuavaVoAPIModels
{
    public class SubscriptionData
    {
        public DateTime Expires;

        /// <summary>
        /// Returns null for empty or unreadable data, or throws when throwOnError.
        /// </summary>
        public static SubscriptionData Deserialize(string data, bool throwOnError)
        {
            try
            {
                return string.IsNullOrEmpty(data) ? null : JsonConvert.DeserializeObject<SubscriptionData>(data, EndApiRequest.s_JsonSettings);
            }
            catch (Exception)
            {
                if (throwOnError)
                    throw;
                return null;
            }
        }
    }
}
