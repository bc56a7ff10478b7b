// Stand-in for Xamarin.Essentials.Browser: there is no browser here, so the address it would open
// is printed, and Opened tells the host, which shows the browser until the user comes back.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Browser
    {
        public static event Action<string> Opened;

        public static Task OpenAsync(string uri)
        {
            Console.WriteLine("[浏览器] " + uri);
            Opened?.Invoke(uri);
            return Task.CompletedTask;
        }
    }
}
