/*
 * Shows the current account's registered health records for the function chosen in
 * config.funcParams as a paged list, and lets the user open a record or start a new one. Each time
 * the page appears it gets the ApiClient, and setListView fetches the full list through
 * getRegisteredData. setListView keeps one page of ThemeConfig.pagenationNum items, and
 * setPagination rebuilds the page counter and the prev/next links. Both read the shared cursor
 * currentPageInt, while the tap and isMenuTapped flags keep repeated taps from starting
 * overlapping page changes or navigations. Failures are logged through LogMessage, and a null
 * result from it is treated as offline and answered with an alert.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using dentatsukun.Resx;
using dentatsukun.Datas;
using Newtonsoft.Json;
using dentatsukun.Controls;
using System.Collections.ObjectModel;
using dentatsukun.Models;
using Xamarin.CommunityToolkit.Extensions;

namespace dentatsukun.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HealthcarePage : TemplatePage.CommonTemplatePage
    {
        /// <summary>
        /// Shared settings object that supplies the account fields and the funcParams read for the
        /// title, colour and function code.
        /// </summary>
        AppConfig config = AppConfig.getInstance();
        /// <summary>
        /// Assigned by initApi on every OnAppearing; getRegisteredData dereferences it, so initApi
        /// has to run before setListView.
        /// </summary>
        ApiClient api;
        /// <summary>
        /// Set while a prev/next page change is running so a second tap returns at once; reset to
        /// false once the change succeeds.
        /// </summary>
        bool tap;

        /// <summary>
        /// One-based page cursor; it lives as long as the page, so coming back from a detail page
        /// reloads the same page number.
        /// </summary>
        int currentPageInt = 1;
        int currentFilesCount;
        bool isMenuTapped = false;
        /// <summary>
        /// Makes the "unable to connect" alert in getRegisteredData appear only once per page
        /// instance.
        /// </summary>
        bool isOutOfService = false;
        /// <summary>
        /// Limits the offline alert from setPagination's outer catch to one showing.
        /// </summary>
        bool isDisplayedOfflineAlert = false;
        ActivityIndicator indicator = new ActivityIndicator();
        /// <summary>
        /// Overlay container that DisplayLoading adds to and removes from grid around the
        /// indicator.
        /// </summary>
        AbsoluteLayout absoluteLayout = new AbsoluteLayout();

        public HealthcarePage()
        {
            InitializeComponent();
            // DisplayLoading toggles, so this call shows the overlay while the indicator is not
            // yet running; the finally block in OnAppearing hides it.
            DisplayLoading();
            PageTitle = config.funcParams["jname"];
            PageTitleColor = Color.FromHex(config.funcParams["color"]);
            // Two lines of account text: organisation and class joined by a full-width space, then
            // a line break and the user name.
            CurrentAccount = $"{config.currentAccount.org_belong}{"　"}{config.currentAccount.class_belong}{"\r\n"}{config.currentAccount.user_name}";
            // Each header command routes to one of the handlers in the region at the end of the
            // class.
            OnBackIconTapped = new Command(OnBackIcon_Tapped);
            OnNewsIconTapped = new Command(OnNewsIcon_Tapped);
            OnSettingIconTapped = new Command(OnSettingIcon_Tapped);
            OnFaqIconTapped = new Command(OnFaqIcon_Tapped);
            OnHeaderLogoTapped = new Command(OnHeaderLogo_Tapped);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                initApi();
                // Fetches the list from the server on every appearance, so changes saved on a
                // detail page show up when the user comes back.
                setListView(currentPageInt);
            }
            catch (Exception ex)
            {
                var result = new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HealthcarePage.OnAppearing()]");
                // LogMessage.displayError returning null is taken to mean there is no connection.
                if(result == null)
                    await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
            }
            finally
            {
                // The check matters because DisplayLoading toggles: calling it while the indicator
                // is stopped would show the overlay again instead of hiding it.
                if (indicator.IsRunning)
                    DisplayLoading();
            }
        }

        //ページネーションリストの表示
        private void setListView(int page_num)
        {
            try
            {
                ObservableCollection<HealthRegisteredData> healthDatas = getRegisteredData() ?? new ObservableCollection<HealthRegisteredData>();

                //データ次第でリストの内容を変更する
                ObservableCollection<HealthRegisteredData> newHealthDatas = new ObservableCollection<HealthRegisteredData>();
                // Zero-based start index of the page, e.g. page 3 with pagenationNum 10 gives
                // offset 20, so items 20 to 29 are kept.
                int offset = (page_num - 1);
                offset *= ThemeConfig.pagenationNum;
                int count = 0;

                // A null result from getRegisteredData has already become an empty collection, so
                // failures and empty lists both take the else branch.
                if (healthDatas.Count > 0)
                {
                    foreach (HealthRegisteredData listData in healthDatas)
                    {
                        // The loop walks the whole list, so after it count holds the total number
                        // of records, which setPagination needs for its page count.
                        if (count >= offset && count < (offset + ThemeConfig.pagenationNum))
                        {
                            newHealthDatas.Add(listData);
                        }
                        count++;
                    }
                    messageLabel.IsVisible = true;
                    listViewHeader.IsVisible = true;

                    // setPagination is async void and is not awaited; it runs synchronously until
                    // its first await, which only occurs in tap handlers or its catch.
                    setPagination(count);
                    listView.ItemsSource = newHealthDatas;
                }
                else
                {
                    // Removes the counter and links so no stale pagination stays on screen when
                    // there are no records.
                    paginationStack.Children.Clear();
                    noDataLabel.IsVisible = true;
                    listView.ItemsSource = null;
                }
            }
            catch (Exception ex)
            {
                var result = new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HealthcarePage.setListView()]");
                if (result == null)
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
            }
        }

        //ページネーション部分を実装
        private async void setPagination(int total)
        {
            try
            {
                paginationStack.Children.Clear();

                // Rounds up so a partly filled last page still counts, e.g. 25 records with 10 per
                // page gives 3 pages.
                double totalPage = Math.Ceiling(total / (double)ThemeConfig.pagenationNum);
                // Builds text such as "Pages：2／3" from the cursor and the page total.
                string totalPageText = AppResources.Pages + "：" + currentPageInt.ToString() + "／" + totalPage.ToString();
                Label pageLabel = new Label
                {
                    Text = totalPageText,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 15
                };
                paginationStack.Children.Add(pageLabel);

                string prevText = "＜ " + AppResources.Prev + " " + ThemeConfig.pagenationNum + " " + AppResources.Item;
                Label prevLabel = new Label
                {
                    Text = prevText,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    FontSize = 18,
                    TextColor = Color.FromHex(ThemeConfig.mainColor)
                };

                string nextText = AppResources.Next + " " + ThemeConfig.pagenationNum + " " + AppResources.Item + " ＞";
                Label nextLabel = new Label
                {
                    Text = nextText,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    FontSize = 18,
                    TextColor = Color.FromHex(ThemeConfig.mainColor)
                };

                StackLayout bottomMenu = new StackLayout { Orientation = StackOrientation.Horizontal };
                // The previous link only appears after page 1 and the next link only before the
                // last page, so a single page shows neither.
                if (currentPageInt > 1)
                    bottomMenu.Children.Add(prevLabel);
                if (currentPageInt < totalPage)
                    bottomMenu.Children.Add(nextLabel);

                paginationStack.Children.Add(bottomMenu);

                //ページネーション 次ページへ
                TapGestureRecognizer nextTapGestureRecognizer = new TapGestureRecognizer();
                nextTapGestureRecognizer.Tapped += async (s, e) =>
                {
                    // Guard shared by both links, so only one page change runs at a time.
                    if (tap)
                        return;
                    tap = true;

                    if (tap)
                    {
                        try
                        {
                            nextLabel.Opacity = 0.5;
                            // Yields briefly so the dimmed link can render before the list is
                            // rebuilt.
                            await Task.Delay(1);
                            currentPageInt++;
                            // The setListView call after this fetches the list again and calls
                            // setPagination with the real record count, which clears
                            // paginationStack and rebuilds it, so the links left on screen come
                            // from that last call.
                            setPagination(currentPageInt);
                            setListView(currentPageInt);
                        }
                        catch (Exception ex)
                        {
                            var result = new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:LetterPage.getLetterData()]");
                            if (result == null)
                                await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                            return;
                        }

                        // Lets the next pagination tap through after a successful page change.
                        tap = false;
                    }
                };
                nextLabel.GestureRecognizers.Add(nextTapGestureRecognizer);

                //ページネーション 前ページへ
                TapGestureRecognizer prevTapGestureRecognizer = new TapGestureRecognizer();
                prevTapGestureRecognizer.Tapped += async (s, e) =>
                {
                    if (tap)
                        return;
                    tap = true;

                    if (tap)
                    {
                        try
                        {
                            nextLabel.Opacity = 0.5;
                            await Task.Delay(1);
                            // Moves the cursor back one page; both calls then rebuild the list and
                            // pagination as in the next-page handler.
                            currentPageInt--;
                            setPagination(currentPageInt);
                            setListView(currentPageInt);
                        }
                        catch (Exception ex)
                        {
                            var result = new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:LetterPage.getLetterData()]");
                            if (result == null)
                                await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                            return;
                        }
                        tap = false;
                    }
                };
                prevLabel.GestureRecognizers.Add(prevTapGestureRecognizer);
            }
            catch (Exception ex)
            {
                // Logs and alerts only when the account has a uid.
                if (config.currentAccount.uid != null)
                {
                    var result = new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:LetterPage.setPagination()]");
                    if (result == null && !isDisplayedOfflineAlert)
                    {
                        await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                        isDisplayedOfflineAlert = true;
                    }
                }
            }
        }

        /// <summary>
        /// 登録済み健康データ一覧APIの呼び出しと結果取得
        /// </summary>
        private ObservableCollection<HealthRegisteredData> getRegisteredData()
        {
            try
            {
                // Without a CSRF token it returns null without an alert, and setListView shows the
                // no-data state.
                if (api.existCsrfToken)
                {
                    //登録済み項目を取得→ FunctionDataResult
                    FunctionDataResult functionDataResult = api.getHealthRegisteredList(config.funcParams["code"].Replace("func_", ""));

                    //データを受け取った場合
                    if (functionDataResult != null)
                    {
                        if (functionDataResult.Type == "success")
                        {
                            // The registered collection may itself be null, and setListView
                            // replaces null with an empty collection.
                            return functionDataResult.registered;
                        }
                        else
                        {
                            // The alert is not awaited, so the method returns null while the alert
                            // is still on screen.
                            DisplayAlert(AppResources.Cant_display_list, functionDataResult.Message, "OK");
                            return null;
                        }
                    }
                    else
                    {
                        // A null result means the server could not be reached; isOutOfService
                        // stops the alert from repeating on later appearances.
                        if (!isOutOfService)
                        {
                            DisplayAlert(AppResources.Failed_to_get_data, AppResources.Unable_to_connect_to_server, "OK");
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
                var result = new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HealthcarePage.getRegisteredData()]");
                if (result == null)
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                return null;
            }
        }
        private void initApi()
        {
            try
            {
                // Gets the client for the current account's server address and uid.
                api = ApiClient.GetInstance(config.currentAccount.server_address, config.currentAccount.uid);
            }
            catch (Exception ex)
            {
                var result = new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HealthcarePage.initApi()]");
                if (result == null)
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
            }
        }
        private void DisplayLoading()
        {
            try
            {
                // Toggle: a running indicator is stopped and its overlay removed from grid,
                // otherwise the overlay is built and shown.
                if (indicator.IsRunning)
                {
                    indicator.IsRunning = false;
                    indicator.IsVisible = false;
                    grid.Children.Remove(absoluteLayout);
                }
                else
                {
                    AbsoluteLayout.SetLayoutFlags(indicator, AbsoluteLayoutFlags.PositionProportional);
                    // Centres the indicator with proportional positioning, at a fixed size of 60
                    // by 60.
                    AbsoluteLayout.SetLayoutBounds(indicator, new Rectangle(0.5, 0.5, 60, 60));
                    indicator.BackgroundColor = Color.FromRgba(0, 0, 0, 0.5);
                    indicator.Color = Color.FromRgba(255, 255, 255, 0.9);
                    // The indicator is added to absoluteLayout each time it is shown, while hiding
                    // only removes absoluteLayout from grid.
                    absoluteLayout.Children.Add(indicator);
                    grid.Children.Add(absoluteLayout);
                    indicator.IsRunning = true;
                    indicator.IsVisible = true;
                }
            }
            catch (Exception ex)
            {

                if (config.currentAccount.uid != null)
                {
                    var result = new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.DisplayLoading()]");
                    if (result == null)
                        DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }

        private async void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                //選択されたアイテムを取得
                HealthRegisteredData itemData = (HealthRegisteredData)e.Item;

                // Opens the detail page for the tapped record's hid, labelled as an update.
                await Navigation.PushAsync(new dentatsukun.Views.HealthDetailPage(itemData.hid, AppResources.Update));
            }
            catch (Exception ex)
            {
                var result = new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HealthcarePage.listView_ItemTapped()]");
                if (result == null)
                    await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
            }
        }

        private async void updateButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                var btn = (Button)sender;
                // Dims the button as tap feedback; full opacity returns once the push has
                // finished.
                btn.Opacity = 0.7;

                // An empty id with the Regist label opens the detail page for a new record, pushed
                // without animation.
                await Navigation.PushAsync(new HealthDetailPage("", AppResources.Regist), false);

                btn.Opacity = 1;
            }
            catch (Exception ex)
            {
                var result = new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HealthcarePage.registButton_Clicked()]");
                if (result == null)
                    await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
            }
        }

        #region Header icons tapped methods
        private async void OnHeaderLogo_Tapped(object sender)
        {
            // isMenuTapped is shared by every header handler, so only one header navigation runs
            // at a time; finally clears it even when navigation throws.
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Returns to the root page of the navigation stack.
                    await Navigation.PopToRootAsync();
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }
        private async void OnHomeIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Same behaviour as the header logo: pops back to the root page.
                    await Navigation.PopToRootAsync();
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        private async void OnBackIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;

                    // Pops only this page off the navigation stack.
                    await Navigation.PopAsync();
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        private async void OnNewsIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Pushes the notes list page on top of this one.
                    await Navigation.PushAsync(new NotesListPage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        private async void OnFaqIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Pushes the troubleshooting page.
                    await Navigation.PushAsync(new TroublePage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        private async void OnSettingIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Pushes the settings menu page.
                    await Navigation.PushAsync(new dentatsukun.Views.SettingMenuPage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }
        #endregion
    }
}
