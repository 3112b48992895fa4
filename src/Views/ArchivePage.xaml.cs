/*
 * Shows a paged list of archived files for the function named in config, fetched through ApiClient
 * and optionally narrowed by a purpose filter held in config. The constructor shows a loading
 * overlay and clears the stored filter. Each OnAppearing refreshes the client, fetches the whole
 * list and slices out the current page, then hides the overlay. setListView calls getFilesListData
 * for the data and setPagination for the page counter and the previous and next links, whose taps
 * change currentPageInt and call setListView again. Instance flags stop repeated taps from running
 * twice and stop some alerts from repeating.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using dentatsukun.Datas;
using dentatsukun.Models;
using dentatsukun.TemplatePage;

using System.Threading.Tasks;

namespace dentatsukun.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ArchivePage : CommonTemplatePage
	{
		/// <summary>
		/// Built once and reused: DisplayLoading adds them to the grid to show the overlay and
		/// removes the layout to hide it.
		/// </summary>
		private ActivityIndicator indicator = new ActivityIndicator();
		private AbsoluteLayout absoluteLayout = new AbsoluteLayout();

		/// <summary>
		/// Holds the full fetched list, not just the visible page, and is handed whole to FilePage
		/// when a row is tapped.
		/// </summary>
		private ObservableCollection<FilesData> Files = new ObservableCollection<FilesData>();
		private AppConfig config = AppConfig.getInstance();
		/// <summary>
		/// One-based page number. Page 1 is the first slice of Files.
		/// </summary>
		private int currentPageInt = 1;
		private Dictionary<string, string> selectionDic = new Dictionary<string, string>();
		/// <summary>
		/// Set again by initApi on every appearance, so it follows the account stored in config at
		/// that moment.
		/// </summary>
		private ApiClient api;
		/// <summary>
		/// Shared by all header icon handlers, so while one navigation is being awaited, a tap on
		/// any icon is ignored.
		/// </summary>
		private bool isMenuTapped;
		/// <summary>
		/// Limits the "unable to connect" alert in getFilesListData to one per page instance,
		/// because nothing shown resets it.
		/// </summary>
		private bool isOutOfService;
		private int currentFilesCount;
		private string selectedPurposeStr;
		private bool isDisplayedOfflineAlert;
		/// <summary>
		/// Set while a previous or next tap is being handled, so a second tap on either link is
		/// ignored until the reload finishes.
		/// </summary>
		private bool tap;
		public ArchivePage()
		{
			InitializeComponent();
			try
			{
				// Starts the overlay, because the indicator is not running yet. OnAppearing's
				// finally block toggles it off after the first load.
				DisplayLoading();
				// Each new page starts unfiltered. Because the field selectedPurposeStr is also
				// null, the first OnAppearing sees no change and keeps page 1.
				config.selectedPurposeStr = null;
				config.Save();
				PageTitle = config.funcParams["jname"];
				PageTitleColor = Color.FromHex(config.funcParams["color"]);
				home_button.BackgroundColor = PageTitleColor;
				// Two lines: the organisation and class separated by a full-width space, then the
				// user name.
				CurrentAccount = config.currentAccount.org_belong + "　" + config.currentAccount.class_belong + "\r\n" + config.currentAccount.user_name;
				OnBackIconTapped = new Command(OnBackIcon_Tapped);
				OnNewsIconTapped = new Command(OnNewsIcon_Tapped);
				OnSettingIconTapped = new Command(OnSettingIcon_Tapped);
				OnFaqIconTapped = new Command(OnFaqIcon_Tapped);
				OnHeaderLogoTapped = new Command(OnHeaderLogo_Tapped);
			}
			catch (Exception ex)
            {
				// The offline alert appears only when displayError returns null. The same check is
				// repeated in every catch block of this page.
				if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:ArchivePage.ArchivePage()]") == null)
                {
					DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
				}
			}
			
		}
		/// <summary>
		/// The filter is read from config on every appearance, so a value stored there while this
		/// page was covered is applied on return. The current page number is kept unless the
		/// filter changed, since the old page number may not exist in the new list.
		/// </summary>
		protected async override void OnAppearing()
		{
			base.OnAppearing();
			try
			{
				// Runs before the fetch so that getFilesListData uses a client for the current
				// server address and uid.
				initApi();
				
				if (selectedPurposeStr != config.selectedPurposeStr) currentPageInt = 1;
				selectedPurposeStr = config.selectedPurposeStr;
				setListView(selectedPurposeStr, currentPageInt);
			}
			catch (Exception ex)
			{
				if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:ArchivePage.OnAppearing()]") == null)
                {
					await this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
				}
			}finally
            {
				if(indicator.IsRunning == true)
                {
					// setListView has no await on its normal path, so the fetch and rendering have
					// already run by the time this hides the overlay.
					DisplayLoading();
				}            
            }
		}
		/// <summary>
		/// Fetches every file for the filter type, then keeps only the slice for page_num. i ends
		/// equal to Files.Count, so the total passed to setPagination is the full count.
		/// </summary>
		private async void setListView(string type, int page_num)
		{
			try
			{
				listView.SelectedItem = null;
				var items = new ObservableCollection<FilesData>();
				int start = page_num - 1;
				// A zero-based start index. With a page size of 10, page 3 gives start 20, and
				// rows 20 to 29 are shown.
				start *= ThemeConfig.pagenationNum;
				int i = 0;

				// A failed fetch (null) counts as an empty list, so no old rows stay behind.
				Files = getFilesListData(type) ?? new ObservableCollection<FilesData>();

				// More than one page of files gets a fixed height. Otherwise each row gets 150, so
				// 4 files give 600 and 0 files give 0.
				if (Files.Count > ThemeConfig.pagenationNum)
				{
					listView.HeightRequest = 1500;
				}
				else
				{
					listView.HeightRequest = 150 * Files.Count;
				}
				
				if (Files.Count > 0)
				{
					messageLabel.IsVisible = true;
					foreach (FilesData item in Files)
					{
						if (i >= start && i < (start+ThemeConfig.pagenationNum))
						{
							items.Add(item);
						}
						i++;
					}
					noFileLabel.IsVisible = false;
					setPagination(i);
					listView.ItemsSource = items;
				}
				else
				{
					// With no files, the pagination row and message are removed and the "no file"
					// label shows instead.
					paginationStack.Children.Clear();
					messageLabel.IsVisible = false;
					noFileLabel.IsVisible = true;
					listView.ItemsSource = null;
				}
					
			}
			catch (Exception ex)
			{
				if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:ArchivePage.setListView()]") == null)
                {
					await this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
				}
			}
		}
		private void initApi()
		{
			try
			{
				api = ApiClient.GetInstance(config.currentAccount.server_address, config.currentAccount.uid);
			}
			catch (Exception ex)
			{
				if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:ArchivePage.initApi()]") == null)
                {
					DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
				}
			}
		}
		/// <summary>
		/// Returns null without an alert when the client has no CSRF token. When the server gives
		/// no result, it alerts once per instance and returns null. When the server reports a
		/// failure, it shows the server's message and returns null.
		/// </summary>
		private ObservableCollection<FilesData> getFilesListData(string purpose)
		{
			try
			{
				if (api.existCsrfToken == true)
				{
					// Every "func_" in the function code is removed, so a code "func_x" is sent as
					// "x".
					FunctionDataResult results = api.getFileList(purpose, config.funcParams["code"].Replace("func_", ""));
					if (results != null)
					{
						if (results.Type == "success")
							return results.files;
						else
                        {
							DisplayAlert(config.funcParams["jname"]+Resx.AppResources.Cant_display_list,results.Message,"OK");
							return null;
                        }
					}
					else
					{
						if (isOutOfService == false)
						{
							DisplayAlert(Resx.AppResources.Failed_to_get_data, Resx.AppResources.Unable_to_connect_to_server, "OK");
							isOutOfService = true;
						}
						return null;
					}
				}
				else
				{
					return null;
				}
			}
			catch (Exception ex)
			{
				if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:ArchivePage.getFilesListData()]") == null)
                {
					DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
				}
				return null;
			}
		}
		/// <summary>
		/// Rebuilds the counter label and the prev and next links from scratch on each call, so old
		/// links and their handlers are dropped.
		/// </summary>
		private async void setPagination(int total)
		{
			try
			{
				paginationStack.Children.Clear();
				// Rounds up so a partial last page counts. 25 items at a page size of 10 give 3
				// pages, shown as page 2 of 3 when currentPageInt is 2.
				double totalPages = Math.Ceiling((double)total / ThemeConfig.pagenationNum);
				string currentPage = Resx.AppResources.Pages+"：" + currentPageInt.ToString() + "／" + totalPages.ToString();
				Label labelcount = new Label
				{
					Text = currentPage,
					HorizontalTextAlignment = TextAlignment.Center,
					FontSize = 15
				};
				paginationStack.Children.Add(labelcount);
				//前のページ送り
				string previousStr = "＜ "+Resx.AppResources.Prev + " " + ThemeConfig.pagenationNum.ToString() +" "+ Resx.AppResources.Items;
				Label previousLabel = new Label
				{
					Text = previousStr,
					FontSize = 18,
					TextColor = Color.FromHex(ThemeConfig.mainColor),
					HorizontalOptions = LayoutOptions.StartAndExpand
				};
				//次のページ送り
				string nextStr = Resx.AppResources.Next + " " + ThemeConfig.pagenationNum.ToString() +" "+ Resx.AppResources.Items + " ＞";
				Label nextLabel = new Label
				{
					Text = nextStr,
					FontSize = 18,
					TextColor = Color.FromHex(ThemeConfig.mainColor),
					HorizontalOptions = LayoutOptions.EndAndExpand
				};

				StackLayout stack = new StackLayout
				{
					Orientation = StackOrientation.Horizontal
				};
				// The previous link appears only after page 1, and the next link only before the
				// last page. On a single page neither appears.
				if (currentPageInt > 1)
				{
					stack.Children.Add(previousLabel);
				}
				if (currentPageInt < totalPages)
				{
					stack.Children.Add(nextLabel);
				}
				paginationStack.Children.Add(stack);

				// The handlers capture the labels and read currentPageInt when tapped, not when
				// they are built.
				TapGestureRecognizer nextLabelGestureRecognizer = new TapGestureRecognizer();
				nextLabelGestureRecognizer.Tapped += async (s, e) =>
				{
					if (tap) return;
					tap = true;
					if (!tap) return;
					try
					{
						nextLabel.Opacity = 0.5;
						// Yields to the UI loop before the synchronous reload, so the dimmed label
						// can be drawn first.
						await Task.Delay(5);
						currentPageInt++;
						setPagination(currentPageInt);
						// setListView refetches the list and, when files exist, rebuilds this row
						// again from the full count.
						setListView(selectedPurposeStr, currentPageInt);
						tap = false;
					}
					catch (Exception ex)
					{
						if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:LetterPage.getLetterData()]") == null)
						{
							await this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
						}
					}
				};
				nextLabel.GestureRecognizers.Add(nextLabelGestureRecognizer);

				TapGestureRecognizer previousLabelGestureRecognizer = new TapGestureRecognizer();
				previousLabelGestureRecognizer.Tapped += async (s, e) =>
				{
					if (tap) return;
					tap = true;
					if (!tap) return;
					try
					{
						nextLabel.Opacity = 0.5;
						await Task.Delay(5);
						currentPageInt--;
						setPagination(currentPageInt);
						setListView(selectedPurposeStr, currentPageInt);
						tap = false;
					}
					catch (Exception ex)
					{
						if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:LetterPage.getLetterData()]") == null)
						{
							await this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
						}
					}
				};
				previousLabel.GestureRecognizers.Add(previousLabelGestureRecognizer);
			}
			catch (Exception ex)
			{
				if(config.currentAccount.uid != null)
                {
					// Needs a uid and shows the offline alert at most once per page instance,
					// through isDisplayedOfflineAlert.
					if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:LetterPage.setPagination()]") == null && isDisplayedOfflineAlert == false)
					{
						await this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
						isDisplayedOfflineAlert = true;
					}
				}
			}
			
		}
        private async void narrowDownButton_Clicked(object sender, EventArgs e)
        {
            try
            {
				// A filter chosen on the pushed page reaches this list through
				// config.selectedPurposeStr when OnAppearing runs again.
				await this.Navigation.PushAsync(new ArchivePurposePage());
			}
			catch (Exception ex)
            {
				if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:ArchivePage.narrowDownButton_Clicked()]") == null)
                {
					await this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
					return;
				}
			}
		}
		private async void getAllButton_Clicked(object sender,EventArgs e)
		{
			try
			{
				((Button)sender).Opacity = 0.7;
				// Clearing both the field and config keeps them equal, so the next OnAppearing
				// does not count this as a filter change.
				selectedPurposeStr = config.selectedPurposeStr = null;
				currentPageInt = 1;
				setListView(selectedPurposeStr, currentPageInt);
			}
			catch (Exception ex)
			{
				if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:ArchivePage.getListButton_Clicked()]") == null)
                {
					await this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
				}
			}
		}
		/// <summary>
		/// A toggle keyed on indicator.IsRunning: each call either shows or hides the overlay, so
		/// calls must alternate. A stray extra call inverts the state.
		/// </summary>
		private void DisplayLoading()
		{
			try
			{
				// ActivityIndicator
				if (indicator.IsRunning == true)
				{
					indicator.IsRunning = false;
					indicator.IsVisible = false;
					grid.Children.Remove(absoluteLayout);
				}
				else
				{
					// PositionProportional with 0.5, 0.5 centres the indicator, while the 60 by 60
					// size stays absolute.
					AbsoluteLayout.SetLayoutFlags(indicator, AbsoluteLayoutFlags.PositionProportional);    //レイアウト表示位置指定
					AbsoluteLayout.SetLayoutBounds(indicator, new Rectangle(0.5, 0.5, 60, 60));    //ActivityIndicatorの表示サイズを指定
					indicator.BackgroundColor = Color.FromRgba(0, 0, 0, 0.5);    // 背景色指定
					indicator.Color = Color.FromRgba(255, 255, 255, 0.9);    // ActivityIndicator色指定
					absoluteLayout.Children.Add(indicator);    //インジゲータを AbsoluteLayout に追加
					grid.Children.Add(absoluteLayout);    //AbsoluteLayout を Grid に追加
					indicator.IsRunning = true;
					indicator.IsVisible = true;
				}
			}
			catch (Exception ex)
			{
				if(config.currentAccount.uid != null)
                {
					if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.DisplayLoading()]") == null)
					{
						DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
					}
				}
			}

		}
		private async void listView_ItemTapped(object sender,ItemTappedEventArgs e)
        {
            try
            {
				// A null item is skipped. An item of any other type fails the cast and ends up in
				// the catch block.
				FilesData file = (FilesData)e.Item;
				if (file != null)
				{
					await this.Navigation.PushAsync(new FilePage(file,Files));
				}
			}
			catch(Exception ex)
            {
				if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:ArchivePage.listView_ItemTapped()]") == null)
                {
					await this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
					return;
				}
			}
			
		}
        private void home_button_Clicked(object sender, EventArgs e)
        {
			// Not awaited and not guarded by isMenuTapped, unlike the header icon handlers.
			this.Navigation.PopAsync();
		}
        private async void ReadButton_Clicked(object sender,EventArgs e)
        {
            try
            {
				// DisplayAlert returns true only for the "OK" button, so Cancel leaves everything
				// unchanged.
				if (await this.DisplayAlert(Resx.AppResources.Mark_Read, Resx.AppResources.Confirm_Mark_Read, "OK", Resx.AppResources.Cancel))
				{
					// Without a CSRF token, the confirmed action does nothing and shows no
					// message.
					if (api.existCsrfToken == true)
					{
						HomeResult result = api.markReadArchive();

						if (result.Type == "success")
						{
							await this.DisplayAlert(Resx.AppResources.Update, Resx.AppResources.Success_to_update, "OK");
							// The filter is dropped and the list reloaded from page 1 so the read
							// badges refresh.
							selectedPurposeStr = config.selectedPurposeStr = null;
							currentPageInt = 1;
							setListView(selectedPurposeStr, currentPageInt);
						}
						else
						{
							await this.DisplayAlert(Resx.AppResources.Failed_to_update, result.Message, "OK");
						}
					}
				}
			}
			catch(Exception ex)
            {
				if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:LetterPage.ReadButton_Clicked()]") == null)
                {
					await this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
					return;
				}
			}
		}
		private async void OnHeaderLogo_Tapped(object sender)
		{
			// The early return and the finally block together make the flag a guard that lasts
			// only while PopToRootAsync is awaited. It is cleared even if navigation throws.
			if (isMenuTapped) return;
			try
			{
				if (!isMenuTapped)
				{
					isMenuTapped = true;
					await this.Navigation.PopToRootAsync();
				}
			}
			finally
			{
				isMenuTapped = false;
			}
		}
		/// <summary>
		/// Uses the same guard pattern as the other header handlers.
		/// </summary>
		private async void OnHomeIcon_Tapped(object sender)
		{
			if (isMenuTapped) return;
			try
			{
				if (!isMenuTapped)
				{
					isMenuTapped = true;
					await this.Navigation.PopToRootAsync();
				}
			}
			finally
			{
				isMenuTapped = false;
			}
		}
		/// <summary>
		/// Pops only this page, going back one level rather than to the root.
		/// </summary>
		private async void OnBackIcon_Tapped(object sender)
		{
			if (isMenuTapped) return;
			try
			{
				if (!isMenuTapped)
				{
					isMenuTapped = true;
					await this.Navigation.PopAsync();
				}
			}
			finally
			{
				isMenuTapped = false;
			}
		}
		/// <summary>
		/// Pushes a new NotesListPage on each accepted tap. The shared flag stops a double tap from
		/// pushing two.
		/// </summary>
		private async void OnNewsIcon_Tapped(object sender)
		{
			if (isMenuTapped) return;
			try
			{
				if (!isMenuTapped)
				{
					isMenuTapped = true;
					await this.Navigation.PushAsync(new NotesListPage());
				}
			}
			finally
			{
				isMenuTapped = false;
			}
		}
		/// <summary>
		/// Pushes the trouble page, under the same shared tap guard.
		/// </summary>
		private async void OnFaqIcon_Tapped(object sender)
		{
			if (isMenuTapped) return;
			try
			{
				if (!isMenuTapped)
				{
					isMenuTapped = true;
					await this.Navigation.PushAsync(new TroublePage());
				}
			}
			finally
			{
				isMenuTapped = false;
			}
		}
		/// <summary>
		/// Pushes the settings menu, under the same shared tap guard.
		/// </summary>
		private async void OnSettingIcon_Tapped(object sender)
		{
			if (isMenuTapped) return;
			try
			{
				if (!isMenuTapped)
				{
					isMenuTapped = true;
					await this.Navigation.PushAsync(new SettingMenuPage());
				}
			}
			finally
			{
				isMenuTapped = false;
			}
		}
	}
}
