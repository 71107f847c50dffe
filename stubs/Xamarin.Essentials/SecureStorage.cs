// Stand-in for Xamarin.Essentials SecureStorage (the Android Keystore behind it): each key's value is a file in
// the phone's data folder, under securestorage/, apart from Application.Properties.
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static string Arquivo(string chave) => Path.Combine(Aparelho.PastaDados, "securestorage", chave);

        public static Task<string> GetAsync(string key)
        {
            return Task.FromResult(File.Exists(Arquivo(key)) ? File.ReadAllText(Arquivo(key)) : null);
        }

        public static Task SetAsync(string key, string value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Arquivo(key)));
            File.WriteAllText(Arquivo(key), value);
            return Task.CompletedTask;
        }
    }
}
