// Stand-in for Syncfusion's licence provider (Syncfusion.Licensing), which is not served here.
using System;

namespace Syncfusion.Licensing
{
    /// <summary>
    /// No key is valid here: registering one reports that on standard error, and the controls go on
    /// working as they do unlicensed.
    /// </summary>
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
            Console.Error.WriteLine("Syncfusion license: the key is not valid; the controls run unlicensed.");
        }
    }
}
