// The phone's settings (stand-in for the device and its installed app): data folder, package name and
// version from the head's AndroidManifest.xml, network, GPS, refused permissions, paired printers, and the
// app's server addresses pointed at the stand-in server.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.OS;
using InTheHand.Net.Sockets;
using Xamarin.Essentials;

namespace TelsaNo.Phone
{
    public sealed partial class Telefone
    {
        public const string ServidorPadrao = "http://127.0.0.1:5080";

        void Configurar(Opcoes opcoes)
        {
            var aplicativo = opcoes.Aplicativo ?? (opcoes.Aplicativo = Assembly.Load("TelsaNo.Droid"));

            // Each start is a new app process: the app-wide state (Global) starts as the app declares it.
            var global = typeof(Models.Global);
            foreach (var campo in global.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                campo.SetValue(null, campo.FieldType.IsValueType ? Activator.CreateInstance(campo.FieldType) : null);
            global.TypeInitializer?.Invoke(null, null);

            var pasta = Path.GetFullPath(opcoes.PastaDados ?? Path.Combine(Path.GetTempPath(), "TelsaNo-telefone"));
            Directory.CreateDirectory(pasta);
            Dispositivo.PastaDados = pasta;
            Aparelho.PastaDados = pasta;

            using (var manifesto = aplicativo.GetManifestResourceStream("AndroidManifest.xml"))
            {
                if (manifesto != null)
                {
                    XNamespace android = "http://schemas.android.com/apk/res/android";
                    var raiz = XDocument.Load(manifesto).Root;
                    Aparelho.NomePacote = (string)raiz.Attribute("package");
                    Aparelho.Versao = (string)raiz.Attribute(android + "versionName");
                }
            }

            // A Brazilian phone: numbers, dates and money in pt-BR, as the app and the library expect.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("pt-BR");

            Aparelho.SemInternet = opcoes.SemInternet;
            Aparelho.Posicao = opcoes.Latitude.HasValue && opcoes.Longitude.HasValue
                ? new Location(opcoes.Latitude.Value, opcoes.Longitude.Value)
                : null;
            Aparelho.CepDaPosicao = opcoes.Cep;
            Aparelho.PermissoesNegadas.Clear();
            foreach (var permissao in opcoes.PermissoesNegadas)
                Aparelho.PermissoesNegadas.Add(permissao);
            Aparelho.Mostrar = Escrever;

            DispositivosSimulados.Pareados = opcoes.Impressoras.ToList();
            DispositivosSimulados.PastaCaptura = Path.Combine(pasta, "impressoras");

            ApontarServidor((opcoes.Servidor ?? ServidorPadrao).TrimEnd('/'), opcoes.PortaSmtp);
        }

        static void ApontarServidor(string servidor, int portaSmtp)
        {
            Models.Global.Uri = servidor + "/api/";
            Models.Global.UriMobileApi = servidor + "/mobileapi/";
            Models.Global.UriViaCep = servidor + "/viacep/";
            Models.Global.UriTabelaIBPT = servidor + "/ibpt/";
            Models.Global.ShiPayEndPoint = servidor + "/shipay/";
            Models.Global.SmtpHost = "127.0.0.1";
            Models.Global.SmtpPorta = portaSmtp;
            DalteLix.Fiscal.Integrador.IntegracaoS.UrlProducao = servidor + "/invoicy/arecepcao.aspx?wsdl";
            DalteLix.Fiscal.Integrador.IntegracaoS.UrlHomologacao = servidor + "/invoicy/arecepcao.aspx?wsdl";
        }
    }
}
