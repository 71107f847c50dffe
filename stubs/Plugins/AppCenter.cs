// Stand-in for Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes:
// starting the SDK only marks it configured; nothing is sent anywhere.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>True once Start has run.</summary>
        public static bool Configured { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            Configured = true;
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics { }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes { }
}
