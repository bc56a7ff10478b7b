/*
 * A page that loads grouped page types from the server into GroupedView and keeps a current area,
 * a name plus a numeric id. When an item is tapped, it asks the server for a tId for that area and
 * type, saves the tId in Preferences, broadcasts it through MessagingCenter and pops back. The
 * area starts at id 0. It is then restored from a saved text file, or resolved from the device
 * location through the server. An "area" message from AreaChoose also updates it and reruns GetTid
 * once an item has been tapped.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using testShell.Models;
using System.Net.Http;
using testShell.Coment;
using testShell.Views;
using Newtonsoft.Json;
using Xamarin.Essentials;
using System.IO;
using System.Threading;
using System.Globalization;

namespace testShell.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ItemsPage : ContentPage
	{
		/// <summary>
		/// Each location attempt gets its own source, so OnDisappearing can cancel a geolocation
		/// request that is still pending.
		/// </summary>
		CancellationTokenSource cts;
		BaseHttpClient clientl { get; set; }
		AreaModel areaModel { get; set; }

		/// <summary>
		/// Holds the last tapped item; GetTid reads its TypeId and Title, so the "area" handler
		/// calls GetTid only once this is set.
		/// </summary>
		PageTypeGroupModel pmItem { get; set; }
		List<ListPageTypeBinding> listPageTypeBinding { get; set; }
		public ItemsPage()
		{
			InitializeComponent();

			// Id 0 means no area is chosen; GroupedView_ItemTapped checks for it before fetching
			// the tId.
			areaModel = new AreaModel("全国", 0);
			dizhiName.Text = "位置：" + areaModel.Province + " >";
			clientl = new BaseHttpClient();

			if (Internet.IsInternet())
			{
				GetPageTypeGroup();
				GetCurrentLocation();


			}
			else {
				Tishi();
			}

			MessagingCenter.Subscribe<AreaChoose, AreaModel>(this, "area", (obj, item) =>
			{
				//省
				if (item != null)
				{
					areaModel = item;
					dizhiName.Text = "位置：" + areaModel.Province + " >";

					// Saves the area as "Province,ProvinceId", the same format GetCurrentLocation
					// splits on a comma, so later launches skip geolocation.
					File.WriteAllText(Path.Combine(App.FolderPath, "dingwei.txt"), areaModel.Province + "," + areaModel.ProvinceId.ToString());

					if (pmItem != null)
					{
						GetTid();
					}

				}
			});
		}

		async void Tishi()
		{
			await DisplayAlert("网络提示", "网络不可用，请检查", "知道啦").ConfigureAwait(false);
		}

		async void GetPageTypeGroup()
		{
			activityIndicator.IsRunning = true;
			activityIndicator.IsVisible = true;
			try
			{
				// A null result binds nothing, and any exception is swallowed, so the indicator
				// below is still switched off.
				string str = await clientl.Execute<string>(() => clientl.httpClient.GetStringAsync(App.HeadUrl + "/pagetypegroup/getdata"));
				if (str != null)
				{
					List<ListPageTypeGroup> obj = JsonConvert.DeserializeObject<List<ListPageTypeGroup>>(str);
					listPageTypeBinding = new List<ListPageTypeBinding>();
					foreach (ListPageTypeGroup item in obj)
					{
						ListPageTypeBinding typeGroup = new ListPageTypeBinding();
						typeGroup.Title = item.Title;
						typeGroup.SubName = item.SubName;
						// Each server group becomes one binding group: Title and SubName form its
						// header and its list items form its rows.
						foreach (PageTypeGroupModel x in item.list)
						{
							typeGroup.Add(x);
						}
						listPageTypeBinding.Add(typeGroup);
					}

					GroupedView.ItemsSource =  listPageTypeBinding;
				}
			}
			catch (Exception) { }
			activityIndicator.IsRunning = false;
			activityIndicator.IsVisible = false;
		}


		async void AddItem_Clicked(object sender, EventArgs e)
		{

			await Navigation.PushModalAsync(new NavigationPage(new AreaChoose(areaModel.Province)));


		}

		async void GroupedView_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			pmItem = e.Item as PageTypeGroupModel;


			if (areaModel.ProvinceId == 0)
			{
				if (await DisplayAlert(string.Empty, "您未选择所在区域（系统将推荐最合适的题库）", "去选择位置", "不选择"))
				{
					await Navigation.PushModalAsync(new NavigationPage(new AreaChoose(areaModel.Province)));
				}
				else {

					GetTid();
				}
			}
			else {
				GetTid();
			}
		}

		async void GetTid()
		{
			try
			{
				// The query joins the area id and the item's type id, e.g. area 0 and type 3 give
				// areaId=0&testType=3.
				string str = await clientl.Execute<string>(() => clientl.httpClient.GetStringAsync(App.HeadUrl + "/home/seltestbyarea?areaId=" + areaModel.ProvinceId.ToString() + "&testType=" + pmItem.TypeId.ToString()));
				if (str != null)
				{
					Preferences.Set("tId", str);

					
					// Subscribers receive the tId and the title joined by an underscore, e.g.
					// "12_" followed by the title.
					MessagingCenter.Send<ItemsPage, string>(this, "tId", str + "_" + pmItem.Title);

					await Navigation.PopAsync();
				}
			}
			catch { }

		}

		async void GetCurrentLocation()
		{
			string dingweiFilename = Path.Combine(App.FolderPath, "dingwei.txt");

			if (File.Exists(dingweiFilename))
			{
				string[] sjls = File.ReadAllText(dingweiFilename).Split(',');
				// With fewer than two parts, the default area from the constructor stays in place.
				if (sjls.Length > 1)
				{
					areaModel.Province = sjls[0];
					areaModel.ProvinceId = int.Parse(sjls[1]);
					dizhiName.Text = areaModel.Province + " >";
				}
			}
			else
			{
				try
				{
					var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
					cts = new CancellationTokenSource();
					Location location = await Geolocation.GetLocationAsync(request, cts.Token);

					if (location != null)
					{
						// Invariant culture keeps a dot as the decimal separator whatever the
						// device locale, e.g. 31.23.
						string str = await clientl.Execute<string>(() => clientl.httpClient.GetStringAsync(App.HeadUrl + "/dingwei/index?lat=" + location.Latitude.ToString(CultureInfo.InvariantCulture) + "&lon=" + location.Longitude.ToString(CultureInfo.InvariantCulture)));
						if (str != null && str != "" && str.Split(',').Length > 1)
						{
							areaModel.Province = str.Split(',')[0];
							areaModel.ProvinceId = int.Parse(str.Split(',')[1]);
							dizhiName.Text = areaModel.Province + " >";
							// Caching the server reply makes later launches take the file branch
							// above.
							File.WriteAllText(dingweiFilename, str);
						}

					}
				}
				catch (FeatureNotSupportedException) { }
				catch (FeatureNotEnabledException) { }
				catch (PermissionException)
				{
					if (await DisplayAlert("无法定位", "请手动选择地区（系统将推荐最合适的题库）", "去选择位置", "不选择"))
					{
						await Navigation.PushModalAsync(new NavigationPage(new AreaChoose(areaModel.Province)));
					}
				}
				catch (Exception)
				{
					//向文件中写入数据
					File.WriteAllText(dingweiFilename, "全国,0");
					// Unable to get location
				}
			}	
		}

		protected override void OnDisappearing()
		{
			if (cts != null && !cts.IsCancellationRequested)
				cts.Cancel();
			base.OnDisappearing();
		}

		void OnRefresh(object sender, EventArgs e)
		{
			// The pull indicator is cleared at once, and activityIndicator shows the reload
			// instead.
			GroupedView.IsRefreshing = false;
			GetPageTypeGroup();
		}
	}
}
