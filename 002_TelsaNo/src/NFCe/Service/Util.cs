/*
 * Collects static helpers used by the NFC-e screens: a connectivity check, a loading overlay and
 * toast through Acr.UserDialogs, Json.NET serialize and deserialize wrappers, slicing of the
 * 44-character access key, and two file downloads. Both download methods rethrow any exception to
 * the caller. DownLoadTabelaIBPT shows the overlay itself and hides it in finally, so the overlay
 * is removed even when the download fails.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using InTheHand.Net;
using InTheHand.Net.Sockets;
using InTheHand.Net.Bluetooth;
using Xamarin.Essentials;
using Xamarin.Forms;
using TelsaNo.Models;
using Newtonsoft.Json;

namespace TelsaNo.NFCe.Service
{
    public static class Util
    {
        public static class Conectivity
        {
            /// <summary>
            /// Returns true only for NetworkAccess.Internet; ConstrainedInternet, Local, None and
            /// Unknown all give false.
            /// </summary>
            public static bool Isconected()
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public static class ExibirDialog
        {
            /// <summary>
            /// Shows "Aguarde" when no message is passed; every call should be paired with Hide.
            /// </summary>
            public static void Show(string msg = "Aguarde")
            {
                UserDialogs.Instance.ShowLoading(msg);
            }

            public static void Hide()
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        public static void ExibirToast(string msg)
        { 
            ToastConfig toastMessage = new ToastConfig(msg);
            // Toast stays for 2000 ms over a blue-grey background.
            toastMessage.SetDuration(2000);
            // UserDialogs takes a System.Drawing.Color, so the Xamarin.Forms colour is cast to it.
            toastMessage.SetBackgroundColor((System.Drawing.Color)Color.FromRgb(96, 125, 139));
            UserDialogs.Instance.Toast(toastMessage);
        }

        public static string SerializarObj(Object T)
        {
            try
            {                
                return JsonConvert.SerializeObject(T);
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace, so callers see the Json.NET
                // exception unchanged.
                throw;
            }
        }

        /// <summary>
        /// Typed as Object even though it deserializes to T, so callers must cast the result.
        /// </summary>
        public static Object DeserializarObj<T>(string context)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(context);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the 3-character series at positions 22 to 24 of a 44-character access key, leading
        /// zeros kept, so "001" stays "001"; any other length gives "1", and a null key throws.
        /// </summary>
        public static string RetornarNumeroSerie(string chave){
            string serie = "1";
            if (chave.Length == 44)
            {
                serie = chave.Substring(22, 3);
            }
            return serie;
        }

        /// <summary>
        /// Reads the 9-character number at positions 25 to 33 of a 44-character key; any other
        /// length yields an empty string.
        /// </summary>
        public static string RetornarNumeroNFCe(string chave){
            string numero = "";
            if (chave.Length == 44)
            {
                numero = chave.Substring(25, 9);
            }
            return numero;
        }

        public static async Task DownLoadTabelaIBPT(string uf = "MG")
        {
            try
            {
                Util.ExibirDialog.Show($"Baixando Tabela IBPT {uf}.");
                // WebClient.DownloadFile blocks, so it runs on a pool thread to keep the UI free
                // while the overlay is shown.
                await Task.Run(() =>
                {
                    string url = $"{Global.UriTabelaIBPT}arquivos/TabelaIBPT{uf}.csv";
                    // The file name does not include the state, so downloading another state's
                    // table overwrites the previous one.
                    string saveTo = Path.Combine(Global.PathArquivosApp, "TabelaIBPT.csv");
                    WebClient wc = new WebClient();
                    wc.DownloadFile(url, saveTo);
                });
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs on success and failure alike, so the overlay opened above never stays on
                // screen.
                Util.ExibirDialog.Hide();
            }
        }

        public static async Task DownLoadArquivos(string origem, string destino, string nomeArquivo)
        {
            try
            {
                string caminhoComNomeArquivo = Path.Combine(destino, nomeArquivo);

                HttpClient client = new HttpClient();
                // Large files get up to ten minutes before the request is cancelled with an
                // exception.
                client.Timeout = TimeSpan.FromMinutes(10);
                Byte[] bResult = null;

                HttpResponseMessage response = await client.GetAsync(origem);
                // A non-success status writes nothing and returns normally, so the caller gets no
                // error.
                if (response.IsSuccessStatusCode)
                {
                    var streamToReadFrom = await response.Content.ReadAsStreamAsync();
                    using (MemoryStream ms = new MemoryStream())
                    {
                        await streamToReadFrom.CopyToAsync(ms);
                        // The whole body is buffered in memory before writing, so file size is
                        // bounded by available memory.
                        bResult = ms.ToArray();
                    }

                    // Overwrites any existing file with the same name in destino.
                    File.WriteAllBytes(caminhoComNomeArquivo, bResult);
                }

            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
