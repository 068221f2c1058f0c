// The game's web API: callback given the reply of a request (handlers cast it with "as").
namespace QuavaVoAPIModels
{
    public delegate void ResponseDelegate(object response);
}
