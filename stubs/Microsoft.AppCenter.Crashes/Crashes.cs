// Stand-in for the Microsoft.AppCenter.Crashes library, which is not served here: errors go to standard error.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// Reports handled errors; each report is written to standard error with its properties.
    /// </summary>
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Console.Error.WriteLine("TrackError: " + exception);
            if (properties == null)
                return;
            foreach (var property in properties)
                Console.Error.WriteLine("  " + property.Key + " = " + property.Value);
        }
    }
}
