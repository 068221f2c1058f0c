// The game's web API data model: a user's state of one option (count, unlock, progress, JSON Data).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QuavaVoAPIModels
{
    public class UserOption
    {
        /// <summary>
        /// Progress values with a meaning of their own, below any real progress (which counts up from 0).
        /// </summary>
        public static float s_ProgressCompleted = -1f;
        public static float s_ProgressPurchased = -2f;
        public static float s_ProgressUsed = -3f;

        public enum EUnlockSource
        {
            Game
        }

        public int OptionID;
        public int ParentOptionID;
        public int Count;
        public float Progress;
        public bool Unlocked;
        public string Data;
        public DateTime DateObtained;
        public Dictionary<int, UserOption> Children;
        public bool Dirty;
        [JsonIgnore] public UserOption Parent;

        public UserOption()
        {
        }

        public UserOption(int optionID)
        {
            OptionID = optionID;
        }

        public UserOption(UserOption other)
        {
            OptionID = other.OptionID;
            ParentOptionID = other.ParentOptionID;
            Count = other.Count;
            Progress = other.Progress;
            Unlocked = other.Unlocked;
            Data = other.Data;
            DateObtained = other.DateObtained;
            Children = other.Children;
            Parent = other.Parent;
            Dirty = other.Dirty;
        }

        /// <summary>
        /// The child with optionID, or null.
        /// </summary>
        public UserOption GetChild(int optionID)
        {
            UserOption child = null;
            if (Children != null)
                Children.TryGetValue(optionID, out child);
            return child;
        }

        /// <summary>
        /// Data read as JSON, or null when there is none or it does not parse.
        /// </summary>
        public T DeserializeData<T>() where T : class
        {
            try
            {
                return string.IsNullOrEmpty(Data) ? null : JsonConvert.DeserializeObject<T>(Data, EndApiRequest.s_JsonSettings);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
