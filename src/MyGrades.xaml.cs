/*
 * Lists the current user's test results on a page bound to itself. Each time the page appears, it
 * reloads the user id from OAStudy and fetches the grades list over HTTP. It then reformats start
 * times and long test names and fills the observable collection the list view shows. Tapping an
 * entry opens ResultTestPaper for that record's uaId.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using testShell.Coment;
using testShell.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace testShell.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyGrades : ContentPage
    {

        /// <summary>
        /// Static, so every MyGrades instance shares it; OnAppearing refreshes it before each
        /// fetch.
        /// </summary>
        static int UserID = OAStudy.UserId;
        private BaseHttpClient clientl { get; set; }
        public ObservableCollection<MyGradesModel> myGradesModels { get; set; }
        public MyGrades()
        {
            InitializeComponent();
            clientl = new BaseHttpClient();
            myGradesModels = new ObservableCollection<MyGradesModel>();
            // Binding the page to itself lets the XAML bind straight to myGradesModels.
            this.BindingContext = this;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            UserID = OAStudy.UserId;
            GetListData();
        }
        async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item as MyGradesModel;
            // int.Parse throws if uaId is not numeric text.
            await Navigation.PushAsync(new ResultTestPaper(int.Parse(item.uaId), UserID));
        }
        public async void GetListData()
        {
            activityIndicator.IsRunning = true;
            activityIndicator.IsVisible = true;
            string res = await clientl.Execute(() => clientl.httpClient.GetStringAsync(App.HeadUrl + "/test/mygrades?userid=" + UserID.ToString()));
            if (res != null && res != "")
            {
                try
                {
                    List<MyGradesModel> myGradesModelList = JsonConvert.DeserializeObject<List<MyGradesModel>>(res);

                    // The list is rebuilt only when the first uaId differs from the one already
                    // shown. An empty response still clears a filled list.
                    if (!(myGradesModelList.Count > 0 && myGradesModels.Count > 0 && myGradesModelList[0].uaId == myGradesModels[0].uaId))
                    {
                        myGradesModels.Clear();
                        foreach (MyGradesModel myGradesModel in myGradesModelList)
                        {
                            DateTime dateTimeNow = DateTime.Now;
                            // If parsing fails, the empty catch ends the loop and keeps the items
                            // already added.
                            DateTime startTime = DateTime.Parse(myGradesModel.answerStartTime);
                            if (dateTimeNow.Year == startTime.Year)
                            {
                                // A start time in the current year drops the year. The full-width
                                // colon in the format string is copied into the text as is.
                                myGradesModel.answerStartTime = startTime.ToString("MM-dd HH：mm");
                            }
                            else
                            {
                                myGradesModel.answerStartTime = startTime.ToString("yyyy-MM-dd HH：mm");
                            }
                            // A name longer than 16 characters keeps its first 15 plus "..", so 20
                            // characters become 17. A name of exactly 16 is left unchanged.
                            if (myGradesModel.testName.Length > 16)
                                myGradesModel.testName = myGradesModel.testName.Substring(0, 15) + "..";
                            myGradesModels.Add(myGradesModel);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // This is also reached after an empty response or a caught error, so the indicator
            // stops in those cases.
            activityIndicator.IsRunning = false;
            activityIndicator.IsVisible = false;
        }



    }
}
