/*
 * Each test drives the app through a Phone that taps and types on the screen text and checks what
 * shows. Some also read or change the stub server's Store directly, to check what the app sent or
 * to set what it will get back. Every test holds its Phone in a using, so Dispose quits the app
 * and stops the server before the next test.
 */
using StubServer;
using Xunit;

namespace testShell.Tests
{
    // The rules, branches and error paths that the jobs rest on, driven through the app.
    public class RuleTests
    {
        /// <summary>
        /// Same number as the WithBoughtBank default, so the login below signs in as the user the
        /// app already holds.
        /// </summary>
        const string Phone1 = "13800000001";

        [Fact]
        public void Practice_checks_multiple_answers_in_any_order_true_false_and_unanswered()
        {
            using var p = Phone.WithBoughtBank();
            p.Tap("安全生产法律法规");
            // Showing the answer before any choice gives the unanswered message with the right
            // letter.
            p.Tap("显示答案");
            p.Has("未作答，答案：【B】");
            p.Tap("下一题");
            // The options are picked out of order (D, A, B). The question stays put and hides the
            // answer until it is shown, and the check is still right.
            p.Tap("D.基坑边沿");
            p.Tap("A.施工起重机械");
            p.Has("第 2 题:");
            p.HasNot("答案：【");
            p.Tap("B.临时用电设施");
            p.Tap("显示答案");
            p.Has("回答正确！答案：【ABD】");
            // A second tap on B changes the choice away from ABD, so checking again reports it
            // wrong.
            p.Tap("B.临时用电设施");
            p.Tap("答案已显示");
            p.Has("回答错误，答案：【ABD】");
            p.Tap("下一题");
            p.Tap("B.错误");
            p.Has("回答错误，答案：【A.正确】");
            p.Tap("A.正确");
            p.Has("回答正确！答案：【A.正确】");
        }

        [Fact]
        public void Exam_score_counts_the_right_answers_by_type_and_the_result_shows_Y_N_as_A_B()
        {
            using var p = Phone.WithBoughtBank();
            p.Tap("进入考试");
            // Only single-choice questions (type 1) are answered wrongly, so the score counts the
            // other two types.
            List<Question> asked = p.SitExam(q => q.questionsType != 1);
            // Worked example: two type-2 questions and three type-5 questions answered rightly
            // give 2×2 + 3×1 = 7.
            var points = new Dictionary<int, int> { [1] = 1, [2] = 2, [5] = 1 };
            int score = asked.Where(q => q.questionsType != 1).Sum(q => points[q.questionsType]);
            p.Has("成绩： " + score + " 分");
            Attempt attempt = p.Store.Attempts.Single();
            Assert.Equal(score, attempt.grade);
            // The attempt's Answers holds qId=answer pairs joined by &. The ids are compared as
            // sorted lists, so their order does not matter.
            Assert.Equal(asked.Select(q => q.qId).OrderBy(id => id), attempt.Answers.Split('&').Select(a => int.Parse(a.Split('=')[0])).OrderBy(id => id));
            Assert.Equal(asked.Where(q => q.questionsType == 1).Select(q => q.qId), p.Store.Wrong[(1, 1)]);
            foreach (Question q in asked)
            {
                if (q.questionsType == 5)
                    p.Has("答案：" + (q.rightAnswer == "Y" ? "A" : "B") + "  ");
                // The wrong choice expected here matches SitExam: B when the right answer is A,
                // otherwise A.
                if (q.questionsType == 1)
                    p.Has("正确答案：" + q.rightAnswer + "   您的选择：" + (q.rightAnswer == "A" ? "B" : "A"));
            }
        }

        [Fact]
        public void An_exam_handed_in_unanswered_has_no_result()
        {
            using var p = Phone.WithBoughtBank();
            p.Tap("进入考试");
            // The first tap asks for confirmation and the second hands the exam in.
            p.Tap("交卷");
            p.Tap("交卷");
            p.Has("您未作答");
            p.Tap("返回");
            p.Has("页面: 安全员C证", "[8] 按钮: 1");
        }

        [Fact]
        public void The_bank_login_and_progress_come_back_after_a_restart()
        {
            using var p = Phone.WithBoughtBank();
            p.Tap("施工现场安全技术");
            p.Do("back");
            p.Has("施工现场安全技术 : 3 题 | 33%");
            p.Quit();
            // Start loads the app into a new load context, so what shows next must come from saved
            // data and the server.
            p.Start();
            p.Has("标签: 安全员C证（全国通用）", "安全生产法律法规 : 4 题 | 0 |", "施工现场安全技术 : 3 题 | 33%");
            p.Tap("施工现场安全技术");
            p.Has("页面: 在线练习", "第 1 题:");
        }

        [Fact]
        public void A_type_with_no_bank_leaves_the_home_page_asking_for_a_bank()
        {
            using var p = new Phone();
            p.Start();
            p.ChooseBank("建筑架子工");
            p.Has("页面: 建筑架子工", "按钮: \ue6dc 请选择题库");
            p.Tap("请选择题库");
            p.Has("页面: 选择题库");
        }

        [Fact]
        public async Task A_login_elsewhere_sends_the_user_to_log_in_again()
        {
            using var p = Phone.WithBoughtBank();
            // Logs in as the same user from a second client, with the password that Register uses
            // by default.
            await new HttpClient().GetStringAsync(p.Url + "/login/passwordlogin?phoneNum=" + Phone1 + "&passWord=pw123456");
            p.Tap("安全生产法律法规");
            p.Has("输入: 手机号");
            p.Do("back");
            p.Tap("收藏");
            p.Has("验证用户失败，请重新登录");
            p.Tap("知道啦");
            p.Has("输入: 手机号");
        }

        [Fact]
        public void A_bank_no_longer_bought_sends_practice_to_the_pay_page()
        {
            using var p = Phone.WithBoughtBank();
            p.Tap("安全生产法律法规");
            p.Do("back");
            // The purchase is removed on the server after the app has already used the bank.
            p.Store.Bought.Clear();
            p.Tap("安全生产法律法规");
            p.Has("页面: 试用结束", "题 库：安全员C证（全国通用）", "总 题：7 题");
        }

        [Fact]
        public void A_logged_in_user_without_favourites_sees_the_empty_state()
        {
            using var p = Phone.WithBoughtBank();
            p.Tap("收藏");
            p.Has("您还没有收藏过试题");
        }

        [Fact]
        public void Login_codes_need_an_eleven_digit_phone_and_a_sent_code()
        {
            using var p = new Phone();
            p.Start();
            p.ChooseBank();
            p.Tap("我的");
            p.Tap("请登录");
            p.Tap("快速登录/注册");
            p.Type("手机号", "12345");
            p.Tap("发送验证码");
            p.Has("验证码发送失败，请检查手机号是否正确");
            p.Tap("知道啦");
            p.Type("手机号", Phone1);
            p.Type("验证码", "123456");
            p.Tap("确认");
            p.Has("请点击发送验证码");
        }

        [Fact]
        public void Settings_say_the_newest_version_when_there_is_no_newer_one()
        {
            using var p = new Phone();
            // Set before Start, so the start finds no newer version. skipUpdate is false because
            // no offer with 取消 appears.
            p.Store.Data.newestVersion = 5;
            p.Start(skipUpdate: false);
            p.HasNot("APP有新版本啦");
            p.ChooseBank();
            p.Tap("我的");
            p.Tap("设置");
            p.Tap("检查更新");
            p.Has("这是最新版本");
        }
    }
}
