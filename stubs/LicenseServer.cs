// Stand-in for the licence server the Licensing dialog asks. The server can't be had here; this
// one refuses every key.
namespace Tornevan.Licensing
{
    public static class LicenseServer
    {
        public static bool Accepts(string key)
        {
            return false;
        }
    }
}
