/*
 * Builds a settings screen that shows the saved login, links to web pages, dialogs and popups, and
 * offers an app-update link. On each appearance it reads the stored login file to fill the phone
 * number and button label. It then starts an Android-only server query for update information. Any
 * link that query returns is kept in a static field, which the update button later opens.
 */
using System;
using Xamarin.Forms;
using Newtonsoft.Json;
using testShell.Models;
using testShell.Coment;
using Xamarin.Essentials;
using System.Net.Http;
using System.IO;
using Rg.Plugins.Popup.Extensions;

namespace testShell.Views
{
    public partial class SheZhiPage : ContentPage
    {
        /// <summary>
        /// Static, so a link found once stays for every later instance of this page in the process;
        /// empty means no update is known.
        /// </summary>
        static string downloadUrl = "";
        BaseHttpClient clientl { get; set; }
        public SheZhiPage()
        {
            InitializeComponent();
            clientl = new BaseHttpClient();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The file's presence alone counts as logged in; its JSON supplies the phone number,
            // and the button reads switch account instead of log in.
            if (File.Exists(App.FolderPath + "/LoginUserModel.txt"))
            {
                LoginUserModel userModel = JsonConvert.DeserializeObject<LoginUserModel>(File.ReadAllText(App.FolderPath + "/LoginUserModel.txt"));
                phoneNum.Text = userModel.UPhoneNumber;
                switchAccount.Text = "切换账号";
            }
            else
            {
                switchAccount.Text = "登录";
            }
            // SelectUp is async void and not awaited, so the page shows before the reply arrives.
            SelectUp();
        }
        private async void about_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AboutPage());
        }

        private async void switchAccount_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Denglu());
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            await Browser.OpenAsync("https://www.studyhub.example");
        }

        private async void about_Clicked_1(object sender, EventArgs e)
        {
            await Browser.OpenAsync("https://www.studyhub.example/personal/suggest");
        }
        /// <summary>
        /// 检查软件更新
        /// </summary>
        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            // On non-Android devices, or before the query answers, downloadUrl is still empty and
            // the latest-version alert appears.
            if (downloadUrl != "")
            {
                await Browser.OpenAsync(downloadUrl);
            }
            else
            {
                await DisplayAlert("提示", "这是最新版本", "知道啦");
            }
        }
        /// <summary>
        /// 获取升级信息
        /// </summary>
        private async void SelectUp()
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                string strRet = await clientl.Execute(() =>
                {
                    return clientl.httpClient.GetStringAsync(App.HeadUrl + "/AndroidVer/SelectUp?id=" + App.avId.ToString());
                });
                // Null and empty replies leave downloadUrl and the button text unchanged; any
                // other text is taken as the download link.
                if (strRet != null)
                {
                    if (strRet == "")
                    {
                        return;
                    }
                    downloadUrl = strRet;
                    gengXinBt.Text = "更新版本（1）";

                }
            }
        }

        private async void Button_Clicked_2(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new UserAgreementPage());
        }

        private async void Button_Clicked_3(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new PrivacyPolicyPage());
        }
    }
}
