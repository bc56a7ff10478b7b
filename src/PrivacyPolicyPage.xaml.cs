/*
 * Popup page whose Button_Clicked handler pops the topmost popup, closing it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace testShell.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPolicyPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public PrivacyPolicyPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The pop is animated, because the second argument is true.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            // 关闭当前弹窗
            await Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(Navigation, true);
        }
    }
}
