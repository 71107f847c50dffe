// The phone (stand-in for an Android device running the app): its options, from the command line or a test.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace TelsaNo.Phone
{
    public sealed class Opcoes
    {
        /// <summary>The phone's data folder: Application.Properties, SQLite and files live there.</summary>
        public string PastaDados { get; set; }

        /// <summary>Base address of the stand-in server; every address setting of the app points there.</summary>
        public string Servidor { get; set; }

        /// <summary>The stand-in server's SMTP port (its log says which one it took).</summary>
        public int PortaSmtp { get; set; } = 2525;

        public List<string> Impressoras { get; set; } = new List<string>();

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public string Cep { get; set; }

        public bool SemInternet { get; set; }

        public List<string> PermissoesNegadas { get; set; } = new List<string>();

        /// <summary>The app's Android head; the phone launches its [Activity(MainLauncher = true)].</summary>
        public Assembly Aplicativo { get; set; }

        public static Opcoes Ler(string[] args)
        {
            var opcoes = new Opcoes();
            for (int i = 0; i < args.Length; i++)
            {
                string valor = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--data": opcoes.PastaDados = valor; i++; break;
                    case "--server": opcoes.Servidor = valor; i++; break;
                    case "--smtp-port": opcoes.PortaSmtp = int.Parse(valor); i++; break;
                    case "--printers": opcoes.Impressoras = Lista(valor); i++; break;
                    case "--gps":
                        var partes = (valor ?? "").Split(',');
                        opcoes.Latitude = double.Parse(partes[0], CultureInfo.InvariantCulture);
                        opcoes.Longitude = double.Parse(partes[1], CultureInfo.InvariantCulture);
                        opcoes.Cep = partes.Length > 2 ? partes[2] : null;
                        i++;
                        break;
                    case "--offline": opcoes.SemInternet = true; break;
                    case "--deny": opcoes.PermissoesNegadas = Lista(valor); i++; break;
                    default: throw new ArgumentException("Opção desconhecida: " + args[i]);
                }
            }
            return opcoes;
        }

        static List<string> Lista(string valor) =>
            (valor ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
    }
}
