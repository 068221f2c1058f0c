// The game's web API data model: which parts of an account a load asks for.
namespace QuavaVoAPIModels
{
    public class LoadAccountFlags
    {
        public bool Options;
        public bool Masteries;
        public bool Appointments;
        public bool RecentRequests;
        public bool StreamLockouts;
        public bool Disciplines;
        public bool ForgeLoadouts;
        public PlatformExtraInfo.Platform Platform = PlatformExtraInfo.Platform.UNKNOWN;

        public LoadAccountFlags()
        {
        }

        /// <summary>
        /// forceLocal asks for everything the local user needs; forge loadouts only when doForgeLoadoutLoad.
        /// </summary>
        public LoadAccountFlags(bool forceLocal, bool doForgeLoadoutLoad)
        {
            Options = Masteries = Appointments = RecentRequests = StreamLockouts = Disciplines = forceLocal;
            ForgeLoadouts = doForgeLoadoutLoad;
        }
    }
}
