/*
 * A login page with three modes held in `type`: password login (0, the default), quick login by
 * verification code (1), and registration with a code and a password (2). The send-code handler
 * asks the server for a code and then locks its button for a 60-second countdown. The submit
 * handler calls the password endpoint in mode 0 and hands modes 1 and 2 to `YanZhengMa`, which
 * calls the code endpoint. On success, both paths write the response to LoginUserModel.txt under
 * `App.FolderPath`, broadcast it as "LoginUser" through `MessagingCenter`, and pop the page.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using testShell.Coment;
using testShell.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace testShell.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Denglu : ContentPage
    {

        /// <summary>
        /// Stays 0 until `Button_Clicked` sets 1 or `Button_Clicked_1` sets 2, and
        /// `SubmitButton_Clicked` and `YanZhengMa` branch on it.
        /// </summary>
        private int type;

        /// <summary>
        /// Shared by every request on the page: `Execute` runs the given delegate, which performs a
        /// GET through its `httpClient`.
        /// </summary>
        private BaseHttpClient clientl { get; set; }

        public Denglu()
        {
            InitializeComponent();
            this.clientl = new BaseHttpClient();
        }
        private async void SendCodeButtom_Clicked(object sender, EventArgs e)
        {
            var thisButton = sender as Button;
            // Disabled at once so repeated taps cannot fire several requests; each failure path
            // and the end of the countdown enable it again.
            thisButton.IsEnabled = false;
            string phoneNumber = this.phoneNumber.Text;
            string content = await clientl.Execute<string>(() => { return clientl.httpClient.GetStringAsync(App.HeadUrl + "/login/sendtomessage?phoneNumber=" + phoneNumber); });
            if (content != null)
            {
                // The lowercase comparison means "OK" or "Ok" also count as success.
                if (content.ToLower() == "ok")
                {
                    int ntimes = 0;
                    // The callback runs once per second, and returning true keeps the timer going.
                    // After tick 1 the label shows 59s and after tick 59 it shows 1s. On tick 60
                    // the text is restored, the button is enabled again, and returning false stops
                    // the timer.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        if ((++ntimes) == 60)
                        {
                            thisButton.Text = "发送验证码";
                            thisButton.IsEnabled = true;
                            return false;
                        }
                        else
                        {
                            thisButton.Text = "获取中" + (60 - ntimes).ToString() + "s";
                            return true;
                        }
                    });
                }
                else
                {
                    thisButton.IsEnabled = true;
                    await this.DisplayAlert(string.Empty, "验证码发送失败，请检查手机号是否正确", "知道啦");
                }
            }
            else
            {
                // A null result enables the button again without any alert.
                thisButton.IsEnabled = true;
            }

        }
        private async void SubmitButton_Clicked(object sender, EventArgs e)
        {

            if (type == 0)
            {
                string phoneNumber = this.phoneNumber.Text;
                string password = this.password.Text;
                // If either field is null, nothing happens and no message is shown.
                if (phoneNumber != null && password != null)
                {
                    string content = await clientl.Execute(() => { return clientl.httpClient.GetStringAsync(App.HeadUrl + "/login/passwordlogin?phoneNum=" + phoneNumber + "&passWord=" + Uri.EscapeDataString(password ?? string.Empty)); });
                    if (content != null)
                    {
                        // "no" means wrong credentials, and any other non-null text is taken as
                        // the logged-in user's data.
                        if (content == "no")
                        {
                            await this.DisplayAlert(string.Empty, "手机号或密码错误", "重新尝试");
                        }
                        else
                        {
                            // The data is stored, subscribers are notified, and only then does the
                            // page close.
                            File.WriteAllText(App.FolderPath + "/LoginUserModel.txt", content);
                            MessagingCenter.Send(this, "LoginUser", content);
                            await this.Navigation.PopAsync();
                        }

                    }
                }
            }
            else
            {
                // Both mode 1 and mode 2 come here.
                await YanZhengMa().ConfigureAwait(false);
            }

        }
        private async Task YanZhengMa()
        {
            string phoneNumber = this.phoneNumber.Text;
            string VerifyNum = this.VerifyNum.Text;
            string password = this.password.Text;
            // Only registration requires a password. In quick-login mode the password box is
            // hidden, and a null password is sent as an empty string through the `??` fallback
            // below.
            if (type == 2 && password == null)
            {
                await this.DisplayAlert(string.Empty, "密码不能为空","知道啦");
                return;
            }
            if (phoneNumber != null && VerifyNum != null)
            {
                string content = await clientl.Execute(() => { return clientl.httpClient.GetStringAsync(App.HeadUrl + "/login/tologin?phoneNum=" + phoneNumber + "&VerifyNum=" + VerifyNum + "&password=" + Uri.EscapeDataString(password ?? string.Empty)); });
                if (content != null)
                {
                    // "ko" asks the user to request a code first, and "no" reports a wrong code.
                    if (content == "ko")
                    {
                        await this.DisplayAlert("提示", "请点击发送验证码","知道啦");

                    }
                    else if (content == "no")
                    {
                        await this.DisplayAlert("提示", "验证码错误","知道啦");
                    }
                    else
                    {
                        // Unlike the password path, exceptions from saving, messaging or popping
                        // are caught here and shown together with the response text.
                        try
                        {
                            File.WriteAllText(App.FolderPath + "/LoginUserModel.txt", content);
                            MessagingCenter.Send(this, "LoginUser", content);
                            await this.Navigation.PopAsync();
                        }
                        catch
                        {
                            await this.DisplayAlert("抱歉", "[错误]" + content, "知道啦");
                        }
                    }
                }
                else
                {
                    // Here a null response shows an alert, unlike the password path.
                    await this.DisplayAlert(string.Empty, "登录失败，请联系客服", "知道啦");
                }

            }
            else
            {
                await this.DisplayAlert(string.Empty,"手机号和验证码不能为空","知道啦");
            }
        }
        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            await this.Navigation.PopAsync().ConfigureAwait(false);
        }

        private void Button_Clicked(object sender, EventArgs e)
        {

            // Switches to quick login: the code box and send button are shown and the password box
            // is hidden.
            type = 1;
            logInLable.Text = "\uE61D 快速登录/注册";
            this.VerifyNum.IsVisible = true;
            this.SendCodeButtom.IsVisible = true;
            this.password.IsVisible = false;
        }

        private void Button_Clicked_1(object sender, EventArgs e)
        {
            // Switches to registration, which shows all three inputs.
            type = 2;
            logInLable.Text = "\uE61D 注册";
            this.VerifyNum.IsVisible = true;
            this.SendCodeButtom.IsVisible = true;
            this.password.IsVisible = true;
        }
    }
}
