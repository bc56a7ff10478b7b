using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using testShell.Coment;
namespace testShell.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AreaChoose : ContentPage
    {
        public AreaChoose(String areaName)
        {
            InitializeComponent();
            // Shows the area name passed in by the caller as the current location.
            nowWeiZhi.Text = areaName;
            GroupedView.ItemsSource= PageAreaGroup.All;
        }

        private async void GroupedView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = (e.SelectedItem as AreaModel);
            // Subscribers to "area" from AreaChoose get the chosen AreaModel before this modal
            // page closes; a selection that is not an AreaModel is sent as null.
            MessagingCenter.Send(this, "area", item);
            await Navigation.PopModalAsync();
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Closes the page without sending any area message.
            await Navigation.PopModalAsync();
        }
    }
}
