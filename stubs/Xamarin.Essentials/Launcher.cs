// Stand-in for Xamarin.Essentials Launcher and Browser: what Android would open (dialer, store,
// browser) is told as one line through Aparelho.Mostrar, e.g. "[abrir] tel:38912341234".
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Aparelho.Mostrar("[abrir] " + uri.OriginalString);
            return Task.CompletedTask;
        }

        public static Task<bool> TryOpenAsync(string uri)
        {
            Aparelho.Mostrar("[abrir] " + uri);
            return Task.FromResult(true);
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Aparelho.Mostrar("[abrir] " + uri);
            return Task.CompletedTask;
        }
    }
}
