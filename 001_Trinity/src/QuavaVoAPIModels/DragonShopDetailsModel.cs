// The game's web API data model: reply to games/dragon/shopdetail.
namespace QuavaVoAPIModels
{
    public class DragonShopDetailsModel : EndApiResponse
    {
        public DragonShopDetail[] Details;
    }
}
