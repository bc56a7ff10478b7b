// Stand-in for the phone's platform part: starts the app as the platform would and is the phone's
// screen. Input lines tap, type and go back; the screen is printed as text once the app's work for
// the input has settled (UI thread idle, no HTTP request in flight, a short quiet period).
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public class Screen
    {
        const int QuietMs = 100;
        const int SettleCapMs = 15000;

        readonly UiThread ui;
        readonly HttpWatch http = new HttpWatch();
        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        readonly Renderer renderer = new Renderer();
        Application app;
        string browserUrl;
        Page shownPage;
        Page shownContainer;
        List<Line> lines = new List<Line>();
        bool ended;

        Screen()
        {
            ui = new UiThread(Refresh);
            http.Changed = ui.Touch;
        }

        // Set when the app asks the platform to quit; Program then ends.
        internal bool QuitRequested { get; private set; }

        // The platform's start: services, settings, new App(), SendStart(), the first page shown.
        public static Screen Start(string headUrl)
        {
            var screen = new Screen();
            screen.ui.Invoke(() => screen.Launch(headUrl));
            screen.Settle();
            return screen;
        }

        public string Text()
        {
            if (ended)
                return "";
            Settle();
            return ui.Invoke(() =>
            {
                lines = renderer.Render(this);
                return Renderer.Format(lines);
            });
        }

        public string Do(string line)
        {
            line = line.Trim();
            if (line == "quit")
            {
                Quit();
                return "";
            }
            if (ended)
                return "";
            ui.Invoke(() => Input(line));
            return Text();
        }

        public void Quit()
        {
            if (ended)
                return;
            ended = true;
            Xamarin.Essentials.Browser.Opened -= OnBrowserOpened;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            ui.Stop();
            http.Dispose();
        }

        internal string BrowserUrl => browserUrl;

        internal IReadOnlyList<AlertArguments> Alerts => alerts;

        internal Application App => app;

        bool Launch(string headUrl)
        {
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify));
            Device.PlatformServices = new PlatformServices(ui, () => QuitRequested = true);
            Device.Info = new HostDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => alerts.Add(args));
            Xamarin.Essentials.Browser.Opened += OnBrowserOpened;
            while (PopupNavigation.PopupStack.Count > 0)
                PopupNavigation.PopAsync();
            if (!string.IsNullOrEmpty(headUrl))
                testShell.App.HeadUrl = headUrl;
            app = new testShell.App();
            app.SendStart();
            return true;
        }

        void OnBrowserOpened(string url) => ui.Post(_ => browserUrl = url, null);

        // Waits until the UI thread is idle, no HTTP request is in flight and nothing ran for a
        // quiet period, or until the cap.
        void Settle()
        {
            long deadline = Environment.TickCount64 + SettleCapMs;
            while (!(http.InFlight == 0 && ui.IsIdle(QuietMs)))
            {
                if (Environment.TickCount64 > deadline)
                {
                    Console.Error.WriteLine("[屏幕] 应用 15 秒内没有停下，先显示当前画面");
                    return;
                }
                Thread.Sleep(10);
            }
        }

        bool Input(string line)
        {
            if (line == "back")
            {
                Back();
                return true;
            }
            string[] parts = line.Split(' ', 2);
            var numbered = lines.Where(l => l.Tap != null || l.Type != null).ToList();
            if (!int.TryParse(parts[0], out int number) || number < 1 || number > numbered.Count)
            {
                Console.Error.WriteLine("[屏幕] 没有这个编号: " + line);
                return false;
            }
            Line target = numbered[number - 1];
            if (parts.Length > 1 ? target.Type == null : target.Tap == null)
            {
                Console.Error.WriteLine(parts.Length > 1 ? "[屏幕] 这里不能输入文字: " + line : "[屏幕] 这里要输入文字: " + line);
                return false;
            }
            if (parts.Length > 1)
                target.Type(parts[1]);
            else
                target.Tap();
            return true;
        }

        // The phone's back button: the browser, an alert (cancel), a popup, a modal page (or its own
        // navigation stack), then the current tab's navigation stack.
        void Back()
        {
            if (browserUrl != null)
            {
                browserUrl = null;
                return;
            }
            if (alerts.Count > 0)
            {
                Answer(alerts[alerts.Count - 1], false);
                return;
            }
            if (PopupNavigation.PopupStack.Count > 0)
            {
                PopupNavigation.PopAsync();
                return;
            }
            INavigation navigation = app.MainPage.Navigation;
            if (navigation.ModalStack.Count > 0)
            {
                if (navigation.ModalStack[navigation.ModalStack.Count - 1] is NavigationPage modal && modal.Navigation.NavigationStack.Count > 1)
                    modal.PopAsync();
                else
                    navigation.PopModalAsync();
                return;
            }
            if (app.MainPage is Shell shell && shell.CurrentItem?.CurrentItem is ShellSection section && section.Stack.Count > 1)
                section.Navigation.PopAsync();
        }

        internal void Answer(AlertArguments alert, bool result)
        {
            alerts.Remove(alert);
            alert.SetResult(result);
        }

        // The page the platform shows (leaving out popups, which are overlays) and its container, a
        // modal NavigationPage.
        internal (Page Page, Page Container) Shown()
        {
            Page main = app?.MainPage;
            if (main == null)
                return (null, null);
            IReadOnlyList<Page> modals = main.Navigation.ModalStack;
            if (modals.Count > 0)
            {
                Page top = modals[modals.Count - 1];
                return top is NavigationPage navigationPage ? (navigationPage.CurrentPage, navigationPage) : (top, null);
            }
            if (main is Shell shell)
            {
                ShellSection section = shell.CurrentItem?.CurrentItem;
                if (section == null)
                    return (null, null);
                if (section.Stack.Count > 1)
                    return (section.Stack[section.Stack.Count - 1], null);
                return (((IShellContentController)section.CurrentItem)?.Page, null);
            }
            if (main is NavigationPage root)
                return (root.CurrentPage, root);
            return (main, null);
        }

        // Runs after every piece of UI work, as the platform's renderers would: creates the current
        // tab's page, enables the pages that have renderers, sends appearing/disappearing when the
        // page shown changes (again while it changes, as OnAppearing may navigate), runs carousels.
        void Refresh()
        {
            for (int i = 0; i < 5; i++)
            {
                if (!RefreshOnce())
                    return;
            }
        }

        bool RefreshOnce()
        {
            if (app?.MainPage == null)
                return false;
            var enabled = new List<Page>();
            if (app.MainPage is Shell shell && shell.CurrentItem?.CurrentItem is ShellSection section)
            {
                // The tab's root page and every page pushed on it have renderers.
                enabled.Add(((IShellContentController)section.CurrentItem)?.GetOrCreateContent());
                enabled.AddRange(section.Stack);
            }
            var (page, container) = browserUrl == null ? Shown() : (null, null);
            enabled.Add(container);
            enabled.Add(page);
            foreach (Page enable in enabled.Concat(PopupNavigation.PopupStack).Where(p => p != null))
                enable.IsPlatformEnabled = true;
            bool changed = page != shownPage || container != shownContainer;
            Page oldPage = shownPage, oldContainer = shownContainer;
            shownPage = page;
            shownContainer = container;
            if (oldPage != page)
                oldPage?.SendDisappearing();
            if (oldContainer != container)
                oldContainer?.SendDisappearing();
            if (container != oldContainer)
                container?.SendAppearing();
            if (page != oldPage)
                page?.SendAppearing();
            if (page != null)
                renderer.RunCarousels(page);
            return changed;
        }
    }
}
