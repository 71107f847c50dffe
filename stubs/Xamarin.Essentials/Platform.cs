// Stand-in for Xamarin.Essentials' Android start (Platform.Init): Essentials takes the app's data folder
// from the Android device it runs on.
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle)
        {
            if (Dispositivo.PastaDados != null)
                Aparelho.PastaDados = Dispositivo.PastaDados;
        }
    }
}
