// Stand-in for the Syncfusion.Licensing package, which NuGet does not serve here: it keeps the
// registered key and unlocks nothing.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        private static string ms_strLicenseKey;

        public static void RegisterLicense(string licenseKey)
        {
            ms_strLicenseKey = licenseKey;
        }
    }
}
