/*
 * Runs a practice session that shows one question at a time, loaded from the server. One
 * constructor loads a known question id. The other first asks the server for the first id of a
 * question type and then loads it. GetListByTid parses the reply and rebuilds the options through
 * GetOptionsStr. It then fills the header, text and pictures, resets the previous answer, logs the
 * visit and looks up the favourite state. Answers go through the selection handler or the answer
 * button into rightOrWrongQuession. The previous, next and jump controls all reload through
 * GetListByTid. They share lianXiModel, thisqId, answerList, questionsTypeInt and the static
 * UserID.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.Http;
using System.Resources;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using testShell.Coment;
using testShell.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace testShell.Views
{
    [DesignTimeVisible(false)]
    public partial class OnLineLianXi : ContentPage
    {
        /// <summary>
        /// Copied from the loaded question's questionsType. A value of 2 switches to multiple
        /// selection, 5 changes how the right answer is shown, and 1 or 2 get lettered options.
        /// </summary>
        public int questionsTypeInt { get; set; }
        /// <summary>
        /// Keys the user has picked for the current question. The selection handler rebuilds it on
        /// each non-empty change and each load clears it. It is null until the first selection or
        /// answer tap.
        /// </summary>
        public System.Collections.Generic.List<string> answerList { get; set; }
        /// <summary>
        /// The reply for the question on screen. The handlers treat a null Question, BackModel or
        /// NextId as "no question loaded" and return to the root page.
        /// </summary>
        public LianXiModel lianXiModel { get; set; } = new LianXiModel();
        /// <summary>
        /// Set before the request is sent, so replies for older ids can be recognised and dropped.
        /// The favourite and error-report actions also use it.
        /// </summary>
        public int thisqId { get; set; }
        public int thistId { get; set; }
        /// <summary>
        /// Static, so every instance of this page shares one value, and each constructor overwrites
        /// it.
        /// </summary>
        private static int UserID;
        public ObservableCollection<OptionsModel> optionsModels { get; set; }
        BaseHttpClient clientl { get; set; }

        public OnLineLianXi(MyDataModel myDataModel)
        {
            UserID = myDataModel.UserID;
            thistId = myDataModel.tId;
            InitializeComponent();
            clientl = new BaseHttpClient();
            optionsModels = new ObservableCollection<OptionsModel>();
            // Starts loading without waiting for it, because GetListByTid is async void; the
            // constructor returns while the request is still running.
            GetListByTid(myDataModel.qId, UserID, myDataModel.tId);
        }
        public OnLineLianXi(int tId, int tqtId, int userId)
        {
            UserID = userId;
            thistId = tId;
            InitializeComponent();
            clientl = new BaseHttpClient();
            optionsModels = new ObservableCollection<OptionsModel>();
            // Same pattern, with one extra round trip to turn the type ids into a question id.
            GetFirstListByTid(tId, tqtId, UserID);
        }

        /// <summary>
        /// Fetches a question and redraws the whole page for it. Every navigation path calls it;
        /// callers cannot await it, so each call just starts a new load.
        /// </summary>
        public async void GetListByTid(int qId, int UserId, int tId)
        {
            activityIndicator.IsRunning = true;
            activityIndicator.IsVisible = true;
            thisqId = qId;
            // Execute returns null when the request fails; the page is then left without a
            // question, and only the spinner is stopped.
            string response = await clientl.Execute(() => clientl.httpClient.GetStringAsync(App.HeadUrl + "/oastudy/LianXiNewV1?Id=" + qId + "&UserID=" + UserId + "&tId=" + tId));
            // A later tap has asked for another question meanwhile; its reply is the one shown.
            if (qId != thisqId)
            {
                return;
            }
            // Reset before parsing, so a reply that fails to deserialize never leaves the previous
            // question's data in place.
            lianXiModel = new LianXiModel();
            if (response != null)
            {
                // The reply "g" opens the pay page instead of showing a question; this page stays
                // underneath with its old content.
                if (response == "g")
                {
                    await Navigation.PushAsync(new payPage(tId, UserId));
                }
                else
                {
                    try
                    {
                        // Parse errors are swallowed here; the empty check below then handles them
                        // like a reply with no question.
                        lianXiModel = JsonConvert.DeserializeObject<LianXiModel>(response);
                    }
                    catch (Exception)
                    {
                    }

                    // A reply that holds no question leaves the page without one, as a failed
                    // request does; the buttons then lead back home.
                    if (lianXiModel == null || lianXiModel.Question == null || lianXiModel.Question.Count == 0)
                    {
                        lianXiModel = new LianXiModel();
                        activityIndicator.IsRunning = false;
                        activityIndicator.IsVisible = false;
                        return;
                    }

                    // Options are rebuilt before the header is filled.
                    GetOptionsStr(lianXiModel.Question[0].questionsType, lianXiModel.Question[0].options, lianXiModel.Question[0].qId);
                    //加载试题
                    if (lianXiModel.BackModel.Count > 0)
                    {
                        // The counter shown next to the category is the server's count plus one,
                        // so c = 4 displays 5. With no entry, a fallback labelled "全部" starting at
                        // 1 is added, so index 0 always exists below.
                        lianXiModel.BackModel[0].c = lianXiModel.BackModel[0].c + 1;
                    }
                    else
                    {
                        var backM = new BackModel();
                        backM.al = "全部";
                        backM.c = 1;
                        lianXiModel.BackModel.Add(backM);
                    }
                    zhishidian.Text = lianXiModel.typeName;
                    countSpan.Text = lianXiModel.BackModel[0].al;
                    qesNum.Text = lianXiModel.BackModel[0].c.ToString();
                    var htmlStr = lianXiModel.Question[0].content;
                    // Pictures from the previous question are removed before this question's
                    // pictures are added.
                    flexLayout.Children.Clear();
                    if (htmlStr.Contains("<img"))
                    {
                        // Each image path found in the HTML becomes a tappable button under the
                        // text, prefixed with the site's base address, while the text itself goes
                        // through Tohtml.
                        var imgArry = HtmlText.GetHtmlImageUrlList(htmlStr);

                        comtentSpan.Text = HtmlText.Tohtml(htmlStr);
                        for (int i = 0; i < imgArry.Length; i++)
                        {
                            ImageButton image1 = new ImageButton
                            {
                                Source = "https://www.exam-site.example" + imgArry[i],
                                Aspect = Aspect.Fill,
                            };
                            image1.Clicked += OnImageButtonClicked;
                            flexLayout.Children.Add(image1);
                        }
                    }
                    else
                    {
                        comtentSpan.Text = htmlStr;
                    }
                    // A question without its own picture has questionsImg null or empty.
                    if (lianXiModel.Question[0].questionsImg != null && lianXiModel.Question[0].questionsImg != "")
                    {
                        // The question's separate picture is added after any inline images, with
                        // the same prefix and tap handler.
                        ImageButton image = new ImageButton
                        {
                            Source = "https://www.exam-site.example" + lianXiModel.Question[0].questionsImg,
                            Aspect = Aspect.Fill,
                        };
                        image.Clicked += OnImageButtonClicked;
                        flexLayout.Children.Add(image);
                    }
                    questionsTypeInt = lianXiModel.Question[0].questionsType;

                    if (questionsTypeInt == 2)
                    {
                        // The mode is only assigned when it differs, so consecutive questions of
                        // the same kind keep the current mode.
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

                    //光标回到起点
                    optionsView.ScrollTo(0, -1, ScrollToPosition.Start, true);
                    //清空记录，包括存的选项值
                    if (answerList != null)
                    {
                        answerList.Clear(); //记录当前回答值，切换时先清空
                    }

                    // Clears any selection left from the previous question, along with the verdict
                    // and explanation labels.
                    optionsView.SelectedItems = null;
                    rightOrWrong.Text = "";
                    qparseLable.Text = "";
                    //记录当前标题和用户
                    JiLuLianXi(qId, int.Parse(lianXiModel.Question[0].tqtId), UserId);
                    //判断当前试题是否收藏
                    SelShouCang(qId, UserId);
                }
            }
            // Reached after a shown question, the pay-page reply and a null response. The
            // stale-reply return leaves the spinner to the newer call, and the empty-reply return
            // stops it itself.
            activityIndicator.IsRunning = false;
            activityIndicator.IsVisible = false;
            // Resets the answer button label that rightOrWrongQuession changes once an answer is
            // judged.
            showAnswer.Text = "\uE6BA 显示答案";
        }

        private async void OnImageButtonClicked(object sender, EventArgs e)
        {
            // The image source's string form starts with "Uri:", which is stripped to get the bare
            // address for the photo popup.
            string source = (sender as ImageButton).Source.ToString().Replace("Uri:", "").Trim();

            await Navigation.PushPopupAsync(new ShowPhotoPage(source));
        }

        /// <summary>
        /// The server replies with the first question id for the type as plain text, and that id is
        /// passed straight to GetListByTid. A null reply leaves the page empty.
        /// </summary>
        public async void GetFirstListByTid(int tId, int tqtId, int UserId)
        {
            //通过类型查询第一个试题
            string response = await clientl.Execute(() => clientl.httpClient.GetStringAsync(App.HeadUrl + "/oastudy/GetFirstqId?tId=" + tId + "&tqtId=" + tqtId));
            if (response != null)
            {
                GetListByTid(int.Parse(response), UserId, tId);
            }
        }

        /// <summary>
        /// Records the visit; the reply is ignored and nothing touches the page afterwards, so the
        /// continuation need not return to the UI thread.
        /// </summary>
        public async void JiLuLianXi(int qId, int tqtId, int UserId)
        {
            await clientl.Execute(() => clientl.httpClient.GetStringAsync(App.HeadUrl + "/oastudy/jilulianxi?qId=" + qId + "&tqtId=" + tqtId +
                                                                          "&UserId=" + UserId)).ConfigureAwait(false);
        }

        /// <summary>
        /// Turns the underscore-separated option string into list items. For example, "x_y_z" gives
        /// A→x, B→y and C→z. Every item's sort holds the question id, so selections left over from
        /// an earlier question can be told apart. Types other than 1 and 2 get the fixed pair Y
        /// "A.正确" and N "B.错误", whose keys match a "Y" or "N" right answer. Resetting
        /// BindingContext refreshes the page's bindings after the list has been rebuilt.
        /// </summary>
        public void GetOptionsStr(int type, string optionsAll, int qId)
        {
            optionsModels.Clear();

            if (type == 1 || type == 2)
            {
                for (var i = 0; i < optionsAll.Split('_').Length; i++)
                {
                    string str = "";
                    switch (i)
                    {
                        case 0:
                            str = "A";
                            break;
                        case 1:
                            str = "B";
                            break;
                        case 2:
                            str = "C";
                            break;
                        case 3:
                            str = "D";
                            break;
                        case 4:
                            str = "E";
                            break;
                        case 5:
                            str = "F";
                            break;
                        case 6:
                            str = "G";
                            break;
                        // An eighth or later option keeps an empty key, so it can never match a
                        // lettered answer.
                        default:
                            break;
                    }

                    optionsModels.Add(new OptionsModel { keyOption = str, valueOption = optionsAll.Split('_')[i], sort = qId });
                }
            }
            else
            {
                optionsModels.Add(new OptionsModel { keyOption = "Y", valueOption = "A.正确", sort = qId });
                optionsModels.Add(new OptionsModel { keyOption = "N", valueOption = "B.错误", sort = qId });
            }

            BindingContext = this;
        }

        /// <summary>
        /// For multiple choice, this only collects the distinct trimmed keys of selected items that
        /// belong to the current question; nothing is judged until the answer button is tapped. For
        /// single choice, the last selected item's key is uppercased and judged at once. An empty
        /// selection leaves answerList unchanged.
        /// </summary>
        private void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lianXiModel.Question != null)
            {
                if (e.CurrentSelection.Count > 0)
                {
                    answerList = new System.Collections.Generic.List<string>();
                    //点击的时候给回答框赋值
                    if (questionsTypeInt == 2)
                    {
                        for (int i = 0; i < e.CurrentSelection.Count; i++)
                        {
                            //多选将选择记录集合
                            if ((e.CurrentSelection[i] as OptionsModel).sort == lianXiModel.Question[0].qId)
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
                        string answerStr = (e.CurrentSelection[e.CurrentSelection.Count - 1] as OptionsModel).keyOption.ToUpper();
                        answerList.Add(answerStr);
                        //判断对错,实时显示
                        rightOrWrongQuession(answerStr);
                    }
                }
            }
            else
            {
                BackHome();
            }
        }

        /// <summary>
        /// Judges the collected keys. Sorting makes the tap order irrelevant: picking C and then A
        /// gives "AC", which matches a right answer of "AC". With nothing picked, the string is
        /// empty and the unanswered message is shown.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            if (lianXiModel.Question != null)
            {
                if (answerList == null)
                {
                    answerList = new System.Collections.Generic.List<string>();
                }

                answerList.Sort();
                var answerStr = string.Join("", answerList.ToArray());
                rightOrWrongQuession(answerStr.ToUpper());
            }
            else
            {
                BackHome();
            }
        }

        //判断对错
        private void rightOrWrongQuession(string answer)
        {
            // The comparison is an exact string match against the trimmed, uppercased right
            // answer, so a multiple-choice answer has to be stored as sorted letters to match.
            var rightAnser = lianXiModel.Question[0].rightAnswer.Trim().ToUpper(); //把答案全部转为大写
            string rightAnserStr = "";
            // For type 5, only the displayed answer changes to the option label; the comparison
            // still uses the raw "Y" or "N" key.
            if (questionsTypeInt == 5)
            {
                if (rightAnser == "Y")
                {
                    rightAnserStr = "A.正确";
                }
                else
                {
                    rightAnserStr = "B.错误";
                }
            }
            else
            {
                rightAnserStr = rightAnser;
            }

            if (answer == rightAnser)
            {
                rightOrWrong.Text = "\uE8AF 回答正确！答案：【" + rightAnserStr + "】";
                rightOrWrong.TextColor = Color.Green;
            }
            else
            {
                if (answer == "")
                {
                    // The colour is left as the previous verdict set it.
                    rightOrWrong.Text = "未作答，答案：【" + rightAnserStr + "】";
                }
                else
                {
                    rightOrWrong.Text = "\uE8B8 回答错误，答案：【" + rightAnserStr + "】";
                    rightOrWrong.TextColor = Color.Red;
                }
            }

            // The explanation is shown only when the question has one.
            if (lianXiModel.Question[0].qparse != null && lianXiModel.Question[0].qparse != "")
            {
                qparseLable.Text = "解析：" + lianXiModel.Question[0].qparse;
            }

            showAnswer.Text = "\uE8C6 答案已显示";
        }

        /// <summary>
        /// BackModel[0].qId holds the previous question's id as text. An empty or null value means
        /// the current question is the first one.
        /// </summary>
        private async void upButton_Clicked(object sender, EventArgs e)
        {
            if (lianXiModel.BackModel != null)
            {
                var ids = lianXiModel.BackModel[0].qId;
                if (ids != null && ids != string.Empty)
                {
                    GetListByTid(int.Parse(ids), UserID, thistId);
                }
                else
                {
                    //没有上一题了
                    await DisplayAlert("提示", "没有上一题", "知道啦");
                }
            }
            else
            {
                BackHome();
            }
        }

        private void nextButton_Clicked(object sender, EventArgs e)
        {
            // A NextId of "0" marks the end of the section and leads to the restart prompt instead
            // of a load.
            if (lianXiModel.NextId != null)
            {
                var ids = int.Parse(lianXiModel.NextId);
                if (ids != 0)
                {
                    GetListByTid(ids, UserID, thistId);
                }
                else
                {
                    //没有下一题了
                    GoBack();
                }
            }
            else
            {
                BackHome();
            }
        }

        //没有下一题了
        private async void GoBack()
        {
            // DisplayAlert returns true for the first button, so "重新练习" restarts from the first
            // question of the current question's type, and "返回主页" pops to the root page.
            var isGoFirst = await DisplayAlert("已完成本节练习", "是否返回第一题重新开始练习？", "重新练习", "返回主页");
            if (isGoFirst)
            {
                GetFirstListByTid(lianXiModel.Question[0].tId, int.Parse(lianXiModel.Question[0].tqtId), UserID);
            }
            else
            {
                await Navigation.PopToRootAsync(true);
            }
        }

        /// <summary>
        /// Only calls the base method; nothing is released when the page goes away.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Opens the error-report page for the question on screen in the system browser.
        /// </summary>
        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            await Browser.OpenAsync("https://www.exam-site.example/page/writeerro?id=" + thisqId);
        }

        //返回主页
        private async void BackHome()
        {
            await Navigation.PopToRootAsync(true);
        }

        /// <summary>
        /// Jumps to the question with a given position number in the current type. For example, an
        /// input of "12" sends num=12, and the server answers with a question id, where 0 means no
        /// such question. Text that is not an integer only shows a prompt.
        /// </summary>
        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            var numCheck = NumQuession.Text;
            int num = 0;
            if (int.TryParse(numCheck, out num))
            {
                string response = await clientl.Execute(() => clientl.httpClient.GetStringAsync(App.HeadUrl + "/oastudy/TiaoZhuanShiTi?" +
                                                                                                "tId=" + lianXiModel.Question[0].tId +
                                                                                                "&tqtId=" + int.Parse(lianXiModel.Question[0].tqtId) + "&num=" + num));
                if (response != null)
                {
                    var qid = int.Parse(response);
                    if (qid != 0)
                    {
                        GetListByTid(qid, UserID, thistId);
                    }
                    else
                    {
                        await DisplayAlert("提示", "没有该试题", "知道啦");
                    }
                }
            }
            else
            {
                await DisplayAlert("提示", "请输入有效数字", "知道啦");
            }
        }

        //收藏或者取消试题
        private async void shouCang_Clicked(object sender, EventArgs e)
        {
            // The favourite state is read back from the button text, which SelShouCang and this
            // handler keep in step with the server.
            if (shouCang.Text.Contains("已收藏"))
            {
                //取消收藏
                var filePath = System.IO.Path.Combine(App.FolderPath, "LoginUserModel.txt"); //用户
                if (System.IO.File.Exists(filePath))
                {
                    // Removing a favourite needs the activateGUID stored with the saved login.
                    // "ok" flips the label, "ko" asks the user to log in again, and any exception
                    // is ignored with the label unchanged.
                    try
                    {
                        LoginUserModel LoginUserModel = JsonConvert.DeserializeObject<LoginUserModel>(
                            System.IO.File.ReadAllText(filePath));

                        string response = await clientl.Execute(() => clientl.httpClient.GetStringAsync(App.HeadUrl + "/Collect/DelShouCang?" +
                                                                                                        "qId=" + thisqId + "&UserID=" + UserID + "&guid=" +
                                                                                                        LoginUserModel.activateGUID));
                        if (response != null)
                        {
                            if (response == "ok")
                            {
                                shouCang.Text = "\uE611 收藏";
                            }
                            else if (response == "ko")
                            {
                                await DisplayAlert("提示", "验证用户失败，重新登录才能取消收藏", "知道啦");
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                // Adding a favourite sends no guid; only an "ok" reply flips the label.
                string response = await clientl.Execute(() => clientl.httpClient.GetStringAsync(App.HeadUrl + "/Collect/ShouCang?qId=" + thisqId + "&UserID=" + UserID));
                if (response != null)
                {
                    if (response == "ok")
                    {
                        shouCang.Text = "\uE60F 已收藏";
                    }
                }
            }
        }

        //判断试题是否被收藏了
        private async void SelShouCang(int qId, int uid)
        {
            string response = await clientl.Execute(() => clientl.httpClient.GetStringAsync(App.HeadUrl + "/Collect/SelShouCang?qId=" + qId + "&UserID=" + uid));
            if (response != null)
            {
                if (response == "y")
                {
                    shouCang.Text = "\uE60F 已收藏";
                }
                else
                {
                    shouCang.Text = "\uE611 收藏";
                }
            }
        }
    }
}
