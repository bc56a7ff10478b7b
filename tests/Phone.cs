// Test helper: the stub server in-process, and the app started through the host stand-in in a
// fresh AssemblyLoadContext (the app's static state is new, as after a phone restart), driven
// by tapping and typing on the host's Screen.
using System.Reflection;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using StubServer;
using Xunit;

// The app keeps static state and MessagingCenter is global: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace testShell.Tests
{
    public sealed class Phone : IDisposable
    {
        static readonly string[] AppAssemblies = { "Host", "testShell", "Xamarin.Forms.Core", "Xamarin.Forms.Platform", "Xamarin.Forms.Xaml", "Xamarin.Essentials", "Rg.Plugins.Popup", "Xamarin.CommunityToolkit" };

        readonly WebApplication server;
        readonly StringWriter errors = new StringWriter();
        object screen;
        MethodInfo doLine, text, quit;

        public Store Store { get; }
        public string Url { get; }
        public string DataDir { get; }
        public string Screen { get; private set; }

        public Phone(string geolocation = null)
        {
            Store = Store.Load();
            server = ServerHost.Create(new[] { "--urls", "http://127.0.0.1:0" }, Store);
            server.StartAsync().GetAwaiter().GetResult();
            Url = server.Urls.First();
            DataDir = Directory.CreateTempSubdirectory("testShell").FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataDir);
            Environment.SetEnvironmentVariable("GEOLOCATION", geolocation);
            Console.SetError(errors);
        }

        /// <summary>Starts the app (again, after Quit) and answers the start's update offer with 取消.</summary>
        public Phone Start(bool skipUpdate = true)
        {
            var context = new AppContext();
            Type type = context.LoadFromAssemblyName(new AssemblyName("Host")).GetType("Host.Screen");
            screen = type.GetMethod("Start").Invoke(null, new object[] { Url });
            doLine = type.GetMethod("Do");
            quit = type.GetMethod("Quit");
            text = type.GetMethod("Text");
            Look();
            if (skipUpdate)
                Tap("取消");
            return this;
        }

        /// <summary>Reads the screen again, once the app has settled.</summary>
        public string Look() => Screen = (string)text.Invoke(screen, null);

        public string Do(string line) => Screen = (string)doLine.Invoke(screen, new object[] { line });

        /// <summary>Taps the first numbered element whose line holds the text.</summary>
        public string Tap(string text, int nth = 0) => Do(Number(text, nth));

        /// <summary>Types into the entry whose line holds the text (its placeholder).</summary>
        public string Type(string entry, string value) => Do(Number(entry) + " " + value);

        /// <summary>The number of the nth element whose text is the given text, else that holds it.</summary>
        public string Number(string text, int nth = 0)
        {
            var numbered = Screen.Split('\n').Select(line => Regex.Match(line, @"^\[(\d+)\] ((?:[^:]+: )?(.*))$")).Where(m => m.Success).ToList();
            var found = numbered.Where(m => m.Groups[3].Value.Trim() == text).ToList();
            if (found.Count <= nth)
                found = numbered.Where(m => m.Groups[2].Value.Contains(text)).ToList();
            Assert.True(found.Count > nth, "no element '" + text + "' on the screen:\n" + Screen);
            return found[nth].Groups[1].Value;
        }

        public void Has(params string[] texts)
        {
            foreach (string text in texts)
                Assert.True(Screen.Contains(text), "'" + text + "' is not on the screen:\n" + Screen);
        }

        public void HasNot(string text) => Assert.False(Screen.Contains(text), "'" + text + "' is on the screen:\n" + Screen);

        public string File(string name) => System.IO.File.ReadAllText(Path.Combine(DataDir, name));

        /// <summary>Registers a phone with the SMS code (注册 with a password) from the 我的 tab.</summary>
        public void Register(string phone, string password = "pw123456")
        {
            Tap("我的");
            Tap("请登录");
            Tap("注册");
            Type("手机号", phone);
            Type("密码", password);
            Tap("发送验证码");
            Type("验证码", Store.LastCode(phone));
            Tap("确认");
        }

        /// <summary>Picks an exam type on 选择题库 and takes the nationwide bank (不选择).</summary>
        public void ChooseBank(string type = "安全员C证")
        {
            Tap(type);
            Tap("不选择");
        }

        /// <summary>A start with the nationwide bank chosen and a registered user who bought it, on the 刷题 tab.</summary>
        public static Phone WithBoughtBank(string phone = "13800000001")
        {
            var p = new Phone();
            p.Start();
            p.ChooseBank();
            p.Register(phone);
            p.Buy(phone);
            p.Tap("刷题");
            return p;
        }

        /// <summary>The user of that phone buys the bank: the test's own call on the server's store.</summary>
        public void Buy(string phone, int tId = 1) => Store.MarkBought(Store.FindUser(phone).UserID, tId);

        /// <summary>The stored question whose text is on the screen line.</summary>
        public Question QuestionIn(string line) =>
            Store.Data.questions.Single(q => line.Contains(Coment.HtmlText.Tohtml(q.content)));

        /// <summary>Answers every question of the mock exam, rightly where right says so, and hands it in.</summary>
        public List<Question> SitExam(Func<Question, bool> right)
        {
            var asked = new List<Question>();
            while (!Screen.Contains("您确定要交卷吗"))
            {
                string position = Regex.Match(Screen, @"轮播: 第 (\d+)/(\d+) 项").Value;
                Question q = QuestionIn(Screen.Split('\n').First(line => line.Contains(" 题:")));
                asked.Add(q);
                string answer = right(q) ? q.rightAnswer : q.rightAnswer == "A" ? "B" : q.questionsType == 5 ? (q.rightAnswer == "Y" ? "N" : "Y") : "A";
                foreach (char key in answer)
                    Tap(q.questionsType == 5 ? (key == 'Y' ? "A.正确" : "B.错误") : key + ".");
                // A single or true/false answer moves on by itself (or, on the last, asks to hand in).
                Assert.True(q.questionsType == 2 || !Screen.Contains(position) || Screen.Contains("您确定要交卷吗"), Screen);
                if (Screen.Contains(position) && !Screen.Contains("您确定要交卷吗"))
                    Tap(Screen.Contains("轮播: 下一项") ? "轮播: 下一项" : "交卷");
            }
            Tap("交卷");
            return asked;
        }

        public void Quit() => quit?.Invoke(screen, null);

        /// <summary>The phone loses its network: the server stops answering.</summary>
        public void Offline() => server.StopAsync().GetAwaiter().GetResult();

        /// <summary>No handler of the app threw (the host prints what escapes one as [应用异常]).</summary>
        public void NoCrash() => Assert.DoesNotContain("[应用异常]", errors.ToString());

        public void Dispose()
        {
            Quit();
            server.StopAsync().GetAwaiter().GetResult();
        }

        sealed class AppContext : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name) =>
                AppAssemblies.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(System.AppContext.BaseDirectory, name.Name + ".dll")) : null;
        }
    }
}
