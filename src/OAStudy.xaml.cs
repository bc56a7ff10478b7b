/*
 * Drives a Xamarin.Forms page that lists the practice topics of one question bank (tId) for the
 * logged-in user, with per-topic progress, header counters and entry points to practice, mock
 * exam, purchase and login. The constructor restores tId from Preferences and the user from a JSON
 * file. It also subscribes to MessagingCenter messages that change the bank, change the user or
 * report a finished exam, and it checks for an Android update. OnAppearing then loads the topic
 * list and the test record over HTTP, and the list load in turn fetches the header counts. tId,
 * UserId, count and tm are static, so every instance of the page shares them. Tapping a topic or
 * the exam button asks the server for access unless dicYiGouMai already holds a grant for the
 * current user, and then routes on the server's reply.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using testShell.Coment;
using testShell.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.ObjectModel;

namespace testShell.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class OAStudy : ContentPage
    {
        /// <summary>
        /// Rows shown by the list. The XAML reaches them through the BindingContext set to the
        /// page, so items are replaced in place rather than swapped as a new collection.
        /// </summary>
        public ObservableCollection<pointItem> pointItems { get; set; }

        private BaseHttpClient clientl { get; set; }
        /// <summary>
        /// Stays null until a user is read from the saved file or arrives by message; every tap
        /// handler treats null as "not logged in".
        /// </summary>
        private LoginUserModel LoginUserModel { get; set; }
        /// <summary>
        /// Record of the first test returned for the current tId by GetTest; passed on to payPage
        /// when the server asks for a purchase.
        /// </summary>
        public static TestModel tm { get; set; }

        /// <summary>
        /// Static, so the selected bank, the user id and the total question count survive the page
        /// being rebuilt and are shared by all instances. count is the sum of all over every topic
        /// from the last full list rebuild.
        /// </summary>
        public static int tId, UserId, count;

        /// <summary>
        /// Access cache keyed by tId, holding the UserID for which the server answered "ok". The
        /// value check means a grant made for one user does not carry over to another who logs in
        /// later.
        /// </summary>
        private Dictionary<int, int> dicYiGouMai { get; set; }
        public static int flag;
        public OAStudy()
        {
            InitializeComponent();
            // Only restores the bank when none is set yet. int.Parse runs only when the key
            // exists, so the default argument is never parsed.
            if (tId == 0)
            {
                if (Preferences.ContainsKey(nameof(tId)))
                {
                    string val = Preferences.Get(nameof(tId), "default_value");
                    tId = int.Parse(val);
                }
                else
                {
                    // No bank is known, so the user is sent to ItemsPage to pick one; the
                    // constructor still goes on and finishes building the page.
                    TiaoZhuan();
                }
            }

            dicYiGouMai = new Dictionary<int, int>();
            clientl = new BaseHttpClient();
            pointItems = new ObservableCollection<pointItem>();
            // Binding the page to itself lets the XAML use pointItems and other page properties
            // directly.
            this.BindingContext = this;

            if (this.LoginUserModel == null)
            {
                // The logged-in user is kept as JSON in this file; an unreadable file is ignored
                // and the page behaves as logged out.
                string loginPath = Path.Combine(App.FolderPath, "LoginUserModel.txt");
                if (File.Exists(loginPath))
                {
                    try
                    {
                        this.LoginUserModel = JsonConvert.DeserializeObject<LoginUserModel>(File.ReadAllText(loginPath));
                        UserId = LoginUserModel.UserID;

                    }
                    catch
                    {
                    }
                }
            }

            // ItemsPage sends the chosen bank as "id_name". For example "12_Maths" sets Title to
            // "Maths" and tId to 12; a payload without '_' changes nothing.
            MessagingCenter.Subscribe<ItemsPage, string>(this, "tId", (obj, item) =>
            {
                if (item != "")
                {
                    if (item.Split('_').Length > 1)
                    {
                        Title = item.Split('_')[1];
                        tId = int.Parse(item.Split('_')[0]);
                    }
                }
            });

            // Denglu sends the user as JSON after login. A payload that fails to deserialize keeps
            // the previous user.
            MessagingCenter.Subscribe<Denglu, string>(this, "LoginUser", (obj, loginItem) =>//登录
            {
                if (loginItem != "")
                {
                    try
                    {
                        this.LoginUserModel = JsonConvert.DeserializeObject<LoginUserModel>(loginItem);

                        if (this.LoginUserModel != null)
                        {
                            UserId = LoginUserModel.UserID;
                        }
                    }
                    catch
                    {
                    }
                }
            });

            // OnLineTest reports a finished exam by its result id; a nonzero id opens the result
            // page for it.
            MessagingCenter.Subscribe<OnLineTest, int>(this, "test", (obj, uaId) =>
            {
                if (uaId != 0)
                {
                    TianZhuanResultTest(uaId);
                }
            });
            // Runs the Android update check without awaiting it, so construction does not wait on
            // the network.
            SelectUp();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // With a bank chosen, the bank button is swapped for the list and both the list and
            // the test record are reloaded on every appearance; otherwise the spinner is stopped
            // because nothing will load.
            if (tId != 0)
            {
                xuanzeTestBt.IsVisible = false;
                listViewName.IsVisible = true;

                if (Internet.IsInternet())
                {
                    GetListByTid(tId, UserId);
                    GetTest();
                }
                else
                {
                    Tishi();
                }
            }
            else
            {
                xuanzeTestBt.IsVisible = true;
                listViewName.IsVisible = false;
                activityIndicator.IsRunning = false;
                activityIndicator.IsVisible = false;
            }
        }
        /// <summary>
        /// Shown in place of loading when Internet.IsInternet reports no connection.
        /// </summary>
        async void Tishi()
        {
            await DisplayAlert(string.Empty, "网络不可用，请检查", "知道啦").ConfigureAwait(false);
        }

        /// <summary>
        /// Fetches the per-topic progress for the bank and user, then either patches the shown rows
        /// or rebuilds them. It finishes by calling GetHeadData so the header counts follow each
        /// list load. A null response skips everything below, including hiding the indicator and
        /// the header refresh.
        /// </summary>
        public async void GetListByTid(int tId, int UserID)//试卷列表
        {
            activityIndicator.IsRunning = true;
            activityIndicator.IsVisible = true;

            var responses = await clientl.Execute<string>(() =>
            clientl.httpClient.GetStringAsync(App.HeadUrl + "/OAStudy/SelByUserIDtIdV1?tId=" + tId + "&UserID=" + UserID));
            if (responses != null)
            {
                try
                {
                    List<pointItem> newItems = JsonConvert.DeserializeObject<List<pointItem>>(responses);
                    // Incremental path: same length and same first tId as the shown list. Rows are
                    // replaced where the last practised question, the count or the total differs.
                    // AllCountSpan and count are left as they were.
                    if (pointItems.Count > 0 && pointItems.Count == newItems.Count && pointItems[0].tId == newItems[0].tId)
                    {
                        for (int i = 0; i < newItems.Count; i++)
                        {
                            if (pointItems[i].qId != newItems[i].qId || pointItems[i].count != newItems[i].count || pointItems[i].all != newItems[i].all)
                            {
                                // Progress as a 0..1 ratio rounded to two places for the
                                // ProgressBar, e.g. count 7 of all 20 gives 0.35, shown as "35%".
                                // A topic with no questions has no progress.
                                newItems[i].baifen = newItems[i].all > 0 ? Math.Round((double)newItems[i].count / newItems[i].all, 2) : 0;
                                if (newItems[i].baifen != 0)
                                {
                                    newItems[i].baifenStr = (newItems[i].baifen * 100).ToString() + "%";
                                }
                                else
                                {
                                    newItems[i].baifenStr = "0";
                                }
                                // Assigning by index replaces only this row in the
                                // ObservableCollection, so unchanged rows are not redrawn.
                                pointItems[i] = newItems[i];
                            }
                        }
                        activityIndicator.IsRunning = false;
                        activityIndicator.IsVisible = false;
                        GetHeadData(tId, UserID);
                        // Returns here so the header is loaded once, not again at the end of the
                        // method.
                        return;
                    }

                    // Full rebuild: the total is recomputed from scratch. For topics with all 10,
                    // 20 and 5, count ends at 35 and AllCountSpan shows "35".
                    count = 0;
                    pointItems.Clear();
                    foreach (var item in newItems)
                    {
                        count += item.all;
                        item.baifen = item.all > 0 ? Math.Round((double)item.count / item.all, 2) : 0;
                        if (item.baifen != 0)
                        {
                            item.baifenStr = (item.baifen * 100).ToString() + "%";
                        }
                        else
                        {
                            item.baifenStr = "0";
                        }
                        pointItems.Add(item);
                    }
                    AllCountSpan.Text = count.ToString();

                    activityIndicator.IsRunning = false;
                    activityIndicator.IsVisible = false;
                }
                catch
                {
                    // A malformed response still clears the spinner, and the header is still
                    // requested below.
                    activityIndicator.IsRunning = false;
                    activityIndicator.IsVisible = false;
                }
                GetHeadData(tId, UserID);
            }
        }

        public async void TiaoZhuan()
        {
            await Navigation.PushAsync(new ItemsPage());
        }

        /// <summary>
        /// Uses LoginUserModel directly, so it depends on a user having been loaded before
        /// OnLineTest posts its message.
        /// </summary>
        public async void TianZhuanResultTest(int uaId)
        {
            await Navigation.PushAsync(new ResultTestPaper(uaId, LoginUserModel.UserID));
        }
        /// <summary>
        /// Loads the bank's test list and keeps only its first entry in the static tm for the name
        /// label and payPage. An empty list throws inside the try, so tm and the label keep their
        /// previous values.
        /// </summary>
        public async void GetTest()
        {
            if (tId != 0)
            {
                var responses = await clientl.Execute<string>(() =>
                clientl.httpClient.GetStringAsync(App.HeadUrl + "/test/GetTestBytId?tId=" + tId));
                if (responses != null)
                {
                    try
                    {
                        List<TestModel> testModels = JsonConvert.DeserializeObject<List<TestModel>>(responses);
                        tm = testModels[0];
                        TestNameLabl.Text = tm.testName;
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Opening a topic needs a logged-in user and access to the bank. A cached grant for this
        /// user skips the server check. Otherwise the server reply decides the next step: "ko"
        /// leads to login, "ok" caches the grant and opens, "shi" opens without caching so the next
        /// tap checks again, and the purchase reply opens payPage. Any other reply text is shown as
        /// an alert, and a null reply does nothing.
        /// </summary>
        private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (LoginUserModel == null)
            {
                //登录
                dengLu();
            }
            else
            {
                MyDataModel myDataModel = new MyDataModel();
                // UserID here comes from the static UserId, while the other navigation paths read
                // LoginUserModel.UserID.
                myDataModel.UserID = UserId;
                myDataModel.tId = tId;
                if (dicYiGouMai.Count > 0 && dicYiGouMai.ContainsKey(tId) && dicYiGouMai[tId] == LoginUserModel.UserID)
                {
                    int qId = 0;
                    pointItem pointItem = e.Item as pointItem;

                    // A topic with a last practised question resumes there through MyDataModel. If
                    // qId does not parse as an int, TryParse leaves 0. A topic without one opens
                    // by tId and tqtId instead.
                    if (pointItem.qId != null)
                    {
                        int.TryParse(pointItem.qId.ToString(), out qId);
                        myDataModel.qId = qId;
                        await Navigation.PushAsync(new OnLineLianXi(myDataModel));
                    }
                    else
                    {
                        await Navigation.PushAsync(new OnLineLianXi(pointItem.tId, pointItem.tqtId, LoginUserModel.UserID));
                    }

                }
                else
                {
                    var myDataModel1 = await clientl.Execute<string>(() =>
                    clientl.httpClient.GetStringAsync(App.HeadUrl + "/OAStudy/IsGouMaiNew?Uid=" + LoginUserModel.UserID + "&guid=" + LoginUserModel.activateGUID + "&tId=" + tId));


                    if (myDataModel1 != null)
                    {
                        if (myDataModel1 == "ko")
                        {
                            await Navigation.PushAsync(new Denglu());
                        }
                        else if (myDataModel1 == "ok")
                        {
                            if (dicYiGouMai.ContainsKey(tId))
                            {
                                dicYiGouMai[tId] = LoginUserModel.UserID;
                            }
                            else
                            {
                                dicYiGouMai.Add(tId, LoginUserModel.UserID);
                            }

                            //跳转
                            int qId = 0;
                            pointItem pointItem = e.Item as pointItem;

                            if (pointItem.qId != null)
                            {
                                int.TryParse(pointItem.qId.ToString(), out qId);
                                myDataModel.qId = qId;
                                await Navigation.PushAsync(new OnLineLianXi(myDataModel));
                            }
                            else
                            {
                                await Navigation.PushAsync(new OnLineLianXi(pointItem.tId, pointItem.tqtId, LoginUserModel.UserID));
                            }


                        }
                        else if (myDataModel1 == "shi")
                        {
                            int qId = 0;
                            pointItem pointItem = e.Item as pointItem;
                            if (pointItem.qId != null)
                            {
                                int.TryParse(pointItem.qId.ToString(), out qId);
                                myDataModel.qId = qId;
                                await Navigation.PushAsync(new OnLineLianXi(myDataModel));
                            }
                            else
                            {
                                await Navigation.PushAsync(new OnLineLianXi(pointItem.tId, pointItem.tqtId, LoginUserModel.UserID));
                            }
                        }
                        else if (myDataModel1 == "请购买")
                        {
                            // count from the last full rebuild and tm from GetTest go to the
                            // payment page along with the bank and user.
                            await Navigation.PushAsync(new payPage(tId, LoginUserModel.UserID, tm, count));
                        }
                        else
                        {
                            await DisplayAlert("抱歉", myDataModel1, "知道啦");
                        }
                    }

                }
            }
        }
        /// <summary>
        /// The mock exam follows the same access rules as a topic tap but calls a separate endpoint
        /// and opens OnLineTest modally, wrapped in a NavigationPage so it has its own navigation
        /// bar. It shares dicYiGouMai with the topic path, so an "ok" from either endpoint unlocks
        /// both.
        /// </summary>
        private async void MoKaoButtom_Clicked(object sender, EventArgs e)
        {
            if (LoginUserModel == null)
            {
                dengLu();
            }
            else
            {
                if (dicYiGouMai.Count > 0 && dicYiGouMai.ContainsKey(tId) && dicYiGouMai[tId] == LoginUserModel.UserID)
                {
                    await Navigation.PushModalAsync(new NavigationPage(new OnLineTest(tId, LoginUserModel.UserID)));
                }
                else
                {
                    // The no-bank check applies only when there is no cached grant; a null reply
                    // here, unlike in the topic tap, raises an error alert.
                    if (tId == 0)
                    {
                        await DisplayAlert("提示", "请选选择题库", "知道啦");
                        return;
                    }
                    var responses = await clientl.Execute<string>(() =>
                    clientl.httpClient.GetStringAsync(App.HeadUrl + "/OAStudy/IsKaoGouMaiNew?Uid=" + LoginUserModel.UserID + "&guid=" + LoginUserModel.activateGUID + "&tId=" + tId));

                    if (responses != null)
                    {
                        if (responses == "ko")
                        {
                            await Navigation.PushAsync(new Denglu());
                        }
                        else if (responses == "ok")
                        {
                            if (dicYiGouMai.ContainsKey(tId))
                            {
                                dicYiGouMai[tId] = LoginUserModel.UserID;
                            }
                            else
                            {
                                dicYiGouMai.Add(tId, LoginUserModel.UserID);
                            }
                            await Navigation.PushModalAsync(new NavigationPage(new OnLineTest(tId, LoginUserModel.UserID)));
                        }
                        else if (responses == "shi")
                        {
                            await Navigation.PushModalAsync(new NavigationPage(new OnLineTest(tId, LoginUserModel.UserID)));
                        }
                        else if (responses == "请购买")
                        {
                            await Navigation.PushAsync(new payPage(tId, LoginUserModel.UserID, tm, count));
                        }
                        else
                        {
                            await DisplayAlert("抱歉", responses, "知道啦");
                        }
                    }
                    else
                    {
                        await DisplayAlert("抱歉", "【出现错误】请联系客服", "知道啦");
                    }
                }
            }
        }

        private async void dengLu()
        {
            await Navigation.PushAsync(new Denglu());
        }

        private async void otherTest_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ItemsPage());
        }

        /// <summary>
        /// Skipped when either id is 0, so a logged-out user keeps the header as it is. The reply
        /// is comma-separated, and "3,15,40" sets the exam count to 3, the wrong count to 15 and
        /// the known count to 40. A reply with fewer than three fields leaves all three labels
        /// unchanged.
        /// </summary>
        private async void GetHeadData(int tId, int UserID)
        {
            if (tId != 0 && UserID != 0)
            {
                var responses = await clientl.Execute<string>(() =>
                clientl.httpClient.GetStringAsync(App.HeadUrl + "/test/ShowHeader?tId=" + tId + "&UserID=" + UserID));
                if (responses != null)
                {
                    string[] countStrs = responses.Split(',');
                    if (countStrs.Length > 2)
                    {
                        kaoCount.Text = countStrs[0];
                        wrongCount.Text = countStrs[1];
                        yiHuiCount.Text = countStrs[2];
                    }
                }
            }
        }

        /// <summary>
        /// The label text must parse as an integer, which holds once GetHeadData has filled it.
        /// After the user confirms, the server clears the marks, and only an "ok" reply sets the
        /// label to 0 locally, without fetching the header again.
        /// </summary>
        private async void yiHuiCount_Clicked(object sender, EventArgs e)
        {
            int con = int.Parse(yiHuiCount.Text);
            if (con > 0)
            {
                var result = await DisplayAlert("删除提示", "否是清除所有已会标记？", "确定", "取消");
                if (result)
                {
                    //清除所有已会记录
                    if (tId != 0 && UserId != 0)
                    {
                        var responses = await clientl.Execute<string>(() =>
                        clientl.httpClient.GetStringAsync(App.HeadUrl + "/test/ClearYiHui?tId=" + tId + "&UserID=" + UserId));
                        if (responses != null)
                        {
                            if (responses == "ok")
                            {
                                yiHuiCount.Text = "0";
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Absolute Shell routes carry no bank or user id; the target pages rely on their own
        /// state.
        /// </summary>
        private async void wrongCount_Clicked(object sender, EventArgs e)
        {
            //导航到错题库
            await Shell.Current.GoToAsync("//shuati/cuotiTab/wronglianxiView");
        }

        private async void kaoCount_Clicked(object sender, EventArgs e)
        {
            //导航到考试记录
            await Shell.Current.GoToAsync("//shuati/chengjiTab/mygradesView");
        }

        /// <summary>
        /// The pull-to-refresh spinner is stopped at once, and activityIndicator inside
        /// GetListByTid shows progress instead. A refresh reloads only the list and the header, not
        /// the test record.
        /// </summary>
        private async void OnRefresh(object sender, EventArgs e)
        {
            listViewName.IsRefreshing = false;
            if (tId != 0)
            {
                GetListByTid(tId, UserId);
            }
            else
            {
                await DisplayAlert(string.Empty, "请选择题库", "知道啦");
            }

        }

        /// <summary>
        /// Android only: sends the installed version id App.avId. A non-empty reply is taken as the
        /// download address and opened in the browser if the user accepts; null or empty means no
        /// update.
        /// </summary>
        private async void SelectUp()
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                var responses = await clientl.Execute<string>(() =>
                 clientl.httpClient.GetStringAsync(App.HeadUrl + "/AndroidVer/SelectUp?id=" + App.avId));
                if (responses != null && responses != "")
                {
                    var result = await DisplayAlert(string.Empty, "APP有新版本啦", "更新", "取消");
                    if (result)
                    {
                        await Browser.OpenAsync(responses);
                    }
                }
            }
        }
    }
}
