// The game's web API data model: the success / error / error_description every reply carries.
namespace QuavaVoAPIModels
{
    public class EndApiResponse
    {
        public bool success;
        public int error;
        public string error_description;

        public EndApiResponse()
        {
        }

        /// <summary>
        /// A failed reply made on the client, for example -1000 when the request got no answer.
        /// </summary>
        public EndApiResponse(int code, string description)
        {
            success = false;
            error = code;
            error_description = description;
        }
    }
}
