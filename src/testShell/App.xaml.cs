/*
 * Application class: the constructor loads App.xaml into this instance, then sets the shell as the
 * main page, and static members hold shared settings, including a cached local app-data folder
 * path.
 */
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;


namespace testShell
{
    [XamlFilePath("App.xaml")]
    public partial class App : Application
    {
        public static string HeadUrl = "https://app.service.example";

       static string folderPath;
        public static string FolderPath
        {
            get
            {
                if (folderPath == null)
                {
                    // Resolved once and cached.
                    folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                }
                return folderPath;
            }
        }

        public static  int avId =5;
        private void __InitComponentRuntime()
        {
            this.LoadFromXaml(typeof(App));
        }
        public App()
        {
            // Loads App.xaml first, so resources it declares exist before the shell page is
            // created.
            InitializeComponent();
            MainPage = new AppShell();
        }

        [global::System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        void InitializeComponent()
        {
            
            if(ResourceLoader.CanProvideContentFor(new ResourceLoader.ResourceLoadingQuery
            {
                AssemblyName = typeof(App).GetTypeInfo().Assembly.GetName(),
                ResourcePath = "App.xaml",
                Instance = this
            }))
            {
               __InitComponentRuntime();
                return;
            }
            if(XamlLoader.XamlFileProvider != null)
            {
                if(XamlLoader.XamlFileProvider(GetType()) != null)
                {
                    __InitComponentRuntime();
                    return;
                }
            }
            
            INameScope __nameScope = NameScope.GetNameScope(this);
            NameScope.SetNameScope(this, __nameScope ?? new NameScope());
           
        }
        

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
