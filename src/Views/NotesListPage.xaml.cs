/*
 * Shows the current account's notes as a paged list, and navigates from it to a note's detail, the
 * FAQ or settings pages, back one page or to the root. The constructor fills the shared header and
 * starts the loading indicator. Each OnAppearing gets an ApiClient, fetches every note, binds the
 * slice for currentPageInt, rebuilds the pagination controls and then stops the indicator. The
 * prev and next taps change currentPageInt and run the same fetch again. Errors in the fetch,
 * paging, loading and item-tap paths go to LogMessage.displayError, and a null result from it
 * raises an offline alert, which the fetch and paging paths show at most once per page instance.
 */
using System;
using Xamarin.Forms;
using dentatsukun.Datas;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using dentatsukun.Models;

namespace dentatsukun.Views
{
    public partial class NotesListPage : TemplatePage.CommonTemplatePage
    {
        /// <summary>
        /// Shared configuration whose currentAccount supplies the server address, the uid and the
        /// header text used throughout this page.
        /// </summary>
        AppConfig config = AppConfig.getInstance();
        /// <summary>
        /// Toggled by DisplayLoading: its IsRunning state decides whether the next call starts the
        /// indicator or stops it.
        /// </summary>
        Xamarin.Forms.ActivityIndicator indicator = new Xamarin.Forms.ActivityIndicator();
        /// <summary>
        /// Layout instance created with the page; nothing in this class adds children to it.
        /// </summary>
        Xamarin.Forms.AbsoluteLayout absoluteLayout = new AbsoluteLayout() { };

        /// <summary>
        /// One-based page number; it stays on the instance, so coming back to this page re-fetches
        /// the same page rather than page 1.
        /// </summary>
        int currentPageInt = 1;
        /// <summary>
        /// Holds the full list from the last fetch, not only the visible slice, and is handed whole
        /// to NoteDetailPage.
        /// </summary>
        ObservableCollection<NotesData> notesCollection = new ObservableCollection<NotesData>();
        private ApiClient api;
        /// <summary>
        /// Count of rows bound for the current page, set after each successful bind.
        /// </summary>
        private int tempListCount;

        /// <summary>
        /// Shared by all five menu handlers so that only one of their navigations runs at a time.
        /// </summary>
        bool isMenuTapped = false;
        /// <summary>
        /// Set while a prev or next tap is being handled; any tap arriving while it is true returns
        /// at once.
        /// </summary>
        bool tap = false;
        /// <summary>
        /// Once true, getNotes, setPagination and setNotesListView no longer show the offline alert
        /// for the life of this page; the other catch blocks ignore it.
        /// </summary>
        bool isDisplayedOfflineAlert = false;

        /// <summary>
        ///  連絡文一覧画面を作成
        /// </summary>
        public NotesListPage()
        {
            InitializeComponent();
            // Starts the indicator, since it is not running yet; the finally block in OnAppearing
            // toggles it off again.
            this.DisplayLoading();
            this.PageTitle = Resx.AppResources.News;
            this.PageTitleColor = Color.FromHex(ThemeConfig.mainColor);
            // Header shows organisation and class separated by a full-width space, then the user
            // name on a second line.
            this.CurrentAccount = config.currentAccount.org_belong + "　" + config.currentAccount.class_belong + "\r\n" + config.currentAccount.user_name;
            this.OnBackIconTapped = new Xamarin.Forms.Command(OnBackIcon_Tapped);
            this.OnSettingIconTapped = new Xamarin.Forms.Command(OnSettingIcon_Tapped);
            this.OnFaqIconTapped = new Xamarin.Forms.Command(OnFaqIcon_Tapped);
            this.OnHeaderLogoTapped = new Xamarin.Forms.Command(OnHeaderLogo_Tapped);
        }

        protected override void OnAppearing()
        {
            // Base call first, then the client and list, so the header setup from the constructor
            // is already in place.
            base.OnAppearing();
            try
            {
                // Reads the account values at each appearance, so the client reflects the account
                // current at that moment.
                this.initApi();
                // Every appearance fetches the notes again and binds the current page's ten.
                setNotesListView(currentPageInt);
            }
            catch (Exception ex)
            {
                // A null result from displayError is the case that brings up the offline alert.
                var result = new LogMessage().displayError(
                    ex,
                    config.currentAccount.server_address,
                    config.currentAccount.uid,
                    "[ERR:NotesListPage.OnAppearing()]");
                if(result == null)
                {
                    DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
            }
            finally
            {
                // Only stops the indicator if it is running; because DisplayLoading toggles, an
                // unconditional call would restart it on later appearances.
                if (indicator.IsRunning)
                {                        
                    DisplayLoading();
                }
            }
        }


        // APIデータを初期化
        private void initApi()
        {
            try
            {
                // Failure here is logged but not rethrown, so OnAppearing still goes on to
                // setNotesListView with whatever api holds.
                this.api = ApiClient.GetInstance(config.currentAccount.server_address, config.currentAccount.uid);
            }
            catch (Exception ex)
            {
                var result = new LogMessage().displayError(
                    ex,
                    config.currentAccount.server_address,
                    config.currentAccount.uid,
                    "[ERR:NotesListPage.initApi()]");
                if (result == null)
                {
                    DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
            }
        }

        /// <summary>
        /// 連絡文データ取得
        /// </summary> 
        HomeResult getNotes()
        {
            try
            {
                // Without a CSRF token no request is made and null is returned.
                if (api.existCsrfToken)
                {
                    return api.getNotesList();
                }
                return null;
            }
            catch (Exception ex)
            {
                // With no uid the error is not logged and null is returned silently.
                if(config.currentAccount.uid != null)
                {
                    var result = new LogMessage().displayError(
                        ex,
                        config.currentAccount.server_address,
                        config.currentAccount.uid,
                        "[ERR:NotesListPage.getNotes()]");
                    // The alert flag is checked and set only together with a null displayError
                    // result.
                    if (result == null && isDisplayedOfflineAlert == false)
                    {
                        DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                        isDisplayedOfflineAlert = true;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Pagination設定
        /// </summary>
        async void setPagination(int total)
        {
            try
            {
                // Clears the old controls first, so each call rebuilds the whole pagination area
                // from scratch.
                paginationStack.Children.Clear();
                // Rounds up so a partial last page counts: 23 notes with a page size of 10 gives
                // 2.3, so maxpage is 3.
                var maxpage = Math.Ceiling(total / (double)ThemeConfig.pagenationNum);
                string pageShow = "";
                // With a total of zero the page label stays empty; setNotesListView only calls
                // this with a count above zero.
                if(maxpage > 0)
                {
                    // With page 1 of 3 this reads the Pages resource followed by "：1／3" using
                    // full-width separators.
                    pageShow = Resx.AppResources.Pages + '：' + currentPageInt.ToString() + '／' + maxpage.ToString();
                }
                var pageLabel = new Label
                {
                    Text = pageShow,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 15
                };
                paginationStack.Children.Add(pageLabel);

                // Both link texts include the page size, e.g. "＜ Prev 10 Item" for a page size of
                // 10, with wording taken from resources.
                var prevLabel = new Label
                {
                    Text = "＜ " + Resx.AppResources.Prev + " " + ThemeConfig.pagenationNum.ToString() + " " + Resx.AppResources.Item,
                    FontSize = 18,
                    TextColor = Color.FromHex(ThemeConfig.mainColor),
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };

                var nextLabel = new Label
                {
                    Text = Resx.AppResources.Next + " " + ThemeConfig.pagenationNum.ToString() + " " + Resx.AppResources.Item + " ＞",
                    FontSize = 18,
                    TextColor = Color.FromHex(ThemeConfig.mainColor),
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };

                var one_line_stack = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal
                };

                // The previous link appears only from page 2 on.
                if (currentPageInt > 1)
                {
                    one_line_stack.Children.Add(prevLabel);
                }
                // The next link appears only while pages remain, e.g. on pages 1 and 2 of 3 but
                // not on 3.
                if(currentPageInt < maxpage)
                {
                    one_line_stack.Children.Add(nextLabel);
                }
                paginationStack.Children.Add(one_line_stack);

                TapGestureRecognizer tapNext = new TapGestureRecognizer();
                // Handlers are attached to freshly built labels on every rebuild, so old handlers
                // leave with the cleared children.
                tapNext.Tapped += async (s, e) =>
                {
                    // The shared tap flag drops taps that arrive while another page change is in
                    // progress.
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
                            // Dims the link and awaits briefly before the page change runs.
                            await Task.Delay(5);

                            currentPageInt++;
                            // Passes the page number as the total here; setNotesListView then
                            // calls setPagination again with the real note count, rebuilding the
                            // controls.
                            setPagination(currentPageInt);
                            setNotesListView(currentPageInt);
                        }
                        catch (Exception ex)
                        {
                            var result = new LogMessage().displayError(
                                ex,
                                config.currentAccount.server_address,
                                config.currentAccount.uid,
                                "[ERR:LetterPage.getLetterData()]");
                            if (result == null)
                            {
                                await DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                            }
                            return;
                        }
                        tap = false;
                    }
                };
                nextLabel.GestureRecognizers.Add(tapNext);

                TapGestureRecognizer tapPrev = new TapGestureRecognizer();
                // Mirrors the next handler but steps currentPageInt down by one.
                tapPrev.Tapped += async (s, e) =>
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

                            // Only reachable from page 2 on, since the previous link is added only
                            // when currentPageInt exceeds 1, so the page stays at 1 or above.
                            currentPageInt--;
                            setPagination(currentPageInt);
                            setNotesListView(currentPageInt);
                        }
                        catch (Exception ex)
                        {
                            var result = new LogMessage().displayError(
                                ex,
                                config.currentAccount.server_address,
                                config.currentAccount.uid,
                                "[ERR:LetterPage.getLetterData()]");
                            if (result == null)
                            {
                                await DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                            }
                            return;
                        }
                        tap = false;
                    }
                };
                prevLabel.GestureRecognizers.Add(tapPrev);

            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    var result = new LogMessage().displayError(
                        ex,
                        config.currentAccount.server_address,
                        config.currentAccount.uid,
                        "[ERR:LetterPage.setPagination()]");
                    if (result == null && isDisplayedOfflineAlert == false)
                    {
                        await DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                        isDisplayedOfflineAlert = true;
                    }
                }
                return;
            }
        }

        /// <summary>
        /// 連絡文一覧表示
        /// </summary>
        async void setNotesListView(int page_num)
        {
            try
            {
                // Replaces the stored full list on every call; a null result from getNotes ends up
                // in the catch below.
                notesCollection = getNotes().notes;
                var currentListCollection = new ObservableCollection<NotesData>();

                // Zero-based index of the page's first note: page 2 with a page size of 10 gives
                // first = 10, so rows 10 to 19 are bound.
                int first = page_num - 1;
                first *= ThemeConfig.pagenationNum;

                int data_num = 0;
                if (notesCollection.Count > 0)
                {
                    viewDetailLabel.IsVisible = true;
                    // Walks every row, not only the slice, so data_num ends equal to the total
                    // note count.
                    foreach (NotesData row in notesCollection)
                    {
                        if (data_num >= first && data_num < first + ThemeConfig.pagenationNum)
                        {
                            currentListCollection.Add(row);
                        }
                        data_num++;
                    }

                    // Pagination is built from the total, so maxpage matches the fetched list.
                    setPagination(data_num);
                    // Binds only the current slice to the bindable layout named listView.
                    BindableLayout.SetItemsSource(listView, currentListCollection);
                    tempListCount = currentListCollection.Count;
                }
                else
                {
                    // With no notes the detail hint is hidden and the empty message shown;
                    // pagination is left as it was.
                    viewDetailLabel.IsVisible = false;
                    noDataLabel.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    var result = new LogMessage().displayError(
                        ex,
                        config.currentAccount.server_address,
                        config.currentAccount.uid,
                        "[ERR:NotesListPage.getNotes()]");
                    if (result == null && isDisplayedOfflineAlert == false)
                    {
                        await DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                        isDisplayedOfflineAlert = true;
                    }
                }
                return;
            }
        }

        /// <summary>
        /// ローディング画面表示
        /// </summary>
        void DisplayLoading()
        {
            try
            {
                // Acts as a toggle: a running indicator is stopped and hidden, otherwise it is
                // styled with a half-transparent black background and started.
                if (indicator.IsRunning)
                {
                    indicator.IsRunning = false;
                    indicator.IsVisible = false;
                }
                else
                {
                    indicator.BackgroundColor = Color.FromRgba(0, 0, 0, 0.5);
                    indicator.Color = Color.White;
                    indicator.IsRunning = true;
                    indicator.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    var result = new LogMessage().displayError(
                        ex,
                        config.currentAccount.server_address,
                        config.currentAccount.uid,
                        "[ERR:NotesListPage.DisplayLoading()]");
                    if (result == null)
                    {
                        DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    }
                }
            }

        }


        // トップページに遷移
        async void OnHeaderLogo_Tapped(object sender)
        {
            // Any menu navigation already under way makes this tap return at once.
            if (this.isMenuTapped) return;
            try
            {
                // Guards against a second tap starting another navigation while one is awaited.
                // The finally block clears the flag once that navigation ends.
                if (!this.isMenuTapped)
                {
                    this.isMenuTapped = true;
                    await Navigation.PopToRootAsync();
                }
            }
            finally
            {
                this.isMenuTapped = false;
            }
        }

        // 「ホーム」アイコンをクリック
        async void OnHomeIcon_Tapped(object sender)
        {
            // Same guard and pattern as the logo tap; both pop back to the navigation root.
            if (this.isMenuTapped) return;
            try
            {
                if (!this.isMenuTapped)
                {
                    this.isMenuTapped = true;
                    await Navigation.PopToRootAsync();
                }
            }
            finally
            {
                this.isMenuTapped = false;
            }
        }


        // 「戻る」アイコンをクリック
        async void OnBackIcon_Tapped(object sender)
        {
            // Pops one page; the finally block clears the shared flag even if the pop throws.
            if (this.isMenuTapped) return;
            try
            {
                if (!this.isMenuTapped)
                {
                    this.isMenuTapped = true;
                    await Navigation.PopAsync();
                }
            }
            finally
            {
                this.isMenuTapped = false;
            }
        }

        // 「FAQ」アイコンをクリック
        async void OnFaqIcon_Tapped(object sender)
        {
            // Pushes the FAQ page under the shared guard.
            if (this.isMenuTapped) return;
            try
            {
                if (!this.isMenuTapped)
                {
                    this.isMenuTapped = true;
                    await Navigation.PushAsync(new TroublePage());
                }
            }
            finally
            {
                this.isMenuTapped = false;
            }
        }

        // 「設定」アイコンをクリック
        async void OnSettingIcon_Tapped(object sender)
        {
            // Pushes the settings menu under the shared guard.
            if (this.isMenuTapped) return;
            try
            {
                if (!this.isMenuTapped)
                {
                    this.isMenuTapped = true;
                    await Navigation.PushAsync(new SettingMenuPage());
                }
            }
            finally
            {
                this.isMenuTapped = false;
            }
        }

        /// <summary>
        /// タップ
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The tapped element's BindingContext is the note from the bound slice; a sender
                // that is not a StackLayout leads into the catch below.
                var data = (sender as StackLayout).BindingContext as NotesData;
                // Hands over the full fetched list along with the tapped note, not only the
                // current page.
                Navigation.PushAsync(new NoteDetailPage(data, notesCollection));
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    var result = new LogMessage().displayError(
                        ex,
                        config.currentAccount.server_address,
                        config.currentAccount.uid,
                        "[ERR:NotesListPage.TapGestureRecognizer_Tapped()]");
                    if (result == null)
                    {
                        DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }

    }
}
