// Stand-in for Xamarin.Essentials.DeviceInfo and Connectivity: the device is an Android phone
// that is online.
namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public sealed class DevicePlatform
    {
        public static DevicePlatform Android { get; } = new DevicePlatform();
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public enum NetworkAccess
    {
        Internet
    }
}
