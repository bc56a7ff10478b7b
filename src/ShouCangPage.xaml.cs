/*
 * Shows the logged-in user's saved quiz questions one at a time, fetching each by its 1-based
 * position from the server along with the total count. OnAppearing finds the user, either from the
 * "LoginUser" message or the file in App.FolderPath. It refreshes the count and, if no question is
 * held, loads the position stored under the "shoucang" preference. GetQuessionByNum fills the view
 * and calls GetOptionsStr to build the option rows. Selection changes and the answer button grade
 * choices through rightOrWrongQuession. The navigation, jump and delete handlers all call back
 * into GetQuessionByNum, bounded by ShouCangShowNum and ShouCangCount.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using testShell.Coment;
using testShell.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;

namespace testShell.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ShouCangPage : ContentPage {
        /// <summary>
        /// Total of saved questions as last reported by the server; it bounds the next and jump
        /// handlers. It is a field, not a property, because GetShouCangCount passes it to
        /// int.TryParse by out, which sets it to 0 when the reply is not a number.
        /// </summary>
        public int ShouCangCount;
        /// <summary>
        /// Holds the shared HttpClient; every request goes through its Execute wrapper, and a null
        /// result from it is treated as a failed request.
        /// </summary>
        BaseHttpClient clientl { get; set; }
        LoginUserModel LoginUserModel { get; set; }
        /// <summary>
        /// Rows the option list binds to once GetOptionsStr sets BindingContext to this page; the
        /// same instance is cleared and refilled for each question.
        /// </summary>
        public ObservableCollection<OptionsModel> optionsModels { get; set; }

        /// <summary>
        /// Keys picked for the current question; the selection handler replaces it on each
        /// non-empty change, and it is cleared after each load.
        /// </summary>
        public List<string> answerList { get; set; }
        /// <summary>
        /// The last loaded reply; null means nothing is held (logged out, user changed, or an empty
        /// reply), which makes the next OnAppearing load again.
        /// </summary>
        public CollectModel collectModel { get; set; }
        /// <summary>
        /// Position last requested, which the previous, next and delete handlers step from.
        /// </summary>
        public int ShouCangShowNum { get; set; }
        public ShouCangPage()
		{
			InitializeComponent ();
            optionsModels = new ObservableCollection<OptionsModel>();
            //获取登录用户信息
            MessagingCenter.Subscribe<Denglu, string>(this, "LoginUser", (obj, loginItem) =>
            {
                // An empty message is ignored and unreadable JSON is swallowed, so the page keeps
                // whatever user it already had.
                if (loginItem != "")
                {
                    try
                    {
                        LoginUserModel LoginUserModelNew = JsonConvert.DeserializeObject<LoginUserModel>(loginItem);

                        // No user loaded yet (the page showed the logged-out view) counts as a
                        // different user.
                        if(LoginUserModel == null || LoginUserModelNew.UserID != LoginUserModel.UserID)
                        {
                            LoginUserModel = LoginUserModelNew;
                            // The stored position is a single key, not kept per user, so a new
                            // user starts from question 1 on the next OnAppearing.
                            Preferences.Set("shoucang", "1");
                            collectModel = null;
                        }
                    }
                    catch
                    {

                    }
                }
            });

            clientl = new BaseHttpClient();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A user received by message takes precedence; otherwise the saved file is read, and a
            // missing or unreadable file leaves the page in its logged-out view.
            if (LoginUserModel == null)
            {
                string _filePath = System.IO.Path.Combine(App.FolderPath, "LoginUserModel.txt");

                if (File.Exists(_filePath))
                {
                    try
                    {
                        LoginUserModel = JsonConvert.DeserializeObject<LoginUserModel>(File.ReadAllText(_filePath));
                    }
                    catch
                    {

                    }
                }
            }
            //是否登录
            if (LoginUserModel != null)
            {
                //获取收藏试题数量
                GetShouCangCount();

                // Coming back to the page with a question held keeps that question and its answer
                // state; only the count is refreshed.
                if (collectModel == null)
                {
                    //是否有上次浏览记录
                    if (Preferences.ContainsKey("shoucang"))
                    {
                        // The default is never returned because the key was just checked; the
                        // value is the position saved at the end of GetQuessionByNum, so "7"
                        // reopens question 7.
                        string cuoTiNum = Preferences.Get("shoucang", "default_value");

                        GetQuessionByNum(int.Parse(cuoTiNum));
                    }
                    else
                    {
                        //从第一题加载
                        GetQuessionByNum(1);
                    }
                }
            }
            else
            {
                // Logged out uses the same view as an empty collection.
                NoWrongQuession.IsVisible = true;
                optionsView.IsVisible = false;
            }

            
           
        }

        /// <summary>
        /// Loads the question at 1-based position num and resets the answer state. The method is
        /// async void, so callers cannot await it, and rapid taps can start overlapping loads; only
        /// the reply for the number asked for last is shown. ShouCangShowNum is set before the
        /// request, so the arrow buttons count from the requested number even if the load then fails.
        /// </summary>
        public async void GetQuessionByNum(int num)
        {
            // Spinner on and list shown before the request; every path except the early returns
            // turns the spinner off below.
            activityIndicator.IsRunning = true;
            activityIndicator.IsVisible = true;
            NoWrongQuession.IsVisible = false;
            optionsView.IsVisible = true;
            //试题顺序初始化
            ShouCangShowNum = num;
            string result = await clientl.Execute<string>(() => {
                
                // The server picks the question by position for this user, with UserID and
                // activateGUID sent as query values.
                return clientl.httpClient.GetStringAsync(App.HeadUrl + "/Collect/TiaoZhuanShiTi?num=" + num.ToString() + "&UserID=" + LoginUserModel.UserID.ToString() + "&guid=" + LoginUserModel.activateGUID);
            });
            // Example: tapping next twice from 3 sets the field to 4, then 5; when the reply for 4
            // arrives, 4 != 5, so it returns without touching the view, the answer state or the
            // stored position.
            if (num != ShouCangShowNum)
            {
                return;
            }
            // A null result skips to the resets below, so the previous question's text stays on
            // screen while the position is still saved.
            if( result != null)
            {
                // "d" or an empty reply means there is no question at that position, and the
                // empty-collection view is shown.
                if(result == "d" || result == "")
                {
                    NoWrongQuession.IsVisible = true;
                    optionsView.IsVisible = false;
                }
                else if (result== "ko")
                {
                    // A "ko" reply means the server rejected the user; after the alert the login
                    // page is pushed, and its "LoginUser" message reaches the constructor's
                    // handler.
                    await DisplayAlert(string.Empty, "验证用户失败，请重新登录", "知道啦");
                    dengLu();
                }
                else
                {
                    //加载试题
                    collectModel = new CollectModel();
                    // A parse exception is swallowed here; the check below decides whether
                    // anything can be shown.
                    try
                    {
                        collectModel = JsonConvert.DeserializeObject<CollectModel>(result);
                    }
                    catch(Exception) { }
                    // A reply that holds no question shows nothing new, as a failed request does,
                    // and leaves collectModel null so that the next OnAppearing loads it again.
                    if (collectModel == null || collectModel.question == null || collectModel.question.Count == 0)
                    {
                        collectModel = null;
                        activityIndicator.IsRunning = false;
                        activityIndicator.IsVisible = false;
                        return;
                    }
                    
                    //选项加载
                    GetOptionsStr(collectModel.question[0].questionsType, collectModel.question[0].options, collectModel.question[0].qId);
                    //知识点
                    zhishidian.Text = collectModel.typeName;
                    //当前题顺序
                    qesNum.Text = ShouCangShowNum.ToString();
                    //题干
                    string content = collectModel.question[0].content;
                    //富文本图片地址
                    
                    flexLayout.Children.Clear();
                    // Images embedded in the HTML body become tappable buttons under the text, and
                    // the body text itself is set from HtmlText.Tohtml; flexLayout was cleared
                    // first so buttons from the last question do not remain.
                    if (content.Contains("<img"))
                    {
                        string[] urls = HtmlText.GetHtmlImageUrlList(content);

                        comtentSpan.Text = HtmlText.Tohtml(content);

                        for (int i=0;i< urls.Length;i++)
                        {

                            // The image path from the content is relative and is joined to the
                            // site's base address; tapping opens it in a popup.
                            ImageButton imageButton = new ImageButton
                            {
                                Source = ("https://www.quizsite.example" + urls[i]),
                                Aspect = Aspect.Fill
                            };

                            imageButton.Clicked += OnImageButtonClicked;

                            flexLayout.Children.Add(imageButton);
                        }
                    }
                    else
                    {
                        comtentSpan.Text = content;
                    }

                    //题干图片地址 
                    if (collectModel.question[0].questionsImg != null && collectModel.question[0].questionsImg != "")
                    {
                        // A separate question image, when the field is non-empty, is appended
                        // after any images from the body.
                        ImageButton imageButton = new ImageButton
                        {
                            Source = ("https://www.quizsite.example" + collectModel.question[0].questionsImg),
                            Aspect = Aspect.Fill
                        };

                        imageButton.Clicked += OnImageButtonClicked;

                        flexLayout.Children.Add(imageButton);
                    }
                    //判断是单项还是多选
                    if (collectModel.question[0].questionsType == 2)
                    {
                        // Type 2 is the multiple-choice case; the mode is only written when it
                        // differs from the current one.
                        if (optionsView.SelectionMode == SelectionMode.Single)
                        {
                            optionsView.SelectionMode = SelectionMode.Multiple;
                        }
                        MultipleSpan.Text = "【多选】";
                    }
                    else
                    {
                        if (optionsView.SelectionMode == SelectionMode.Multiple)
                        {
                            optionsView.SelectionMode = SelectionMode.Single;
                        }
                        MultipleSpan.Text = "";
                    }
                    //上一题按钮是否隐藏
                    if (num > 1)
                    {
                        // The previous button is hidden on question 1; its handler also refuses
                        // positions below 1.
                        upButton.IsVisible = true;
                    }
                    else
                    {
                        upButton.IsVisible = false;
                    }
                }
            }
           
            // Reached after a shown question, after "d", empty, "ko" and null replies, but not
            // after the stale or empty-question returns.
            activityIndicator.IsRunning = false;
            activityIndicator.IsVisible = false;
            optionsView.ScrollTo(0, position: ScrollToPosition.Start, animate: true);
            if (answerList != null)
            {
                answerList.Clear();
            }
            // Selection and answerList are both cleared so grading of the new question starts from
            // nothing.
            optionsView.SelectedItems = null;
            rightOrWrong.Text = "";
            qparseLable.Text = "";
            showAnswer.Text = "\xE6BA 显示答案";

            // Saved even when the reply was "d", empty or null, so the next visit retries the same
            // position.
            Preferences.Set("shoucang", num.ToString());
        }
        private async void OnImageButtonClicked(object sender, EventArgs e)
        {
            // A string source becomes a URI image source; the code strips the "Uri:" prefix from
            // its text to recover the address for the popup.
            string imageUrl = (sender as ImageButton).Source.ToString().Replace("Uri:", "").Trim();

            await Navigation.PushPopupAsync(new ShowPhotoPage(imageUrl));
        }
        /// <summary>
        /// Builds option rows for a question: types 1 and 2 split the options on '_' and letter
        /// them by index, so "x_y_z" gives A:x, B:y and C:z. Any other type gets fixed Y and N
        /// rows. Each row's sort holds qId, so the selection handler can tell rows of the current
        /// question from older ones. Setting BindingContext refreshes the bindings to the current
        /// data.
        /// </summary>
        public void GetOptionsStr(int type, string optionsAll, int qId)
        {
            optionsModels.Clear();
            if (type == 1 || type == 2)
            {
                // The options string is split again on each pass; the number of rows equals the
                // number of '_'-separated parts.
                for (int i = 0; i < optionsAll.Split('_').Length; i++)
                {
                    string keyOp = "";
                    switch (i)
                    {
                        // Indexes 0 to 6 map to the letters A to G.
                        case 0:
                            keyOp = "A";
                            break;
                        case 1:
                            keyOp = "B";
                            break;
                        case 2:
                            keyOp = "C";
                            break;
                        case 3:
                            keyOp = "D";
                            break;
                        case 4:
                            keyOp = "E";
                            break;
                        case 5:
                            keyOp = "F";
                            break;
                        case 6:
                            keyOp = "G";
                            break;

                    }

                    optionsModels.Add(new OptionsModel { keyOption = keyOp, valueOption = optionsAll.Split('_')[i], sort = qId });

                }
            }
            else
            {
                // Keys Y and N match the right answer values that rightOrWrongQuession checks for
                // type 5.
                optionsModels.Add(new OptionsModel { keyOption = "Y", valueOption = "A.正确", sort = qId });
                optionsModels.Add(new OptionsModel { keyOption = "N", valueOption = "B.错误", sort = qId });
            }

            //绑定当前数据
            this.BindingContext = this;
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Nothing to report before a question has loaded (logged out, or a failed load).
            if (collectModel != null)
            {
                // Opens the error-report page for the shown question in the system browser.
                await Browser.OpenAsync("https://www.quizsite.example/page/writeerro?id=" + collectModel.question[0].qId.ToString());
            }
        }

        /// <summary>
        /// For multiple choice, rebuilds answerList from every selected row of the current question
        /// without duplicates, and leaves grading to the answer button. For other types, the last
        /// selected row's key is uppercased and graded at once, so a single tap reveals the result.
        /// </summary>
        private void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (collectModel != null)
            {

                if (collectModel.question != null)
                {
                    if (e.CurrentSelection.Count > 0)
                    {
                        answerList = new List<string>();
                        if (collectModel.question[0].questionsType == 2)
                        {
                            for (int i = 0; i < e.CurrentSelection.Count; i++)
                            {
                                // Rows whose sort is not the current qId belong to an earlier
                                // question and are skipped.
                                if ((e.CurrentSelection[i] as OptionsModel).sort == collectModel.question[0].qId)
                                {
                                    if (!answerList.Contains((e.CurrentSelection[i] as OptionsModel).keyOption.Trim()))
                                    {
                                        answerList.Add((e.CurrentSelection[i] as OptionsModel).keyOption.Trim());
                                    }
                                        
                                }
                            }
                        }
                        else
                        {
                            string selecteStr = (e.CurrentSelection[e.CurrentSelection.Count - 1] as OptionsModel).keyOption.ToUpper();
                            answerList.Add(selecteStr);
                            rightOrWrongQuession(selecteStr);
                        }
                    }
                }

            }
        }

        private void rightOrWrongQuession(string answer)
        {
            // Grades by exact string match after trimming and uppercasing the stored answer.
            // Multiple choice arrives as sorted joined keys, so selecting A and C gives "AC",
            // which matches only a stored "AC". For type 5 the shown answer is the option label
            // rather than Y or N.
            string rightAnswer = collectModel.question[0].rightAnswer.Trim().ToUpper();


            string rightStr = "";
            if (collectModel.question[0].questionsType == 5)
            {
                if (rightAnswer == "Y")
                {
                    rightStr = "A.正确";
                }
                else
                {
                    rightStr = "B.错误";
                }
            }
            else
            {
                rightStr = rightAnswer;
            }

            if (answer == rightAnswer)
            {
                rightOrWrong.Text = "\xE8AF 回答正确！答案：【" + rightStr + "】";
                rightOrWrong.TextColor = Color.Green;
            }
            else if (answer == "")
            {
                // An empty answer counts as unanswered; the text colour is left as set by the last
                // grading.
                rightOrWrong.Text = "未作答，答案：【" + rightStr + "】";
            }
            else
            {
                rightOrWrong.Text = "\xE8B8 回答错误，答案：【" + rightStr + "】";
                rightOrWrong.TextColor = Color.Red;
            }

            //解析
            if (collectModel.question[0].qparse != null && collectModel.question[0].qparse != "")
            {
                // The explanation is shown only when the question has one.
                qparseLable.Text = "解析：" + collectModel.question[0].qparse;
            }

            showAnswer.Text = "\xE8C6 答案已显示";
        }

        private async void upButton_Clicked(object sender, EventArgs e)
        {
            // Stops at 1 with an alert instead of requesting position 0.
            int num = this.ShouCangShowNum - 1;

            if (num > 0)
            {
                //保存InMemory跟InFile序号减1
                GetQuessionByNum(num);
            }
            else
            {
                await DisplayAlert("提示", "没有上一题", "知道啦");
            }
        }

        private void nextButton_Clicked(object sender, EventArgs e)
        {
            // Past the total, a restart from question 1 is offered; while ShouCangCount is still
            // 0, every press ends up here.
            int num = this.ShouCangShowNum + 1;

            if (num <= ShouCangCount)
            {
                GetQuessionByNum(num);
            }
            else
            {

                GoBack();
            }
        }

        private async void GoBack()
        {
            // Confirming restarts at 1; cancelling leaves the current question shown.
            bool answer = await DisplayAlert("浏览完毕", "是否回到第一题重新开始查看？", "重新开始", "取消");
            if (answer)
            {
                GetQuessionByNum(1);
            }
        }

        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            // Jumps to the typed position, which must parse and lie between 1 and ShouCangCount,
            // e.g. 0 or 11 with a total of 10 gets the range alert.
            string numCheck = NumQuession.Text;
            int num = 0;

            if (int.TryParse(numCheck, out num))
            {
                if (num > 0 && num <= ShouCangCount)
                {
                    GetQuessionByNum(num);
                }
                else
                {
                    await DisplayAlert("提示", "请输入有效题数，并且不能大于" + ShouCangCount.ToString(), "知道啦");
                }

            }
            else
            {
                await DisplayAlert("提示", "请输入有效数字", "知道啦");
            }
        }

        /// <summary>
        /// OnAppearing does not wait for this async void call, so the count can arrive after a
        /// question has loaded. Until then, the handlers use the previous value of ShouCangCount.
        /// </summary>
        private async void GetShouCangCount()
        {

            if (LoginUserModel != null)
            {
                var result = await clientl.Execute<string>(() => {

                    return clientl.httpClient.GetStringAsync(App.HeadUrl + "/Collect/CountByUserId?UserID=" + LoginUserModel.UserID.ToString() + "&guid=" + LoginUserModel.activateGUID);
                });

                if (result != null)
                {
                    // The raw reply is shown as-is; a non-numeric reply still appears here while
                    // the count field becomes 0.
                    countSpan.Text = result;
                    int.TryParse(result, out ShouCangCount);
                }
            }
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Without any selection answerList is empty, the joined string is "", and grading
            // reports the question as unanswered.
            if (collectModel != null && collectModel.question != null)
            {
                if(answerList == null)
                {
                    answerList = new List<string>();
                }
                // Sorting makes tap order irrelevant: choosing C then A joins to "AC".
                answerList.Sort();

                string newStr = string.Join("", answerList.ToArray());

                rightOrWrongQuession(newStr.ToUpper());
            }
        }

        private async void delbutton_Clicked(object sender, EventArgs e)
        {
            // After confirmation, removes the shown question from the collection, using the user
            // read again from the saved file; the local variable shadows the page property. On
            // "ok", the count is reduced and the view reloaded, and any exception is swallowed.
            bool answer = await DisplayAlert("删除收藏", "是否从收藏夹中移除该试题？", "确认", "取消");

            if (answer)
            {
                string _filePath = System.IO.Path.Combine(App.FolderPath, "LoginUserModel.txt");

                if (File.Exists(_filePath))
                {
                    try
                    {
                        LoginUserModel LoginUserModel = JsonConvert.DeserializeObject<LoginUserModel>(File.ReadAllText(_filePath));

                        var result = await clientl.Execute<string>(() => {

                            return clientl.httpClient.GetStringAsync(App.HeadUrl + "/Collect/DelShouCang?qId=" + collectModel.question[0].qId.ToString() + "&UserID=" + LoginUserModel.UserID.ToString() + "&guid=" + LoginUserModel.activateGUID);
                        });

                        if (result != null)
                        {
                            if (result == "ok")
                            {
                               
                                // The new count comes from the displayed total. Example: 5 saved
                                // while showing 5 gives 4, which is below 5, so question 4 loads;
                                // showing 3 reloads position 3, which now holds the following
                                // question. At 0 nothing is reloaded.
                                int shouCangCountNow = int.Parse(countSpan.Text.Trim()) - 1;
                                ShouCangCount = shouCangCountNow;
                                countSpan.Text = shouCangCountNow.ToString();
                                if (shouCangCountNow > 0)
                                {
                                    //删除完后当前页还在有效数字内，则刷新当前页
                                    if (shouCangCountNow >= ShouCangShowNum)
                                    {
                                        GetQuessionByNum(ShouCangShowNum);
                                    }
                                    else
                                    {
                                        //删除完后不在范围内，则退到上一题
                                        GetQuessionByNum(shouCangCountNow);
                                    }
                                }
                                    
                            }
                            else if (result == "ko")
                            {
                                await DisplayAlert("提示", "验证用户失败，重新登录才能取消收藏", "知道啦");
                            }
                        }
                    }
                    catch {
                    }
                    
                }
            }
        }

        private async void dengLu()
        {
            // The login page's "LoginUser" message is what gives this page its new user.
            await Navigation.PushAsync(new Denglu());
        }
    }
}
