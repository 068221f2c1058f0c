// The game's web API data model: reply to game.
using System;
using System.Collections.Generic;

namespace QuavaVoAPIModels
{
    public class GameInfoResponse : EndApiResponse
    {
        public GameRecord GameInfo;
        public List<GameLevel> Levels;
        public List<GameLevel> MasteryLevels;
        public DateTime ServerUTCTime;
    }
}
