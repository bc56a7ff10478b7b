/*
 * Popup page that shows one image from the given source string and closes itself when its button
 * is clicked.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace testShell.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShowPhotoPage : PopupPage
    {
        public ShowPhotoPage(string uri)
        {
            InitializeComponent();
            // InitializeComponent must run first, since it creates showBigPhoto; the string
            // converts implicitly to an image source.
            showBigPhoto.Source =uri;
        }
         async void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            // Removes the topmost popup from the popup stack.
            await Navigation.PopPopupAsync();
        }
       
    }
    
    
}
