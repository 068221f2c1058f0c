// Stand-in for the Wii U platform account API (WiiU.UseAccountSystem): no console, so there is no signed-in account.
namespace WiiU
{
    public class Account
    {
        public string miiName;
        public uint principalId;
        public string country;
    }

    public static class UseAccountSystem
    {
        public static Account MainAccount { get { return null; } }
    }
}
