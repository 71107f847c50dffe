// Stand-in for Xamarin.Essentials Geolocation and Geocoding: the fix is Aparelho.Posicao and its
// postal code Aparelho.CepDaPosicao.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Default = 0,
        Lowest = 1,
        Low = 2,
        Medium = 3,
        High = 4,
        Best = 5
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy) { DesiredAccuracy = accuracy; }

        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) : this(accuracy) { Timeout = timeout; }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    public class Location
    {
        public Location() { }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Speed { get; set; }
    }

    public class Placemark
    {
        public Location Location { get; set; }
        public string PostalCode { get; set; }
        public string CountryCode { get; set; }
    }

    public static class Geolocation
    {
        /// <summary>The current fix, or null without one; throws PermissionException when location is refused.</summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            if (Aparelho.PermissoesNegadas.Contains(nameof(Permissions.LocationWhenInUse)))
                throw new PermissionException("LocationWhenInUse permission was not granted: Denied");
            cancelToken.ThrowIfCancellationRequested();
            // Accuracy and timeout are ignored and the fix returns at once; Xamarin.Essentials
            // asks the device for a fix within the timeout.
            return Task.FromResult(Aparelho.Posicao);
        }
    }

    public static class Geocoding
    {
        /// <summary>The placemarks at a position: one, with Aparelho.CepDaPosicao, or none when unknown.</summary>
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(Location location)
        {
            if (string.IsNullOrEmpty(Aparelho.CepDaPosicao))
                return Task.FromResult(Enumerable.Empty<Placemark>());
            // CountryCode is always BR here, whatever the location; Xamarin.Essentials takes it
            // from the platform geocoder.
            IEnumerable<Placemark> lista = new[] { new Placemark { Location = location, PostalCode = Aparelho.CepDaPosicao, CountryCode = "BR" } };
            return Task.FromResult(lista);
        }
    }
}
