/*
 * Configures global app settings at construction and chooses the first page from a saved session.
 * The constructor sets white-label branding from the package name, resets feature flags and
 * endpoint defaults on Global, discards two older saved-user keys and, when the current key
 * exists, deserializes it into UsuarioLogado and copies its fields into Global. The main or
 * offline sales page opens only when the saved app version matches and the user was logged in;
 * otherwise the login page opens. Push notifications are set up after the page is chosen, and
 * OnStart then starts analytics, asks for permissions and schedules a repeating location upload.
 */
using System;
using TelsaNo.Views;
using System.Threading.Tasks;
using TelsaNo.Utils;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelsaNo.Models;
using System.Collections.Generic;
using OneSignalSDK.Xamarin;
using Xamarin.Essentials;
using DalteLix.Fiscal.Util;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using TelsaNo.NFCe.DAL;
using System.IO;
using SkiaSharp;
using TelsaNo.ViewModel;

namespace TelsaNo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        private static DataBase database;

        public App()
        {
            // Loads the XAML resources first, so the corFundo override below replaces the loaded
            // value instead of being replaced by it.
            InitializeComponent();
            // Only this package name gets the alternate company name and colour; every other
            // package leaves corFundo unchanged.
            if (AppInfo.PackageName == "br.com.parceiroexemplo.entregas")
            {
                Global.NomeEmpresaWhiteLabel = "Parceiro Exemplo";
                Current.Resources["corFundo"] = Color.FromHex("#1aaf91");
            }
            else
            {
                Global.NomeEmpresaWhiteLabel = "Exemplo Software";
            }
            Global.PermissaoLocalizacaoOK = false;
            Global.DataUltimoEnvioLocalizacao = new DateTime(2021,01,01);
            Global.UsaRennonorPay = false;
            // The null-coalescing keeps an endpoint already set on Global and fills in the default
            // only when none is present; Uri below works the same way.
            Global.ShiPayEndPoint = Global.ShiPayEndPoint ?? "https://api.shipay.com.br/";
            Global.AppEntrega = true;
            Global.UsaNFCe = false;
            Global.UsaNFe = false;
            Global.UsaBoleto = false;
            Global.TipoImpressora = EnumeradoresU.Impressora.Epson;
            // An empty string stands in for a missing version, so the version comparison below
            // still has a value to compare.
            Global.VersaoAPP = AppInfo.VersionString != null ? AppInfo.VersionString : "";
            Global.Uri = Global.Uri ?? "https://api.entregas.example/api/";
            // The older saved-user keys are removed so that only xUsuariov2 is ever read back.
            if (Current.Properties.ContainsKey("xUsuario"))
            {
                Current.Properties.Remove("xUsuario");
            }
            if (Current.Properties.ContainsKey("xUsuariov1"))
            {
                Current.Properties.Remove("xUsuariov1");
            }
            if (Current.Properties.ContainsKey("xUsuariov2"))
            {
                // The saved session is a JSON string of UsuarioLogado, and each field is copied
                // into Global before the start page is chosen.
                var usuario = JsonConvert.DeserializeObject<UsuarioLogado>(Current.Properties["xUsuariov2"] as string);
                Global.CodUsuario = usuario.CodUsuario;
                Global.CodEmpresa = usuario.CodEmpresa;
                Global.NomeEmpresa = usuario.NomeEmpresa;
                Global.NomeUsuario = usuario.NomeUsuario;
                Global.TipoEmpresa = usuario.TipoEmpresa;
                Global.Alteracao = 0;
                Global.OffLine = usuario.OffLine;
                Global.IdUsuario = usuario.IdUsuario;
                Global.Logado = usuario.Logado;
                Global.Senha = usuario.Senha;
                Global.Mensagem = usuario.Mensagem;
                Global.Foto = usuario.Foto;
                Global.ExigePlacaEntregador = usuario.ExigePlaca;
                Global.Placa = usuario.Placa;
                Global.CodFilial = usuario.CodFilial;
                Global.AtivarModoOffLine = usuario.AtivarModoOffLine;

                // A version change forces a fresh login even for a logged-in session, e.g. a
                // session saved by 1.2 opened in 1.3 shows Login; the Global fields copied above
                // stay set either way.
                if (Global.VersaoAPP == usuario.VersaoAPP)
                {
                    if (usuario.Logado)
                    {
                        Global.LoginAutomatico = true;
                        // AtivarModoOffLine, restored above, makes the offline sales page the root
                        // instead of the main page.
                        if (!Global.AtivarModoOffLine)
                        {
                            MainPage = new NavigationPage(new MainPageView());
                        }
                        else
                        {
                            MainPage = new NavigationPage(new VendasOfflinePage());
                        }
                        
                    }
                    else
                    {
                        MainPage = new NavigationPage(new Login());
                    }
                }
                else
                {
                    MainPage = new NavigationPage(new Login());
                }

                
            }
            else
            {
                MainPage = new NavigationPage(new Login());
                
            }

            // OneSignal initialization
            OneSignal.Default.Initialize("<ONESIGNAL_APP_ID>");
            Global.IdOneSignal = OneSignal.Default.DeviceState.userId;
            // The prompt task is started without being awaited, because a constructor cannot
            // await.
            promptForNotificationsAsync();
        }
        static async Task promptForNotificationsAsync()
        {
            await OneSignal.Default.PromptForPushNotificationsWithUserResponse(true);
        }


        /// <summary>
        /// This property is write-only, and it must be set before Database is first read, because
        /// the database path is built from Global.PathArquivosApp.
        /// </summary>
        public string PathArquivos
        {
            set { Global.PathArquivosApp = value; }
        }
        /// <summary>
        /// The file lives at PathArquivosApp/DataBase/RennonorNFCe.db3, so PathArquivos must be set
        /// before first access; with "/data/files" it opens "/data/files/DataBase/RennonorNFCe.db3".
        /// </summary>
        public static DataBase Database
        {
            get
            {
                database = null;

                if (database == null)
                {
                    database = new DataBase(System.IO.Path.Combine(Path.Combine(Global.PathArquivosApp, "DataBase"), "RennonorNFCe.db3"));
                }
                return database;
            }
        }

        protected override async void OnStart()
        {
            // Handle when your app starts

            AppCenter.Start("android=<APPCENTER_APP_SECRET>;",
                     typeof(Analytics), typeof(Crashes));

            // The location permission result is stored on Global, while the result of the storage
            // permission request is discarded.
            Global.PermissaoLocalizacaoOK = await new Utils.Utils().CheckPermissionsLocation();
            await new Utils.Utils().RequestPermissionsStorage();

            // Every 25 seconds this calls AtualizarLocalizacao with 30; returning true keeps the
            // timer repeating.
            Device.StartTimer(TimeSpan.FromSeconds(25), () =>
            {
                new EnviarLocalizacao().AtualizarLocalizacao(30);
                return true;
            });

        }

        protected override async void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
