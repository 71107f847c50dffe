// Stand-in for the Android device behind Xamarin.Essentials: the state the phone and the tests set.
using System;
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public static class Aparelho
    {
        /// <summary>FileSystem.AppDataDirectory.</summary>
        public static string PastaDados { get; set; } = AppContext.BaseDirectory;
        /// <summary>AppInfo.PackageName.</summary>
        public static string NomePacote { get; set; } = "br.com.exemplo.entregas";
        /// <summary>AppInfo.VersionString.</summary>
        public static string Versao { get; set; } = "1.0.0";
        public static string Modelo { get; set; } = "Aparelho stand-in";
        public static string VersaoSistema { get; set; } = "12";
        /// <summary>Connectivity.NetworkAccess is None while true.</summary>
        public static bool SemInternet { get; set; }
        /// <summary>The GPS fix; null means no fix.</summary>
        public static Location Posicao { get; set; }
        /// <summary>The postal code Geocoding returns for the position.</summary>
        public static string CepDaPosicao { get; set; }
        /// <summary>Permission class names the user refuses (e.g. "LocationWhenInUse").</summary>
        public static HashSet<string> PermissoesNegadas { get; } = new HashSet<string>();
        /// <summary>Where Launcher, Browser and the dialer say what they opened.</summary>
        public static Action<string> Mostrar { get; set; } = Console.WriteLine;
    }
}
