/*
 * An exam page that records one answer per question as the user picks options in a carousel of
 * questions. It moves to the next question automatically, and asks for confirmation before
 * submitting. On submit, it parses a per-type points table and scores the stored answers. It
 * builds two key=value strings: one with all answers and one with the wrong answers only. These go
 * to the view model, and on success the page closes and broadcasts the result id. IsFirst,
 * countQuession and dcAnswer are shared between the carousel handler, the selection handler and
 * SubmitTest.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Text;
using testShell.Models;
using testShell.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace testShell.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnLineTest : ContentPage
    {
        /// <summary>
        /// 判断第一次对象初始化
        /// </summary>
        int IsFirst = 0;
        /// <summary>
        /// 模拟考试VM
        /// </summary>
        public OnLineTestViewModel onLineTestViewModel { get; set; }

        /// <summary>
        /// 判断是不是多选题
        /// </summary>
        public int fla { set; get; }

        /// <summary>
        /// 当前正在做的试题
        /// </summary>
        public QuestionModel thisCurrentItem { get; set; }
        /// <summary>
        /// 上传题库数量
        /// </summary>
        int countQuession = 0;
        /// <summary>
        /// 该次考试每题的作答情况[试题编号，作答情况]//选项  |答错连带单选
        /// </summary>
        Dictionary<int, string> dcAnswer { get; set; }
        /// <summary>
        /// 用户编号
        /// </summary>
        int UserID { get; set; }

        /// <summary>
        /// 模拟考试
        /// </summary>
        /// <param name="tId">试卷编号</param>
        public OnLineTest(int tId, int userID)
        {
            this.UserID = userID;
            InitializeComponent();

            fla = 0;//初始化单多选 0 单 ，1 多
            // The same view model instance is both the XAML binding source and the object the
            // handlers read, so labels and code see the same question list.
            BindingContext = onLineTestViewModel = new OnLineTestViewModel(tId, userID);
            // Holds at most one entry per question id; choosing again for the same question
            // overwrites the earlier answer.
            dcAnswer = new Dictionary<int, string>();
        }
        /// <summary>
        /// 轮播试题滑动切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CarouselView_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            // Runs only on the first carousel change. countQuession stays 0 until then, and the
            // selection handler relies on it to detect the last question.
            if (IsFirst == 0)//通过IsFirst判断当第一次渲染对象时显示绑定数据
            {
                //绑定试题数量数据
                countAllLable.Text = onLineTestViewModel.OnLineTestModel.CountQuestions.ToString();
                countQuession = onLineTestViewModel.OnLineTestModel.dtQuessions.Count;
                countLable.Text = countQuession.ToString();
                //绑定已会试题数量数据
                yiHuiLable.Text = onLineTestViewModel.OnLineTestModel.huiCount.ToString();
                // Remaining count is the total minus huiCount, e.g. 50 total and 12 known gives
                // 38.
                shengyuLable.Text = (onLineTestViewModel.OnLineTestModel.CountQuestions - onLineTestViewModel.OnLineTestModel.huiCount).ToString();
                IsFirst++;
            }
            
            // The carousel Position is used directly as an index into dtQuessions, so the carousel
            // order must match the list order.
            int qId = onLineTestViewModel.OnLineTestModel.dtQuessions[ListTestCarousel.Position].qId;

            // When the user returns to an answered question, the stored answer is shown again,
            // with Y/N turned into readable text by ZhuanDaAn.
            if (dcAnswer.ContainsKey(qId))
            {
                MyselectLable.Text = "已选择：" + ZhuanDaAn(dcAnswer[qId]);
            }
            else
            {
                MyselectLable.Text = "";
            }
        }

        /// <summary>
        /// 获取选择的试题 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty selection is ignored, so clearing a selection does not remove the stored
            // answer.
            if (e.CurrentSelection.Count > 0)
            {
                CollectionView cv = sender as CollectionView;
                // The sort of the last selected option is used as the index into dtQuessions, so
                // it must equal the question's position in that list.
                int sort = (e.CurrentSelection[e.CurrentSelection.Count - 1] as OptionsModel).sort;//题目序号
                QuestionModel qmodel = onLineTestViewModel.OnLineTestModel.dtQuessions[sort];//这题的内容实体
                string KeyOptions = "";//这题选择的选项
                if (cv.SelectionMode == SelectionMode.Multiple)//判断是不是多选
                {
                    List<string> dcKeys = new List<string>();
                    for (int i = 0; i < e.CurrentSelection.Count; i++)
                    {
                        OptionsModel om = e.CurrentSelection[i] as OptionsModel;
                        string s = om.keyOption.Trim();
                        // Only options belonging to the same question are kept, and duplicate keys
                        // are dropped.
                        if (!dcKeys.Contains(s) && sort == om.sort)//如果还没有这个选项，并且序号相同
                        {
                            dcKeys.Add(s);
                        }
                    }
                    // Sorting makes the click order irrelevant: picking C then A stores "AC".
                    // SubmitTest compares this string directly with rightAnswer.
                    dcKeys.Sort();
                    KeyOptions = string.Join("", dcKeys.ToArray());
                }
                else
                {
                    // In single mode only the most recently selected option's key is stored.
                    KeyOptions = (e.CurrentSelection[e.CurrentSelection.Count - 1] as OptionsModel).keyOption.Trim();
                }
                int key = qmodel.qId;
                if (dcAnswer.ContainsKey(key))//如果包含这个键，也就是之前有选择个，这次是修改选择
                {
                    dcAnswer[key] = KeyOptions;
                    // The "changed to" text is written only when the label already shows an
                    // answer.
                    if (MyselectLable.Text != "")
                    {
                        MyselectLable.Text = "更改为：" + ZhuanDaAn(dcAnswer[key]);
                    }
                }
                else
                {
                    dcAnswer.Add(key, KeyOptions);
                }
                // Single choice advances after every pick. Multiple choice advances only when the
                // highest sorted key matches the first character of the last listed option. With
                // options A–D, picking A then D gives "AD" and advances, while "AB" stays put.
                if (sort < countQuession - 1)//试题是不是最后一题
                {
                    if (cv.SelectionMode == SelectionMode.Single)//判断是不是单选
                    {
                        ListTestCarousel.ScrollTo(sort + 1);
                    }
                    else if (KeyOptions[KeyOptions.Length - 1] == qmodel.Listoptions[qmodel.Listoptions.Count - 1].keyOption[0])//最后一个选项
                    {
                        ListTestCarousel.ScrollTo(sort + 1);
                    }
                }
                else
                {
                    // On the last question the same rule opens the submit confirmation instead of
                    // scrolling.
                    if (cv.SelectionMode == SelectionMode.Single)//判断是不是单选
                    {
                        SubmitTest();
                    }
                    else if (KeyOptions[KeyOptions.Length - 1] == qmodel.Listoptions[qmodel.Listoptions.Count - 1].keyOption[0])//最后一个选项
                    {
                        SubmitTest();
                    }
                }
            }
        }
        /// <summary>
        /// 预览图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnImageButtonClicked(object sender, EventArgs e)
        {
            ImageButton imgButton = sender as ImageButton;
            // The image source's text form carries a "Uri:" prefix, which is stripped to get the
            // address passed to the preview popup.
            string url = imgButton.Source.ToString().Replace("Uri:", "").Trim();
            await Navigation.PushPopupAsync(new ShowPhotoPage(url));            
        }
        /// <summary>
        /// 交卷
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SubmintButton_Clicked(object sender, EventArgs e)
        {
            SubmitTest();
        }
        /// <summary>
        /// 交卷(判题处理)
        /// </summary>
        private async void SubmitTest()
        {
            // Choosing "返回" leaves the page and all stored answers unchanged.
            bool c = await DisplayAlert("提示", "您确定要交卷吗？", "交卷", "返回");

            if (c == true)
            {
                int int_score = 0;
                StringBuilder sbAnwser = new StringBuilder();
                StringBuilder sbYiCuoLianDan = new StringBuilder();
                Dictionary<int, int> dcscore = new Dictionary<int, int>();
                // typeFenShu is read as comma-separated type_points pairs, e.g. "1_2,2_5" maps
                // type 1 to 2 points and type 2 to 5. Entries without an underscore are skipped,
                // and a repeated type makes Add throw.
                foreach (var item in onLineTestViewModel.OnLineTestModel.dtTest[0].typeFenShu.Split(','))
                {
                    string[] s = item.Split('_');
                    if (s.Length > 1)
                        dcscore.Add(int.Parse(s[0]), int.Parse(s[1]));
                }
                foreach (var item in dcAnswer)
                {
                    // Only answered questions are scored. Unanswered ones add no points and appear
                    // in neither string.
                    QuestionModel model = onLineTestViewModel.OnLineTestModel.dtQuessions.Find(u => u.qId == item.Key);//根据试题编号查找试题数据
                    // Correctness is an exact, case-insensitive string match, so a multiple-choice
                    // answer must contain exactly the right keys in sorted order.
                    if (model.rightAnswer.ToLower() == item.Value.ToLower())//如果答案一样给试卷分数增加
                    {
                        int qtype = model.questionsType;
                        int fenshu = dcscore[qtype];
                        int_score += fenshu;
                    }
                    else//如果错误记录[qId=在此作答]
                    {
                        // Wrong answers use the same format as the full list, e.g. "12=B&15=AC".
                        if (sbYiCuoLianDan.Length == 0)
                        {
                            sbYiCuoLianDan.AppendFormat("{0}={1}", item.Key, item.Value);
                        }
                        else
                        {
                            sbYiCuoLianDan.AppendFormat("&{0}={1}", item.Key, item.Value);
                        }
                    }

                    // Pairs are joined with '&', with no separator before the first pair.
                    if (sbAnwser.Length == 0)
                    {
                        sbAnwser.AppendFormat("{0}={1}", item.Key, item.Value);
                    }
                    else
                    {
                        sbAnwser.AppendFormat("&{0}={1}", item.Key, item.Value);
                    }
                }
                //提交试卷信息判题，页面跳转
                bool isok = onLineTestViewModel.SubmitTest(sbAnwser.ToString(), sbYiCuoLianDan.ToString(), int_score, UserID).Result;
                if (isok)
                {

                    // The modal is closed first, then "test" is sent with uaId so subscribers can
                    // show the result.
                    await this.Navigation.PopModalAsync();
                    MessagingCenter.Send<OnLineTest, int>(this, "test", onLineTestViewModel.OnLineTestModel.uaId);
                }
                else
                {
                    // On failure the page stays open and dcAnswer is kept, so the user can submit
                    // again.
                    await DisplayAlert("抱歉", "电脑判题出错，请稍后提交", "知道啦");
                }

            }
        }

        /// <summary>
        /// 重写上一个页面消失事件
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        /// <summary>
        /// 答题结束
        /// </summary>

        private void AnswerOver()
        {

        }

        /// <summary>
        /// 转换答案
        /// </summary>
        /// <param name="answer">Y与N</param>
        public string ZhuanDaAn(string answer)
        {
            // True/false questions store Y or N as their key; any other answer, e.g. "AC", is
            // returned unchanged.
            if (answer == "Y")
            {
                return "A.正确";
            }
            if (answer == "N")
            {
                return "B.错误";

            }
            return answer;
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Confirming closes the modal without submitting, so the stored answers are dropped
            // with the page.
            bool c = await DisplayAlert("提示", "您确定要退出考试吗？", "确定", "返回");

            if (c == true)
            {
                await this.Navigation.PopModalAsync();
            }
        }
    }
}
