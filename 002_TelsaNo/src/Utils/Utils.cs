using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TelsaNo.Interface;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelsaNo.Utils
{
    /// <summary>
    /// Device checks used before network, GPS and printer work.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// True only with full internet access; callers show their own message when false.
        /// </summary>
        public bool IsConected()
        {
            return NFCe.Service.Util.Conectivity.Isconected();
        }

        public async Task<bool> CheckPermissionsLocation()
        {
            try
            {
                return await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() == PermissionStatus.Granted;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> RequestPermissionsLocation()
        {
            try
            {
                return await Permissions.RequestAsync<Permissions.LocationWhenInUse>() == PermissionStatus.Granted;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task RequestPermissionsStorage()
        {
            try
            {
                await Permissions.RequestAsync<Permissions.StorageRead>();
                await Permissions.RequestAsync<Permissions.StorageWrite>();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Asks the Android head for the Bluetooth scan/connect permissions before printers are listed.
        /// </summary>
        public async Task RequestPermissionsBluetooth()
        {
            try
            {
                await DependencyService.Get<IBluetoothPermission>().RequestBluetoothPermission();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reverse-geocodes the current GPS position; null when there is no fix.
        /// </summary>
        public async Task<IEnumerable<Placemark>> GetEnderecoCoordenadas()
        {
            try
            {
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10)), System.Threading.CancellationToken.None);
                if (location == null)
                    return null;

                return await Geocoding.GetPlacemarksAsync(location);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// True when the Sefaz status is a rejection, so the number was not used and must be voided.
        /// 1xx statuses (authorised, cancelled, voided, denied, in process) are not rejections, and
        /// denial (301-303) and duplicity/"already in the base" rejections mean the number is taken.
        /// </summary>
        public bool VerificandoNotaRejeitada(int sitCodigo)
        {
            if (sitCodigo < 200)
                return false;

            return !new List<int> { 204, 205, 206, 218, 301, 302, 303, 539 }.Contains(sitCodigo);
        }
    }
}
