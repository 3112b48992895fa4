/*
 * Shows every saved account except the current one and makes a tapped account the current one,
 * updating shared app settings before going back to the previous page. The constructor starts a
 * loading overlay and fills the current-account header. OnAppearing then builds the list, calling
 * the server once per other account to total its badges, and hides the overlay. A tap saves the
 * chosen account as current, sets the UI culture from its server's language, refreshes its
 * profile, badge total, wallpaper and auth token, and pops the page. All state lives in the shared
 * AppConfig; failures are logged through LogMessage, and a null log result brings up an offline
 * alert.
 */
using System;
using System.Collections.Generic;
using dentatsukun.Models;
using System.Globalization;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Threading;
using dentatsukun.Resx;
using dentatsukun.Interfaces;
using dentatsukun.Controls;
using dentatsukun.Datas;
using System.IO;
namespace dentatsukun.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountSwitchPage : ContentPage
    {
        /// <summary>
        /// Shared settings singleton; the other pages see changes made here, and config.Save()
        /// persists them.
        /// </summary>
        private AppConfig config = AppConfig.getInstance();
        /// <summary>
        /// Replaced with a new collection on every load, so setAccountList assigns it to the list
        /// view's ItemsSource again afterwards.
        /// </summary>
        public ObservableCollection<Account> accountList { get; set; }　= new ObservableCollection<Account>();
        /// <summary>
        /// Prefix of the wallpaper file name built in saveDefaultImage.
        /// </summary>
        string defaultimageStr = "default_image";
        private bool isMenuTapped = false;
        /// <summary>
        /// Set after the first offline alert and never cleared on this page. Handlers that check it
        /// show that alert at most once per page instance; updateBadgeTotal, getAccountInfo,
        /// DisplayLoading, saveDefaultImage and CancelButton_Clicked do not check it.
        /// </summary>
        private bool isDisplayedOfflineAlert = false;
        /// <summary>
        /// Spinner placed inside absoluteLayout; DisplayLoading adds that layout to the grid or
        /// removes it.
        /// </summary>
        private ActivityIndicator indicator = new ActivityIndicator();
        private AbsoluteLayout absoluteLayout = new AbsoluteLayout();
        /// <summary>
        /// Set at the end of the constructor and never cleared, so OnAppearing does not fill the
        /// header a second time.
        /// </summary>
        private bool isConstructed = false;

        // Use this for initialization
        public AccountSwitchPage()
        {
            // Must come first, because DisplayLoading and setCurrentAccount use the grid and
            // labels that the XAML creates.
            InitializeComponent();

            // Starts the overlay. DisplayLoading toggles, so the finally block in OnAppearing is
            // what turns it off again.
            DisplayLoading();
            setCurrentAccount();
            isConstructed = true;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                if (!isConstructed)
                    setCurrentAccount();
                // Runs synchronously and makes one home request per other account, so loading time
                // grows with the number of accounts.
                setAccountList();
                return;
            }
            catch (Exception e)
            {
                // Errors are logged only when a current account with a uid exists; otherwise they
                // are swallowed without any alert.
                if (config.currentAccount.uid != null)
                {
                    var log = new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountSwitch.AccountTapped()]");
                    // A null result from displayError is treated as no connection.
                    if (log == null)
                    {
                        if (!isDisplayedOfflineAlert)
                        {
                            DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                            isDisplayedOfflineAlert = true;
                        }
                    }
                }
            }
            finally
            {
                // Toggles only while the overlay is running, so it hides the one started by the
                // constructor. On later appearances the overlay is already off, and this leaves it
                // off.
                if (indicator.IsRunning)
                    DisplayLoading();
            }
        }
        private void setCurrentAccount()
        {
            try
            {
                // Fills the header from config.currentAccount, using the badge count stored by
                // setAccountList when this account was still in the list.
                accountListIcon.Source = ImageSource.FromResource("dentatsukun.img.account.png");
                Account account = config.currentAccount;
                currentOrgBelong.Text = account.org_belong;
                currentClassBelong.Text = account.class_belong;
                currentUserName.Text = account.user_name;
                // The badge shows only for a positive count: "3" shows "3", while "0", "" or null
                // leave the frame as the XAML sets it. Non-numeric text makes int.Parse throw,
                // which lands in the catch below.
                if (account.badge_num != "" && account.badge_num != null && int.Parse(account.badge_num) > 0)
                {
                    currentBadgeFrame.IsVisible = true;
                    currentBadgeLabel.Text = account.badge_num;
                }
            }
            catch (Exception e)
            {
                if (config.currentAccount.uid != null)
                {
                    var log_mes = new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountSwitchPage.setCurrentAccount()]");
                    if (log_mes == null)
                    {
                        if (!isDisplayedOfflineAlert)
                        {
                            DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                            isDisplayedOfflineAlert = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// async void with no await on its success path, so the file write and config.Save finish
        /// before the caller goes on. A null image changes nothing.
        /// </summary>
        private async void saveDefaultImage(byte[] image_data, Account account)
        {
            try
            {
                if (image_data != null)
                {
                    string fileName = defaultimageStr + "_" + account.server_address.Replace("https://", "") + "_" + account.uid;
                    string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), fileName);
                    File.WriteAllBytes(filePath, image_data);
                    // Writes to config.currentAccount, which the tap handler has already set to
                    // this account, and also to the matching entry in config.accountList below, so
                    // both copies point to the new file.
                    config.currentAccount.wallPaper.default_image = filePath;
                    config.currentAccount.wallPaper.default_saved = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    foreach (Account account_tmp in config.accountList)
                    {
                        if (account.uid == account_tmp.uid && account.server_address == account_tmp.server_address)
                        {
                            account_tmp.wallPaper.default_image = filePath;
                            account_tmp.wallPaper.default_saved = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                    }
                    config.Save();
                }
            }
            catch (Exception e)
            {
                var log_mes = new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountSwitch.saveDefaultImage()]");
                if (log_mes == null)
                    await Application.Current.MainPage.DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
            }
        }
        /// <summary>
        /// Returns null when the current account has no CSRF token or when the request fails. The
        /// stored default_saved time of the wallpaper is sent with the request.
        /// </summary>
        private byte[] getHomeImageData()
        {
            try
            {
                ApiClient apiClient = ApiClient.GetInstance(config.currentAccount.server_address, config.currentAccount.uid);
                if (apiClient.existCsrfToken)
                {
                    return apiClient.getHomeImage(config.currentAccount.wallPaper.default_saved);
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                var log_mes = new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountSwitch.getHomeImage()]");
                if (log_mes == null)
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
            }
            return null;
        }
        /// <summary>
        /// Rebuilds the list from config.accountList, leaving out the current account by server
        /// address and uid.
        /// </summary>
        private void setAccountList()
        {
            try
            {
                accountList = new ObservableCollection<Account>();
                if (config.accountList != null)
                {
                    foreach (var account in config.accountList)
                    {
                        // 選択中以外のアカウントを表示
                        if (account.server_address != config.currentAccount.server_address || account.uid != config.currentAccount.uid)
                        {
                            try
                            {
                                // A null home result (no token, or an error) keeps the stored
                                // badge_num and still lists the account.
                                HomeResult homeResult = getHome(account);
                                int badge_total = 0;
                                if (homeResult != null)
                                {
                                    if (homeResult.allow_functions != null)
                                    {
                                        foreach (var allow_function in homeResult.allow_functions)
                                        {
                                            // Each non-empty label is parsed as an integer and
                                            // added up. For example, labels "2", "", "5" give a
                                            // badge total of 7. A null label counts as none.
                                            if (allow_function.label != "" && allow_function.label != null)
                                                badge_total += int.Parse(allow_function.label);
                                        }
                                    }
                                    // Stored on the shared account object, so setCurrentAccount
                                    // shows this count once the account becomes current.
                                    account.badge_num = badge_total.ToString();
                                }
                                accountList.Add(account);
                                // The section title appears only once at least one account is
                                // listed; with none it stays as the XAML sets it.
                                accountSwitchTitleParts.IsVisible = true;
                            }
                            catch (Exception e)
                            {
                                var log_mes = new LogMessage().displayError(e, "https://test.sample-server.example", "u0000000", "[ERR:AccountSwitchPage.setAccountList().getHome()]");
                                if (log_mes == null)
                                {
                                    if (!isDisplayedOfflineAlert)
                                    {
                                        DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                                        isDisplayedOfflineAlert = true;
                                    }
                                }
                                // Only the account that failed is left out; the others are
                                // still listed.
                                continue;
                            }
                        }
                    }
                }
                // Assigned even when config.accountList is null, so the view then shows an empty
                // list.
                accountListView.ItemsSource = accountList;
            }
            catch (Exception e)
            {
                if (config.currentAccount.uid != null)
                {
                    var log_mes = new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountSwitchPage.setAccountList()]");
                    if (log_mes == null)
                    {
                        if (!isDisplayedOfflineAlert)
                        {
                            DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                            isDisplayedOfflineAlert = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Works only when the account has a CSRF token and the result type is "success". It stores
        /// a new auth token and the change time only when the token differs from auth_token_old. A
        /// null result or a missing server entry throws and is logged as a login error.
        /// </summary>
        private void refreshPassword(string auth_token_old, Account account)
        {
            try
            {
                ApiClient apiClient = ApiClient.GetInstance(account.server_address, account.uid);
                if (apiClient.existCsrfToken)
                {
                    RefleshPasswordResult result = apiClient.refreshPassword();
                    if (result.Type == "success")
                    {
                        Server server = new Server();
                        if (result.auth_token != null)
                        {
                            if (result.auth_token != auth_token_old)
                            {
                                // The new Server from above is replaced by the stored entry, so
                                // only auth_token and last_password_change change. Writing it back
                                // below keeps the update whether Server is a class or a struct.
                                server = config.serverDic2[account.server_address];
                                server.auth_token = result.auth_token;
                                server.last_password_change = System.DateTime.Now;
                                config.serverDic2[account.server_address] = server;
                                config.Save();
                            }
                        }
                        else
                        {
                            new LogMessage().displayLoginError(new Exception(), "[ERR:AccountSwitch.refreshPassword().\"result.auth_token == null\"]");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                var log_mes = new LogMessage().displayLoginError(e, "[ERR:AccountSwitch.refreshPassword()]");
                if (log_mes == null)
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
            }
        }

        /// <summary>
        /// Returns the home result whatever its Type is, and null when there is no CSRF token or
        /// the call fails. On "success" it copies a changed auth token into config.serverDic2 and
        /// saves.
        /// </summary>
        private HomeResult getHome(Account account)
        {
            try
            {
                ApiClient apiClient = ApiClient.GetInstance(account.server_address, account.uid);
                if (apiClient.existCsrfToken)
                {
                    HomeResult homeResult = apiClient.getHome();
                    if (homeResult.Type == "success")
                    {
                        // Indexing config.serverDic2 throws when the server has no entry; the
                        // catch below then returns null.
                        if (config.serverDic2[account.server_address].auth_token != homeResult.auth_token)
                        {
                            Server server = config.serverDic2[account.server_address];
                            server.auth_token = homeResult.auth_token;
                            server.last_password_change = System.DateTime.Now;
                            config.serverDic2[account.server_address] = server;
                            config.Save();
                        }
                    }
                    return homeResult;
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                if (config.currentAccount.uid != null)
                {
                    var log_mes = new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountSwitchPage.getHome()]");
                    if (log_mes == null)
                    {
                        if (!isDisplayedOfflineAlert)
                        {
                            DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                            isDisplayedOfflineAlert = true;
                        }
                    }
                }
                return null;
            }
        }
        private void updateBadgeTotal()
        {
            try
            {
                int badgeTotal = 0;
                if (config.serverBadgeDic.Count > 0)
                {
                    foreach (var serverBadge in config.serverBadgeDic)
                    {
                        if (!serverBadge.Key.Contains("https://") && serverBadge.Value != null)
                            badgeTotal += int.Parse(serverBadge.Value);
                    }
                }
                ApiClient apiClient = ApiClient.GetInstance(config.currentAccount.server_address, config.currentAccount.uid);
                if (apiClient.existCsrfToken)
                {
                    apiClient.updateBadgeTotal(badgeTotal.ToString());
                }
            }
            catch (Exception e)
            {
                if (config.currentAccount.uid != null)
                {
                    var log_mes = new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountSwitchPage.updateBadgeTotal()]");
                    if (log_mes == null)
                    {
                        DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }
        /// <summary>
        /// Toggle: a call while the overlay is running hides it, and any other call shows it, so
        /// calls must come in start/stop pairs.
        /// </summary>
        private void DisplayLoading()
        {
            try
            {
                if (indicator.IsRunning)
                {
                    indicator.IsRunning = false;
                    indicator.IsVisible = false;
                    grid.Children.Remove(absoluteLayout);
                }
                else
                {
                    AbsoluteLayout.SetLayoutFlags(indicator, AbsoluteLayoutFlags.PositionProportional);
                    // Centred by proportional position (0.5, 0.5) with a fixed 60×60 size.
                    AbsoluteLayout.SetLayoutBounds(indicator, new Rectangle(.5, .5, 60, 60));
                    // Half-transparent black box behind a nearly opaque white spinner.
                    indicator.BackgroundColor = Color.FromRgba(0, 0, 0, .5);
                    indicator.Color = Color.FromRgba(255, 255, 255, .9);
                    absoluteLayout.Children.Add(indicator);
                    grid.Children.Add(absoluteLayout);
                    indicator.IsRunning = true;
                    indicator.IsVisible = true;
                }
            }
            catch (Exception e)
            {
                if (config.currentAccount.uid != null)
                {
                    var log_mes = new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountSwitchPage.DisplayLoading()]");
                    if (log_mes == null)
                        DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }
        /// <summary>
        /// On a "success" result, copies user name, organisation and class into the current account
        /// and into every matching entry in config.accountList, then saves. A null result or any
        /// other type leaves both unchanged.
        /// </summary>
        private void getAccountInfo()
        {
            try
            {
                if (config.currentAccount != null)
                {
                    ApiClient apiClient = ApiClient.GetInstance(config.currentAccount.server_address, config.currentAccount.uid);
                    if (apiClient.existCsrfToken)
                    {
                        PersonalInfoResult result = apiClient.getAccountInfo();
                        if (result != null)
                        {
                            if (result.Type == "success")
                            {
                                config.currentAccount.user_name = result.user_info.user_name;
                                config.currentAccount.org_belong = result.user_info.org_belong;
                                config.currentAccount.class_belong = result.user_info.class_belong;
                                foreach (var account in config.accountList)
                                {
                                    if (account.server_address == config.currentAccount.server_address && account.uid == config.currentAccount.uid)
                                    {
                                        account.user_name = result.user_info.user_name;
                                        account.org_belong = result.user_info.org_belong;
                                        account.class_belong = result.user_info.class_belong;
                                    }
                                }
                                config.Save();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (config.currentAccount.uid != null)
                {
                    var log_mes = new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountSwitchPage.getAccountInfo()]");
                    if (log_mes == null)
                    {
                        DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }

        /// <summary>
        /// The whole switch runs between the DisplayLoading call below and the one in finally, so
        /// the overlay is hidden on success, on error and on the early return.
        /// </summary>
        async void OnAccountListItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                DisplayLoading();
                // Returning here still runs finally, which turns the overlay off again.
                if (e == null) return;
                Account account = (Account)e.Item;

                // Awaited, so nothing changes until the user closes the confirmation.
                await DisplayAlert(AppResources.Account_switching, AppResources.Switched_account + "：" + account.user_name, "OK");
                // A different server makes the cached home result stale. The same-server flag is
                // cleared on every switch, so HomePage fetches the chosen account's menu, news and
                // banners again: accounts on one server can have different functions.
                if (config.currentAccount.server_address != account.server_address)
                {
                    config.homeResult = null;
                }
                config.isSameServer = false;
                ApiClient apiClient = ApiClient.GetInstance(account.server_address, account.uid);
                // When the chosen account has a CSRF token, the cached home result is cleared even
                // for the same server.
                if (apiClient.existCsrfToken)
                {
                    config.homeResult = null;
                }
                // Must be set before the calls below, because getAccountInfo, updateBadgeTotal,
                // getHomeImageData and saveDefaultImage all read config.currentAccount.
                config.currentAccount = account;
                config.needUpdateAttendanceDateList = true;
                config.Save();

                // A server missing from config.serverDic2 throws here, after the switch has
                // already been saved; the catch then logs it and the page stays open.
                string lang = config.serverDic2[account.server_address].lang;
                string culture = "";
                // "pt" maps to "pt-BR" and "tl" to "fil-PH"; "ja" and "en" are used as they are.
                // Any other value leaves culture as "", which CultureInfo treats as the invariant
                // culture.
                switch (lang)
                {
                    case "ja":
                        culture = lang;
                        break;
                    case "en":
                        culture = lang;
                        break;
                    case "pt":
                        culture = "pt-BR";
                        break;
                    case "tl":
                        culture = "fil-PH";
                        break;
                }

                CultureInfo ci = new CultureInfo(culture);
                AppResources.Culture = ci; // set the RESX for resource localization
                DependencyService.Get<ILocalize>().SetLocale(ci); // set the Thread for locale-aware methods
                getAccountInfo();
                updateBadgeTotal();
                // The image is fetched before the token refresh, and refreshPassword gets the
                // token stored before it runs, so it can tell whether the token changed.
                byte[] image_data = getHomeImageData();
                refreshPassword(config.serverDic2[account.server_address].auth_token, account);
                saveDefaultImage(image_data, account);
                // Returns to the previous page only after every step above has finished without
                // throwing.
                await Navigation.PopAsync();
            }
            catch (Exception e2)
            {
                if (config.currentAccount.uid != null)
                {
                    var log_mes = new LogMessage().displayError(e2, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountSwitchPage.OnAccountListItemTapped()]");
                    if (log_mes == null)
                    {
                        if (!isDisplayedOfflineAlert)
                        {
                            await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                            isDisplayedOfflineAlert = true;
                        }
                    }
                }
                return;
            }
            finally
            {
                DisplayLoading();
            }
        }

        /// <summary>
        /// Goes back without changing any settings. The button is dimmed as tap feedback, and
        /// PopAsync is not awaited.
        /// </summary>
        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                ((Button)sender).Opacity = 0.7;
                Navigation.PopAsync();
            }
            catch (Exception e2)
            {
                var log_mes = new LogMessage().displayError(e2, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountSwitchPage.CancelButton_Clicked()]");
                if (log_mes == null)
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
            }
        }
    }
}
