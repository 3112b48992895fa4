/*
 * Shows the server's FAQ content in a WebView and offers a header menu plus a confirmation before
 * opening an external account page. The constructor starts the loading spinner, builds the header
 * text from the current account and wires the header commands. OnAppearing then calls initApi to
 * set the api field, which getFaqHtml and getFaqCss both read, so that order must hold. setWebView
 * joins the fetched HTML and CSS into one document and loads it, and the finally block removes the
 * spinner. The navigation handlers share isMenuTapped, so only one navigation runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dentatsukun.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TroublePage : TemplatePage.CommonTemplatePage
    {
        #region グローバル変数
        AppConfig config = AppConfig.getInstance();
        /// <summary>
        /// Stays null until initApi succeeds. If it is still null, the FAQ getters throw, log the
        /// error in their own catch blocks and return null.
        /// </summary>
        private Datas.ApiClient api;
        /// <summary>
        /// Set while a navigation await is pending so that repeat taps return early. Each handler
        /// resets it in a finally block, so a failed navigation does not lock the header.
        /// </summary>
        private bool isMenuTapped;
        /// <summary>
        /// The indicator and the layout are created once and reused. DisplayLoading shows or hides
        /// the spinner by adding absoluteLayout to grid or removing it.
        /// </summary>
        ActivityIndicator indicator = new ActivityIndicator(); //クルクル表示用
        AbsoluteLayout absoluteLayout = new AbsoluteLayout(); //クルクル表示用
        #endregion

        //コンストラクタ
        public TroublePage()
        {
            InitializeComponent();
            // The indicator is not running yet, so this call takes the show branch. The spinner
            // then stays visible until OnAppearing's finally block turns it off.
            DisplayLoading();
            this.CurrentAccount = config.currentAccount.org_belong + "　" + config.currentAccount.class_belong + "\r\n" + config.currentAccount.user_name;
            this.PageTitle = Resx.AppResources.FAQ;
            this.PageTitleColor = Color.FromHex(ThemeConfig.mainColor);
            // These commands are properties of the base template page. The FAQ command points at
            // an empty handler because this is already the FAQ page.
            OnBackIconTapped = new Command(OnBackIcon_Tapped);
            OnNewsIconTapped = new Command(OnNewsIcon_Tapped);
            OnSettingIconTapped = new Command(OnSettingIcon_Tapped);
            OnFaqIconTapped = new Command(OnFaqIcon_Tapped);
            OnHeaderLogoTapped = new Command(OnHeaderLogo_Tapped);

            // Embedded resources are looked up by their manifest name. Renaming or moving the
            // image files breaks these lookups.
            lineLogoImage.Source = ImageSource.FromResource("dentatsukun.img.LINE_Brand_icon.png");
            lineNameImage.Source = ImageSource.FromResource("dentatsukun.img.line_twoline.png");

        }

        #region Overrideメソッド
        /// <summary>
        /// This is async void because it overrides a lifecycle method. The only await is the
        /// offline alert in the catch block.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Must run before setWebView, because the FAQ getters dereference api.
                initApi();
                setWebView();
            }
            catch (Exception ex)
            {
                // The FAQ methods catch their own errors, so this mainly handles failures in the
                // account lookup. An offline alert is shown only when displayError returns null.
                var result = new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:TrpublePage.OnAppearing()]");
                if (result == null)
                {
                    await DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
                return;
            }
            finally
            {
                // Runs after both a normal return and the early return in the catch, so the
                // spinner is always removed once the first appearance finishes. On a later
                // appearance the spinner is not running and stays off.
                if (indicator.IsRunning) DisplayLoading();
            }
        }
        #endregion


        #region メソッド

        //Apiクライアントを初期化
        private void initApi()
        {
            try
            {
                // If this throws, the assignment does not happen and api keeps its earlier value.
                // The method still returns normally, so OnAppearing goes on to setWebView.
                api = Datas.ApiClient.GetInstance(config.currentAccount.server_address, config.currentAccount.uid);
            }
            catch (Exception ex)
            {
                var result = new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:TroublePage.initApi()]");

                if (result == null)
                {
                    // The alert is not awaited. The method returns at once while the dialog is
                    // still on screen.
                    _ = DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    return;
                }
            }
        }

        //FAQ HTMLの取得
        public string getFaqHtml()
        {
            try
            {
                // Fetches only when the client holds a CSRF token. Otherwise it returns null,
                // which setWebView treats as nothing to show.
                if (api.existCsrfToken)
                {
                    return api.getFaq();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                var result = new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:TroublePage.getFaqHtml()]");
                if (result == null)
                {
                    _ = DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
                return null;
            }
        }

        //FAQ CSSの取得
        public string getFaqCss()
        {
            try
            {
                if (api.existCsrfToken)
                {
                    // Returns null when there is no token or the request fails. setWebView still
                    // builds the page with an empty style block in that case.
                    return api.getFaqCss();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                var result = new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:TroublePage.getFaqHtml()]");

                if (result == null)
                {
                    _ = DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
                return null;
            }
        }

        //WebView設定
        private void setWebView()
        {
            try
            {
                // Both requests run before the null check, so the CSS is fetched even when there
                // is no HTML.
                string html = getFaqHtml();
                string css = getFaqCss();
                if (html == null) { return; }
                bool containsEmment = false;
                // Text that already contains paragraph or break tags is treated as formatted.
                // Otherwise each newline becomes a break, so "Q1\nA1" becomes "Q1<br>A1".
                if (html.Contains("<p>") || html.Contains("<br>"))
                {
                    containsEmment = true;
                }
                if (!containsEmment)
                {
                    html = html.Replace("\n", "<br>");
                }
                // String concatenation treats a null css as empty, so a missing stylesheet gives
                // "<style></style>".
                string setCss = "<style>" + css + "</style>";

                // The viewport meta tag makes the page lay out at the device width without initial
                // zoom.
                string faqHtml = "<html><head><meta name='viewport' content='width = device-width,initial-scale = 1'>" + setCss
                    + "</head><body>" + html + "</body></html>";
                // HTMLの文字数に合わせて縦幅を決定
                int inputCount = faqHtml.Length;
                // The height equals the character count of the whole document, CSS and markup
                // included. A 2,000-character document therefore requests a height of 2000 units.
                webView.HeightRequest = inputCount;

                // Web表示
                webView.Source = new HtmlWebViewSource
                {
                    Html = faqHtml
                };
            }
            catch (Exception ex)
            {
                var result = new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:TroublePage.setWebView()]");
                if (result == null)
                {
                    _ = DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
            }
        }


        //ローディング
        private void DisplayLoading()
        {
            try
            {
                // Each call flips the state. The first call adds the overlay and the second
                // removes it, so calls must come in pairs.
                if (indicator.IsRunning)
                {
                    indicator.IsRunning = false;
                    indicator.IsVisible = false;
                    grid.Children.Remove(absoluteLayout);
                }
                else
                {
                    // PositionProportional makes 0.5 and 0.5 centre the spinner. Width and height
                    // stay fixed at 60 units.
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
                // Logs and alerts only when a uid is set. Otherwise the error is dropped silently.
                if (config.currentAccount.uid != null)
                {
                    var result = new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.DisplayLoading()]");
                    if (result == null)
                    {
                        _ = DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }

        #endregion

        #region イベント
        private async void OnHeaderLogo_Tapped(object sender)
        {
            // Returns at once while another navigation from this page is still awaiting.
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Returns to the first page on the navigation stack.
                    await Navigation.PopToRootAsync();
                }
            }
            finally
            {

                isMenuTapped = false;
            }
        }

        /// <summary>
        /// Behaves the same way as the header logo handler and goes back to the root page.
        /// </summary>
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

        private async void OnBackIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Goes back one page on the navigation stack.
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
                    // Each tap pushes a new NotesListPage instance.
                    await Navigation.PushAsync(new NotesListPage());
                }
            }
            finally
            {

                isMenuTapped = false;
            }
        }

        //(現在の画面)
        private void OnFaqIcon_Tapped(object sender)
        {
        }

        private async void OnSettingIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Each tap pushes a new SettingMenuPage. This handler uses the same guard as
                    // the other menu handlers.
                    await Navigation.PushAsync(new SettingMenuPage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        /// <summary>
        /// Not guarded by isMenuTapped, so repeat taps can open more than one confirmation dialog.
        /// </summary>
        private async void OnLineStackTapped(object sender, EventArgs e)
        {
            try
            {
                // With both accept and cancel labels given, DisplayAlert returns true only when
                // the user taps OK.
                bool answer = await DisplayAlert(Resx.AppResources.Jump_Page, "公式LINEアカウントに移動します", "OK", Resx.AppResources.Cancel);
                if (answer == true)
                {
                    // Launcher hands the URI to the system, so the page opens outside the app.
                    await Launcher.OpenAsync(new Uri("https://liff.line.me/YOUR_LIFF_ID/?accountId=dentatsukun"));
                }
            }
            catch (Exception ex)
            {
                // Checks that currentAccount is not null before reading its fields, which the
                // other catch blocks do not do.
                if (config.currentAccount != null)
                {
                    var result = new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:LoginPage.OnLineStackTapped()]");
                    if (result == null)
                    {
                        await DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                        return;
                    }
                }
            }
            return;
        }
    }
    #endregion
}
