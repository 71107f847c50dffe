// Stand-in for Xamarin.Essentials AppInfo, DeviceInfo and VersionTracking, read from Aparelho.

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
        /// <summary>Nothing reads the version history here, so nothing is kept.</summary>
        public static void Track()
        {
        }
    }
}
