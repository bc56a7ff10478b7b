/*
 * True only when Xamarin.Essentials reports full internet access, not local or constrained access.
 */
using Xamarin.Essentials;

namespace testShell.Coment
{
    public static class Internet
    {
        public static bool IsInternet()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }
    }
}
