// The game's web API data model: the game's settings from game (CDN paths, language file, platform settings).
namespace QuavaVoAPIModels
{
    public class GameRecord
    {
        public class PlatformRecord
        {
            public string SceneBundle;
            public string MPServerIP;
        }

        public int GameID;
        public string CdnPath;
        public string SecureCdnPath;
        public string LanguageFile;
        public PlatformRecord PlatformSettings;
    }
}
