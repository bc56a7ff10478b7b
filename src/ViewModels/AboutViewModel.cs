/*
 * Exposes OpenWebCommand, which opens a fixed web page; the command returns before the browser
 * call completes.
 */
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace testShell.ViewModels
{
    public class AboutViewModel
    {
        public AboutViewModel()
        {
            OpenWebCommand = new Command(async () => await Browser.OpenAsync("https://www.exam-site.example"));
        }

        public ICommand OpenWebCommand { get; }
    }
}
