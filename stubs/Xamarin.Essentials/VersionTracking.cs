// Stand-in for the device side of Xamarin.Essentials (the served package is, off a phone, a
// reference assembly whose every call throws): the installed app's version, which on this
// stand-in phone is the version of the program that runs the app.
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        private static string ms_strCurrentVersion;

        public static void Track()
        {
            ms_strCurrentVersion = ReadVersion();
        }

        public static string CurrentVersion => ms_strCurrentVersion ?? ReadVersion();

        private static string ReadVersion()
        {
            Assembly asmEntry = Assembly.GetEntryAssembly();
            return asmEntry?.GetName().Version?.ToString() ?? string.Empty;
        }
    }
}
