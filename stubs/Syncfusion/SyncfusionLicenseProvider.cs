// Stand-in for Syncfusion.Licensing's SyncfusionLicenseProvider: the licence check, kept in force.
namespace Syncfusion.Licensing
{
    /// <summary>
    /// Checking a key needs Syncfusion's licensing, which is not to be had here, so every key is
    /// refused and no valid licence is ever registered; Syncfusion controls then show their
    /// unlicensed notice.
    /// </summary>
    public static class SyncfusionLicenseProvider
    {
        internal static bool IsLicensed { get; private set; }

        public static void RegisterLicense(string key)
        {
            IsLicensed = false;
        }
    }
}
