/*
 * Shows a test's name, price and question count and lets the user pay for it in the system browser
 * through one of two payment endpoints. The second constructor fills the labels by fetching the
 * test from the server. A payment button sets a flag, so that when the page reappears it asks the
 * server whether the purchase went through and pops itself if so or if the user declines to
 * continue.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using testShell.Coment;
using testShell.Models;
using testShell.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace testShell.Views
{
    public partial class payPage : ContentPage
    {
        /// <summary>
        /// Becomes true only after a payment page has been opened, gating the purchase check in
        /// OnAppearing.
        /// </summary>
        bool flag;
        private int Tid { get; set; }
        private int userId { get; set; }
        private BaseHttpClient clientl { get; set; }
        public payPage(int tId, int UserID, TestModel tm, int count)
        {
            Tid = tId;
            userId = UserID;
            InitializeComponent();
            testName.Text = tm.testName;
            moneySapn.Text = tm.cashMoeny;
            countQ.Text = count.ToString();
            clientl = new BaseHttpClient();
        }
        public payPage(int tId, int UserId)
        {
            userId = UserId;
            InitializeComponent();
            clientl = new BaseHttpClient();
            // Not awaited, so the labels fill in later and Tid stays 0 until the response arrives.
            GetTest(tId);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (flag)
            {
                IsOpen();
            }
        }

        public async void GetTest(int tId)
        {
            var result = await clientl.Execute(() => clientl.httpClient.GetStringAsync(App.HeadUrl + "/test/GetTestByqIdV1?tId=" + tId));
            if (result != null)
            {
                try
                {
                    // Uses the first element; an empty list or bad JSON throws into the empty
                    // catch, leaving the labels unset.
                    var data = JsonConvert.DeserializeObject<List<GouMaiTestModel>>(result)[0];
                    Tid = data.tId;
                    testName.Text = data.testName;
                    moneySapn.Text = data.cashMoeny;
                    countQ.Text = data.coun.ToString();
                }
                catch (Exception)
                {
                }
            }
        }

        private async void IsOpen()
        {
            var result = await clientl.Execute(() => clientl.httpClient.GetStringAsync(App.HeadUrl + "/OAStudy/thisIsGouMai?Uid=" + userId + "&tId=" + Tid));
            if (result != null)
            {
                // Only the exact reply "ok" counts as purchased; any other non-null reply is
                // treated as unpaid.
                if (result == "ok")
                {
                    await Navigation.PopAsync();
                }
                else
                {
                    // The accept button returns true and keeps the page open for another payment
                    // attempt; cancel returns false and pops.
                    if (!await DisplayAlert("提示", "未支付", "继续支付", "重新考虑"))
                    {
                        await Navigation.PopAsync();
                    }
                }
            }
        }

        private async void weiXin_Clicked(object sender, EventArgs e)
        {
            await Browser.OpenAsync(App.HeadUrl + "/WeiXinPay/h5pay?tId=" + Tid + "&UserID=" + userId);
            // Set after the browser opens, so returning to the app triggers IsOpen.
            flag = true;
        }

        private async void zhifubao_Clicked(object sender, EventArgs e)
        {
            await Browser.OpenAsync(App.HeadUrl + "/pay/phonePay?tId=" + Tid + "&UserID=" + userId);
            flag = true;
        }
    }
}
