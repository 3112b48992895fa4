/*
 * Shows one entry from a file list passed in by the caller, lets the user step to the previous or
 * next entry by swiping or by tapping the neighbour titles, and fetches, caches, shares or opens
 * that entry's file. The constructor records the list's fids in order and starts the loading
 * overlay, and OnAppearing creates the API client, fills the view and stops the overlay, so file
 * fetching only works after the page has appeared. setFileView is the one place that turns fileId
 * into fileData, and getFileByte, SaveFileAsync and the button handlers all read that field, so
 * navigation changes fileId and then calls setFileView. The tap flag is shared by the image tap,
 * save and PDF handlers so that only one download-and-open runs at a time, while isMenuTapped does
 * the same for header navigation.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using dentatsukun.Datas;
using dentatsukun.Models;
using dentatsukun.Resx;
using Xamarin.Essentials;

namespace dentatsukun.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilePage : TemplatePage.CommonTemplatePage
    {
        /// <summary>
        /// Shared configuration: funcParams supplies the title, colour and the code sent with file
        /// requests, and currentAccount supplies the header text and the server address and uid
        /// used for the API client and error logging.
        /// </summary>
        private AppConfig config = AppConfig.getInstance();
        /// <summary>
        /// Set by initApi on each appearance; getFileByte calls through it, so nothing can be
        /// fetched until OnAppearing has run.
        /// </summary>
        private ApiClient api;
        /// <summary>
        /// Spinner that DisplayLoading places inside absoluteLayout, which it lays over the page's
        /// grid while loading.
        /// </summary>
        private ActivityIndicator indicator = new ActivityIndicator();
        private AbsoluteLayout absoluteLayout = new AbsoluteLayout();
        /// <summary>
        /// The fids of Files in the same order as the list. All previous and next stepping is done
        /// by index in this list, which is only filled in the constructor.
        /// </summary>
        private List<string> file_id_dic = new List<string>();
        /// <summary>
        /// Entry currently on screen, reassigned by setFileView on each navigation and read by the
        /// fetch, save and button code.
        /// </summary>
        private FilesData fileData = new FilesData();
        private ObservableCollection<FilesData> Files = new ObservableCollection<FilesData>();
        /// <summary>
        /// Path returned by the latest SaveFileAsync call, or null when that call produced no file.
        /// </summary>
        private string file_path = "";
        /// <summary>
        /// Set while a header navigation is being awaited so that repeated taps do not push or pop
        /// more than once.
        /// </summary>
        private bool isMenuTapped;
        /// <summary>
        /// Busy flag shared by the image tap, save and PDF handlers: whichever starts first sets
        /// it, the others return at once, and the first one's finally clears it.
        /// </summary>
        private bool tap;
        /// <summary>
        /// Bytes of the most recent fetch; downloadImageData and SaveFileAsync both overwrite it,
        /// and the preview stream reads it.
        /// </summary>
        private byte[] file_byte;
        /// <summary>
        /// fid of the entry being shown; navigation handlers change it before calling setFileView.
        /// </summary>
        private string fileId;
        /// <summary>
        /// item is the entry to open and files is the list it belongs to, whose order decides
        /// previous and next. The overlay started here is switched off again by the DisplayLoading
        /// call in OnAppearing's finally.
        /// </summary>
        public FilePage(FilesData item, ObservableCollection<FilesData> files)
        {
            try
            {
                InitializeComponent();
                DisplayLoading();
                fileData = item;
                Files = files;
                fileId = item.fid;
                // Copies each fid in list order, so an entry's position in Files equals its index
                // in file_id_dic.
                foreach (FilesData e in Files)
                {
                    file_id_dic.Add(e.fid);
                }
                //各項目のデータを表示
                PageTitle = config.funcParams["jname"];
                PageTitleColor = Color.FromHex(config.funcParams["color"]);
                // Header shows the organisation and the class separated by a full-width space,
                // with the user name on a second line.
                CurrentAccount = config.currentAccount.org_belong +
                "　" + config.currentAccount.class_belong  +"\r\n"+
                config.currentAccount.user_name;
                //各コマンドを初期化する
                OnBackIconTapped = new Command(OnBackIcon_Tapped);
                OnNewsIconTapped = new Command(OnNewsIcon_Tapped);
                OnSettingIconTapped = new Command(OnSettingIcon_Tapped);
                OnFaqIconTapped = new Command(OnFaqIcon_Tapped);
                OnHeaderLogoTapped = new Command(OnHeaderLogo_Tapped);
            }
            catch (Exception e)
            {
                //致命的なエラー
                if (config.currentAccount.uid != null)
                {
                    // Errors go to LogMessage.displayError with the server address and uid; when
                    // that call returns null, an offline alert asking the user to check the signal
                    // is shown instead. With a null uid nothing is reported or shown. Most
                    // handlers below repeat this pattern.
                    if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:FilePage.constructor()]") == null)
                    {
                        DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // The client is created before setFileView because an image entry is fetched
                // through api while the view is being filled.
                initApi();
                setFileView();
            }
            catch (Exception e)
            {
                //致命的なエラー
                if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:FilePage.OnAppearing()]") == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
            finally
            {
                // On the first appearance the spinner started in the constructor is still running,
                // so this call turns it off; on later appearances it is already off and stays off.
                // Because DisplayLoading toggles, calling it without this check would show the
                // overlay again.
                if (indicator.IsRunning)
                {
                    DisplayLoading();
                }
            }
        }
        /// <summary>
        /// Gets the client for the current account's server and uid; if that throws, the error is
        /// logged and api keeps its earlier value.
        /// </summary>
        private void initApi()
        {
            try
            {
                //apiインスタンスを作成
                api = ApiClient.GetInstance(config.currentAccount.server_address, config.currentAccount.uid);
            }
            catch (Exception e)
            {
                //致命的なエラー
                if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:FilePage.initApi()]") == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }
        private FilesData getFileData(string fid_str)
        {
            // Returns the first entry in Files whose fid equals fid_str, or null when none does or
            // the loop throws.
            try
            {
                foreach (FilesData e in Files)
                {
                    if (e.fid == fid_str)
                    {
                        return e;
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                //致命的なエラー
                if (config.currentAccount.uid != null)
                {
                    if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:FilePage.getFileData()]") == null)
                    {
                        DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
                return null;
            }
        }
        //ファイルビューの設置
        private void setFileView()
        {
            // Rebuilds the view for fileId: neighbour titles and links, the entry's fields, and a
            // preview or PDF button chosen by its type. Called from OnAppearing and from every
            // navigation handler after fileId changes.
            try
            {
                // The same controls are reused for every entry, so both links start visible and
                // are hidden below only at the ends of the list.
                NextStack.IsVisible = true;
                PrevStack.IsVisible = true;
                string next_id = "";
                string prev_id = "";
                string prev_name = "";
                string next_name = "";
                //次fid
                if (file_id_dic.Count != (file_id_dic.IndexOf(fileId) + 1))
                {
                    int next_index = file_id_dic.IndexOf(fileId) + 1;
                    next_id = file_id_dic[next_index];
                }
                //前fid
                if (file_id_dic.IndexOf(fileId) == 0)
                {
                    PrevStack.IsVisible = false;
                }
                else
                {
                    int prev_index = file_id_dic.IndexOf(fileId) - 1;
                    prev_id = file_id_dic[prev_index];
                }
                //次と前j_name
                foreach (FilesData e in Files)
                {
                    if (next_id == e.fid)
                    {
                        next_name = e.jname;
                    }
                    if (prev_id == e.fid)
                    {
                        prev_name = e.jname;
                    }
                }
                string prev_str = prev_name;
                string next_str = next_name;
                // Titles longer than five characters are cut to their first five plus "..", so an
                // eight-character title shows five characters and "..", while a title of exactly
                // five characters is shown whole.
                if (prev_name.Length > 5)
                {
                    prev_str = prev_name.Substring(0, 5) + "..";
                }
                if (next_name.Length > 5)
                {
                    next_str = next_name.Substring(0, 5) + "..";
                }
                prevTitleLabel.Text = prev_str;
                nextTitleLabel.Text = next_str;
                // The same last-entry test as above, used here to hide the next link.
                if (file_id_dic.Count == file_id_dic.IndexOf(fileId) + 1)
                {
                    NextStack.IsVisible = false;
                }

                // Reassigning fileData here is what makes the fetch, save, share and open code
                // work on the entry now on screen.
                fileData = getFileData(fileId);
                iconImage.Source = fileData.iconImageSource;
                fileName.Text = fileData.file_name;
                jname.Text = fileData.jname;
                comment.Text = fileData.comment;
                update.Text = fileData.update;
                // The old preview and the previous file's type controls are cleared first, so an
                // entry never shows the image or PDF button of the file viewed before it.
                photoImage.Source = null;
                iconImage.IsVisible = true;
                PdfButton.IsVisible = viewerLabel.IsVisible = noDataLabel.IsVisible = false;
                //各項目のデータを表示
                if (fileData.imageStr == "image")
                {
                    // Image entries get their preview fetched right away; downloadImageData is
                    // async void and is not awaited, and the icon and PDF button are hidden in the
                    // preview's place.
                    downloadImageData();
                    iconImage.IsVisible = false;
                    PdfButton.IsVisible = false;
                }
                else if (fileData.imageStr == "pdf")
                {
                    // PDF entries keep the icon and show the PDF button; any other type keeps only
                    // the icon, with the button and labels left hidden by the reset above.
                    viewerLabel.IsVisible = false;
                    PdfButton.IsVisible = true;
                    iconImage.IsVisible = true;
                }
                // Draws the update text in the same colour as the page title.
                update.TextColor = PageTitleColor;
            }
            catch (Exception e)
            {
                //致命的なエラー
                if (config.currentAccount.uid != null)
                {
                    if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:FilePage.setFileView()]") == null)
                    {
                        DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }
        //byte配列取得
        private byte[] getFileByte()
        {
            // Fetches the current entry's bytes with api.getFile, passing its fid and the
            // funcParams code with "func_" removed, so "func_abc" is sent as "abc". Returns null
            // without a request when no entry is set or the client holds no CSRF token, and also
            // after logging any exception.
            try
            {
                if (fileData != null)
                {
                    if (api.existCsrfToken)
                    {
                        return api.getFile(fileData.fid, config.funcParams["code"].Replace("func_", ""));
                    }
                    return null;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                //致命的なエラー
                if (config.currentAccount.uid != null)
                {
                    if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:FilePage.getFileByte()]") == null)
                    {
                        DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
                return null;
            }
        }

        //ファイル保存
        private async System.Threading.Tasks.Task<string> SaveFileAsync()
        {
            // Returns the cache path holding the current entry's file and downloads only when
            // needed. A cached copy is reused unless the entry's update time is newer than the
            // copy's creation time, which this method stamps with the download time. Returns null
            // when nothing could be written.
            try
            {
                //ダウンロード用の仮パス
                var fileDir = GetCacheFilePath(fileData.file_name);
                //ファイルが存在する場合のみ
                //最終更新日がダウンロード日時より新しければ、過去ファイルは削除してから上書きで再作成
                if (System.IO.File.Exists(fileDir))
                {
                    // The update text, with the 更新 marker removed, must parse as a date, or the
                    // catch below shows the error. When the entry changed after the cached copy
                    // was written, it is fetched again; otherwise the cached path is returned
                    // without any request.
                    if (DateTime.Parse(fileData.update.Replace("更新", "")) > System.IO.File.GetCreationTime(fileDir))
                    {
                        // If getFileByte returns null here, the cached copy is kept and its path
                        // returned.
                        file_byte = getFileByte();
                        if (file_byte != null)
                        {
                            System.IO.File.Delete(fileDir);
                            System.IO.File.WriteAllBytes(fileDir, file_byte);
                            // Creation time is set to now because it serves as the download
                            // timestamp compared above.
                            System.IO.File.SetCreationTime(fileDir, System.DateTime.Now);
                        }
                    }
                }
                else
                {
                    //ファイル初回ダウンロード時
                    file_byte = getFileByte();
                    if (file_byte != null)
                    {
                        System.IO.File.WriteAllBytes(fileDir, file_byte);
                        System.IO.File.SetCreationTime(fileDir, System.DateTime.Now);
                    }
                    else
                    {
                        // Nothing was fetched or written, so there is no file to hand on.
                        return null;
                    }
                }
                return fileDir;
            }
            catch (Exception e)
            {
                // The only await in this method is here, so on success it completes on the calling
                // thread without yielding. Any exception, including a name rejected by
                // GetCacheFilePath or an unparsable update text, is shown raw on the main page and
                // yields null.
                await Application.Current.MainPage.DisplayAlert("Error", e.Message, "Ok");
                return null;
            }
        }
        //キャッシュフォルダ内のパスを取得
        private static string GetCacheFilePath(string name)
        {
            // Resolves name inside the app's cache directory and rejects any name whose normalised
            // path leaves it: "a.pdf" gives the cache path plus a.pdf, while "../a.pdf" or a
            // rooted path resolves outside and throws UnauthorizedAccessException.
            var baseDir = Path.GetFullPath(FileSystem.CacheDirectory);
            var fullPath = Path.GetFullPath(Path.Combine(baseDir, name));
            // The prefix always ends with a separator so that a sibling folder whose name merely
            // begins with the cache folder's name cannot pass the StartsWith check.
            var prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
            // An ordinal comparison matches characters exactly, without culture rules.
            if (!fullPath.StartsWith(prefix, StringComparison.Ordinal))
            {
                throw new UnauthorizedAccessException("Invalid file name: " + name);
            }
            return fullPath;
        }
        // 情報画像取得、表示
        private async void downloadImageData()
        {
            // Fetches and caches the current entry's image and shows it in photoImage, or shows
            // the no-data label when nothing came back. It then attaches a tap handler to the
            // preview that opens the cached file: on iOS in PDFWebViewPage, on Android with the
            // system's file opener.
            try
            {
                ImageSource imageSource = null;
                // Null here means no entry, no CSRF token or a failed request, which leads to the
                // no-data label.
                file_byte = getFileByte();
                if (file_byte != null)
                {
                    // file_path may come back null, but the preview is still shown from the bytes
                    // in memory.
                    file_path = await SaveFileAsync();
                    // The factory reads the file_byte field each time it runs and builds a fresh
                    // stream over whatever bytes the field holds then.
                    imageSource = ImageSource.FromStream(() => new MemoryStream(file_byte));
                    photoImage.Source = imageSource;
                    viewerLabel.IsVisible = true;
                }
                else
                {
                    noDataLabel.IsVisible = true;
                    viewerLabel.IsVisible = false;
                }
                var tapRecentGestureRecognizer = new TapGestureRecognizer();
                tapRecentGestureRecognizer.Tapped += async (s, e) =>
                {
                    // Shares the busy flag with the save and PDF buttons, so a tap during one of
                    // their downloads is ignored.
                    if (tap)
                    {
                        return;
                    }
                    tap = true;
                    if (tap)
                    {
                        try
                        {
                            // The cached copy is reused unless it is out of date, so a tap
                            // normally needs no new download.
                            file_path = await SaveFileAsync();
                            if (file_path != null)
                            {
                                // On platforms other than iOS and Android nothing is opened.
                                if (DeviceInfo.Platform == DevicePlatform.iOS)
                                {
                                    await Navigation.PushAsync(new PDFWebViewPage(file_path));
                                }
                                else if (DeviceInfo.Platform == DevicePlatform.Android)
                                {
                                    await Launcher.OpenAsync(new OpenFileRequest()
                                    {
                                        File = new ReadOnlyFile(file_path)
                                    });
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (config.currentAccount.uid != null)
                            {
                                if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:FilePage.tapRecentGestureRecognizer.Tapped]") == null)
                                {
                                    await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                                }
                            }
                        }
                        finally
                        {
                            // Cleared in finally so that a failed open does not leave all three
                            // handlers locked.
                            tap = false;
                        }
                    }
                };
                photoImage.GestureRecognizers.Add(tapRecentGestureRecognizer);
            }
            catch (Exception e)
            {
                if (config.currentAccount.uid != null)
                {
                    if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:FilePage.setListView()]") == null)
                    {
                        await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }

        private void DisplayLoading()
        {
            // Toggles the overlay: when it is running it stops and hides the spinner and removes
            // absoluteLayout from grid; otherwise it adds and starts the spinner. Because it
            // toggles, every call that shows it needs exactly one later call that hides it, as the
            // constructor with OnAppearing and the try/finally in each button handler do.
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
                    // Position-proportional flags make 0.5, 0.5 the centre of the layout, while
                    // the 60 by 60 size stays in absolute units.
                    AbsoluteLayout.SetLayoutBounds(indicator, new Rectangle(0.5, 0.5, 60, 60));
                    // Half-transparent black square behind a mostly opaque white spinner.
                    indicator.BackgroundColor = Color.FromRgba(0, 0, 0, 0.5);
                    indicator.Color = Color.FromRgba(255, 255, 255, 0.9);
                    absoluteLayout.Children.Add(indicator);
                    grid.Children.Add(absoluteLayout);
                    indicator.IsRunning = true;
                    indicator.IsVisible = true;
                }
            }
            catch (Exception e)
            {
                //致命的なエラー
                if (config.currentAccount.uid != null)
                {
                    if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:FilePage.DisplayLoading()]") == null)
                    {
                        DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }

        private async void SaveButton_Clicked(object sender, EventArgs e)
        {
            // Ignored while the image tap or PDF handler is busy.
            if (tap)
            {
                return;
            }
            tap = true;
            Button btn = (Button)sender;
            if (tap)
            {
                // タッチ中のUIの変化処理
                try
                {
                    try
                    {
                        // The overlay shown here is hidden again in the finally below, along with
                        // the dimmed button.
                        DisplayLoading();
                        btn.Opacity = 0.7;

                        // タッチ中のサーバー処理
                        await System.Threading.Tasks.Task.Delay(1);
                        // The one-millisecond delay above yields to the UI loop so the overlay and
                        // dimmed button can be drawn before SaveFileAsync, which runs
                        // synchronously on this thread.
                        if (fileData != null)
                        {
                            // The cached file is handed to the system share sheet under the
                            // entry's file name; a null path shows a download error naming the
                            // file.
                            file_path = await SaveFileAsync();
                            if (file_path != null)
                            {
                                await Share.RequestAsync(
                                    new ShareFileRequest()
                                    {
                                        Title = fileData.file_name,
                                        File = new ShareFile(file_path)
                                    });
                            }
                            else
                            {
                                await DisplayAlert(AppResources.Download_error, AppResources.Failed_to_download + "：" + fileData.file_name, "OK");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        //致命的なエラー
                        if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:FilePage.SaveButton_Clicked]") == null)
                        {
                            await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                        }
                    }
                }
                finally
                {
                    // Runs on every path, so the overlay toggles off, the busy flag clears and the
                    // button regains full opacity even after an error.
                    DisplayLoading();
                    tap = false;
                    btn.Opacity = 1.0;
                }
            }
        }
        private async void PdfButton_Clicked(object sender, EventArgs e)
        {
            // Uses the same busy flag as the save button and the image tap handler.
            if (tap)
            {
                return;
            }
            tap = true;
            Button btn = (Button)sender;
            if (tap)
            {
                // タッチ中のUIの変化処理
                try
                {
                    try
                    {
                        DisplayLoading();
                        btn.Opacity = 0.7;

                        // タッチ中のサーバー処理
                        await System.Threading.Tasks.Task.Delay(1);
                        // Saves or reuses the cached copy and opens it as the image tap does; a
                        // null path leaves the page unchanged apart from the overlay flash.
                        file_path = await SaveFileAsync();
                        //save
                        if (file_path != null)
                        {
                            if (DeviceInfo.Platform == DevicePlatform.iOS)
                            {
                                await Navigation.PushAsync(new PDFWebViewPage(file_path));
                            }
                            else if (DeviceInfo.Platform == DevicePlatform.Android)
                            {
                                await Launcher.OpenAsync(new OpenFileRequest()
                                {
                                    File = new ReadOnlyFile(file_path)
                                });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        //致命的なエラー
                        if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:FilePage.PdfButton_Clicked]") == null)
                        {
                            await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                        }
                    }
                }
                finally
                {
                    // Toggles the overlay off and releases the busy flag, matching the show at the
                    // start.
                    DisplayLoading();
                    tap = false;
                    btn.Opacity = 1.0;
                }
            }
        }
        //ヘッダーロゴクリック
        private async void OnHeaderLogo_Tapped(object sender)
        {
            // Returns at once while another header navigation is in flight; the flag is set before
            // the await and cleared in finally, so one navigation runs at a time.
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Goes back to the first page of the navigation stack.
                    await Navigation.PopToRootAsync();
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }
        //ホームアイコンクリック
        private async void OnHomeIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Same guard and navigation as the header logo.
                    await Navigation.PopToRootAsync();
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }
        //戻るアイコンクリック
        private async void OnBackIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Pops just this page, returning to the list it was opened from.
                    await Navigation.PopAsync();
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }
        //情報配信アイコンクリック
        private async void OnNewsIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Opens the notes list on top of this page under the same guard.
                    await Navigation.PushAsync(new NotesListPage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        //問い合わせへ
        private async void OnFaqIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Opens the inquiry page on top of this page under the same guard.
                    await Navigation.PushAsync(new TroublePage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }
        //設定アイコンクリック
        private async void OnSettingIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Opens the settings menu on top of this page under the same guard.
                    await Navigation.PushAsync(new SettingMenuPage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }
        //右スワイプ
        void RightSwipeGestureRecognizer_Swiped(System.Object sender, Xamarin.Forms.SwipedEventArgs e)
        {
            try
            {
                // A right swipe moves to the previous entry. At index 0 nothing changes; at index
                // 2 fileId becomes the fid at index 1 and the view is rebuilt.
                int prev_position = 0;
                if (file_id_dic.IndexOf(fileId) > 0)
                {
                    prev_position = file_id_dic.IndexOf(fileId) - 1;
                    fileId = file_id_dic[prev_position];
                    setFileView();
                }
            }
            catch (Exception ex)
            {
                //致命的なエラー
                if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:DisplayLetterPage.RightSwipeGestureRecognizer_Swiped()]") == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }

        //左スワイプ
        void LeftSwipeGestureRecognizer_Swiped(System.Object sender, Xamarin.Forms.SwipedEventArgs e)
        {
            try
            {
                // A left swipe moves to the next entry. With three fids at index 2, 3 is not
                // greater than 3, so nothing changes; at index 0 fileId becomes the fid at index
                // 1.
                int next_position = 0;
                if (file_id_dic.Count > file_id_dic.IndexOf(fileId) + 1)
                {
                    next_position = file_id_dic.IndexOf(fileId) + 1;
                    fileId = file_id_dic[next_position];
                    setFileView();
                }
            }
            catch (Exception ex)
            {
                //致命的なエラー
                if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:DisplayLetterPage.LeftSwipeGestureRecognizer_Swiped()]") == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }

        //前テキストタップ
        void PrevTapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Tapping the previous title steps back exactly as a right swipe does.
                int prev_position = 0;
                if (file_id_dic.IndexOf(fileId) > 0)
                {
                    prev_position = file_id_dic.IndexOf(fileId) - 1;
                    fileId = file_id_dic[prev_position];
                    setFileView();
                }
            }
            catch (Exception ex)
            {
                //致命的なエラー
                if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:DisplayLetterPage.RightSwipeGestureRecognizer_Swiped()]") == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }
        void NextTapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Tapping the next title steps forward exactly as a left swipe does.
                int next_position = 0;
                if (file_id_dic.Count > file_id_dic.IndexOf(fileId) + 1)
                {
                    next_position = file_id_dic.IndexOf(fileId) + 1;
                    fileId = file_id_dic[next_position];
                    setFileView();
                }
            }
            catch (Exception ex)
            {
                //致命的なエラー
                if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:DisplayLetterPage.LeftSwipeGestureRecognizer_Swiped()]") == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }

    }
}
