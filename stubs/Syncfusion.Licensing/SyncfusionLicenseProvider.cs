// Compile-only stand-in for Syncfusion's licence provider, which is licensed and not served. The WPF head's call
// stays; no key is valid here, so registering one licenses nothing.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey) { }
    }
}
