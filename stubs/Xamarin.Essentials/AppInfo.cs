// Stand-in for Xamarin.Essentials AppInfo, DeviceInfo and VersionTracking, read from Aparelho.
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string PackageName => Aparelho.NomePacote;
        public static string VersionString => Aparelho.Versao;
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static string Model => Aparelho.Modelo;
        public static string VersionString => Aparelho.VersaoSistema;
    }

    public readonly struct DevicePlatform
    {
        readonly string _nome;

        DevicePlatform(string nome) { _nome = nome; }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public override string ToString() => _nome ?? "";
    }

    public static class VersionTracking
    {
        static readonly List<string> _versoes = new List<string>();

        /// <summary>Records the running version in the version history.</summary>
        public static void Track()
        {
            if (!_versoes.Contains(AppInfo.VersionString))
                _versoes.Add(AppInfo.VersionString);
        }
    }
}
