// The game's web API data model: one catalogue entry (dragon, weapon, skin, store item, achievement, stage ...).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QuavaVoAPIModels
{
    public class Option
    {
        public int OptionID;
        public int ParentOptionID;
        public string Type;
        public string Name;
        public string LongName;
        public string Description;
        public string ImageUrl;
        public string ThumbnailUrl;
        public string MetricKey;
        public string Currency;
        public string Extra;
        public Dictionary<string, string> Extras;
        public int IgcCost;
        public int PcCost;
        public int IapCost;
        public double PcSaleCost;
        public bool IsOnSale;
        public DateTime EndTime;
        public int IgcReward;
        public double PcReward;
        public double AchievementAmount;
        public int AchievementScore;
        public int MaxCount;
        public bool AutoSet;
        public bool Visible;
        public bool IsRepeatable;
        public bool UserSettable;
        public bool IsActive;

        /// <summary>
        /// Set on the client: the local user's values, the parent option and the child options.
        /// </summary>
        [JsonIgnore] public UserOption UserValues;
        [JsonIgnore] public Option Parent;
        [JsonIgnore] public Dictionary<int, Option> Children;

        public bool HasExtra(string key)
        {
            return Extras != null && Extras.ContainsKey(key);
        }

        /// <summary>
        /// null when the extra is missing.
        /// </summary>
        public string GetExtra(string key)
        {
            string value;
            return Extras != null && Extras.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// The local user's values of optionID under this option's parent (this option's own when it has none).
        /// </summary>
        public UserOption GetSiblingValues(int optionID)
        {
            if (Parent == null)
                return optionID == OptionID ? UserValues : null;

            UserOption values = null;
            if (Parent.UserValues != null && Parent.UserValues.Children != null)
                Parent.UserValues.Children.TryGetValue(optionID, out values);
            return values;
        }

        public bool IsParentUnlocked()
        {
            return Parent == null || Parent.AutoSet || (Parent.UserValues != null && Parent.UserValues.Unlocked);
        }

        public bool IsPurchasableViaIap()
        {
            return IapCost > 0;
        }

        public bool IsPurchasableViaIgc()
        {
            return IgcCost > 0;
        }

        public bool IsPurchasableViaPc()
        {
            return PcCost > 0;
        }
    }
}
