/*
 * Shows one note in full and lets the user step through the notes of the list it was opened from.
 * The constructor copies the note ids of the passed collection, in order, into note_id_dic, and
 * every move (swipe, prev/next tap) changes noteId and then calls getNotesDetail followed by
 * setNoteView. getNotesDetail fills _notesData through the shared ApiClient, and setNoteView wraps
 * the body in an HTML page for the WebView, binds the note to noteStack and fills the prev/next
 * labels. Header icon handlers share the isMenuTapped flag so that only one navigation runs at a
 * time. Each handler reports exceptions through LogMessage.displayError and shows an offline alert
 * when that call returns null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using dentatsukun.Controls;
using dentatsukun.Datas;
using dentatsukun.Resx;
using dentatsukun.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using static System.Net.Mime.MediaTypeNames;

namespace dentatsukun.Views
{
    public partial class NoteDetailPage : TemplatePage.CommonTemplatePage
    {
        /// <summary>
        /// Set by initApi; if GetInstance throws it stays null, and getNotesDetail's access to it
        /// then throws and goes through that method's catch.
        /// </summary>
        private ApiClient api;
        private AppConfig config = AppConfig.getInstance();
        private int webViewWidth;
        private int webViewHeight;
        private ActivityIndicator indicator = new ActivityIndicator();
        private AbsoluteLayout absoluteLayout = new AbsoluteLayout();
        /// <summary>
        /// Set while a header navigation is awaited so that repeated taps are ignored; every tap
        /// handler clears it in its finally block.
        /// </summary>
        private bool isMenuTapped;
        /// <summary>
        /// Note ids in the order of the collection the page was opened with; a note's position here
        /// decides its previous and next neighbours, and with duplicate ids IndexOf always finds
        /// the first one.
        /// </summary>
        private List<string> note_id_dic = new List<string>();
        private ObservableCollection<NotesData> _notesCollection = new ObservableCollection<NotesData>();
        /// <summary>
        /// Id of the note on screen; the swipe and tap handlers move it along note_id_dic before
        /// fetching again.
        /// </summary>
        private string noteId = "";
        /// <summary>
        /// Set only in getNotesDetail and never cleared, so that method's offline alert appears at
        /// most once per page instance.
        /// </summary>
        private bool isDisplayedOfflineAlert;
        /// <summary>
        /// Replaced by an empty NotesData at the start of every fetch, so a failed or refused fetch
        /// leaves an empty note rather than the previous one.
        /// </summary>
        private NotesData _notesData = new NotesData();

        public NoteDetailPage(NotesData notesData, ObservableCollection<NotesData> notesCollection)
        {
            InitializeComponent();
            // Account line is organisation and class joined by a full-width space, then the user
            // name on a second line.
            CurrentAccount = config.currentAccount.org_belong + "　" + config.currentAccount.class_belong + "\r\n" + config.currentAccount.user_name;
            PageTitle = AppResources.News;
            PageTitleColor = Color.FromHex(ThemeConfig.mainColor);
            noteId = notesData.note_id;
            _notesCollection = notesCollection;
            // Must run before getNotesDetail, which reads api.
            initApi();
            foreach (NotesData item in _notesCollection)
            {
                note_id_dic.Add(item.note_id);
            }
            //各種タップイベント
            OnBackIconTapped = new Command(OnBackIcon_Tapped);
            OnNewsIconTapped = new Command(OnNewsIcon_Tapped);
            OnSettingIconTapped = new Command(OnSettingIcon_Tapped);
            OnFaqIconTapped = new Command(OnFaqIcon_Tapped);
            OnHeaderLogoTapped = new Command(OnHeaderLogo_Tapped);
             // Fetch first: setNoteView renders whatever _notesData holds at the moment it runs.
             getNotesDetail();
            setNoteView();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
           // Re-renders from the note already held without fetching again, so on first display the
           // view is built both here and in the constructor.
           setNoteView();
        }


        /// <summary>
        /// API初期化
        /// </summary>
        private void initApi()
        {
            try
            {
                api = ApiClient.GetInstance(config.currentAccount.server_address, config.currentAccount.uid);
            }
            catch (Exception ex)
            {
                //ログ送信
                if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:NotesListPage.initApi()]") == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }
        private void getNotesDetail()
        {
            try
            {
                _notesData = new NotesData();
                // Without a CSRF token no request is made and the empty note set just above is
                // what gets shown.
                if (api.existCsrfToken)
                {
                    var result = api.getNotesDetail(noteId);
                    // Only a non-null result whose Type is "success" replaces the note; any other
                    // answer keeps the empty one.
                    if (result != null && result.Type == "success")
                    {
                        _notesData = result.note;
                    }
                }
            }
            catch (Exception ex)
            {
                //ログ送信(端末のUIDがない場合、ログ送信しない)
                if (config.currentAccount.uid != null && new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:NotesListPage.getNotes()]") == null && !isDisplayedOfflineAlert)
                {
                    // Reached only when a uid exists, logging returned null and no offline alert
                    // has yet been shown by this method.
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    isDisplayedOfflineAlert = true;
                }
            }
        }

        /// <summary>
        /// webView高さセット
        /// </summary>
        private void RegisterAction()
        {
            try
            {
                webView.RegisterAction(data =>
                {
                    // The received data must be a whole number; 40 is added as margin, so "600"
                    // gives a WebView height of 640.
                    webViewHeight = int.Parse(data) + 40;
                    webView.HeightRequest = webViewHeight;
                });
            }
            catch (Exception ex)
            {
                //ログ送信
                if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:NotesDetailPage.RegisterAction()]") == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }

        private void setNoteView()
        {
            try
            {
                HtmlWebViewSource source = new HtmlWebViewSource();
                bool br = false;
                string webViewstring = "";
                // For a null or empty body no HTML is built and the WebView keeps the source it
                // already had, while the rest of the view is still updated.
                if (_notesData.body != "" && _notesData.body != null)
                {
                    // A body containing "<p>" or "<br>" is taken as HTML and left alone; otherwise
                    // each newline becomes "<br>", so "a\nb" renders as "a<br>b".
                    if (_notesData.body.Contains("<p>")|| _notesData.body.Contains("<br>"))
                    {
                        br = true;
                    }
                    if (!br)
                    {
                        // The replacement is written back into _notesData.body, and because the
                        // result then contains "<br>", a later re-render from OnAppearing does not
                        // convert it a second time.
                        _notesData.body = _notesData.body.Replace("\n", "<br>");
                    }
                    // When the page has loaded, this script reads the scroll height of the wrapper
                    // div and passes it to MyCalc.heavyAdd.
                    string s = "<script>window.onload = function() {var wrapper = document.getElementById(\"wrapper\");\n   var width = wrapper.scrollWidth;var height = wrapper.scrollHeight;var size = {scrollWidth: width, scrollHeight: height};MyCalc.heavyAdd(height)};</script>";
                    string style = "<style>body{ font-size:13pt;font-family:'MS Pゴシック',sans-serif; word-break: break-all;}  p {margin:0;padding:0;} </style>";
                    string webUrlMatche = @"http(s)?://([\w-]+\.)+[\w-]+(/[\w-./?%&=]*)?";
                    var urlMatches = Regex.Matches(_notesData.body, webUrlMatche, RegexOptions.IgnoreCase);
                    // The body is placed inside the div with id "wrapper", which is the element
                    // the script measures; the viewport meta tag makes the page use the device
                    // width.
                    webViewstring = "<html><head><meta name='viewport' content='width = device-width,initial-scale = 1'>" + style + "</head>" +
                        "<body><div id=\"wrapper\" > " + _notesData.body + "</div>" + s + "</body></html>";
                    source.Html = webViewstring;
                    webView.Source = source;

                }
                noteStack.BindingContext = _notesData;
                // Removing before adding keeps exactly one handler attached even though this
                // method runs on every move and on every OnAppearing.
                webView.Navigating -= browser_Navigated;
                webView.Navigating += browser_Navigated;
                // The height callback is registered again on every render.
                RegisterAction();
                // Both links start visible and are hidden below when the current note is at either
                // end of the list.
                NextStack.IsVisible = true;
                PrevStack.IsVisible = true;
                string nextNote_id = "";
                string prevNote_id = "";
                string prevTitle = "";
                string nextTitle = "";
                // A next note exists unless the current note is last; with three ids and the
                // current one at index 1, next is the id at index 2.
                if (note_id_dic.Count != note_id_dic.IndexOf(noteId) + 1)
                {
                    var index = note_id_dic.IndexOf(noteId) + 1;
                    nextNote_id = note_id_dic[index];
                }
                // The first note has no previous one, so its link is hidden and prevNote_id stays
                // empty.
                if (note_id_dic.IndexOf(noteId) == 0)
                {
                    PrevStack.IsVisible = false;
                }
                else
                {
                    var index = note_id_dic.IndexOf(noteId) - 1;
                    prevNote_id = note_id_dic[index];
                }
                // Titles are looked up by id in the full collection; a side that has no neighbour
                // keeps an empty id and an empty title.
                foreach (NotesData data in _notesCollection)
                {
                    if (nextNote_id == data.note_id)
                    {
                        nextTitle = data.title;
                    }
                    if (prevNote_id == data.note_id)
                    {
                        prevTitle = data.title;
                    }
                }
                string prev = prevTitle;
                string next = nextTitle;
                // Titles longer than five characters are cut to five plus "..", so "Sports Day"
                // becomes "Sport..".
                if (prevTitle.Length > 5)
                {
                    prev = prevTitle.Substring(0, 5) + "..";
                }
                if (nextTitle.Length > 5)
                {
                    next = nextTitle.Substring(0, 5) + "..";
                }
                prevTitleLabel.Text = prev;
                nextTitleLabel.Text = next;
                // With three ids and the current one at index 2, Count 3 equals 2 + 1, so the next
                // link is hidden.
                if (note_id_dic.Count == note_id_dic.IndexOf(noteId) + 1)
                {
                    NextStack.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                //ログ送信
                if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:NotesDetailPage.setNoteView()]") == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }

        private async void browser_Navigated(object sender, WebNavigatingEventArgs e)
        {
            try
            {
                // Any URL that contains "https" anywhere is kept out of the WebView and handed to
                // the system through Launcher; all other navigation goes on inside the WebView.
                if (e.Url != null && e.Url.Contains("https"))
                {
                    e.Cancel = true;
                    await Launcher.OpenAsync(new Uri(e.Url));
                }
            }
            catch (Exception ex)
            {
                //ログ送信
                if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:NotesDetailPage.browser_Navigated()]") == null)
                {
                    await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }


        /// <summary>
        /// ローディング表示
        /// </summary>
        private void DisplayLoading()
        {
            try
            {
                // Each call flips the indicator, so two calls in a row return it to hidden and
                // stopped.
                if (indicator.IsRunning)
                {
                    indicator.IsRunning = false;
                    indicator.IsVisible = false;
                }
                else
                {
                    // The half-transparent black background sits behind a white spinner.
                    indicator.BackgroundColor = Color.FromRgba(0, 0, 0, 0.5);
                    indicator.Color = Color.White;
                    indicator.IsRunning = true;
                    indicator.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                //ログ送信(端末のUIDがない場合、ログ送信しない)
                if (config.currentAccount.uid != null && new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:NotesDetailPage.DisplayLoading()]") == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }

        /// <summary>
        /// A right swipe goes to the previous note, at the lower index in note_id_dic.
        /// </summary>
        private void RightSwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            try
            {
                int noteIndex = 0;
                // At index 0, or when the id is not in the list (IndexOf is -1), nothing happens.
                if (note_id_dic.IndexOf(noteId) > 0)
                {
                    noteIndex = note_id_dic.IndexOf(noteId) - 1;
                    noteId = note_id_dic[noteIndex];
                    getNotesDetail();
                    setNoteView();
                }
            }
            catch (Exception ex)
            {
                //ログ送信
                if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:NotesDetailPage.RightSwipeGestureRecognizer_Swiped()]") == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }
        /// <summary>
        /// A left swipe goes to the next note, at the higher index in note_id_dic.
        /// </summary>
        private void LeftSwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            try
            {
                int noteIndex = 0;
                // On the last note Count equals index + 1, so nothing happens.
                if (note_id_dic.Count > note_id_dic.IndexOf(noteId) + 1)
                {
                    noteIndex = note_id_dic.IndexOf(noteId) + 1;
                    noteId = note_id_dic[noteIndex];
                    getNotesDetail();
                    setNoteView();
                }
            }
            catch (Exception ex)
            {
                //ログ送信
                if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:NotesDetailPage.LeftSwipeGestureRecognizer_Swiped()]") == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }

        /// <summary>
        /// Same move as a right swipe, triggered from the previous-note link.
        /// </summary>
        private void PrevTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                int noteIndex = 0;
                if (note_id_dic.IndexOf(noteId) > 0)
                {
                    noteIndex = note_id_dic.IndexOf(noteId) - 1;
                    noteId = note_id_dic[noteIndex];
                    getNotesDetail();
                    setNoteView();
                }
            }
            catch (Exception ex)
            {
                //ログ送信
                if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:NotesDetailPage.RightSwipeGestureRecognizer_Swiped()]") == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }
        /// <summary>
        /// Same move as a left swipe, triggered from the next-note link.
        /// </summary>
        private void NextTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                int noteIndex = 0;
                if (note_id_dic.Count > note_id_dic.IndexOf(noteId) + 1)
                {
                    noteIndex = note_id_dic.IndexOf(noteId) + 1;
                    noteId = note_id_dic[noteIndex];
                    getNotesDetail();
                    setNoteView();
                }
            }
            catch (Exception ex)
            {
                //ログ送信
                if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:NotesDetailPage.LeftSwipeGestureRecognizer_Swiped()]") == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }

        /// <summary>
        /// ヘッダーロゴタップ処理
        /// </summary>
        /// <param name="sender"></param>
        private async void OnHeaderLogo_Tapped(object sender)
        {
            // A tap that arrives while another navigation is pending is dropped; the finally block
            // clears the flag even when navigation throws.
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


        /// <summary>
        /// ホームアイコンタップ処理
        /// </summary>
        /// <param name="sender"></param>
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
        /// 戻るアイコンタップ処理
        /// </summary>
        /// <param name="sender"></param>
        private async void OnBackIcon_Tapped(object sender)
        {
            // Same guard as the logo tap, but it pops only this page.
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
                    // Opens a new list page on top of this one instead of going back to an
                    // existing one.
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
                    // Pushes a new TroublePage, guarded by the same flag.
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
                    // Pushes a new SettingMenuPage, guarded by the same flag.
                    await Navigation.PushAsync(new SettingMenuPage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }
        private async void LinkTextTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Nothing happens for a null or empty link; otherwise the tap count is sent before
                // the link opens, so if sendFollowLink throws the link is not opened.
                if (_notesData.link_url != null && _notesData.link_url != "")
                {
                    //リンクタップカウント送信
                    api.sendFollowLink("notes", _notesData.note_id, null);
                    // A link_url that is not a valid absolute URI makes the Uri constructor throw,
                    // which is logged by the catch below.
                    await Launcher.OpenAsync(new Uri(_notesData.link_url));
                }
            }
            catch (Exception ex)
            {
                //ログ送信
                if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:NotesDetailPage.LinkTextTapGestureRecognizer_Tapped()]") == null)
                {
                    await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }
    }
}
