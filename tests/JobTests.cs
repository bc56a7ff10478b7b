/*
 * End-to-end checks of the app. Each test builds a Phone and either starts it or takes one that
 * already holds a bought bank. It then taps, types and runs raw actions, asserting on the rendered
 * screen through Has and HasNot and on the stub server's records through Store. Expected lines
 * carry a kind prefix such as 页面:, 底栏:, 按钮:, 弹窗: or 浏览器:. Several tests finish by going offline,
 * tapping on and calling NoCrash.
 */
using StubServer;
using Xunit;

namespace testShell.Tests
{
    // One test a job (shared/jobs.md), each driven from the start through the host and the stub server.
    public class JobTests
    {
        /// <summary>
        /// The one number used to register; Job07 expects it masked as 138*****001, which keeps the
        /// first three and last three of its eleven digits.
        /// </summary>
        const string Phone1 = "13800000001";

        [Fact]
        public void Job01_start_shows_five_tabs_and_sends_a_new_user_to_choose_a_bank()
        {
            using var p = new Phone();
            p.Start();
            p.Has("页面: 选择题库", "底栏: 刷题 (当前)", "底栏: 错题", "底栏: 收藏", "底栏: 成绩", "底栏: 我的", "分组: 安全员", "安全员C证");
        }

        [Fact]
        public void Job02_choosing_an_exam_type_nationwide_shows_its_bank_on_the_home_page()
        {
            using var p = new Phone();
            p.Start();
            p.Has("位置：全国 >");
            p.Tap("安全员C证");
            p.Has("您未选择所在区域（系统将推荐最合适的题库）");
            // Declining a region keeps the nationwide bank, whose two topics add up to the total:
            // 4 + 3 = 7 questions.
            p.Tap("不选择");
            p.Has("页面: 安全员C证", "安全员C证（全国通用）", "安全生产法律法规 : 4 题", "施工现场安全技术 : 3 题", "总：7 题");
        }

        [Fact]
        public void Job03_a_chosen_region_is_remembered_and_gets_its_provinces_bank()
        {
            using var p = new Phone();
            p.Start();
            p.Tap("位置：全国 >");
            p.Has("当前地址：", "分组: 华东");
            p.Tap("山东");
            p.Has("页面: 选择题库", "位置：山东 >");
            // The chosen region is saved to dingwei.txt as name, comma, number, and Job04 expects
            // the same content when the region comes from the position.
            Assert.Equal("山东,15", p.File("dingwei.txt"));
            p.Tap("安全员C证");
            p.Has("山东省安全员C证", "山东省安全生产条例 : 3 题");
        }

        [Fact]
        public void Job04_the_region_is_located_from_the_devices_position()
        {
            // The position uses the lat,lon form the Geolocation stub parses, giving latitude 36.6
            // and longitude 117.0.
            using var p = new Phone(geolocation: "36.6,117.0");
            p.Start();
            p.Has("工具栏: 山东 >");
            Assert.Equal("山东,15", p.File("dingwei.txt"));
        }

        [Fact]
        public void Job05_home_shows_progress_and_header_counts_and_clears_the_marks()
        {
            using var p = Phone.WithBoughtBank();
            p.Tap("安全生产法律法规");
            p.Tap("下一题");
            p.Do("back");
            // Opening the topic shows question 1 and 下一题 reaches question 2, so 2 of the 4
            // questions gives 50%.
            p.Has("安全生产法律法规 : 4 题 | 50%");
            p.Tap("安全生产法律法规");
            p.Tap("下一题");
            p.Tap("上一题");
            p.Do("back");
            // Going on to question 3 and back to 2 still gives 75%, so the figure counts the 3 of
            // 4 questions reached, not the one left open.
            p.Has("安全生产法律法规 : 4 题 | 75%");
            p.Tap("进入考试");
            // SitExam answers every asked question and returns them; the predicate picks which
            // ones are answered right, here all.
            p.SitExam(q => true);
            p.Tap("标记已会");
            p.Tap("确定");
            p.Do("back");
            p.Tap("下拉刷新");
            // After one exam and one question marked known, the header reads 1 record, 0 wrong and
            // 1 known. Do with a number acts on the item shown under that bracketed index.
            p.Has("[8] 按钮: 1", "[9] 按钮: 0", "[10] 按钮: 1");
            p.Do("10");
            p.Has("否是清除所有已会标记？");
            p.Tap("确定");
            p.Has("[10] 按钮: 0");
            // Known marks are kept under bank id 1; the fallback covers clearing that removes the
            // entry instead of emptying it.
            Assert.Empty(p.Store.YiHui.GetValueOrDefault(1) ?? new HashSet<int>());
            p.Do("8");
            p.Has("页面: 考试记录", "底栏: 成绩 (当前)");
            p.Tap("刷题");
            p.Do("9");
            p.Has("底栏: 错题 (当前)");
        }

        [Fact]
        public void Job06_logs_in_with_phone_and_password()
        {
            using var p = new Phone();
            p.Start();
            p.ChooseBank();
            p.Register(Phone1);
            p.Tap("设置");
            p.Tap("切换账号");
            p.Type("手机号", Phone1);
            p.Type("密码", "wrong");
            p.Tap("确认");
            // A wrong password is refused. After 重新尝试 only the password is typed again before the
            // login succeeds.
            p.Has("手机号或密码错误");
            p.Tap("重新尝试");
            p.Type("密码", "pw123456");
            p.Tap("确认");
            p.Has("页面: 设置", "手机号：13800000001");
            Assert.Contains(p.Store.FindUser(Phone1).activateGUID, p.File("LoginUserModel.txt"));
        }

        [Fact]
        public void Job07_quick_login_and_register_with_an_sms_code()
        {
            using var p = new Phone();
            p.Start();
            p.ChooseBank();
            p.Tap("我的");
            p.Tap("请登录");
            p.Tap("快速登录/注册");
            p.Type("手机号", Phone1);
            p.Tap("发送验证码");
            // Sending disables the button at once; about 1.5 seconds later Look re-reads the
            // screen and the button reads 获取中5.
            p.Has("发送验证码 (不可用)");
            Thread.Sleep(1500);
            p.Look();
            p.Has("获取中5");
            string code = p.Store.LastCode(Phone1);
            // Picks a code sure to differ from the one the server sent, so the wrong-code path
            // always runs.
            p.Type("验证码", code == "111111" ? "222222" : "111111");
            p.Tap("确认");
            p.Has("验证码错误");
            p.Tap("知道啦");
            p.Tap("注册");
            p.Type("验证码", code);
            p.Tap("确认");
            // A correct code with an empty password still fails, so registering needs both.
            p.Has("密码不能为空");
            p.Tap("知道啦");
            p.Type("密码", "pw123456");
            p.Tap("确认");
            p.Has("页面: 我的题库", "0001手机用户", "手机号：138*****001");
            Assert.Equal("pw123456", p.Store.FindUser(Phone1).Password);
        }

        [Fact]
        public void Job08_practises_a_topic_in_a_bought_bank()
        {
            using var p = Phone.WithBoughtBank();
            p.Tap("安全生产法律法规");
            p.Has("页面: 在线练习", "知识点: 安全生产法律法规 | 剩余 4 题", "第 1 题:", "对本单位的安全生产工作全面负责");
            p.Tap("A.安全管理部门负责人");
            // A wrong choice shows the right letter and the explanation, and the question stays
            // open for another try.
            p.Has("回答错误，答案：【B】", "解析：");
            p.Tap("B.主要负责人");
            p.Has("回答正确！答案：【B】");
            p.Tap("下一题");
            p.Has("第 2 题:", "【多选】");
            p.Tap("上一题");
            p.Has("第 1 题:");
            p.Type("第几题", "9");
            p.Tap("跳转");
            // The topic has 4 questions, so 9 is refused and 4 accepted; going past the last one
            // ends the section, and reopening resumes at question 4.
            p.Has("没有该试题");
            p.Tap("知道啦");
            p.Type("第几题", "4");
            p.Tap("跳转");
            p.Has("第 4 题:");
            p.Tap("下一题");
            p.Has("已完成本节练习");
            p.Tap("返回主页");
            p.Tap("安全生产法律法规");
            p.Has("第 4 题:");
            p.Tap("纠错");
            p.Has("浏览器: https://www.exam-site.example/page/writeerro?id=4");
            p.Do("back");
            // Adds a topic with only an id and a name to the server data. After two backs the home
            // list shows it, and practising it must fall back to the bank page.
            p.Store.Data.banks[0].topics.Add(new Topic { tqtId = 9, typeName = "新章节" });
            p.Do("back");
            p.Tap("新章节");
            p.Tap("下一题");
            p.Has("页面: 安全员C证");
            // Offline, practising a topic must also fall back to the bank page rather than fail.
            p.Offline();
            p.Tap("施工现场安全技术");
            p.Tap("下一题");
            p.Has("页面: 安全员C证");
            p.NoCrash();
        }

        [Fact]
        public void Job09_a_bank_not_bought_leads_to_the_pay_page()
        {
            using var p = new Phone();
            p.Start();
            p.ChooseBank();
            p.Register(Phone1);
            p.Tap("刷题");
            p.Tap("安全生产法律法规");
            // Without a purchase a topic opens the trial-end page with the bank name, its 7
            // questions and the price.
            p.Has("页面: 试用结束", "题 库：安全员C证（全国通用）", "总 题：7 题", "价 格：39.9 元");
            p.Tap("wechatpay.png");
            // The pay address is on the stub server (p.Url) and carries bank 1 and user 1, the
            // first user registered.
            p.Has("浏览器: " + p.Url + "/WeiXinPay/h5pay?tId=1&UserID=1");
            p.Do("back");
            p.Has("未支付");
            p.Tap("重新考虑");
            p.Tap("进入考试");
            p.Has("页面: 试用结束", "价 格：39.9 元");
            // Coming back unpaid shows 未支付, 进入考试 still leads to the pay page, and the server
            // records no purchase.
            Assert.Empty(p.Store.Bought);
        }

        [Fact]
        public void Job10_a_practised_question_is_added_to_and_removed_from_the_favourites()
        {
            using var p = Phone.WithBoughtBank();
            p.Tap("安全生产法律法规");
            p.Tap("\ue611 收藏");
            p.Has("按钮: \ue60f 已收藏");
            // Favourites are kept under bank id 1 as question ids; question 1 is added, then
            // removed, leaving the list empty.
            Assert.Equal(new[] { 1 }, p.Store.Favourites[1]);
            p.Tap("已收藏");
            p.Has("按钮: \ue611 收藏");
            Assert.Empty(p.Store.Favourites[1]);
        }

        [Fact]
        public void Job11_the_favourites_tab_goes_through_the_saved_questions()
        {
            using var p = new Phone();
            p.Start();
            p.ChooseBank();
            p.Tap("收藏");
            p.Has("您还没有收藏过试题");
            p.Tap("纠错");
            p.NoCrash();
            p.Register(Phone1);
            p.Buy(Phone1);
            p.Tap("刷题");
            p.Tap("安全生产法律法规");
            p.Tap("\ue611 收藏");
            p.Tap("下一题");
            p.Tap("\ue611 收藏");
            p.Do("back");
            p.Tap("收藏");
            // The first two questions of the topic were saved, so the tab counts 2, refuses a jump
            // to 3 and starts at the first.
            p.Has("总数 2 题 | 知识点: 安全生产法律法规", "第 1 题:", "对本单位的安全生产工作全面负责");
            p.Tap("B.主要负责人");
            p.Has("回答正确！答案：【B】");
            p.Tap("下一题");
            p.Has("第 2 题:", "【多选】", "按钮: 上一题");
            p.Tap("上一题");
            p.Has("第 1 题:");
            p.Type("第几题", "3");
            p.Tap("跳转");
            p.Has("请输入有效题数，并且不能大于2");
            p.Tap("知道啦");
            p.Type("第几题", "2");
            p.Tap("跳转");
            p.Has("第 2 题:");
            p.Tap("删除");
            p.Tap("确认");
            // Deleting the second favourite leaves only question 1, both on screen and on the
            // server.
            p.Has("总数 1 题", "第 1 题:", "对本单位的安全生产工作全面负责");
            Assert.Equal(new[] { 1 }, p.Store.Favourites[1]);
            p.Quit();
            p.Offline();
            // Restarting offline with the update check on must still reach the favourites tab
            // without a crash.
            p.Start(skipUpdate: false);
            p.Tap("收藏");
            p.Tap("显示答案");
            p.NoCrash();
        }

        [Fact]
        public void Job12_a_mock_exam_is_answered_and_scored_by_the_banks_points()
        {
            using var p = Phone.WithBoughtBank();
            p.Tap("进入考试");
            // The exam draws 5 of the 7 questions; none is known yet, so 7 remain, and the
            // carousel starts on item 1 of 5.
            p.Has("页面: 模拟考试", "电脑随机：5 题", "题库总数 ：7 题", "标记已会：0 题", "剩余：7 题", "轮播: 第 1/5 项");
            p.Tap("考试信息");
            p.HasNot("电脑随机");
            p.Tap("考试信息");
            p.Has("电脑随机：5 题");
            // Points by questionsType: types 1 and 5 give 1 and type 2 gives 2. Three of types 1
            // or 5 plus two of type 2, all right, score 3 + 4 = 7. Any other type throws here.
            var points = new Dictionary<int, int> { [1] = 1, [2] = 2, [5] = 1 };
            int score = p.SitExam(q => true).Sum(q => points[q.questionsType]);
            p.Has("页面: 考试结果", "成绩： " + score + " 分");
            Assert.Equal(score, p.Store.Attempts.Single().grade);
        }
        [Fact]
        public void Job13_the_result_marks_questions_as_mastered_and_they_leave_later_exams()
        {
            using var p = Phone.WithBoughtBank();
            p.Tap("进入考试");
            // Answers all but the type-2 questions right; a missed type-2 question is expected to
            // show the choice A.
            List<Question> asked = p.SitExam(q => q.questionsType != 2);
            p.Has("页面: 考试结果", "答对", "按钮: 全部标记已会");
            if (asked.Any(q => q.questionsType == 2))
                p.Has("您的选择：A");
            p.Tap("标记已会");
            p.Has("标记已会，该试题将不会出现在模拟考试中");
            p.Tap("确定");
            p.Has("按钮: 已标记 (不可用)");
            p.Tap("全部标记已会");
            p.Tap("确定");
            p.HasNot("全部标记已会");
            var right = asked.Where(q => q.questionsType != 2).Select(q => q.qId).OrderBy(id => id).ToList();
            // The known set equals exactly the right answers, so 全部标记已会 leaves missed questions
            // unmarked.
            Assert.Equal(right, p.Store.YiHui[1].OrderBy(id => id));
            p.Do("back");
            p.Tap("进入考试");
            // With 3 known, say, the page reads 标记已会：3 题 and 剩余：4 题, and the next exam asks none
            // of them.
            p.Has("标记已会：" + right.Count() + " 题", "剩余：" + (7 - right.Count()) + " 题");
            Assert.DoesNotContain(p.SitExam(q => true), q => right.Contains(q.qId));
            p.Offline();
            p.Tap("全部标记已会");
            p.Tap("确定");
            p.NoCrash();
        }

        [Fact]
        public void Job14_exam_records_list_the_attempts_newest_first_and_open_their_result()
        {
            using var p = Phone.WithBoughtBank();
            p.Tap("进入考试");
            p.SitExam(q => false);
            p.Do("back");
            p.Tap("进入考试");
            p.SitExam(q => true);
            // Attempts[1] is the second attempt, all right; the first, all wrong, scored 0 and
            // must be listed below it.
            int best = p.Store.Attempts[1].grade;
            p.Tap("成绩");
            p.Has("页面: 考试记录", "列表项: " + best + " | 时间：", "列表项: 0 | 时间：");
            Assert.True(p.Screen.IndexOf("列表项: " + best + " |") < p.Screen.IndexOf("列表项: 0 |"));
            p.Tap(best + " | 时间：");
            p.Has("页面: 考试结果", "成绩： " + best + " 分");
        }

        [Fact]
        public void Job15_wrong_questions_of_exams_are_answered_again()
        {
            using var p = Phone.WithBoughtBank();
            p.Tap("错题");
            p.Has("此题库还没有错题，快去模拟考试一下吧");
            p.Tap("刷题");
            p.Tap("进入考试");
            List<Question> asked = p.SitExam(q => false);
            p.Tap("错题");
            // All five asked questions were missed, so the wrong list holds 5 and opens on the
            // first one asked, matched by its text with tags stripped.
            p.Has("总数 5 题", Coment.HtmlText.Tohtml(asked[0].content));
            // Chooses the right answer. A type-5 question gets 正确 or 错误 by whether rightAnswer is
            // Y; any other gets the option starting with rightAnswer's first letter.
            p.Tap(asked[0].questionsType == 5 ? (asked[0].rightAnswer == "Y" ? "A.正确" : "B.错误") : asked[0].rightAnswer[0] + ".");
            if (asked[0].questionsType == 2)
                p.Tap("显示答案");
            // A type-2 question gets only that one letter and, after 显示答案, is expected to be
            // judged wrong.
            p.Has(asked[0].questionsType == 2 ? "回答错误" : "回答正确");
            p.Tap("进入下一题");
            // The next wrong question shows how often it was missed, here once.
            p.Has(Coment.HtmlText.Tohtml(asked[1].content), "答错 1 次");
            p.Tap("\ue611 收藏");
            p.Has("按钮: \ue60f 已收藏");
            Assert.Equal(new[] { asked[1].qId }, p.Store.Favourites[1]);
            p.Offline();
            p.Tap("刷题");
            p.Tap("错题");
            p.Tap("显示答案");
            p.Tap("列表项");
            p.NoCrash();
        }

        [Fact]
        public void Job16_my_banks_show_the_user_and_choose_the_home_bank()
        {
            using var p = new Phone();
            p.Start();
            p.ChooseBank();
            p.Tap("我的");
            p.Has("按钮: 请登录");
            p.Register(Phone1);
            // Buys bank 3 for the user, so 我的 lists it beside the user's name and masked number.
            p.Buy(Phone1, 3);
            p.Tap("刷题");
            p.Tap("我的");
            p.Has("0001手机用户", "手机号：138*****001", "列表项: \ue8bd | 安全员B证（全国通用）");
            p.Tap("安全员B证（全国通用）");
            p.Has("底栏: 刷题 (当前)", "标签: 安全员B证（全国通用）", "项目安全生产管理 : 3 题");
            // Choosing the bank makes it the home bank and, through the Preferences stub's
            // key-tab-value lines, writes tId\t3 to preferences.txt.
            Assert.Contains("tId\t3", System.IO.File.ReadAllText(Path.Combine(p.DataDir, "preferences.txt")));
        }

        [Fact]
        public void Job17_settings_open_their_pages_popups_and_the_browser()
        {
            using var p = new Phone();
            p.Start();
            p.ChooseBank();
            p.Tap("我的");
            p.Tap("设置");
            // Signed out, settings offer 登录; each browser page opened below is left with back
            // before the next tap.
            p.Has("页面: 设置", "按钮: 登录", "按钮: 更新版本（1）");
            p.Tap("官方网站");
            p.Has("浏览器: https://www.studyhub.example");
            p.Do("back");
            p.Tap("提建议");
            p.Has("浏览器: https://www.studyhub.example/personal/suggest");
            p.Do("back");
            p.Tap("更新版本（1）");
            p.Has("浏览器: https://download.example.com/app.apk");
            p.Do("back");
            p.Tap("服务协议");
            p.Has("弹窗: 服务协议", "用户协议");
            p.Tap("关闭");
            p.Tap("隐私政策");
            p.Has("弹窗: 隐私政策", "练习记录");
            p.Tap("关闭");
            p.Tap("关于我们");
            p.Has("页面: 关于我们");
            p.Do("back");
            p.Tap("登录");
            p.Has("输入: 手机号");
        }

        [Fact]
        public void Job18_about_opens_the_website()
        {
            using var p = new Phone();
            p.Start();
            p.ChooseBank();
            p.Tap("我的");
            p.Tap("设置");
            p.Tap("关于我们");
            p.Has("www.exam-site.example", "联系QQ客服");
            p.Tap("进入官方网站");
            p.Has("浏览器: https://www.exam-site.example");
        }

        [Fact]
        public void Job19_an_older_app_is_offered_the_download_on_start()
        {
            using var p = new Phone();
            // Start otherwise skips the version check; with it on, the app prompts for the update
            // and 更新 opens the download address.
            p.Start(skipUpdate: false);
            p.Has("APP有新版本啦");
            p.Tap("更新");
            p.Has("浏览器: https://download.example.com/app.apk");
        }

        [Fact]
        public void Job20_a_question_picture_opens_in_the_viewer_and_closes()
        {
            using var p = Phone.WithBoughtBank();
            p.Tap("施工现场安全技术");
            // The picture is tapped by its full address; the viewer shows it, and Do("1") closes
            // it back to question 1.
            p.Tap("https://www.exam-site.example/imgs/q/1.png");
            p.Has("弹窗: 图片浏览", "图片: https://www.exam-site.example/imgs/q/1.png");
            p.Do("1");
            p.Has("页面: 在线练习", "第 1 题:");
        }
    }
}
