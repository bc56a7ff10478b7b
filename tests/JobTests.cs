using Xunit;

namespace testShell.Tests
{
    // One test a job (shared/jobs.md), each driven from the start through the host and the stub server.
    public class JobTests
    {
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
            Assert.Equal("山东,15", p.File("dingwei.txt"));
            p.Tap("安全员C证");
            p.Has("山东省安全员C证", "山东省安全生产条例 : 3 题");
        }

        [Fact]
        public void Job04_the_region_is_located_from_the_devices_position()
        {
            using var p = new Phone(geolocation: "36.6,117.0");
            p.Start();
            p.Has("工具栏: 山东 >");
            Assert.Equal("山东,15", p.File("dingwei.txt"));
        }

        [Fact]
        public void Job05_home_shows_progress_and_header_counts_and_clears_the_marks()
        {
            using var p = new Phone();
            p.Start();
            p.ChooseBank();
            p.Register(Phone1);
            p.Buy(Phone1);
            p.Tap("刷题");
            p.Tap("安全生产法律法规");
            p.Tap("下一题");
            p.Do("back");
            p.Has("安全生产法律法规 : 4 题 | 50%");
            p.Tap("进入考试");
            p.SitExam(q => true);
            p.Tap("标记已会");
            p.Tap("确定");
            p.Do("back");
            p.Tap("下拉刷新");
            p.Has("[8] 按钮: 1", "[9] 按钮: 0", "[10] 按钮: 1");
            p.Do("10");
            p.Has("否是清除所有已会标记？");
            p.Tap("确定");
            p.Has("[10] 按钮: 0");
            Assert.Empty(p.Store.YiHui.GetValueOrDefault(1) ?? new HashSet<int>());
            p.Do("8");
            p.Has("页面: 考试记录", "底栏: 成绩 (当前)");
            p.Tap("刷题");
            p.Do("9");
            p.Has("底栏: 错题 (当前)");
        }
    }
}
