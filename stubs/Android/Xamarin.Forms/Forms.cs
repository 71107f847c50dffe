// Stand-in for Xamarin.Forms' Android platform start (Xamarin.Forms.Forms.Init in Xamarin.Forms.Platform.Android):
// puts the platform services, the system resources provider and the Application.Properties store in place.
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices(Looper.MainLooper);
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            DependencyService.Register<IDeserializer, Deserializer>();
            IsInitialized = true;
        }
    }
}
