/*
 * Shows a paged list of recent letters for the current account, opens a tapped letter, marks
 * letters read, and moves to other pages through the header icons. Each load goes through
 * setListView: it fetches the full list through getRecents, keeps it in allLetters, copies one
 * page of it into recentsList for the ListView, and calls setPagination to rebuild the page
 * counter and the previous/next links. currentPageInt is the shared page state. The links,
 * pull-to-refresh and the read button all set or read it before they reload. The constructor shows
 * the loading overlay and OnAppearing hides it after the first load, because DisplayLoading flips
 * the overlay on each call.
 */
using dentatsukun.Controls;
using dentatsukun.Datas;
using dentatsukun.Models;
using dentatsukun.Resx;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dentatsukun.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LetterPage : dentatsukun.TemplatePage.CommonTemplatePage
    {

        /// <summary>
        /// Supplies the current account and funcParams, which the title, the colours and every API
        /// call read.
        /// </summary>
        AppConfig config = AppConfig.getInstance();
        /// <summary>
        /// Set by initApi on each appearance and stays null if that call throws. ReadButton_Clicked
        /// reads it inside its try block, so a null here ends in that method's catch.
        /// </summary>
        ApiClient api;//API通信クラス
        /// <summary>
        /// The indicator and absoluteLayout together make the loading overlay that DisplayLoading
        /// adds to grid and removes from it.
        /// </summary>
        ActivityIndicator indicator = new ActivityIndicator();
        AbsoluteLayout absoluteLayout = new AbsoluteLayout();
        /// <summary>
        /// Replaced by a new collection on every setListView call and then assigned as ItemsSource.
        /// It holds only the current page's letters.
        /// </summary>
        public ObservableCollection<RecentLetters> recentsList { get; set; } = new ObservableCollection<RecentLetters>();
        /// <summary>
        /// The full, unpaged list from the last fetch. It is handed to DisplayLetterPage together
        /// with the tapped letter.
        /// </summary>
        ObservableCollection<RecentLetters> allLetters = new ObservableCollection<RecentLetters>();
        /// <summary>
        /// A 1-based page number. The prev/next links and ReadButton_Clicked change it, and refresh
        /// reuses it, before each reload.
        /// </summary>
        int currentPageInt = 1;
        /// <summary>
        /// Set once getRecents has shown its cannot-connect alert, so later null results on this
        /// page instance stay silent.
        /// </summary>
        bool isOutOfService;
        /// <summary>
        /// Shared by the header navigation handlers so that repeated taps cannot start a second
        /// navigation while one is still being awaited.
        /// </summary>
        bool isMenuTapped;
        /// <summary>
        /// Blocks overlapping taps on the prev/next links. It is set on entry and cleared after the
        /// page change.
        /// </summary>
        bool tap;
        /// <summary>
        /// Set after the offline alert is shown from updateLetters, setPagination or setListView,
        /// so those catch blocks alert at most once per page instance.
        /// </summary>
        bool isDisplayedOfflineAlert;

        public LetterPage()
        {
            InitializeComponent();
            // This first call finds the indicator stopped and so shows the overlay. The finally
            // block in OnAppearing hides it again.
            DisplayLoading();

            // Title text and colour come from the funcParams entries jname and color. The same
            // colour also tints the home button.
            PageTitle = config.funcParams["jname"];
            PageTitleColor = Color.FromHex(config.funcParams["color"]);
            // Account line: organisation and class joined by a full-width space, then the user
            // name on a new line.
            CurrentAccount = config.currentAccount.org_belong + "　" + config.currentAccount.class_belong + "\r\n" + config.currentAccount.user_name;
            home_button.BackgroundColor = PageTitleColor;

            // Each header icon command is bound to a handler that uses the isMenuTapped guard.
            OnBackIconTapped = new Command(OnBackIcon_Tapped);
            OnNewsIconTapped = new Command(OnNewsIcon_Tapped);
            OnSettingIconTapped = new Command(OnSettingIcon_Tapped);
            OnFaqIconTapped = new Command(OnFaqIcon_Tapped);
            OnHeaderLogoTapped = new Command(OnHeaderLogo_Tapped);

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // initApi runs before the load so that the api field is ready for
                // ReadButton_Clicked. getRecents gets its own client instance instead.
                initApi();
                setListView(currentPageInt);
            }
            catch (Exception ex)
            {
                LogMessage lm = new LogMessage();
                // A null return from displayError is treated as the offline case and triggers the
                // connectivity alert.
                if (lm.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:TrpublePage.OnAppearing()]") == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
            finally
            {
                // Hides the overlay only while it is running. On later appearances it is already
                // stopped, so DisplayLoading is not called and the overlay stays hidden.
                if (indicator.IsRunning)
                {
                    DisplayLoading();
                }
            }

        }

        void initApi()
        {
            try
            {
                // The client is obtained for the current account's server address and uid.
                api = ApiClient.GetInstance(config.currentAccount.server_address, config.currentAccount.uid);
            }
            catch (Exception ex)
            {
                LogMessage lm = new LogMessage();
                if (lm.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:LetterPage.initApi()]") == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }


        /// <summary>
        /// Pull-to-refresh handler. setListView awaits only inside its catch, so the fetch and
        /// rebuild finish before EndRefresh stops the spinner.
        /// </summary>
        void MyListView_Refreshing(object sender, EventArgs e)
        {
            // Reloads the page the user is on rather than going back to page 1.
            updateLetters();
            listView.EndRefresh();
        }

        async void updateLetters()
        {
            try
            {
                setListView(currentPageInt);
            }
            catch (Exception ex)
            {
                LogMessage lm = new LogMessage();
                // When no uid is set, the error is neither logged nor alerted.
                if (config.currentAccount.uid != null)
                {
                    if (lm.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:LetterPage.updateMenuLabels()]") == null && !isDisplayedOfflineAlert)
                    {
                        await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                        isDisplayedOfflineAlert = true;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the page counter and the previous/next links from a total item count. The
        /// links' tap handlers change currentPageInt and reload the list.
        /// </summary>
        async void setPagination(int total)
        {
            try
            {
                // Clearing first makes each call replace the previous counter and links instead of
                // appending to them.
                paginationStack.Children.Clear();

                // The page count rounds up. With pagenationNum 10 and 23 letters, 23 / 10 = 2.3,
                // which gives 3 pages.
                double pageNum = Math.Ceiling((double)total / ThemeConfig.pagenationNum);

                string total_str = "";
                // With zero items the counter label is left empty.
                if (pageNum > 0)
                {
                    total_str = AppResources.Pages + "：" + currentPageInt.ToString() + "／" + pageNum.ToString();
                }

                Label total_length = new Label { Text = total_str, HorizontalTextAlignment = TextAlignment.Center, FontSize = 15 };
                paginationStack.Children.Add(total_length);

                // Both link texts include pagenationNum as the number of items they move by.
                string prevStr = "＜ " + AppResources.Prev + " " + ThemeConfig.pagenationNum.ToString() + " " + AppResources.Items;
                Label prevLabel = new Label { Text = prevStr, FontSize = 18, TextColor = Color.FromHex(ThemeConfig.mainColor), HorizontalOptions = LayoutOptions.StartAndExpand };
                string nextStr = AppResources.Next + " " + ThemeConfig.pagenationNum.ToString() + " " + AppResources.Items + " ＞";
                Label nextLabel = new Label { Text = nextStr, FontSize = 18, TextColor = Color.FromHex(ThemeConfig.mainColor), HorizontalOptions = LayoutOptions.EndAndExpand };

                StackLayout btnLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                // The previous link appears only after page 1, and the next link only while below
                // the last page. With a single page, neither is added.
                if (currentPageInt > 1)
                {
                    btnLayout.Children.Add(prevLabel);
                }
                if (currentPageInt < pageNum)
                {
                    btnLayout.Children.Add(nextLabel);
                }
                paginationStack.Children.Add(btnLayout);

                TapGestureRecognizer nextLabelGestureRecognizer = new TapGestureRecognizer();
                nextLabelGestureRecognizer.Tapped += async (s, e) =>
                {
                    // Taps are ignored while a page change is still in progress.
                    if (tap)
                    {
                        return;
                    }

                    tap = true;

                    if (tap)
                    {
                        try
                        {
                            // Dims the tapped link. The short delay yields to the UI loop before
                            // the page change runs.
                            nextLabel.Opacity = 0.5;
                            await Task.Delay(5);
                            currentPageInt += 1;
                            setPagination(currentPageInt);
                            // setListView fetches again and calls setPagination with the real
                            // total, which replaces these labels and their handlers.
                            setListView(currentPageInt);

                        }
                        catch (Exception ex)
                        {
                            LogMessage lm = new LogMessage();
                            if (lm.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:LetterPage.getLetterData()]") == null)
                            {
                                await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                            }
                            return;
                        }
                        tap = false;
                    }
                };
                nextLabel.GestureRecognizers.Add(nextLabelGestureRecognizer);

                TapGestureRecognizer prevLabelGestureRecognizer = new TapGestureRecognizer();
                prevLabelGestureRecognizer.Tapped += async (s, e) =>
                {
                    if (tap)
                    {
                        return;
                    }

                    tap = true;

                    if (tap)
                    {
                        try
                        {
                            nextLabel.Opacity = 0.5;
                            await Task.Delay(5);
                            // Mirrors the next handler, moving back one page.
                            currentPageInt -= 1;
                            setPagination(currentPageInt);
                            setListView(currentPageInt);
                        }
                        catch (Exception ex)
                        {
                            LogMessage lm = new LogMessage();
                            if (lm.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:LetterPage.getLetterData()]") == null)
                            {
                                await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                            }
                            return;
                        }
                        tap = false;
                    }
                };
                prevLabel.GestureRecognizers.Add(prevLabelGestureRecognizer);


            }
            catch (Exception ex)
            {
                LogMessage lm = new LogMessage();
                if (config.currentAccount.uid != null)
                {
                    if (lm.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:LetterPage.setPagination()]") == null && !isDisplayedOfflineAlert)
                    {
                        await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                        isDisplayedOfflineAlert = true;
                    }
                }
            }
        }

        /// <summary>
        /// Loads every letter, takes the slice for page_num, sizes the list and refreshes the
        /// pagination controls.
        /// </summary>
        async void setListView(int page_num)
        {
            try
            {
                listView.SelectedItem = null;
                // Builds a new collection instead of clearing the old one, so the current
                // ItemsSource is untouched until it is reassigned below.
                recentsList = new ObservableCollection<RecentLetters>();
                int start_posi = page_num - 1;
                // Gives the zero-based index of the page's first letter. Page 3 with pagenationNum
                // 10 gives (3 - 1) * 10 = 20, so indexes 20 to 29 are shown.
                start_posi = start_posi * ThemeConfig.pagenationNum;

                int i = 0;

                // getRecents returns null on its failure paths. Coalescing to an empty list sends
                // those cases to the no-data branch below.
                ObservableCollection<RecentLetters> all_letters = getRecents() ?? new ObservableCollection<RecentLetters>();
                allLetters = all_letters;
                // More than one page of letters fixes the height at 1000. Otherwise the height is
                // 100 per letter, so 4 letters give 400.
                if (all_letters.Count > ThemeConfig.pagenationNum)
                {
                    listView.HeightRequest = 1000;
                }
                else
                {
                    listView.HeightRequest = 100 * all_letters.Count;
                }
                if (all_letters.Count > 0)
                {
                    // Walks the whole list, so i ends as the total count, which setPagination
                    // needs for the page total.
                    foreach (RecentLetters item in all_letters)
                    {

                        if (i >= start_posi && i < start_posi + ThemeConfig.pagenationNum)
                        {
                            recentsList.Add(item);
                        }
                        i++;
                    }
                    setPagination(i);
                    listView.ItemsSource = recentsList;
                }
                else
                {
                    // When the result is empty, only noDataLabel is changed. ItemsSource and the
                    // pagination controls keep what they held before.
                    noDataLabel.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                LogMessage lm = new LogMessage();
                if (config.currentAccount.uid != null)
                {
                    if (lm.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:LetterPage.setListView()]") == null && !isDisplayedOfflineAlert)
                    {
                        await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                        isDisplayedOfflineAlert = true;
                    }
                }
            }

        }

        async void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Only RecentLetters items open the detail page, which receives the full list
                // rather than just the current page.
                RecentLetters letter = e.Item as RecentLetters;
                if (letter != null)
                {
                    await Navigation.PushAsync(new DisplayLetterPage(letter, allLetters));
                }
            }
            catch (Exception ex)
            {
                LogMessage lm = new LogMessage();
                if (lm.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:ArchivePage.listView_ItemTapped()]") == null)
                {
                    await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }

        /// <summary>
        /// Toggles the overlay. When it is running, the indicator is stopped and the layout is
        /// detached from grid. Otherwise a 60x60 indicator is centred in the AbsoluteLayout, placed
        /// over grid and started. Calls therefore have to come in show/hide pairs.
        /// </summary>
        void DisplayLoading()
        {
            try
            {
                // インジケーターの表示が不要な場合は、return;を記載する
                if (indicator.IsRunning)
                {
                    indicator.IsRunning = false;
                    indicator.IsVisible = false;
                    grid.Children.Remove(absoluteLayout);
                }
                else
                {
                    // PositionProportional makes 0.5, 0.5 the centre of the layout, while 60, 60
                    // stay absolute size units.
                    AbsoluteLayout.SetLayoutFlags(indicator, AbsoluteLayoutFlags.PositionProportional);
                    AbsoluteLayout.SetLayoutBounds(indicator, new Rectangle(0.5, 0.5, 60, 60));
                    indicator.BackgroundColor = Color.FromRgba(0, 0, 0, 0.5);
                    indicator.Color = Color.FromRgba(255, 255, 255, 0.9);
                    absoluteLayout.Children.Add(indicator);
                    grid.Children.Add(absoluteLayout);
                    indicator.IsRunning = true;
                    indicator.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                LogMessage lm = new LogMessage();
                if (config.currentAccount.uid != null)
                {
                    if (lm.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.DisplayLoading()]") == null)
                    {
                        DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the recent letters from the server, or null when there is no CSRF token, the
        /// call returns null, the result type is not "success", or an exception is thrown. Every
        /// null case except the missing token can raise an alert.
        /// </summary>
        ObservableCollection<RecentLetters> getRecents()
        {

            try
            {
                ObservableCollection<RecentLetters> recents = new ObservableCollection<RecentLetters>();
                // This local client shadows the api field.
                ApiClient api = ApiClient.GetInstance(config.currentAccount.server_address, config.currentAccount.uid);

                if (api.existCsrfToken)
                {
                    FunctionDataResult result = api.getRecentLetters();

                    if (result != null)
                    {
                        if (result.Type == "success")
                        {
                            return result.recent_letters;
                        }
                        else
                        {
                            // The failure alert shows the server's message under a title built
                            // from jname.
                            DisplayAlert("最近の" + config.funcParams["jname"] + "を表示できません", result.Message, "OK");
                            return null;
                        }
                    }
                    else
                    {
                        // Only the first null result on this page instance raises the
                        // cannot-connect alert.
                        if (!isOutOfService)
                        {
                            DisplayAlert(AppResources.No_data, AppResources.Unable_to_connect_to_server, "OK");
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
                LogMessage lm = new LogMessage();
                if (lm.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:LetterPage.getRecents()]") == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
                return null;
            }

        }

        void home_button_Clicked(object sender, EventArgs e)
        {
            // Returns to the previous page without awaiting the navigation.
            Navigation.PopAsync();
        }

        /// <summary>
        /// Asks for confirmation, calls markReadLetter, and on success reloads the list starting
        /// from page 1.
        /// </summary>
        async void ReadButton_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                bool answer = await DisplayAlert(AppResources.Mark_Read, AppResources.Confirm_Mark_Read, "OK", AppResources.Cancel);
                // A cancel short-circuits before api is touched, and nothing is sent when there is
                // no CSRF token.
                if (answer && api.existCsrfToken)
                {
                    HomeResult result = api.markReadLetter();
                    if (result.Type == "success")
                    {
                        await DisplayAlert(AppResources.Update, AppResources.Success_to_update, "OK");
                        // After a successful update the reload starts again from page 1.
                        currentPageInt = 1;
                        setListView(currentPageInt);
                    }
                    else
                    {
                        await DisplayAlert(AppResources.Failed_to_update, result.Message, "OK");
                    }
                }
                else
                {
                    return;
                }

            }
            catch (Exception ex)
            {
                LogMessage lm = new LogMessage();
                if (lm.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:LetterPage.ReadButton_Clicked()]") == null)
                {
                    await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }

        /// <summary>
        /// The header logo pops to the root page. isMenuTapped blocks repeat taps until navigation
        /// finishes, and the finally block clears it even if navigation throws.
        /// </summary>
        async void OnHeaderLogo_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    await Navigation.PopToRootAsync();
                }
            }
            finally
            {
                isMenuTapped = false;
            }

        }

        /// <summary>
        /// Uses the same guard as the logo and also pops to the root page.
        /// </summary>
        async void OnHomeIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    await Navigation.PopToRootAsync();
                }
            }
            finally
            {
                isMenuTapped = false;
            }

        }
        /// <summary>
        /// The back icon pops one page under the same guard.
        /// </summary>
        async void OnBackIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    await Navigation.PopAsync();

                }
            }
            finally
            {
                isMenuTapped = false;
            }

        }
        /// <summary>
        /// Pushes a new NotesListPage on each accepted tap under the same guard.
        /// </summary>
        async void OnNewsIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    await Navigation.PushAsync(new NotesListPage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }

        }
        /// <summary>
        /// Pushes a new TroublePage on each accepted tap under the same guard.
        /// </summary>
        async void OnFaqIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    await Navigation.PushAsync(new TroublePage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }

        }
        /// <summary>
        /// Pushes a new SettingMenuPage on each accepted tap under the same guard.
        /// </summary>
        async void OnSettingIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    await Navigation.PushAsync(new SettingMenuPage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }

        }
    }
}
