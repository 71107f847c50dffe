// Stand-in for Xamarin.Essentials FileSystem: the app's data folder is Aparelho.PastaDados.
namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => Aparelho.PastaDados;
    }
}
