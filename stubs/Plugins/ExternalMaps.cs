// Stand-in for Xam.Plugin.ExternalMaps: navigation opens the maps app with the address, told as one
// line through Aparelho.Mostrar ("[abrir] geo:0,0?q=...").
using System.Threading.Tasks;
using Plugin.ExternalMaps.Abstractions;
using Xamarin.Essentials;

namespace Plugin.ExternalMaps.Abstractions
{
    public enum NavigationType
    {
        Default,
        Walking,
        Driving
    }

    public interface IExternalMaps
    {
        Task<bool> NavigateTo(string name, string street, string city, string state, string zip, string country, string countryCode, NavigationType navigationType = NavigationType.Default);
    }
}

namespace Plugin.ExternalMaps
{
    public static class CrossExternalMaps
    {
        public static IExternalMaps Current { get; } = new MapasAparelho();

        class MapasAparelho : IExternalMaps
        {
            public Task<bool> NavigateTo(string name, string street, string city, string state, string zip, string country, string countryCode, NavigationType navigationType = NavigationType.Default)
            {
                // Only a line is shown and true is returned; unlike the plugin, which starts a
                // maps app, nothing is launched here, and navigationType and countryCode are
                // ignored.
                Aparelho.Mostrar($"[abrir] geo:0,0?q={street} {city} {state} {zip} {country} ({name})");
                return Task.FromResult(true);
            }
        }
    }
}
