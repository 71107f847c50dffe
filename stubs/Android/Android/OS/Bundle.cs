// Stand-in for Android.OS.Bundle (the saved instance state handed to OnCreate) and Build.VERSION.
namespace Android.OS
{
    public sealed class Bundle
    {
    }

    public enum BuildVersionCodes
    {
        Tiramisu = 33
    }

    public static class Build
    {
        public static class VERSION
        {
            // The API level the head was built for (the designer files come from Xamarin.Android 13.2, API 33).
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    // Not an Android type: where the stand-in keeps the app's private storage (Context.FilesDir on Android).
    // The phone sets it from its --data option.
    public static class Dispositivo
    {
        public static string PastaDados { get; set; }
    }
}
