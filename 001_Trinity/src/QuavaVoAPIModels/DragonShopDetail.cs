// The game's web API data model: shop text of a dragon or weapon; SubDetails hold its loadouts.
namespace QuavaVoAPIModels
{
    public class DragonShopDetail
    {
        public int OptionID;
        public string Name;
        public string NamePart;
        public string Role;
        public string ImageUrl;
        public string ShortDescription;
        public DragonShopDetail[] SubDetails;
    }
}
