/*
 * Drives the login screen: it shows the logo, the app version and the last config save time, then
 * scans a QR code to get a server address and uid. Each scan fetches preset account data through
 * ApiClient.login1 and, on success, opens InitialSettingPage with that account. The page shares
 * the AppConfig singleton with other pages. It clears the cached home result on every appearance,
 * records the device size once, and can send the whole config as a debug log on a long press.
 * Errors go to LogMessage, and a null return from it brings up the offline alert.
 */
using System;

namespace dentatsukun.Views
{
    using Datas;
    using Models;

    using Newtonsoft.Json;

    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using ZXing.Mobile;
    using ZXing.Net.Mobile.Forms;

    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Process-wide AppConfig instance shared with other pages; every change made here is
        /// persisted through config.Save().
        /// </summary>
        private AppConfig config = AppConfig.getInstance();

        public LoginPage()
        {
            this.InitializeComponent();
            this.logoImage.Source = ImageSource.FromResource(ThemeConfig.logoImageStr);
            this.lineLogoImage.Source = ImageSource.FromResource("dentatsukun.img.LINE_Brand_icon.png");
            this.lineNameImage.Source = ImageSource.FromResource("dentatsukun.img.line_twoline.png");
        }

        /// <summary>
        /// Runs each time the page becomes visible, including on returns from scanner, setting or
        /// initial-setting pages. The header, version, footer and save-time block are therefore
        /// rebuilt on every appearance.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.setHeaderFooter();
            this.setParts();

            // メニュー画面へ遷移した際、読み込んだホーム情報を更新
            config.homeResult = null;
            // Persists the cleared homeResult so the next screen that needs home data has to load
            // it again instead of using a stale copy.
            config.Save();
        }

        /// <summary>
        /// Builds the dynamic parts of the page from config. The footer is revealed once an account
        /// uid exists, and the save-time block appears only when configSaveDateStr is set.
        /// </summary>
        private void setParts()
        {
            try
            {
                // アプリバージョンの表示
                this.versionLabel.Text = ConstantsValues.AppVersion;

                if (config.currentAccount.uid != null)
                {
                    this.footerStack.IsVisible = true;
                }

                // Cleared first because this runs on every OnAppearing; without it, each return to
                // the page would stack another title/value pair.
                this.configSaveStack.Children.Clear();
                if (config.configSaveDateStr != null)
                {
                    var titleLabel = new Controls.SecondaryLabel
                    {
                        Text = Resx.AppResources.Data_Saved_Time,
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    var valueLabel = new Controls.PressSecondaryLabel
                    {
                        Text = config.configSaveDateStr,
                        HorizontalTextAlignment = TextAlignment.Center,
                        TextColor = Color.FromHex(ThemeConfig.mainColor),
                    };

                    // A long press on the save time sends the serialized config through
                    // OnConfigSaveStackTapped.
                    valueLabel.LongPress += this.OnConfigSaveStackTapped;

                    this.configSaveStack.Children.Add(titleLabel);
                    this.configSaveStack.Children.Add(valueLabel);
                }

                // アプリバージョンの表示
                this.versionLabel.Text = ConstantsValues.AppVersion;
            }
            catch (Exception e)
            {
                // When LogMessage returns null, the error is treated as a connectivity problem and
                // the offline alert is shown.
                if (new LogMessage().displayLoginError(e, "[ERR:Loginage.setParts()]") == null)
                {
                    this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
            }
        }

        private void setHeaderFooter()
        {
            // 戻るボタン
            this.BackIconImage.Source = ImageSource.FromResource("dentatsukun.img.back_icon.png");
        }

        /// <summary>
        /// Calls login1 against the given server and uid and returns the preset Account on a
        /// "success" type. Any other type shows the server's message and returns null, and an
        /// exception also yields null. Callers use null to mean "stay on this page".
        /// </summary>
        private Account getPresetData(string server_address, string uid)
        {
            try
            {
                var apiClient = ApiClient.GetInstance(server_address, uid);
                var presetInfo = apiClient.login1();
                if (presetInfo.Type == "success")
                {
                    return presetInfo.user_info;
                }
                else
                {
                    this.DisplayAlert("初期設定が取得できません", presetInfo.Message, "OK");
                    return null;
                }
            }
            catch (Exception e)
            {
                if (new LogMessage().displayLoginError(e, "[ERR:LoginPage.getPresetData()]") == null)
                {
                    this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }

                return null;
            }
        }

        /// <summary>
        /// Opens the ZXing scanner page and attaches the result handler once it has been pushed.
        /// Each click creates a new scanner page with its own handler.
        /// </summary>
        private async void OnLoginButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // 画像のタッチ範囲を見るための処理
                var btn = (Button)sender;
                btn.Opacity = 0.7;
                string title = Resx.AppResources.Login;

                // QRコードを読み取る
                var scanPage = new ZXingScannerPage
                {
                    DefaultOverlayTopText = title,
                    DefaultOverlayBottomText = string.Empty,
                };

                await this.Navigation.PushAsync(scanPage);

                btn.Opacity = 1;

                // QRコードスキャン処理
                // 新旧どちらのQRコードにも対応
                scanPage.OnScanResult += (result) =>
                {
                    // Stops scanning at once, because the scanner keeps raising results while the
                    // camera is active. This keeps one code from starting several logins.
                    scanPage.IsScanning = false; // スキャン停止

                    // The scan result arrives off the UI thread. Navigation and alerts must run on
                    // the main thread, so the whole handling is marshalled there.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            // Pops the scanner before anything else, so the initial-setting page
                            // or an error alert appears over the login page.
                            await this.Navigation.PopAsync();  // 現在の画面をpop 

                            // 新旧検知のチェック　　（値が入ってたら旧）
                            var info = JsonConvert.DeserializeObject<AcccessRegserver_address>(result.Text);

                            var account = new Account();
                            // A null server_address marks the newer QR format, which carries
                            // server_name and website in place of a full address. A non-null value
                            // means the older format.
                            if (info.access_regserver.server_address == null)
                            {
                                // 新検査QRコードであれば、server_adddressを作成
                                AcccessRegserver_address2 info2 = new AcccessRegserver_address2();
                                info2 = JsonConvert.DeserializeObject<AcccessRegserver_address2>(result.Text);
                                string server_address = "https://" + info2.access_regserver.server_name + "." + info2.access_regserver.website;
                                account = this.getPresetData(server_address, info2.access_regserver.uid);

                                if (account != null)
                                {
                                    // The address and uid come from the QR code rather than from
                                    // the preset data, so the account sent to InitialSettingPage
                                    // always targets the scanned server.
                                    account.server_address = server_address;
                                    account.uid = info2.access_regserver.uid;
                                    await this.Navigation.PushAsync(new InitialSettingPage(account));
                                }
                            }
                            else
                            {
                                // In the older format, the address is used exactly as scanned,
                                // scheme included.
                                account = this.getPresetData(info.access_regserver.server_address, info.access_regserver.uid);

                                // 戻り値がnull以外の場合初期設定画面へ
                                if (account != null)
                                {
                                    account.server_address = info.access_regserver.server_address;
                                    account.uid = info.access_regserver.uid;
                                    await this.Navigation.PushAsync(new InitialSettingPage(account));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (new LogMessage().displayLoginError(ex, "[ERR:LoginPage.OnScanResult()]") == null)
                            {
                                await this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                            }
                        }
                    });
                };
            }
            catch (Exception ex)
            {
                if (new LogMessage().displayLoginError(ex, "[ERR:Loginage.OnLoginButtonClicked()]") == null)
                {
                    await this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
            }
        }

        /// <summary>
        /// Stores the first size this page receives as the device width and height. The
        /// inSizeAllocated flag is saved too, so later layout passes and rotations leave the stored
        /// values unchanged.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            try
            {
                if (!config.inSizeAllocated)
                {
                    config.deviceWidth = width;
                    config.deviceHeight = height;
                    config.inSizeAllocated = true;
                    config.Save();
                }
            }
            catch (Exception e)
            {
                // Errors are reported only when an account exists, because displayError needs its
                // server_address and uid.
                if (config.currentAccount != null)
                {
                    if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.OnSizeAllocated()]") == null)
                    {
                        this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }

        // 設定を開く
        private void OnSettingIconTapped(object sender, EventArgs e)
        {
            // 画像のタッチ範囲を見るための処理
            var img = (Image)sender;
            img.Opacity = 0.7;
            this.Navigation.PushAsync(new SettingMenuPage());
            img.Opacity = 1;
        }

        // 前の画面へ戻る
        private void OnBackIconTapped(object sender, EventArgs e)
        {
            var img = (Image)sender;
            img.Opacity = 0.7;
            this.Navigation.PopAsync();
            img.Opacity = 1;
        }

        // LINEリンクのタップ
        private async void OnLineStackTapped(object sender, EventArgs e)
        {
            try
            {
                // Asks the user to confirm before leaving the app, and the external link opens
                // only on OK.
                bool result = await this.DisplayAlert(Resx.AppResources.Jump_Page, "公式LINEアカウントに移動します", "OK", Resx.AppResources.Cancel);
                if (result == true)
                {
                    Uri uri = new Uri("https://liff.line.me/YOUR_LIFF_ID/?accountId=YOUR_ACCOUNT_ID");
                    await Launcher.OpenAsync(uri);
                }
            }
            catch (Exception ex)
            {
                if (config.currentAccount != null)
                {
                    if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:LoginPage.OnLineStackTapped()]") == null)
                    {
                        await this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }

        /// <summary>
        /// Guard for the debug send. It is set on the first long press and nothing on this page
        /// clears it, so later presses on the same page instance return without sending.
        /// </summary>
        private bool pressed;
        private void OnConfigSaveStackTapped(object sender, EventArgs e)
        {
            try
            {
                if (this.pressed == true)
                {
                    return;
                }

                this.pressed = true;
                // Serializes the whole AppConfig and posts it through displayDebug under a fixed
                // server and uid rather than the current account's. A non-null result shows its
                // message with the send-complete text.
                var configJSON = config.ToString();
                var result = new LogMessage().displayDebug(configJSON, "https://test.service.example", "u0000000", "[DEBUG:configJSON]");
                if (result != null)
                {
                    this.DisplayAlert(result.Message, Resx.AppResources.Send_completely, "OK");
                }
            }
            catch (Exception e2)
            {
                if (config.currentAccount != null)
                {
                    if (new LogMessage().displayError(e2, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:LoginPage.OnConfigSaveStackTapped()]") == null)
                    {
                        this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }
    }
}
