/*
 * A Xamarin.Forms page that steps a user through their wrongly answered questions, one question at
 * a time. Each time the page appears it requests the first wrong question by passing qId 0, and
 * the next button asks again with the current question's qId. The deserialized reply is kept in
 * wqm, which the selection, answer and navigation handlers all read. Options are rebuilt into
 * optionsModels and bound through BindingContext; a selection either checks a single answer at
 * once or gathers multiple-choice keys for the submit button. After each load the question's
 * favourite state is queried, and the favourite button toggles it on the server.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using testShell.Coment;
using testShell.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace testShell.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WrongLianXi : ContentPage
    {
        /// <summary>
        /// Type of the displayed question: 2 enables multiple selection, 5 picks the true/false
        /// answer label, and types 1 and 2 get lettered options in GetOptionsStr.
        /// </summary>
        public int questionsTypeInt { get; set; }

        /// <summary>
        /// Keys chosen for the current question; rebuilt on each selection change and cleared after
        /// each load. It stays null until the first selection, a case Button_Clicked handles.
        /// </summary>
        public List<string> answerList { get; set; }

        /// <summary>
        /// Starts as an empty model so handlers can test QuestionDt before any load has finished.
        /// </summary>
        private WrongQuestionModel wqm { get; set; } = new WrongQuestionModel();

        public ObservableCollection<OptionsModel> optionsModels { get; set; }
        /// <summary>
        /// Static, so they are shared by every page instance; OnAppearing re-reads them from
        /// OAStudy before each fresh load.
        /// </summary>
        private static int UserID = OAStudy.UserId;
        private static int Tid = OAStudy.tId;
        /// <summary>
        /// Id of the question on screen. It stays 0 until a question parses, and the browser button
        /// treats 0 as no question; the favourite calls also use it.
        /// </summary>
        private int thisqId = 0;
        private BaseHttpClient clientl { get; set; }

        public WrongLianXi()
        {
            InitializeComponent();
            this.clientl = new BaseHttpClient();
            this.optionsModels = new ObservableCollection<OptionsModel>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            UserID = OAStudy.UserId;
            Tid = OAStudy.tId;
            // Passing qId 0 restarts from the first wrong question each time the page appears.
            this.GetListByTid(Tid, UserID, 0);
        }

        /// <summary>
        /// 获取题目
        /// </summary>
        public async void GetListByTid(int tId, int UserId, int qId)
        {
            // The spinner covers the request. A null reply skips all rendering, but the answer
            // reset after the block still runs.
            this.activityIndicator.IsRunning = true;
            this.activityIndicator.IsVisible = true;
            string response = await this.clientl.Execute(() =>
            {
                return this.clientl.httpClient.GetStringAsync(App.HeadUrl + "/oastudy/wrongquestions?tid=" + tId.ToString() + "&userid=" + UserId.ToString() + "&qId=" + qId.ToString());
            });
            this.wqm = new WrongQuestionModel();
            if (response != null)
            {
                // An empty body means no wrong questions remain. The page shows the placeholder
                // and returns before the reset and the favourite query.
                if (response == "")
                {
                    this.NoWrongQuession.IsVisible = true;
                    this.optionsView.IsVisible = false;
                    this.activityIndicator.IsRunning = false;
                    this.activityIndicator.IsVisible = false;
                    return;
                }
                this.NoWrongQuession.IsVisible = false;
                this.optionsView.IsVisible = true;
                try
                {
                    // Only QuestionDt[0] is used. If parsing or any later rendering step throws,
                    // the catch ends rendering at that point, and the reset after the block still
                    // runs.
                    this.wqm = JsonConvert.DeserializeObject<WrongQuestionModel>(response);
                    // Options are rebuilt before the text so the list matches the new question.
                    this.GetOptionsStr(this.wqm.QuestionDt[0].questionsType, this.wqm.QuestionDt[0].options, this.wqm.QuestionDt[0].qId);
                    this.zhishidian.Text = this.wqm.typeName; //知识点
                    this.countSpan.Text = this.wqm.wrongCount.ToString();
                    this.qesNum.Text = this.wqm.qCount.ToString();
                    string content = this.wqm.QuestionDt[0].content;
                    this.thisqId = this.wqm.QuestionDt[0].qId;
                    // Removes image buttons left from the previous question before new ones are
                    // added.
                    this.flexLayout.Children.Clear();
                    // For HTML content, each image address is extracted and becomes a tappable
                    // ImageButton, with the site prefix joined to the relative path.
                    if (content.Contains("<img"))
                    {
                        string[] urls = HtmlText.GetHtmlImageUrlList(content);
                        this.comtentSpan.Text = HtmlText.Tohtml(content);
                        for (int k = 0; k < urls.Length; k++)
                        {
                            ImageButton qesImg = new ImageButton();
                            qesImg.Source = "https://www.quizhost.example" + urls[k];
                            qesImg.Aspect = Aspect.Fill; // 设置图片的缩放方式
                            qesImg.Clicked += OnImageButtonClicked;
                            this.flexLayout.Children.Add(qesImg);
                        }
                    }
                    else
                    {
                        this.comtentSpan.Text = content;
                    }
                    // The separate questionsImg field adds one more image after any images found
                    // in the content.
                    if (this.wqm.QuestionDt[0].questionsImg != null && this.wqm.QuestionDt[0].questionsImg != "")
                    {
                        ImageButton questionImg = new ImageButton();
                        questionImg.Source = "https://www.quizhost.example" + this.wqm.QuestionDt[0].questionsImg;
                        questionImg.Aspect = Aspect.Fill; // 设置图片的缩放方式
                        questionImg.Clicked += OnImageButtonClicked;
                        this.flexLayout.Children.Add(questionImg);
                    }
                    this.questionsTypeInt = this.wqm.QuestionDt[0].questionsType;
                    // Type 2 switches the list to multiple selection and shows the tag; every
                    // other type forces single selection.
                    if (this.wqm.QuestionDt[0].questionsType == 2)
                    {
                        if (this.optionsView.SelectionMode == SelectionMode.Single)
                        {
                            this.optionsView.SelectionMode = SelectionMode.Multiple;
                        }
                        this.MultipleSpan.Text = "【多选】";
                    }
                    else
                    {
                        if (this.optionsView.SelectionMode == SelectionMode.Multiple)
                        {
                            this.optionsView.SelectionMode = SelectionMode.Single;
                        }
                        this.MultipleSpan.Text = "";
                    }
                }
                catch (Exception)
                {
                }
            }
            // Clears everything tied to the previous answer. CollectionView_SelectionChanged
            // ignores selection events whose selection is empty.
            this.activityIndicator.IsRunning = false;
            this.activityIndicator.IsVisible = false;
            this.optionsView.ScrollTo(0, -1, ScrollToPosition.Start, true);
            if (this.answerList != null)
            {
                this.answerList.Clear();
            }
            this.optionsView.SelectedItems = null;
            this.rightOrWrong.Text = "";
            this.qparseLable.Text = "";
            this.showAnswer.Text = "\ue6ba 显示答案";
            // Uses thisqId, the id set by the most recent successful parse.
            this.SelShouCang(this.thisqId, UserId);
        }

        private async void OnImageButtonClicked(object sender, EventArgs e)
        {
            // 处理图片按钮的点击事件            
            string imageUrl = (sender as ImageButton).Source.ToString().Replace("Uri:", "").Trim();

            // The image source's string form carries a "Uri:" prefix, which is stripped to get the
            // address passed to the popup.
            await Navigation.PushPopupAsync(new ShowPhotoPage(imageUrl));// 弹窗
        }

        /// <summary>
        /// For types 1 and 2 the options string is split on '_', and each piece gets a letter by
        /// position: "x_y_z" gives A=x, B=y, C=z. From the eighth piece on, the key stays empty.
        /// sort holds qId so the selection handler can skip items from another question. Any other
        /// type gets a fixed Y/N pair. Resetting BindingContext rebinds the view to optionsModels.
        /// </summary>
        public void GetOptionsStr(int type, string optionsAll, int qId)
        {
            this.optionsModels.Clear();
            if (type == 1 || type == 2) //单选或者多选
            {
                for (int i = 0; i < optionsAll.Split('_').Length; i++)
                {
                    string keyOption = "";
                    switch (i)
                    {
                        case 0:
                            keyOption = "A";
                            break;
                        case 1:
                            keyOption = "B";
                            break;
                        case 2:
                            keyOption = "C";
                            break;
                        case 3:
                            keyOption = "D";
                            break;
                        case 4:
                            keyOption = "E";
                            break;
                        case 5:
                            keyOption = "F";
                            break;
                        case 6:
                            keyOption = "G";
                            break;
                    }
                    this.optionsModels.Add(new OptionsModel
                    {
                        keyOption = keyOption,
                        valueOption = optionsAll.Split('_')[i],
                        sort = qId
                    });
                }

            }
            else
            {
                // The keys Y and N are what rightOrWrongQuession compares against rightAnswer for
                // true/false questions.
                OptionsModel om1 = new OptionsModel();
                om1.keyOption = "Y";
                om1.valueOption = "A.正确";
                om1.sort = qId;
                this.optionsModels.Add(om1);
                OptionsModel om2 = new OptionsModel();
                om2.keyOption = "N";
                om2.valueOption = "B.错误";
                om2.sort = qId;
                this.optionsModels.Add(om2);
            }
            // Rebinds the page so the view picks up the rebuilt options.
            this.BindingContext = this;
        }

        /// <summary>
        /// Reads the current selection only when a question is loaded and something is selected.
        /// </summary>
        private void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Without a loaded question (a failed request) there is nothing to check against.
            if (e.CurrentSelection.Count > 0 && this.wqm.QuestionDt != null && this.wqm.QuestionDt.Count > 0)
            {
                this.answerList = new List<string>();
                // Multiple choice only gathers the trimmed, deduplicated keys of items whose sort
                // matches the loaded qId. Checking waits for the submit button.
                if (this.questionsTypeInt == 2)
                {
                    for (int i = 0; i < e.CurrentSelection.Count; i++)
                    {
                        if ((e.CurrentSelection[i] as OptionsModel).sort == this.wqm.QuestionDt[0].qId && !(this.answerList.Contains((e.CurrentSelection[i] as OptionsModel).keyOption.Trim())))
                        {
                            this.answerList.Add((e.CurrentSelection[i] as OptionsModel).keyOption.Trim());
                        }
                    }
                }
                else
                {
                    // In single mode the last selected item's key is upper-cased and checked at
                    // once.
                    string select_answer = (e.CurrentSelection[e.CurrentSelection.Count - 1] as OptionsModel).keyOption.ToUpper();
                    this.answerList.Add(select_answer);
                    this.rightOrWrongQuession(select_answer);
                }
            }
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            if (this.wqm.QuestionDt == null || this.wqm.QuestionDt.Count == 0)
            {
                return;
            }
            if (this.answerList == null)
            {
                this.answerList = new List<string>();
            }
            // Sorting makes the click order irrelevant: picking C and then A joins to "AC". With
            // no selection, the empty string produces the "未作答" (unanswered) message.
            this.answerList.Sort();
            string mydefineanswer = string.Join("", this.answerList.ToArray());
            this.rightOrWrongQuession(mydefineanswer.ToUpper());
        }

        /// <summary>
        /// 判断对错
        /// </summary>
        private void rightOrWrongQuession(string answer)
        {
            // The stored answer is trimmed and upper-cased, then compared exactly with the
            // submitted string.
            string rightanswer = this.wqm.QuestionDt[0].rightAnswer.Trim().ToUpper();
            string rightlable = "";
            // For type 5, Y is shown as "A.正确" and any other answer as "B.错误"; other types show
            // the raw answer letters.
            if (this.questionsTypeInt == 5)
            {
                if (rightanswer == "Y")
                {
                    rightlable = "A.正确";
                }
                else
                {
                    rightlable = "B.错误";
                }
            }
            else
            {
                rightlable = rightanswer;
            }
            if (answer == rightanswer)
            {
                this.rightOrWrong.Text = "\ue8af 回答正确！答案：【" + rightlable + "】";
                this.rightOrWrong.TextColor = Color.Green;
            }
            else if (answer == "")
            {
                // This branch leaves TextColor as it was, so the colour from an earlier result
                // remains.
                this.rightOrWrong.Text = "未作答，答案：【" + rightlable + "】";
            }
            else
            {
                this.rightOrWrong.Text = "\ue8b8 回答错误，答案：【" + rightlable + "】";
                this.rightOrWrong.TextColor = Color.Red;
            }
            // The explanation is shown only when it is non-empty.
            if (this.wqm.QuestionDt[0].qparse != null && this.wqm.QuestionDt[0].qparse != "")
            {
                this.qparseLable.Text = "解析：" + this.wqm.QuestionDt[0].qparse;
            }
            this.showAnswer.Text = "\ue8c6 答案已显示";
        }

        private void nextButton_Clicked(object sender, EventArgs e)
        {
            if (this.wqm.QuestionDt != null && this.wqm.QuestionDt.Count > 0)
            {
                // The server receives the current qId and decides which wrong question comes next.
                this.GetListByTid(Tid, UserID, this.wqm.QuestionDt[0].qId);
            }
        }
        private async void refreshToolbar_Clicked(object sender, EventArgs e)
        {
            // Opens the site's page for this question in the system browser, and does nothing
            // before a question has loaded.
            if (this.thisqId != 0)
            {
                await Browser.OpenAsync($"http://www.quizhost.example/page/writeerro?id={this.thisqId}");
            }
        }

        private async void shouCang_Clicked(object sender, EventArgs e)
        {
            // The button's own text holds the state: "已收藏" (favourited) means a removal request is
            // sent.
            if (this.shouCang.Text.Contains("已收藏"))
            {
                // Removal also sends activateGUID from the saved login file; if the file does not
                // exist, nothing happens.
                string datapath = System.IO.Path.Combine(App.FolderPath, "LoginUserModel.txt");
                if (System.IO.File.Exists(datapath))
                {
                    try
                    {
                        string json = System.IO.File.ReadAllText(datapath);
                        LoginUserModel LoginUserModel = JsonConvert.DeserializeObject<LoginUserModel>(json);
                        var response = await clientl.Execute(() =>
                            {
                                return clientl.httpClient.GetStringAsync(App.HeadUrl + "/Collect/DelShouCang?qId=" + thisqId.ToString() + "&UserID=" + UserID.ToString() +
                                    "&guid=" + LoginUserModel.activateGUID);
                            });
                        if (response != null)
                        {
                            // "ok" restores the un-favourited text, and "ko" asks the user to log
                            // in again. Other replies change nothing.
                            if (response == "ok")
                            {
                                this.shouCang.Text = "\ue611 收藏";
                            }
                            else if (response == "ko")
                            {
                                await this.DisplayAlert("提示", "验证用户失败，重新登录才能取消收藏", "知道啦");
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
                // Adding sends only qId and UserID; the button text changes only on "ok".
                var response = await clientl.Execute(() =>
                    {
                        return clientl.httpClient.GetStringAsync(App.HeadUrl + "/Collect/ShouCang?qId=" + thisqId.ToString() + "&UserID=" + UserID.ToString());
                    });
                if (response != null)
                {
                    if (response == "ok")
                    {
                        this.shouCang.Text = "\ue60f 已收藏";
                    }
                }
            }
        }
        /// <summary>
        /// Sets the favourite button from the server: "y" means favourited, and any other non-null
        /// reply shows the un-favourited text.
        /// </summary>
        private async void SelShouCang(int qId, int uid)
        {
            var response = await clientl.Execute(() =>
                {
                    return clientl.httpClient.GetStringAsync(App.HeadUrl + "/Collect/SelShouCang?qId=" + qId.ToString() + "&UserID=" + uid.ToString());
                });
            if (response != null)
            {
                if (response == "y")
                {
                    this.shouCang.Text = "\ue60f 已收藏";
                }
                else
                {
                    this.shouCang.Text = "\ue611 收藏";
                }
            }
        }
    }
}
