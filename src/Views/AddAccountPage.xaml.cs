/*
 * Shows a page that fetches a QR code image and a default password for the given account's server
 * and user, then displays both. The constructor stores the account, fills the shared header fields
 * and binds the header icon commands. Each time the page appears, it creates the API client and
 * then requests the QR code. The password request runs inside the same check on the client's CSRF
 * token. Errors go to LogMessage, and the offline alert is shown only when that call returns null.
 */
using dentatsukun.Datas;
using dentatsukun.Models;
using dentatsukun.Resx;
using System;
using CarouselView.FormsPlugin.Abstractions;
using System.IO;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Xamarin.Essentials;

namespace dentatsukun.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddAccountPage : TemplatePage.CommonTemplatePage
    {
        /// <summary>
        /// Singleton that supplies the current account, the device width and serverDic2, which is
        /// indexed by server address.
        /// </summary>
        AppConfig config = AppConfig.getInstance();
        /// <summary>
        /// Replaced by the constructor argument; its server_address and uid select the API client
        /// and the serverDic2 entry.
        /// </summary>
        private Account account { get; set; } = new Account();
        ApiClient api;
        string mailStr = "";
        bool isDisplayedOfflineAlert = false;
        /// <summary>
        /// Shared by every tap handler: it is set before a navigation is awaited and cleared in
        /// finally, so taps that arrive during navigation are dropped.
        /// </summary>
        private bool isMenuTapped;

        public AddAccountPage(Account account)
        {
            InitializeComponent();
            this.account = account;
            // Header text is org_belong and class_belong joined by a full-width space, followed by
            // CRLF and user_name.
            CurrentAccount = config.currentAccount.org_belong + "　" + config.currentAccount.class_belong + "\r\n" + config.currentAccount.user_name;
            PageTitle = AppResources.Add_Device;
            PageTitleColor = Color.FromHex(ThemeConfig.mainColor);

            OnBackIconTapped = new Command(OnBackIcon_Tapped);
            OnNewsIconTapped = new Command(OnNewsIcon_Tapped);
            OnSettingIconTapped = new Command(OnSettingIcon_Tapped);
            OnFaqIconTapped = new Command(OnFaqIcon_Tapped);
            OnHeaderLogoTapped = new Command(OnHeaderLogo_Tapped);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // initApi must run before getQrcode, which reads api. If creation throws, api keeps
            // its earlier value (null on first appearance), and the exception that follows is
            // caught in getQrcode.
            initApi();
            getQrcode(account.server_address, account.uid, config.serverDic2[account.server_address].auth_token);
        }

        private void initApi()
        {
            try
            {
                api = ApiClient.GetInstance(account.server_address, account.uid);
            }
            catch (Exception e)
            {
                // The offline alert appears only when displayError returns null.
                if (new LogMessage().displayError(e, account.server_address, account.uid, "[ERR:AddAccountPage.initApi()]") == null)
                {
                    Application.Current.MainPage.DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }

        // QRコードの取得
        private void getQrcode(string serverAddress, string uid, string auth_token)
        {
            try
            {
                // Without a CSRF token, neither the image nor the password is set.
                if (api.existCsrfToken)
                {
                    byte[] qrcodeByte = api.getQrcode();
                    if (qrcodeByte != null)
                    {
                        ImageSource qrcodeImageSource = null;

                        // The factory opens a fresh MemoryStream over the same bytes each time the
                        // image is loaded, so the source can be read more than once.
                        qrcodeImageSource = ImageSource.FromStream(() => new MemoryStream(qrcodeByte));

                        // A square at 80% of the device width, e.g. 375 gives 300 by 300;
                        // AspectFit keeps the whole code visible.
                        QRImage.WidthRequest = config.deviceWidth * 0.8;
                        QRImage.HeightRequest = config.deviceWidth * 0.8;
                        QRImage.Aspect = Aspect.AspectFit;
                        QRImage.Source = qrcodeImageSource;
                    }
                    passwordLabel.CharacterSpacing  = 1;
                    // The password is requested even when no image bytes came back.
                    passwordLabel.Text = getDefaultPassword(account.server_address, account.uid, config.serverDic2[account.server_address].auth_token);
                }
            }
            catch (Exception e)
            {
                if (new LogMessage().displayLoginError(e, "[ERR:AddAccountPage.getQrcode()]") == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }

        private string getDefaultPassword(string serverAddress, string uid, string auth_token)
        {
            try
            {
                if (api.existCsrfToken)
                {
                    Invite invite = api.getDefaultPassword();
                    if (invite != null)
                    {
                        // Only the "success" type yields the password. Any other type shows the
                        // server's message, leaves the page and returns null, so the label stays
                        // empty.
                        if (invite.type == "success")
                        {
                            return invite.default_password;
                        }
                        else
                        {
                            DisplayAlert(AppResources.Failed_to_Add_Device, invite.message, "OK");
                            // Neither the alert nor the pop is awaited, so the method returns
                            // before either finishes.
                            Navigation.PopAsync();
                            return null;
                        }
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                if (new LogMessage().displayLoginError(e, "[ERR:AddAccountPage.getDefaultPassword()]") == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
                return null;
            }
        }

        // メニュー関連
        async void OnHeaderLogo_Tapped(object sender)
        {
            // Taps are dropped while another navigation is in progress. The finally clears the
            // flag even if the navigation throws.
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
        /// Same guarded pattern as the header logo; it returns to the root page.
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

        async void OnBackIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Leaves this page and returns to the previous one.
                    await Navigation.PopAsync();
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }
        async void OnNewsIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Each tap that passes the guard pushes a new instance of the target page.
                    await Navigation.PushAsync(new NotesListPage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }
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
