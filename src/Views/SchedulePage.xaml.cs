/*
 * Shows one month of schedule entries for the current account and lets the user step between
 * months, open an entry's detail page or open the month's PDF. The month is kept in ym as a
 * "yyyy-MM" string, and each time it changes getScheduleData asks the ApiClient for that month's
 * function data. That call fills scheduleDatas for the list view and sets pdfStr and the
 * visibility of the PDF button, which Pdf_Tapped and DownloadFileAsync later read. A loading
 * indicator is started in the constructor and stopped when the page appears. Header icons are
 * wired to navigation commands guarded by the shared isMenuTapped flag.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using dentatsukun.Datas;
using dentatsukun.Models;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using System.IO.Compression;
using dentatsukun.Resx;

namespace dentatsukun.Views
{
    // スケジュールページ
    public partial class SchedulePage : TemplatePage.CommonTemplatePage
    {
        AppConfig config = AppConfig.getInstance();
        ActivityIndicator indicator = new ActivityIndicator();
        AbsoluteLayout absoluteLayout = new AbsoluteLayout();

        ApiClient api;
        /// <summary>
        /// Month being shown, as "yyyy-MM", starting at the current month; DateTime.Parse reads it
        /// back as the first day of that month whenever the labels or the month step need it.
        /// </summary>
        string ym = DateTime.Today.ToString("yyyy-MM");
        /// <summary>
        /// File id of the current month's PDF, or null when the last fetch returned none;
        /// DownloadFileAsync passes it to api.getFile.
        /// </summary>
        string pdfStr;

        /// <summary>
        /// Replaced as a whole on each fetch and may become null; the same instance is passed to
        /// ScheduleDetailPage together with the tapped item.
        /// </summary>
        ObservableCollection<ScheduleData> scheduleDatas = new ObservableCollection<ScheduleData>();

        /// <summary>
        /// Set while a header navigation is awaiting, so further header taps are ignored until it
        /// finishes.
        /// </summary>
        bool isMenuTapped;
        /// <summary>
        /// Once set, later failed fetches on this page return null without showing the "cannot
        /// connect" alert again.
        /// </summary>
        bool isOutOfService;

        bool tap;
        bool isExistPdf;

        public SchedulePage()
        {
            InitializeComponent();

            // The indicator is not running yet, so this call adds it to the grid and starts it;
            // the finally block in OnAppearing makes the second call that removes it.
            DisplayLoading();

            // 所属と名前を表示する。
            CurrentAccount = config.currentAccount.org_belong + "　" + config.currentAccount.class_belong + "\r\n" + config.currentAccount.user_name;
            // パラメータのjnameが機能名。
            this.PageTitle = config.funcParams["jname"];
            // メニューに登録されている色を背景色にする。
            this.PageTitleColor = Color.FromHex(config.funcParams["color"]);
            // Loads the PDF icon as an embedded resource of the assembly, so the resource name
            // must match the assembly's resource path.
            pdfImage.Source = ImageSource.FromResource("dentatsukun.img.pdf.png");

            // Headerのイベント登録
            OnBackIconTapped = new Command(OnBackIcon_Tapped);
            // Each header command gets its own handler, and all of them share the isMenuTapped
            // guard.
            OnNewsIconTapped = new Command(OnNewsIcon_Tapped);
            OnSettingIconTapped = new Command(OnSettingIcon_Tapped);
            OnFaqIconTapped = new Command(OnFaqIcon_Tapped);
            OnHeaderLogoTapped = new Command(OnHeaderLogo_Tapped);
        }

        protected override async void OnAppearing()
        {
            // The schedule is loaded on every appearance, so returning from a pushed page fetches
            // the current month again.
            base.OnAppearing();
            try
            {
                // setScheduleList is async void and is not awaited, so the finally block below
                // runs as soon as it yields at its first await.
                setScheduleList();
            }
            catch (Exception Ex)
            {
                // When displayError returns null, it is taken as a failed connection and an
                // offline alert is shown; any other return shows nothing more here.
                var ret = new LogMessage().displayError(Ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:SchedulePage.OnAppearing()]");
                if (ret == null)
                {
                    await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
            finally
            {
                // Stops the indicator only if it is running, because DisplayLoading toggles it and
                // a call on a stopped indicator would start it again.
                if (indicator.IsRunning)
                {
                    DisplayLoading();
                }
            }
        }

        // 今月のスケジュール
        private async void setScheduleList()
        {
            try
            {
                // API初期化
                initApi();

                // May be null when there is no CSRF token, the server reply is missing or the
                // reply type is not "success"; the next line treats null the same as an empty
                // list.
                scheduleDatas = await this.getScheduleData(ym);

                // 行が1件もない場合は、「行がありません」を表示する
                noDataLabel.IsVisible = scheduleDatas == null || scheduleDatas.Count < 1;

                // リストビューへのデータバインド
                listView.ItemsSource = scheduleDatas;

                // 年と月の表示
                this.yearLabel.Text = DateTime.Parse(ym).ToString("yyyy");
                // Both month-step labels are rebuilt from the localized resources on every
                // refresh, with the arrow outside the translated text.
                this.prevLabel.Text = "＜ " + AppResources.Prev_month;
                this.monthLabel.Text = DateTime.Parse(ym).ToString("MMMM");
                this.nextLabel.Text = AppResources.Next_month + " ＞";

                // Uses the menu colour set in the constructor, so the step labels match the page
                // title.
                this.prevLabel.TextColor = this.PageTitleColor;
                this.nextLabel.TextColor = this.PageTitleColor;

                // 選択解除
                listView.SelectedItem = null;
            }
            catch (Exception Ex)
            {
                // Skips reporting when no account uid is set, because displayError needs the uid.
                if (config.currentAccount.uid != null)
                {
                    // デバッグ時対策
                    var ret = new LogMessage().displayError(Ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:SchedulePage.DisplayLoading()]");
                    if (ret == null)
                    {
                        await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }

        // インジケータ表示
        private void DisplayLoading()
        {
            // Works as a toggle: a running indicator is stopped and removed from the grid,
            // otherwise it is set up, overlaid and started.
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
                    // PositionProportional makes the position 0.5, 0.5 a fraction of the layout,
                    // so the indicator is centred, while its 60 by 60 size stays in absolute
                    // units.
                    AbsoluteLayout.SetLayoutFlags(indicator, AbsoluteLayoutFlags.PositionProportional);
                    AbsoluteLayout.SetLayoutBounds(indicator, new Rectangle(0.5, 0.5, 60, 60));

                    // A half-transparent black square behind a nearly opaque white spinner keeps
                    // it visible over any content.
                    indicator.BackgroundColor = Color.FromRgba(0, 0, 0, 0.5);
                    indicator.Color = Color.FromRgba(255, 255, 255, 0.9);
                    absoluteLayout.Children.Add(indicator);
                    grid.Children.Add(absoluteLayout);

                    indicator.IsRunning = true;
                    indicator.IsVisible = true;
                }
            }
            catch (Exception Ex)
            {
                if (config.currentAccount.uid != null)
                {
                    // デバッグ時対策
                    var ret = new LogMessage().displayError(Ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:SchedulePage.DisplayLoading()]");
                    if (ret == null)
                    {
                        // This alert is not awaited because DisplayLoading is synchronous.
                        DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }

        // API初期化
        private void initApi()
        {
            try
            {
                // Rebuilt from the current account's server address and uid before each initial
                // load, so a change of account is picked up on the next appearance.
                api = ApiClient.GetInstance(config.currentAccount.server_address, config.currentAccount.uid);
            }
            catch (Exception e)
            {
                var m = new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:SchedulePage.initApi()]");
                if (m == null)
                {
                    DisplayAlert("インターネットがオフラインの様です", "電波状況を確認してください", "OK");
                }
            }
        }

        // スケジュールデータ取得
        private async Task<ObservableCollection<ScheduleData>> getScheduleData(string ym)
        {
            try
            {
                // Without a CSRF token no request is sent, and the method returns null without
                // clearing pdfStr or the PDF button.
                if (api.existCsrfToken)
                {
                    // 機能ID（func_id）
                    FunctionDataResult ret = api.getFunctionData("", ym,
                        config.funcParams["code"].Replace("func_", ""));
                    if (ret != null)
                    {
                        // The PDF state is cleared before the reply type is checked, so a month
                        // without a PDF, or a failed reply, hides the button left from the
                        // previous month.
                        pdfStr = null;
                        pdfStack.IsVisible = false;
                        if (ret.Type == "success")
                        {
                            // Only a non-empty file id shows the PDF button; null and "" both
                            // leave it hidden.
                            if (ret.pdf_fid != null && ret.pdf_fid != "")
                            {
                                pdfStr = ret.pdf_fid;
                                pdfStack.IsVisible = true;
                            }
                            return ret.schedules;
                        }
                        else
                        {
                            // The server's message is shown under a title built from the
                            // function's display name.
                            await DisplayAlert(config.funcParams["jname"] + "を表示できません", ret.Message, "OK");
                            return null;
                        }
                    }
                    else
                    {
                        if (!isOutOfService)
                        {
                            await DisplayAlert("データ取得不可", "サーバに接続できません", "OK");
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
            catch (Exception Ex)
            {
                var ret = new LogMessage().displayError(Ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:SchedulePage.getScheduleData()]");
                if (ret == null)
                {
                    await DisplayAlert("インターネットがオフラインの様です", "電波状況を確認してください", "OK");
                }
                return null;
            }
        }

        // PDFダウンロード
        private async Task<string> DownloadFileAsync()
        {
            try
            {
                if (api.existCsrfToken)
                {
                    // Fetches the whole PDF as bytes in one call before anything is written to
                    // disk.
                    byte[] data = api.getFile(pdfStr, "archive");
                    // The file name starts with the month, so each month has its own cached file,
                    // and downloading the same month again replaces it.
                    String fileName = this.ym + "schedule.pdf";
                    string file = Path.Combine(FileSystem.CacheDirectory, fileName);
                    // An earlier copy is deleted first so the file holds only the latest download.
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                    File.WriteAllBytes(file, data);
                    return file;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                // Errors are shown through the application's main page rather than this page, and
                // the method then returns null.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                    "Error",
                    e.Message,
                    "Ok"
                );
            }
            return null;
        }

        // 予定日の選択
        private async void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // The cast fails if the list is bound to anything other than ScheduleData items;
                // that failure is reported by the catch below.
                var item = (ScheduleData)e.Item;
                if (item != null)
                {
                    //Pageの遷移
                    await Navigation.PushAsync(new ScheduleDetailPage(item, scheduleDatas));
                }
            }
            catch (Exception Ex)
            {
                var ret = new LogMessage().displayError(Ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:SchedulePage.listView_ItemTapped()]");
                if (ret == null)
                {
                    await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }

        // 前月
        private async void Prev_Tapped(object sender, EventArgs e)
        {
            // AddMonths moves across year boundaries, so stepping back from January gives December
            // of the previous year.
            this.ym = DateTime.Parse(ym).AddMonths(-1).ToString("yyyy-MM");

            // The list, the empty-data label and the PDF button are updated from the result before
            // the labels are rewritten.
            scheduleDatas = await getScheduleData(ym);
            noDataLabel.IsVisible = scheduleDatas == null || scheduleDatas.Count < 1;
            listView.ItemsSource = scheduleDatas;

            this.yearLabel.Text = DateTime.Parse(ym).ToString("yyyy");
            this.prevLabel.Text = "＜ " + AppResources.Prev_month;
            this.monthLabel.Text = DateTime.Parse(ym).ToString("MMMM");
            this.nextLabel.Text = AppResources.Next_month + " ＞";
        }

        // 翌月
        private async void Next_Tapped(object sender, EventArgs e)
        {
            // Stepping forward from December gives January of the next year.
            this.ym = DateTime.Parse(ym).AddMonths(1).ToString("yyyy-MM");

            scheduleDatas = await getScheduleData(ym);
            noDataLabel.IsVisible = scheduleDatas == null || scheduleDatas.Count < 1;
            listView.ItemsSource = scheduleDatas;

            this.yearLabel.Text = DateTime.Parse(ym).ToString("yyyy");
            this.prevLabel.Text = "＜ " + AppResources.Prev_month;
            this.monthLabel.Text = DateTime.Parse(ym).ToString("MMMM");
            this.nextLabel.Text = AppResources.Next_month + " ＞";

            // Reapplies the title colour to both step labels after the labels are rewritten.
            this.prevLabel.TextColor = this.PageTitleColor;
            this.nextLabel.TextColor = this.PageTitleColor;
        }

        // PDF
        private async void Pdf_Tapped(object sender, EventArgs e)
        {
            // A null path means there was no token or the download failed, and then nothing is
            // opened.
            string filePath = await this.DownloadFileAsync();
            if (filePath != null)
            {
                // iOS shows the file on an in-app web view page and Android hands it to the system
                // viewer; on any other platform nothing is opened.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    // iOSはPDF表示画面で表示
                    await Navigation.PushAsync(new PDFWebViewPage(filePath));
                }
                else if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    // Androidの標準機能で表示
                    await Launcher.OpenAsync(new OpenFileRequest()
                    {
                        File = new ReadOnlyFile(filePath)
                    });
                }
            }
        }

        #region ハンバーガーメニューイベント
        /// <summary>
        /// Every header handler follows the same pattern: return at once if a navigation is
        /// pending, set the flag, await the navigation, and clear the flag in finally so it is
        /// reset even when navigation throws.
        /// </summary>
        private async void OnHeaderLogo_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    // イベント抑止
                    isMenuTapped = true;

                    // ページ遷移
                    await Navigation.PopToRootAsync();
                }
            }
            finally
            {
                // イベント再入可
                isMenuTapped = false;
            }
        }

        /// <summary>
        /// Pops to the root page, the same as the header logo.
        /// </summary>
        private async void OnHomeIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    // イベント抑止
                    isMenuTapped = true;

                    // ページ遷移
                    await Navigation.PopToRootAsync();
                }
            }
            finally
            {
                // イベント再入可
                isMenuTapped = false;
            }
        }

        /// <summary>
        /// Returns to the previous page on the navigation stack.
        /// </summary>
        private async void OnBackIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    // イベント抑止
                    isMenuTapped = true;

                    // ページ遷移。
                    await Navigation.PopAsync();
                }
            }
            finally
            {
                // イベント再入可
                isMenuTapped = false;
            }
        }

        /// <summary>
        /// Pushes the notes list page on top of this page.
        /// </summary>
        private async void OnNewsIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    // イベント抑止
                    isMenuTapped = true;

                    // ページ遷移
                    await Navigation.PushAsync(new NotesListPage());
                }
            }
            finally
            {
                // イベント再入可
                isMenuTapped = false;
            }
        }

        /// <summary>
        /// Pushes the trouble page on top of this page.
        /// </summary>
        private async void OnFaqIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    // イベント抑止
                    isMenuTapped = true;

                    // ページ遷移
                    await Navigation.PushAsync(new TroublePage());
                }
            }
            finally
            {
                // イベント再入可
                isMenuTapped = false;
            }
        }

        /// <summary>
        /// Pushes the settings menu page on top of this page.
        /// </summary>
        private async void OnSettingIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    // イベント抑止
                    isMenuTapped = true;

                    // ページ遷移。
                    await Navigation.PushAsync(new SettingMenuPage());
                }
            }
            finally
            {
                // イベント再入可
                isMenuTapped = false;
            }
        }
        #endregion
    }
}
