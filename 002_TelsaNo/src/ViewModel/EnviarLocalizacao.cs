/*
 * Reads the device GPS position and, when the user is online, logged in and connected, sends it to
 * the server with an HTTP PUT. Shared state in Global throttles and serializes calls:
 * DataUltimoEnvioLocalizacao blocks a new reading within 10 seconds of the last successful send,
 * and GpsOcupado lets only one send run at a time. The reading goes back to the caller whether or
 * not it was sent, and null comes back when a gate stops the call before the GPS is read.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TelsaNo.Models;
using TelsaNo.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelsaNo.ViewModel
{
    public class EnviarLocalizacao
    {
        CancellationTokenSource cts;
        /// <summary>
        /// One HttpClient per instance, reused for every PUT this object sends.
        /// </summary>
        HttpClient _cliente = new HttpClient();
        public EnviarLocalizacao() {}
        public async Task<Location> AtualizarLocalizacao(int second = 30)
        {
            if (!Global.PermissaoLocalizacaoOK) return null;

            TimeSpan ts = DateTime.Now - Global.DataUltimoEnvioLocalizacao;
            // With the last successful send 4 seconds ago, TotalSeconds is 4 and the call returns
            // null without reading the GPS; a failed PUT leaves the timestamp unchanged, so it
            // never holds back the next call.
            if (ts.TotalSeconds < 10) return null;

            var request = new GeolocationRequest(GeolocationAccuracy.Best);
            cts = new CancellationTokenSource();
            Location location = null;
            bool ocupou = false;

            try
            {
                cts = new CancellationTokenSource();
                location = await Geolocation.GetLocationAsync(request, cts.Token);
                if (Global.OffLine) return location;

                if (Global.IdUsuario <= 0) return location;

                // GpsOcupado stops a second call from sending while one is in flight. The finally
                // block clears it on every exit path once this call took it, including the early
                // returns below.
                if (Global.GpsOcupado) return location;
                Global.GpsOcupado = true;
                ocupou = true;

                if (location != null)
                {
                    // Only for company codes 9999 and 9998, each reading is echoed in a toast.
                    if (Global.CodEmpresa == 9999 || Global.CodEmpresa == 9998)
                        new ServicosViewModel().ExibirToast("Lat: " + location.Latitude.ToString() + "  Lon:" + location.Longitude.ToString() + "  Vel: " + location.Speed.ToString());

                    if (!new Utils.Utils().IsConected()) return location;

                    Localizar _localizacao = new Localizar();
                    // Id carries CodUsuario, while the URL below uses IdUsuario.
                    _localizacao.Id = Global.CodUsuario;
                    // The decimal point is swapped for a comma, so -23.55 is sent as "-23,55";
                    // text that the current culture already formats with a comma passes through
                    // unchanged.
                    _localizacao.Latitude = location.Latitude.ToString().Replace(".", ",");
                    _localizacao.Longitude = location.Longitude.ToString().Replace(".", ",");

                        string _uri = Global.Uri + string.Format("Usuarios/localizar/{0}", Global.IdUsuario);
                        var content = new StringContent(JsonConvert.SerializeObject(_localizacao), Encoding.UTF8, "application/json");
                        var result = await _cliente.PutAsync(_uri, content);
                        // UltimaLocalizacao is updated whatever the status code, but only a
                        // success moves the throttle timestamp.
                        if (result.IsSuccessStatusCode) Global.DataUltimoEnvioLocalizacao = DateTime.Now;
                        Global.UltimaLocalizacao = _localizacao;
                }
                else {
                    if (Global.CodEmpresa == 9999 || Global.CodEmpresa == 9998)
                        new ServicosViewModel().ExibirToast("Null");
                    return location;
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Handle not supported on device exception
                var a = fnsEx;
                await Application.Current.MainPage.DisplayAlert("Ooops!", "Ative o GPS e tente novamente!", "OK");
            }
            catch (FeatureNotEnabledException)
            {
                // Handle not enabled on device exception
            }
            catch (PermissionException pEx)
            {
                // Handle permission exception
                var a = pEx;
                await Application.Current.MainPage.DisplayAlert("Ooops!", "Ative o GPS e tente novamente!", "OK");
            }
            catch (Exception ex)
            {
                // Unable to get location
                if (ex == null) throw new ArgumentException("1 - Verifique sua conexão com Internet e tente novamente.\n2 - Desative e Ative o GPS.");
                else return location;
            }
            finally
            {
                if (ocupou)
                    Global.GpsOcupado = false;
            }

            return location;
        }
    }
}
