// Stand-in for the licence service behind BraleTro.License.LicenseManager, which can't be had here:
// it refuses every key and changes nothing.
namespace BraleTro.License
{
    public class LicenseManager
    {
        public static bool SetLicenseKey(string licenseKey, out string desc, string domain)
        {
            desc = "License key refused for domain : " + domain;
            return false;
        }
    }
}
