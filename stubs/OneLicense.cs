// Stand-in for the licence library: there is no licence server here, so every licence it
// loads is refused (not valid, not a trial, no support).

namespace OneLicense
{
    public class UnifiedLicense
    {
        public static UnifiedLicense Current { get; private set; }

        public static void Refresh(string productId, bool forceRefresh)
        {
            Current = new UnifiedLicense();
        }

        public bool GetLicenseIsCurrentlyValid() => false;

        public bool GetIsTrial() => false;

        public bool GetSupportIsCurrentlyValid() => false;
    }
}
