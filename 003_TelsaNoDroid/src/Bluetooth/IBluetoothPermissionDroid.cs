/*
 * Requests Android Bluetooth scan and connect permissions through Xamarin.Essentials and reports
 * the outcome as a bool via IBluetoothPermission. RequestBluetoothPermission passes the
 * BTPermission type, declared in the second namespace, to RequestAsync, so BTPermission's
 * RequiredPermissions list decides what the user is asked for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelsaNo.Interface;
using TesteImpressao.Droid;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelsaNo.Droid.Bluetooth
{
    public class IBluetoothPermissionDroid : IBluetoothPermission
    {
        public async System.Threading.Tasks.Task<bool> RequestBluetoothPermission()
        {
           // The permission status returned by RequestAsync is passed on, so callers get
           // true only when the user granted access.
           var status = await Xamarin.Essentials.Permissions.RequestAsync<TesteImpressao.Droid.BTPermission>();
            return status == Xamarin.Essentials.PermissionStatus.Granted;
        }
    }
}

namespace TesteImpressao.Droid
{
    public class BTPermission: Xamarin.Essentials.Permissions.BasePlatformPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
        {
            get
            {
              List<(string androidPermission, bool isRuntime)> result = new List<(string androidPermission, bool isRuntime)>();
              // Both entries are marked as runtime permissions, so Xamarin.Essentials prompts for
              // them at run time instead of relying on the manifest alone.
              result.Add((global::Android.Manifest.Permission.BluetoothScan, true));
              result.Add((global::Android.Manifest.Permission.BluetoothConnect, true));

              return result.ToArray();
            }
        }
    } 
}
