/*
 * Shows a popup page built from compiled XAML; its button closes the page by popping the top popup
 * with animation.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace testShell.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserAgreementPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public UserAgreementPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Async void matches the event handler signature, so the animated pop is awaited without
        /// blocking the UI thread.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            // 关闭当前弹窗
            await Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(Navigation, true);
        }
    }
}
