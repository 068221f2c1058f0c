// The game's web API data model: outcome of a local or remote load or save step.
namespace QuavaVoAPIModels
{
    public class ResponseObj
    {
        public bool Success;
        public string Message;
    }
}
