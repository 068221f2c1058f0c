// The game's web API data model: a ban, mute or cheater mark on an account.
using System;

namespace QuavaVoAPIModels
{
    public class UserDiscipline
    {
        /// <summary>
        /// The values the game sends as DisciplineAction (2 banned, 3 muted).
        /// </summary>
        public enum Action : byte
        {
            HARD_BANNED = 1,
            SOFT_BANNED = 2,
            MUTED = 3,
            CHEATER = 4
        }

        public byte DisciplineAction;
        public DateTime DisciplineEndDate;
        public string DisciplineMessage;
    }
}
