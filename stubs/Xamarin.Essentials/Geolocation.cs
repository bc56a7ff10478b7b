// Stand-in for Xamarin.Essentials.Geolocation: the device's position is the setting GEOLOCATION
// ("lat,lon"); with no setting the device has no location service.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Reads the setting afresh on each call and ignores the request and the cancel token, while
    /// the real Geolocation honours the requested timeout.
    /// </summary>
    public static class Geolocation
    {
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            string setting = Environment.GetEnvironmentVariable("GEOLOCATION");
            if (string.IsNullOrWhiteSpace(setting))
                throw new FeatureNotSupportedException();
            string[] parts = setting.Split(',');
            return Task.FromResult(new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)));
        }
    }

    public enum GeolocationAccuracy
    {
        Medium
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
        }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
    }

    public class PermissionException : UnauthorizedAccessException
    {
    }
}
