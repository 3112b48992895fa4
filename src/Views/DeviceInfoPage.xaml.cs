/*
 * Shows the device and account details page: a partly masked device identifier, the last password
 * change time, and the device registration count against its maximum. Each time the page appears,
 * it first refreshes the counts from the server for the account passed to the constructor, then
 * fills the labels from that account and the shared AppConfig. Errors in each step are logged
 * through LogMessage, and a null result from logging is treated as being offline and shown as an
 * alert. The header icons navigate through handlers that share one busy flag, so overlapping taps
 * are ignored.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dentatsukun.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceInfoPage : TemplatePage.CommonTemplatePage
    {
        /// <summary>
        /// Shared by every navigation handler: while one navigation is awaited, taps on any header
        /// icon return at once, so a double tap cannot push two pages.
        /// </summary>
        private bool isMenuTapped = false;
        private AppConfig config = AppConfig.getInstance();
        ActivityIndicator indicator = new ActivityIndicator();
        private bool isDisplayedOfflineAlert = false;
        private AbsoluteLayout absoluteLayout = new AbsoluteLayout();
        /// <summary>
        /// Replaced by the constructor's argument; getAccountInfo writes the fetched counts into
        /// it, and setDeviceInfo reads them back.
        /// </summary>
        private Models.Account accountData { get; set; } = new Models.Account();

        public DeviceInfoPage(Models.Account account)
        {
            InitializeComponent();
            // The header names the app's current account from config, which can differ from the
            // account whose details this page shows; a full-width space separates organisation and
            // class, and the user name goes on a second line.
            CurrentAccount = config.currentAccount.org_belong + "　" + config.currentAccount.class_belong + "\r\n" + config.currentAccount.user_name;
            PageTitle = Resx.AppResources.Device_info;
            PageTitleColor = Color.FromHex(ThemeConfig.mainColor);

            accountData = account;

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
                // The counts must be fetched before setDeviceInfo reads them. Both calls catch
                // their own exceptions, so this handler only sees what is thrown outside their try
                // blocks, such as from their own error handling.
                getAccountInfo(accountData);

                setDeviceInfo();
            }
            catch (Exception exp)
            {
                //log
                var requestResult = new LogMessage().displayError(exp, config.currentAccount.server_address,
                                   config.currentAccount.uid, "[ERR:DeviceInfoPage.OnAppearing()]");
                // A null result from displayError is treated as a failed log request, meaning no
                // connection; the alert is not awaited.
                if (requestResult != null)
                {
                    return;
                }
                else
                {
                    DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    return;
                }
            }
        }

        void setDeviceInfo()
        {
            try
            {
                //端末識別番号
                var deviceId = config.device_id;
                // Masks the first half of the identifier, rounding down: a 10-character id shows 5
                // asterisks and its last 5 characters, an 11-character id shows 5 asterisks and
                // its last 6, and an empty id shows nothing.
                int maskLength = config.device_id.Length / 2;
                deviceToken.Text = new string('*', maskLength) + deviceId.Substring(maskLength);
                //一番最近输入的用户的密码更新时间。
                var last_update = config.serverDic2[accountData.server_address].last_password_change;
                // Reads the entry for the shown account's server, not the current account's; if
                // this lookup throws, the catch below also skips filling the count labels. The
                // date is formatted with the device's current culture.
                passwordUpdateTime.Text = config.serverDic2[accountData.server_address].last_password_change.ToString();
                // A time of 0:00:00 is shown as dashes, so a date with no time part does not
                // display.
                if (config.serverDic2[accountData.server_address].last_password_change.TimeOfDay == TimeSpan.Zero)
                {
                    passwordUpdateTime.Text = "-------";
                }

                //デバイス登録数
                if(accountData.device_count != null)
                {
                    deviceCount.Text = accountData.device_count;
                }
                if (accountData.max_device_count != null)
                {
                    maxDeviceCount.Text = accountData.max_device_count;
                }
            }
            catch (Exception exp)
            {
                //log
                if (config.currentAccount.uid != null)
                {
                    var requestResult = new LogMessage().displayError(exp, config.currentAccount.server_address,
                                   config.currentAccount.uid, "[ERR:DeviceInfoPage.setDeviceInfo()]");
                    if (requestResult == null)
                    {
                        DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Refreshes device_count and max_device_count in accountData from the server. Nothing
        /// happens unless the account is non-null and its ApiClient already holds a CSRF token. A
        /// failed result whose message mentions CSRF is retried once through another GetInstance
        /// call; a failed result with a null Message throws into the catch.
        /// </summary>
        void getAccountInfo(Models.Account account)   //获取在線帳戶信息的数据。
        {
            try
            {
                if (account != null)
                {
                    var apiClient = Datas.ApiClient.GetInstance(account.server_address, account.uid);

                    if (apiClient.existCsrfToken)
                    {
                        var personalResult = apiClient.getAccountInfo();

                        if (personalResult != null)
                        {
                            if (personalResult.Type == "success")
                            {
                                accountData.device_count = personalResult.user_info.device_count;
                                accountData.max_device_count = personalResult.user_info.max_device_count;
                            }
                            else if (personalResult.Message.Contains("CSRF"))
                            {
                                var pResult = Datas.ApiClient.GetInstance(account.server_address, account.uid).getAccountInfo();
                                if (pResult != null)
                                {
                                    if (pResult.Type == "success")
                                    {
                                        // The counts are copied into accountData, as on the first
                                        // call's success.
                                        accountData.device_count = pResult.user_info.device_count;
                                        accountData.max_device_count = pResult.user_info.max_device_count;
                                        // Only on the retry's success: if the shown account is the
                                        // current one, the stored current account is replaced by
                                        // the server's user_info before config is saved; the first
                                        // call's success path saves nothing.
                                        if (config.currentAccount.uid == account.uid)
                                        {
                                            config.currentAccount = pResult.user_info;
                                        }
                                        config.Save();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                //log
                if (config.currentAccount.uid != null)
                {
                    var requestResult = new LogMessage().displayError(exp, config.currentAccount.server_address,
                                   config.currentAccount.uid, "[ERR:DeviceInfoPage.getAccountInfo()]");
                    if (requestResult == null)
                    {
                        DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Each handler sets the shared flag before awaiting navigation and clears it in finally,
        /// so the flag is reset even when navigation throws.
        /// </summary>
        private async void OnHeaderLogo_Tapped(object sender)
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

        private async void OnHomeIcon_Tapped(object sender)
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
        /// Goes back one page, unlike the logo handler, which pops to the root.
        /// </summary>
        private async void OnBackIcon_Tapped(object sender)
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

        private async void OnNewsIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Each tap creates a new page instance to push.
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
