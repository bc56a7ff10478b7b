/*
 * Code-behind for a Xamarin.Forms content page whose layout comes from XAML.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace testShell.Views
{
    [DesignTimeVisible(false)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            // Builds the page's XAML-defined controls.
            InitializeComponent();
        }
    }
}
