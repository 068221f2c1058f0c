// The game's web API data model: reply to a tier combine, forge combine or smelt.
using System.Collections.Generic;

namespace QuavaVoAPIModels
{
    public class CombineTierResponse : EndApiResponse
    {
        public List<UserOption> UserOptions;
    }
}
