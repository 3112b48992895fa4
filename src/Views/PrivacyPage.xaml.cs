/*
 * Shows a privacy policy fetched from the server inside hybridWebView, under a header with
 * navigation buttons. The constructor shows a loading spinner and binds the header commands.
 * OnAppearing then creates the API client, fetches the policy HTML and CSS, and wraps them in a
 * full page for the web view; its finally block always removes the spinner. Mailto and tel links
 * clicked in the page are cancelled and passed to an email composer or the phone dialer instead.
 * Failures go to LogMessage.displayError, and a null result from it brings up an offline alert.
 */
using dentatsukun.Controls;
using dentatsukun.Datas;
using dentatsukun.Functions;
using dentatsukun.TemplatePage;
using dentatsukun.Resx;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Threading.Tasks;

namespace dentatsukun.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPage : CommonTemplatePage
    {
        /// <summary>
        /// Shared settings object that supplies the current account's server address, uid and
        /// display names, plus serverDic2, which is keyed by server address to pick the policy
        /// language.
        /// </summary>
        AppConfig config = AppConfig.getInstance();
        /// <summary>
        /// Stays null until initApi succeeds in OnAppearing; getPrivacyHtml and getPrivacyCss
        /// dereference it, so any exception there is caught and they return null.
        /// </summary>
        ApiClient api;
        /// <summary>
        /// Created once and reused, so each DisplayLoading call flips the same spinner between
        /// shown and hidden.
        /// </summary>
        ActivityIndicator indicator = new ActivityIndicator();
        AbsoluteLayout absoluteLayout = new AbsoluteLayout();
        /// <summary>
        /// Shared by the header handlers, so while one navigation is being awaited, taps on any of
        /// the other buttons are ignored too.
        /// </summary>
        bool isMenuTapped = false;   //メニューボタンが連打されて重なったら落ちる対策

        public PrivacyPage()
        {

            // Must run before DisplayLoading, which adds the spinner to the XAML-defined grid.
            InitializeComponent();

            // The spinner is not running yet, so this call adds and starts it; OnAppearing's
            // finally block makes the matching call that removes it.
            DisplayLoading();

            //現在ログインしているユーザー名・所属情報の表示
            CurrentAccount = config.currentAccount.org_belong + "　" + config.currentAccount.class_belong + "\r\n" + config.currentAccount.user_name;
            PageTitle = AppResources.Privacy_policy;
            PageTitleColor = Color.FromHex(ThemeConfig.mainColor);

            //各ボタンが押されたときの動作を割り当て /XAMLページ上ではよしなにボタン画像などをセットする
            OnBackIconTapped = new Command(OnBackIcon_Tapped);
            OnNewsIconTapped = new Command(OnNewsIcon_Tapped);
            OnSettingIconTapped = new Command(OnSettingIcon_Tapped);
            OnFaqIconTapped = new Command(OnFaqIcon_Tapped);
            OnHeaderLogoTapped = new Command(OnHeaderLogo_Tapped);
        }


        //API を初期化
        private void initApi()
        {
            try
            {
                // The client is bound to the current account's server address and uid; if this
                // throws, api keeps its earlier value, which is null on first use.
                api = ApiClient.GetInstance(config.currentAccount.server_address, config.currentAccount.uid);
            }
            catch (Exception e)
            {
                LogMessage logMessage = new LogMessage();
                // A null result from displayError is what brings up the offline alert; any other
                // result shows nothing more here.
                if (logMessage.displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:PrivacyPage.initApi()]") == null)
                {
                    //通信エラーが発生した場合
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }


        public string getPrivacyHtml()
        {
            try
            {
                // Without a CSRF token nothing is requested and null is returned; setWebView
                // treats that like a network error and leaves the web view as it is.
                if (api.existCsrfToken)
                {
                    // The language passed to the server comes from serverDic2, looked up by the
                    // current account's server address.
                    return api.getPrivacy(config.serverDic2[config.currentAccount.server_address].lang);
                }
                return null;
            }
            catch (Exception e)
            {
                LogMessage logMessage = new LogMessage();
                if (logMessage.displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:PrivacyPage.getPrivacyHtml()]") == null)
                {
                    //通信エラーが発生した場合
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
                return null;
            }
        }


        public string getPrivacyCss()
        {
            try
            {
                // Same token check as for the HTML; a null stylesheet ends up as an empty style
                // element in setWebView.
                if (api.existCsrfToken)
                {
                    return api.getPrivacyCss();
                }
                return null;
            }
            catch (Exception e)
            {
                LogMessage logMessage = new LogMessage();
                if (logMessage.displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:PrivacyPage.getPrivacyHtml()]") == null)
                {
                    //通信エラーが発生した場合
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
                return null;
            }
        }

        /// <summary>
        /// Attached to the web view's Navigating event in setWebView. It cancels only mailto and
        /// tel links so the web view does not load them; every other URL loads as usual.
        /// </summary>
        async void browser_Navigated(object sender, WebNavigatingEventArgs e)
        {
            string url;
            try
            {
                if (e.Url != null)
                {
                    // Contains matches anywhere in the URL, and Replace strips every occurrence;
                    // for example "mailto:abc" becomes "abc".
                    if (e.Url.Contains("mailto:"))
                    {
                        e.Cancel = true;
                        url = e.Url.Replace("mailto:", "");
                        List<string> s = new List<string>();
                        s.Add(url);
                        SendEmail sendEmail = new SendEmail();
                        // The recipient list holds the one stripped address, with a subject from
                        // resources and an empty body.
                        sendEmail.SendEmailTasK(AppResources.Inquiry_about_Dentatsukuns_privacy_policy, "", s);


                    }
                    else if (e.Url.Contains("tel:"))
                    {
                        e.Cancel = true;
                        // For example "tel:0123456789" becomes "0123456789" before it goes to the
                        // dialer.
                        url = e.Url.Replace("tel:", "");
                        PlacePhoneCall(url);
                    }
                }
            }
            catch (Exception er)
            {
                LogMessage logMessage = new LogMessage();
                if (logMessage.displayError(er, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:NotesDetailPage.browser_Navigated()]") == null)
                {
                    //通信エラーが発生した場合
                    await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }


        private void setWebView()
        {
            try
            {
                // Removing the handler before adding it keeps it attached only once, even though
                // OnAppearing calls this method each time the page shows.
                hybridWebView.Navigating -= browser_Navigated;
                hybridWebView.Navigating += browser_Navigated;

                var html = getPrivacyHtml();
                var privacyCss = getPrivacyCss();

                // On a null HTML result the method returns without setting Source, so the CSS
                // fetched above is not used.
                if (html == null)
                {
                    //通信エラーが発生した場合
                    return;
                }
                else
                {
                    bool existsPText = false;
                    // Detects plain text: if the HTML has neither "<p>" nor "<br>", newlines
                    // become "<br>" so line breaks still show; for example "a\nb" becomes
                    // "a<br>b".
                    if (html.Contains("<p>") || html.Contains("<br>"))
                    {
                        existsPText = true;
                    }
                    if (!existsPText)
                    {
                        html = html.Replace("\n", "<br>");
                    }
                }

                // A null stylesheet concatenates as an empty string, giving "<style></style>".
                var style = "<style>" + privacyCss + "</style>";

                // The viewport meta tag makes the page lay out at device width with no initial
                // zoom.
                string privacyHtml = "<html><head><meta name='viewport' content='width = device-width,initial-scale = 1'>" + style + "</head><body>" + html + "</body></html>";

                // The requested height follows the markup length rather than the rendered height;
                // for example a 2050-character page requests 2000.
                int heightRequest = privacyHtml.Length - 50;
                hybridWebView.HeightRequest = heightRequest;

                // The assembled page is loaded directly from the string rather than from a URL.
                hybridWebView.Source = new HtmlWebViewSource() { Html = privacyHtml };
            }
            catch (Exception e)
            {
                LogMessage logMessage = new LogMessage();
                if (logMessage.displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:PrivacyPage.setWebView()]") == null)
                {
                    //通信エラーが発生した場合
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }





        /// <summary>
        /// Opens the platform email composer with the given subject, body and recipients; both
        /// unsupported-device and other errors are swallowed, so the caller sees no failure.
        /// </summary>
        public async Task SendEmail(string subject, string body, List<string> recipients)
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = subject,
                    Body = body,
                    To = recipients
                };
                await Email.ComposeAsync(message);

            }
            catch (FeatureNotSupportedException ex)
            {
                // Email is not supported on this device
            }
            catch (Exception ex)
            {
                // Some other exception occurred
            }
        }

        /// <summary>
        /// Opens the dialer with the number; null, blank and unsupported cases are all swallowed,
        /// so the page stays where it is.
        /// </summary>
        private void PlacePhoneCall(string number)
        {
            try
            {
                PhoneDialer.Open(number);
            }
            catch (ArgumentNullException anEx)
            {
                // Number was null or white space
            }
            catch (FeatureNotSupportedException ex)
            {
                // Phone Dialer is not supported on this device.
            }
            catch (Exception ex)
            {
                // Other error has occurred.
            }
        }

        /// <summary>
        /// Toggles the spinner: when it is running, it is stopped, hidden and its layout removed
        /// from the grid; otherwise it is positioned, coloured, added and started.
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
                    //配置位置指定
                    AbsoluteLayout.SetLayoutFlags(indicator, AbsoluteLayoutFlags.PositionProportional);
                    // With PositionProportional, 0.5 and 0.5 centre the indicator, while 60 by 60
                    // is an absolute size in layout units.
                    AbsoluteLayout.SetLayoutBounds(indicator, new Rectangle(0.5, 0.5, 60, 60));

                    //配色
                    indicator.BackgroundColor = Color.FromRgba(0, 0, 0, 0.5);
                    indicator.Color = Color.FromRgba(255, 255, 255, 0.9);

                    //要素を格納する
                    absoluteLayout.Children.Add(indicator);

                    //ページに追加
                    grid.Children.Add(absoluteLayout);

                    // 稼働中インジケータを True
                    indicator.IsRunning = true;
                    indicator.IsVisible = true;
                }
            }
            catch (Exception e)
            {
                // An error is logged only when an account uid is set.
                if (config.currentAccount.uid != null)
                {
                    LogMessage logMessage = new LogMessage();
                    if (logMessage.displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.DisplayLoading()]") == null)
                    { 
                        //通信エラーが発生した場合
                        DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }


        /// <summary>
        /// Runs on every appearance, so the client and the policy are fetched again each time the
        /// user returns to this page.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                initApi();
                setWebView();



            }
            catch (Exception e)
            {
                LogMessage logMessage = new LogMessage();
                if (logMessage.displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:TrpublePage.OnAppearing()]") == null)
                {
                    //通信エラーが発生した場合
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
            finally
            {
                // Runs even when loading fails, so the spinner shown in the constructor is always
                // removed; on a later appearance it is not running and stays off.
                if (indicator.IsRunning) DisplayLoading();
            }
        }

        /// <summary>
        /// The early return skips taps while any navigation is in flight; the finally block clears
        /// the flag even when navigation throws, so later taps still work.
        /// </summary>
        private async void OnHeaderLogo_Tapped(Object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Pops back to the first page in the navigation stack.
                    await Navigation.PopToRootAsync();
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }
        /// <summary>
        /// Behaves the same as OnHeaderLogo_Tapped and returns to the root page.
        /// </summary>
        private async void OnHomeIcon_Tapped(Object sender)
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
        private async void OnBackIcon_Tapped(Object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Returns to the previous page in the stack.
                    await Navigation.PopAsync();
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }
        private async void OnNewsIcon_Tapped(Object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Each tap pushes a new instance of the page, not an existing one.
                    await Navigation.PushAsync(new NotesListPage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }
        private async void OnFaqIcon_Tapped(Object sender)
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
        private async void OnSettingIcon_Tapped(Object sender)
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
