// Stand-in for Rg.Plugins.Popup (not served here): a popup is a plain page that the host shows
// over the current page while it is on the popup stack.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}
