// The game's web API data model: reply to forge/getforgeloadout.
namespace QuavaVoAPIModels
{
    public class GetForgeLoadoutResponse : EndApiResponse
    {
    }
}
