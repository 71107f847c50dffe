using Acr.UserDialogs;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Matcha.BackgroundService;
using TelsaNo.Droid.Bluetooth;
using TelsaNo.Interface;
using TelsaNo.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelsaNo.Droid
{
    [Activity(Label = "TelsaNo", Icon = "@drawable/icon", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            UserDialogs.Init(this);

            DependencyService.Register<IBluetoothPermission, IBluetoothPermissionDroid>();
            BackgroundAggregatorService.Add(() => new PeriodicWebCall(30));
            BackgroundAggregatorService.StartBackgroundService();
            Global.VersaoSDKAndroid = (int)Build.VERSION.SdkInt;

            LoadApplication(new App { PathArquivos = FileSystem.AppDataDirectory });
        }
    }
}
