/*
 * Loads one user's graded test from the server, rebuilds each answered question for display, and
 * lets the user mark correctly answered questions as known, either one at a time or all together.
 * The constructor starts GetResultTest without waiting for it. That method fills questionModel and
 * rightAnswerId and then sets the page as its own binding context. Both mark handlers read and
 * change rightAnswerId. The canMark flag, cleared by the bulk action, turns every single-question
 * button into a notice.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using testShell.Coment;
using testShell.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace testShell.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResultTestPaper : ContentPage
    {
        public ResultTestPaper(int uaId, int userID)
        {
            UaId = uaId;
            UserID = userID;
            InitializeComponent();
            clientl = new BaseHttpClient();
            // GetResultTest is async void, so the constructor returns before any data arrives.
            // UserID and clientl must be assigned first because the request uses both.
            GetResultTest(uaId);
        }
        /// <summary>
        /// Execute runs the given request delegate. The code below treats a null result from it as
        /// "no reply".
        /// </summary>
        private BaseHttpClient clientl { get; set; }
        public ResultTestModel resultTestModel { get; set; }
        public ObservableCollection<QuestionModel> questionModel { get; set; }

        //已作答正确的试题Id
        public List<int> rightAnswerId { get; set; }
        //userid
        public int UserID { get; set; }
        //UaId id 用户考试记录表id
        private int UaId { get; set; }
        //全部已会按钮是否开启
        private bool canMark = true;


        /// <summary>
        /// 单个题标记已会按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            if (canMark)
            {
                Button bt = (Button)sender;
                // The question id travels in the button's TabIndex, so the view must put the qId
                // there.
                int qId = bt.TabIndex;
                // Only ids still in rightAnswerId can be marked. Any other question, including one
                // whose mark the server already confirmed, falls to the else branch.
                if (rightAnswerId.Contains(qId))
                {
                    if (await DisplayAlert("已会", "标记已会，该试题将不会出现在模拟考试中", "确定", "返回"))
                    {
                        // The button is disabled before the request so it cannot be tapped again
                        // while waiting. It is restored below unless the server answers "ok".
                        bt.IsEnabled = false;
                        bt.Text = "已标记";
                        //后端修改已会
                        string result = await clientl.Execute(() =>
                        {
                            return clientl.httpClient.GetStringAsync(App.HeadUrl + "/test/yihui?qId=" + qId + "&UserID=" + UserID);
                        });
                        if (result != null)
                        {
                            if (result != "ok")
                            {
                                await DisplayAlert(string.Empty, result, "稍后试");
                            }
                            else
                            {
                                // Removing the id also keeps it out of the list that the mark-all
                                // request sends.
                                rightAnswerId.Remove(qId);
                            }

                        }
                        // Not marked (no reply, or the server refused): the button can be tapped again.
                        if (result != "ok")
                        {
                            bt.IsEnabled = true;
                            bt.Text = "标记已会";
                        }
                    }
                }
                else
                {
                    // Every question not in rightAnswerId gets this notice and a disabled button.
                    await DisplayAlert(string.Empty, "此题已标记", "知道啦");
                    bt.IsEnabled = false;
                    bt.Text = "已标记";
                }
            }
            else
            {
                await DisplayAlert(string.Empty, "您已全部标记已会，无须再标记", "知道啦");
            }

        }
        /// <summary>
        /// 全部标记已会按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            Button bt = (Button)sender;
            if (await DisplayAlert("全部已会", "[答对]试题标记已会，试题将不会出现在模拟考试中", "确定", "返回"))
            {
                // For example, rightAnswerId [3, 7, 12] with UserID 5 serializes to
                // {"Right":"3_7_12","UserID":5}.
                string Rights = JsonConvert.SerializeObject(new { Right = string.Join("_", rightAnswerId), UserID = UserID });
                var content = new StringContent(Rights);
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                //后端修改已会
                HttpResponseMessage HttpResult = await clientl.Execute(() =>
                {
                    return clientl.httpClient.PostAsync(App.HeadUrl + "/test/allyihui", content);
                });

                // A null response or a non-success status leaves the page unchanged with no
                // message.
                if (HttpResult != null && HttpResult.IsSuccessStatusCode)
                {
                    string result = await HttpResult.Content.ReadAsStringAsync();
                    if (result != "ok")
                    {
                        await DisplayAlert(string.Empty, result, "稍后试");
                    }
                    else
                    {
                        bt.IsVisible = false;
                        // Clearing canMark makes every single-question button report that all
                        // questions are already marked.
                        canMark = false;
                    }
                }
            }
        }
        /// <summary>
        /// 获取考试结果
        /// </summary>
        /// <param name="uaId"></param>
        public async void GetResultTest(int uaId)
        {
            string result = await clientl.Execute(() =>
            {
                return clientl.httpClient.GetStringAsync(App.HeadUrl + "/test/resulttestpaper?id=" + uaId + "&UserID=" + UserID);
            });
            if (result != null)
            {
                // The server answers with the literal text "null" when the test was not answered
                // and "no" when it belongs to someone else. Either case offers to leave the page.
                if (result == "null")
                {
                    var goBack = await DisplayAlert("提示", "您未作答", "返回","关闭");
                    if (goBack)
                    {
                        await Navigation.PopAsync();
                    }
                }
                else if (result== "no")
                {
                    var goBack = await DisplayAlert("提示", "不是您作答的试卷", "返回","关闭");
                    if (goBack)
                    {
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    try
                    {
                        // A reply that does not parse is swallowed here. If resultTestModel is
                        // still null, the method returns without binding.
                        resultTestModel = JsonConvert.DeserializeObject<ResultTestModel>(result);
                    }
                    catch { }
                    // A reply that is not a result shows nothing.
                    if (resultTestModel == null)
                    {
                        return;
                    }
                    //获取作答答案
                    string[] userAnswers = resultTestModel.uAnswer[0].Answers.Split('&');
                    Dictionary<int, string> userAnswerById = new Dictionary<int, string>();
                    bool IsAll = false;
                    questionModel = new ObservableCollection<QuestionModel>();
                    rightAnswerId = new List<int>();
                    for (int i = 0; i < userAnswers.Length; i++)
                    {
                        var qIdAnswer = userAnswers[i].Split('=');
                        int qId = int.Parse(qIdAnswer[0]);
                        string answer = qIdAnswer[1];
                        // Dictionary.Add throws if the same question id appears twice in the
                        // answer string.
                        userAnswerById.Add(qId, answer);//添加进字典，便于试题选了之后查找问题对应的答案
                        var question = resultTestModel.Quessions.Find(q => q.qId == qId);//查找用户做题的对应的答案
                        if (question != null)
                        {
                            // Display order follows the answer string, so the third pair gets sort
                            // 3. Answers with no matching question are skipped.
                            question.options = GetOptionsStr(question.questionsType, question.options, i + 1);
                            question.sort = i + 1;
                            // The answers are compared case-insensitively and before the Y/N
                            // conversion below. A correct answer is markable only if the question
                            // carries no UserID yet. IsAll becomes true as soon as one question is
                            // markable.
                            if (userAnswerById[question.qId].ToUpper() == question.rightAnswer.ToUpper())
                            {
                                if (!question.UserID.HasValue)
                                {
                                    rightAnswerId.Add(question.qId);//答对的加入可以标记已会的试题Id中
                                    IsAll = true;
                                }
                            }
                            #region 转化大小写
                            // Both answers are shown upper-cased, with true/false letters mapped,
                            // so "y" is displayed as "A".
                            question.myOption = ZhuanDaAn(userAnswerById[question.qId].ToUpper());
                            question.rightAnswer = ZhuanDaAn(question.rightAnswer.ToUpper());

                            #endregion
                            #region 获取试题中的图片
                            question.imgs = new List<ImgModel>();
                            // Image paths found in the content are relative, so the site host is
                            // prefixed to each one.
                            if (question.content.Contains("<img"))
                            {
                                var qimgs = HtmlText.GetHtmlImageUrlList(question.content);
                                question.content = HtmlText.Tohtml(question.content);//去除img标签
                                for (int n = 0; n < qimgs.Length; n++)
                                {
                                    question.imgs.Add(new ImgModel { ImgUrl = "https://www.quizbank.example" + qimgs[n] });
                                }
                            }
                            // An extra image path stored on the question is added after any images
                            // taken from the content.
                            if (question.questionsImg != null && question.questionsImg != "")
                            {
                                question.imgs.Add(new ImgModel { ImgUrl = "https://www.quizbank.example" + question.questionsImg });
                            }
                            #endregion

                            questionModel.Add(question);
                        }
                    }

                    // The mark-all button is shown only when at least one question is markable.
                    if (IsAll)
                    {
                        yihuiAllBut.IsVisible = true;
                    }
                }

                // This is reached for the "null" and "no" replies as well as after a successful
                // load. It is not reached when there was no reply.
                BindingContext = this;
            }
        }
  
        /// <summary>
        /// 判断题答案 Y/N 转为 A/B
        /// </summary>
        /// <param name="answer"></param>
        /// <returns></returns>
        public string ZhuanDaAn(string answer)
        {
            // For example, "Y" becomes "A" and "N" becomes "B". Any other text, such as "AC", is
            // returned unchanged.
            if (answer == "Y")
            {
                return "A";
            }
            else if (answer == "N")
            {
                return "B";
            }
            return answer;
        }
        private async void OnImageButtonClicked(object sender, EventArgs e)
        {
            ImageButton imgBut = sender as ImageButton;
            // The text form of the image source carries a "Uri:" prefix. Stripping it leaves the
            // address for the popup.
            string url = imgBut.Source.ToString().Replace("Uri:", "").Trim();

            await Navigation.PushPopupAsync(new ShowPhotoPage(url));
        }

        /// <summary>
        /// 把以 _ 分隔的选项转为逐行显示；判断题显示 A.正确 / B.错误
        /// </summary>
        /// <param name="optionsAll"></param>
        /// <returns></returns>
        public string GetOptionsStr(int type, string optionsAll, int n)
        {
            List<string> optList = new List<string>();
            // Types 1 and 2 split their options on '_'. Every other type gets the fixed true/false
            // pair. For example, "A.x_B.y" becomes "A.x<br/>B.y".
            if (type == 1 || type == 2)
            {
                for (int j = 0; j < optionsAll.Split('_').Length; j++)
                {
                    optList.Add(optionsAll.Split('_')[j]);
                }
            }
            else
            {
                optList.Add("A.正确");
                optList.Add("B.错误");
            }

            return string.Join("<br/>", optList);
        }

        #region 返回
        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Leaves the result page and returns to the previous page on the navigation stack.
            await Navigation.PopAsync();
        }
        #endregion
    }
}
