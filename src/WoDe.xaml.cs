/*
 * Shows the signed-in user's profile and their question banks, or a login prompt when no user is
 * known. The user comes either from a JSON file under App.FolderPath, read in OnAppearing, or from
 * a LoginUser message sent by Denglu. Both routes pass through loadUserModel, which sets the
 * static UserID. GetListData then fetches the banks for that UserID into myTest and marks the one
 * whose tId matches OAStudy.tId. Tapping a bank stores its tId and navigates to the study view.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using testShell.Coment;
using testShell.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace testShell.Views
{
    public partial class WoDe : ContentPage
    {
        BaseHttpClient clientl { get; set; }
        /// <summary>
        /// Static, so the loaded user outlives any one instance of this page; 0 means no user has
        /// been loaded yet.
        /// </summary>
        static int UserID;
        private LoginUserModel LoginUserModel;

        /// <summary>
        /// Bound through BindingContext = this, and refilled in place by GetListData so the bound
        /// list sees each change.
        /// </summary>
        public ObservableCollection<MyTestModel> myTest { get; set; }
        public WoDe()
        {
            InitializeComponent();
            myTest = new ObservableCollection<MyTestModel>();
            this.BindingContext = this;
            clientl = new BaseHttpClient();
            // Denglu sends the logged-in user as a JSON string, and this switches the panels at
            // once; the list itself loads on the next OnAppearing, since UserID is then nonzero.
            MessagingCenter.Subscribe<Denglu,string>(this, "LoginUser", (Denglu obj,string item) => {
                LoginUserModel = JsonConvert.DeserializeObject<LoginUserModel>(item);
                loadUserModel(LoginUserModel);
                NoLogIn.IsVisible = false;
                logIn.IsVisible = true;
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // With no user in memory, fall back to the saved login file; if that file is absent,
            // show the login prompt.
            if (UserID == 0)
            {
                if (File.Exists(App.FolderPath + "/LoginUserModel.txt"))
                {
                    LoginUserModel = JsonConvert.DeserializeObject<LoginUserModel>(File.ReadAllText(App.FolderPath + "/LoginUserModel.txt"));
                    loadUserModel(LoginUserModel);
                    GetListData();
                    NoLogIn.IsVisible = false;
                    logIn.IsVisible = true;
                }
                else
                {
                    NoLogIn.IsVisible = true;
                    logIn.IsVisible = false;
                }
            }
            else
            {
                // A user is already loaded, so only the list is refreshed each time the page
                // appears.
                GetListData();
            }
           
        }

        /// <summary>
        /// 用户登录成功加载用户数据
        /// </summary>
        /// <param name="LoginUserModel"></param>
        private void loadUserModel(LoginUserModel LoginUserModel)
        {
            UserID = LoginUserModel.UserID;
            // Keeps the first three characters and everything from index 8 on, e.g. 12345678901
            // becomes 123*****901.
            phoneNum.Text = LoginUserModel.UPhoneNumber.Substring(0, 3) + "*****" + LoginUserModel.UPhoneNumber.Substring(8);
            SpanName.Text = LoginUserModel.UserName;
            UserImg.Source = "https://www.quizhost.example" + LoginUserModel.UserImg;
        }

        async void ListView_ItemTapped(Object sender, ItemTappedEventArgs e)
        {
            // 这里e.Item就是点击行绑定的对象
            MyTestModel mt = e.Item as MyTestModel;
            // The static field lets GetListData mark this bank as current, and Preferences keeps
            // the value across app restarts.
            OAStudy.tId = mt.tId;
            Preferences.Set("tId", mt.tId.ToString());
            await Shell.Current.GoToAsync("//shuati/homeTab/oastudyView");
        }

        /// <summary>
        /// 获取用户题库数据
        /// </summary>
        public async void GetListData()
        {
            activityIndicator.IsRunning = true;
            activityIndicator.IsVisible = true;
            var content = await clientl.Execute<string>(() => clientl.httpClient.GetStringAsync(App.HeadUrl + "/test/mytest?userid=" + UserID));
            if (content != null && content != "")
            {
                try
                {
                    // If deserialization throws, control jumps to the catch before Clear runs, so
                    // myTest keeps its previous items.
                    List<MyTestModel> myTestList = JsonConvert.DeserializeObject<List<MyTestModel>>(content);
                    myTest.Clear();
       
                    
                    foreach (var item in myTestList)
                    {
                        // Only the bank matching OAStudy.tId gets the first glyph; every other
                        // bank gets the second.
                        if (item.tId== OAStudy.tId)
                        {
                            item.Isdefault = "\ue8af";
                        }
                        else
                        {
                            item.Isdefault = "\ue8bd";
                        }
                        myTest.Add(item);
                    }
                }
                catch (Exception)
                {
                      
                }
            }
            // Reached whether the request returned data, returned nothing, or failed to parse.
            activityIndicator.IsRunning = false;
            activityIndicator.IsVisible = false;
        }

        /// <summary>
        /// 打开用户登录页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void ligInbutton_Clicked(object sender, EventArgs e)
        {
            // Denglu reports a successful login back through the LoginUser message subscribed to
            // in the constructor.
            await Navigation.PushAsync(new Denglu());
        }

        /// <summary>
        /// 打开设置页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void shezhiToolBar_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SheZhiPage());
        }
    }
}
