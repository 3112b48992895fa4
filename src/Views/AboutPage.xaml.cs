/*
 * Builds the About screen: the constructor shows a centred loading spinner, puts the current
 * account's organisation, class and user name in the header, and binds the header icon commands to
 * navigation handlers. When the page appears, setView fills in the logo, the app version and the
 * release details fetched through ApiClient, and OnAppearing's finally block then hides the
 * spinner. Errors are passed to LogMessage.displayError, and an offline alert is shown when it
 * returns null. The navigation handlers share isMenuTapped so that only one navigation runs at a
 * time.
 */
using System;
using System.Collections.Generic;
using dentatsukun.Views;
using Xamarin.Forms;
using dentatsukun.Datas;
using dentatsukun.Controls;
using Xamarin.Forms.PlatformConfiguration;

using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Essentials;

namespace dentatsukun.Views
{
    public partial class AboutPage : TemplatePage.CommonTemplatePage
    {
        #region private

        /// <summary>
        /// Shared AppConfig instance; its currentAccount supplies the header name and the server
        /// address and uid for every API call and error log.
        /// </summary>
        AppConfig config = AppConfig.getInstance();

        /// <summary>
        /// api呼出し共通用
        /// </summary>
        private ApiClient api;
        /// <summary>
        /// Website taken from the release info; it stays empty until setView succeeds, and
        /// OnUrlTapped opens whatever it holds.
        /// </summary>
        private string url = "";
        private ActivityIndicator indicator = new ActivityIndicator();
        /// <summary>
        /// The spinner sits inside this layout, which DisplayLoading adds to and removes from grid
        /// as one overlay.
        /// </summary>
        private AbsoluteLayout absoluteLayout = new AbsoluteLayout();
        /// <summary>
        /// Set once the offline alert has been shown from setView or getReleaseInfo; nothing here
        /// clears it, so later failures on the same page raise no further alert.
        /// </summary>
        private bool isDisplayedOfflineAlert = false;
        /// <summary>
        /// True while a header-icon navigation is awaited, so extra taps are ignored until it
        /// finishes.
        /// </summary>
        private bool isMenuTapped = false;

        #endregion

        #region public

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AboutPage()
        {
            InitializeComponent();
            // The spinner is not running yet, so this toggle shows it; OnAppearing hides it again
            // after setView.
            DisplayLoading();

            // アカウント名取得
            Models.Account account = config.currentAccount;
            // Organisation and class are separated by a full-width space, and the user name goes
            // on a second line.
            string userName = account.org_belong + "　" + account.class_belong + "\r\n" + account.user_name;
            CurrentAccount = userName;

            // 各設定
            PageTitle = Resx.AppResources.About;
            PageTitleColor = Xamarin.Forms.Color.FromHex(ThemeConfig.mainColor);
            this.OnBackIconTapped = new Command(this.OnBackIcon_Tapped);
            this.OnNewsIconTapped = new Command(this.OnNewsIcon_Tapped);
            this.OnSettingIconTapped = new Command(this.OnSettingIcon_Tapped);
            this.OnFaqIconTapped = new Command(this.OnFaqIcon_Tapped);
            this.OnHeaderLogoTapped = new Command(this.OnHeaderLogo_Tapped);

        }

        #endregion

        #region overrides

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                setView();

            }
            catch (Exception ex)
            {
                if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AboutPage.OnAppearing()]") == null)
                {
                    await DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    return;
                }
            }
            finally
            {
                // The constructor started the spinner, so this hides it after setView; the check
                // stops a page that appears again from toggling the spinner back on.
                if (indicator.IsRunning)
                {

                    DisplayLoading();

                }

            }

        }

        #endregion

        #region private method

        /// <summary>
        /// くるくるの表示制御
        /// </summary>
        private void DisplayLoading()
        {
            try
            {
                // Works as a toggle: a running spinner is stopped and its overlay removed,
                // otherwise it is laid out and shown.
                if (indicator.IsRunning)
                {
                    indicator.IsRunning = false;
                    indicator.IsVisible = false;
                    grid.Children.Remove(this.absoluteLayout);

                }
                else
                { 
                    // くるくる 位置
                    AbsoluteLayout.SetLayoutFlags(indicator, AbsoluteLayoutFlags.PositionProportional);
                    // PositionProportional scales only the position, so 0.5, 0.5 centres the
                    // spinner while 60 by 60 stays an absolute size.
                    AbsoluteLayout.SetLayoutBounds(indicator, new Rectangle(0.5, 0.5, 60, 60));

                    // くるくる 色設定
                    indicator.BackgroundColor = Xamarin.Forms.Color.FromRgba(0, 0, 0, 0.5);
                    // A white spinner on a half-transparent black square, so it stays visible over
                    // any page content.
                    indicator.Color = Xamarin.Forms.Color.FromRgba(255, 255, 255, 0.9);
                    this.absoluteLayout.Children.Add(indicator);

                    // The overlay is added to grid last so it sits above the page content.
                    this.grid.Children.Add(this.absoluteLayout);
                    indicator.IsRunning = true;
                    indicator.IsVisible = true;

                }

            }
            catch (Exception ex)
            {
                // Logged only when a uid exists; the alert is not awaited because this method is
                // synchronous.
                if (config.currentAccount.uid != null && new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AboutPage.DisplayLoading()]") == null)
                {
                    DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    return;
                }
            }

        }

        /// <summary>
        /// 画面表示
        /// </summary>
        private async void setView()
        {
            try
            {
                //アプリアイコンを表示
                logoImage.Source = ImageSource.FromResource("dentatsukun.img.dentatsu_icon.png");
                logoImage.WidthRequest = 100;
                logoImage.HeightRequest = 100;

                //バージョン情報
                appVer.Text = ConstantsValues.AppVersion + "(build " + VersionTracking.CurrentBuild + ")";

                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    appVer.Text = ConstantsValues.AppVersion + "(build " + VersionTracking.CurrentVersion + ")";

                }

                // getReleaseInfo returns null when there is no CSRF token, when the reply is not a
                // success, or when it throws; the next line then throws NullReferenceException,
                // which goes to the catch below and leaves url and the remaining labels unset.
                Models.ReleaseInfoResult releaseInfo = getReleaseInfo();
                apiVer.Text = releaseInfo.release_info.api_version;
                webSite.Text = releaseInfo.release_info.website;
                url = releaseInfo.release_info.website;
                developer.Text = releaseInfo.release_info.developer;
                copyright.Text = releaseInfo.release_info.copyright;

            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null && new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AboutPage.OnAccountListItemTapped()]") == null)
                {
                    // The flag is shared with getReleaseInfo, so a failure in both shows the alert
                    // only once.
                    if (!this.isDisplayedOfflineAlert)
                    {
                        await DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                        this.isDisplayedOfflineAlert = true;

                    }

                }

            }

        }
        /// <summary>
        /// aboutのバージョン情報を取得
        /// </summary>
        /// <returns></returns>
        private Models.ReleaseInfoResult getReleaseInfo()
        {
            try
            {
                // The client is chosen by the current account's server address and uid; the
                // request is only sent when it already holds a CSRF token.
                this.api = ApiClient.GetInstance(config.currentAccount.server_address, config.currentAccount.uid);
                if (this.api.existCsrfToken)
                {
                    Models.ReleaseInfoResult results = this.api.getReleaseInfo();
                    // Any Type other than "success" shows the server's message and returns to the
                    // root page; PopToRootAsync is not awaited, so null is returned at once.
                    if (results.Type == "success")
                    {
                        return results;

                    }
                    else
                    {
                        DisplayAlert(results.Type, results.Message, "OK");
                        Navigation.PopToRootAsync();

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
                if (config.currentAccount.uid != null && new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AboutPage.getReleaseInfo()]") == null)
                {

                    if (!this.isDisplayedOfflineAlert)
                    {
                        DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                        this.isDisplayedOfflineAlert = true;

                    }

                }

                // Every failure path returns null, which setView then meets as an exception.
                return null;
            }

        }

        private async void OnUrlTapped(object sender, EventArgs args)
        {
            try
            {
                // Asks before leaving the app; if url is still empty, new Uri throws
                // UriFormatException, which the catch below handles.
                if (await DisplayAlert(Resx.AppResources.Jump_Page, url + "を開きます", "OK", Resx.AppResources.Cancel))
                {
                    await Launcher.OpenAsync(new System.Uri(url));

                }

            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null && new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AboutPage.OnUrlTapped()]") == null)
                {
                    await DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    return;

                }

            }

        }

        /// <summary>
        /// Each header handler works the same way: it returns if a navigation is running, sets
        /// isMenuTapped, awaits the navigation, and clears the flag in finally, even when the
        /// navigation throws.
        /// </summary>
        private async void OnHeaderLogo_Tapped(object sender)
        {
            if (isMenuTapped) return;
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

        /// <summary>
        /// Same guard, going back to the root page.
        /// </summary>
        private async void OnHomeIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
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

        /// <summary>
        /// Same guard, popping only this page.
        /// </summary>
        private async void OnBackIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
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

        /// <summary>
        /// Same guard; a new NotesListPage is pushed on each accepted tap.
        /// </summary>
        private async void OnNewsIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!this.isMenuTapped)
                {
                    this.isMenuTapped = true;
                    await Navigation.PushAsync(new NotesListPage());

                }

            }
            finally
            {
                this.isMenuTapped = false;
            }

        }

        /// <summary>
        /// Same guard, pushing a new TroublePage.
        /// </summary>
        private async void OnFaqIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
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

        /// <summary>
        /// Same guard, pushing a new SettingMenuPage.
        /// </summary>
        private async void OnSettingIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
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

        #endregion



    }

}
