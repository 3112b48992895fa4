/*
 * Shows one letter fetched from the server, renders its body in a WebView, lists its replies, and
 * lets the user reply either with free text or by picking offered choices. The constructor copies
 * the ids of the passed letter list into letter_id_dic and calls getSelectedLetter, which stores
 * the API result in the fields ld, rd and currentLetterId. It then calls setLetter, which rebuilds
 * every visible part of the page from those fields alone. Every later move (swipe, prev/next tap,
 * a successful send) repeats this order: fetch first, then rebuild. Caught errors go to
 * LogMessage.displayError, and a generic offline alert is shown only when that call returns null.
 */
using dentatsukun.Controls;
using dentatsukun.Datas;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using dentatsukun.Models;
using dentatsukun.Resx;
using dentatsukun.TemplatePage;
using dentatsukun.ViewModels;
using System.Text.RegularExpressions;

namespace dentatsukun.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplayLetterPage : CommonTemplatePage
    {
        /// <summary>
        /// Shared configuration: the current account's server address and uid feed every API call
        /// and error log, and funcParams supplies the page title and header color.
        /// </summary>
        AppConfig config = AppConfig.getInstance();
        private ApiClient api;
        /// <summary>
        /// Set by the RegisterAction callback to the content height reported by the page script,
        /// plus 40.
        /// </summary>
        private int webViewWidth;
        private int webViewHeight;
        /// <summary>
        /// One indicator reused for the whole page; DisplayLoading shows or hides it depending on
        /// its IsRunning state.
        /// </summary>
        ActivityIndicator indicator = new ActivityIndicator();
        /// <summary>
        /// Latest editor text recorded by OnTextChanged and read by SendButton_Clicked.
        /// </summary>
        string replyMessage;
        AbsoluteLayout absoluteLayout = new AbsoluteLayout();
        /// <summary>
        /// Id of the letter currently shown; its index in letter_id_dic decides which letters count
        /// as previous and next.
        /// </summary>
        string letterId;
        /// <summary>
        /// Id of the last letter fetched successfully, passed back to getLetter02 on the next
        /// fetch; it is still null during the first fetch from the constructor.
        /// </summary>
        string currentLetterId;
        string reply_type;
        /// <summary>
        /// Maps each choice key to its display text, so SendChoiceButton_Clicked can turn the
        /// selected texts back into keys.
        /// </summary>
        Dictionary<string, string> selectionDic = new Dictionary<string, string>();
        LetterData ld = new LetterData();
        /// <summary>
        /// rc holds the Choice items that setLetter builds and binds to choiceListView;
        /// choiceBtn_Clicked recolors them in place.
        /// </summary>
        ObservableCollection<Choice> rc = new ObservableCollection<Choice>();
        ObservableCollection<Replies> rd = new ObservableCollection<Replies>();
        /// <summary>
        /// Letter ids in the same order as the list passed to the constructor, so adjacent entries
        /// are the previous and next letters.
        /// </summary>
        List<string> letter_id_dic = new List<string>();
        /// <summary>
        /// Kept only to look up the titles of the neighbouring letters by id.
        /// </summary>
        ObservableCollection<RecentLetters> RecentLetters = new ObservableCollection<RecentLetters>();
        string pageColorStr;
        /// <summary>
        /// Set while a header tap handler runs and cleared in that handler's finally block.
        /// </summary>
        private bool isMenuTapped = false;
        /// <summary>
        /// Display texts of the currently selected choices: at most one for single-choice letters,
        /// any number for multiple-choice letters.
        /// </summary>
        List<string> choiceList = new List<string>();
        private bool isContruct = false;

        /// <summary>
        /// Builds the page for the tapped item; recentLetters gives the order used for prev/next
        /// moves and the titles shown for them.
        /// </summary>
        public DisplayLetterPage(RecentLetters item, ObservableCollection<RecentLetters> recentLetters)
        {
            InitializeComponent();
            // The indicator is not running yet, so this call adds the overlay and starts it;
            // OnAppearing later removes it.
            DisplayLoading();

            letterId = item.letter_id;
            RecentLetters = recentLetters;
            foreach (RecentLetters r in recentLetters)
            {
                letter_id_dic.Add(r.letter_id);
            }

            // Title and title color come from the current function's parameters; the color also
            // tints the send and reply buttons.
            PageTitle = config.funcParams["jname"];
            PageTitleColor = Color.FromHex(config.funcParams["color"]);
            // Shows the organisation and class joined by a full-width space, then a line break and
            // the user name.
            CurrentAccount = config.currentAccount.org_belong + "　" + config.currentAccount.class_belong + "\r\n" + config.currentAccount.user_name;

            // Header処理
            OnBackIconTapped = new Command(OnBackIcon_Tapped);
            OnNewsIconTapped = new Command(OnNewsIcon_Tapped);
            OnSettingIconTapped = new Command(OnSettingIcon_Tapped);
            OnFaqIconTapped = new Command(OnFaqIcon_Tapped);
            OnHeaderLogoTapped = new Command(OnHeaderLogo_Tapped);
            // No target is given, and currentLetterId is still null, so only letterId identifies
            // the letter for this first fetch.
            getSelectedLetter(letterId,currentLetterId,null);
            // Must follow getSelectedLetter, because setLetter only reads ld and rd and does not
            // fetch anything.
            setLetter();
            isContruct = true;
        }

        /// <summary>
        /// Runs on every appearance, including right after construction, and rebuilds the UI from
        /// the cached letter without calling the API again.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {

                setLetter();
            }
            catch (Exception e)
            {
                // A non-null return from displayError means the error was already reported, so the
                // offline alert is skipped.
                if (new LogMessage().displayError(e,config.currentAccount.server_address,config.currentAccount.uid,"[ERR:DisplayLetterPage.OnAppearing()]") != null) return;

                DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
            }
            finally
            {
                // Hides the loading overlay the constructor started, if it is still running.
                if(indicator.IsRunning)DisplayLoading();
            }
        }

        /// <summary>
        /// ロード中画面に切り替え
        /// </summary>
        private void DisplayLoading()
        {
            // Toggles the overlay: when the indicator is running it stops it and detaches the
            // layout; otherwise it sets up, attaches and starts it.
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
                    // With PositionProportional, x and y of 0.5 centre the indicator, while width
                    // and height stay absolute at 60 units.
                    AbsoluteLayout.SetLayoutFlags(indicator, AbsoluteLayoutFlags.PositionProportional);
                    AbsoluteLayout.SetLayoutBounds(indicator, new Rectangle(0.5, 0.5, 60, 60));

                    // A half-transparent black square behind a near-opaque white spinner.
                    indicator.BackgroundColor = Color.FromRgba(0, 0, 0, 0.5);
                    indicator.Color = Color.FromRgba(255, 255, 255, 0.9);
                    absoluteLayout.Children.Add(indicator);
                    grid.Children.Add(absoluteLayout);

                    indicator.IsRunning = true;
                    indicator.IsVisible = true;
                }
            }catch (Exception e)
            {
                // Logging through displayError is tried only when a uid exists; otherwise the
                // offline alert is shown straight away.
                if (config.currentAccount.uid != null && new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:DisplayLetterPage.DisplayLoading()]") != null) return;

                DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
            }

        }

        //webページ読み込み時
        public async void browser_Navigated(object sender, WebNavigatingEventArgs e)
        {
            // Attached to the WebView's Navigating event by setLetter, so it can cancel a
            // navigation before the page loads.
            try
            {

                // Any URL containing "https" is kept out of the WebView and handed to the system
                // launcher. Other URLs, such as the initial HTML source, load normally.
                if (e.Url != null && e.Url.Contains("https"))
                {
                    e.Cancel = true;
                    await Launcher.OpenAsync(new Uri(e.Url));
                }
            }
            catch (Exception err)
            {
                if (new LogMessage().displayError(err, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:DisplayLetterPage.browser_Navigated()]") != null) return;
                await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
            }
        }

        /// <summary>
        /// 選択したお知らせ情報を取得
        /// </summary>
        private void getSelectedLetter(string letterId,string currentLetterId,string target)
        {
            // Replaces ld and rd only on a "success" result. On any other outcome, including a
            // missing CSRF token, they keep their previous letter's values.
            try
            {

                ApiClient api = ApiClient.GetInstance(config.currentAccount.server_address, config.currentAccount.uid);
                // Without a CSRF token nothing is fetched and no message is shown.
                if (api.existCsrfToken)
                {
                    // The parameter currentLetterId shadows the field of the same name; the field
                    // is updated through this. on success.
                    FunctionDataResult Result = api.getLetter02(letterId,currentLetterId,target);
                    if (Result != null)
                    {
                        if (Result.Type == "success")
                        {
                            noDataLabel.IsVisible = false;
                            ld = Result.letter;
                            rd = Result.replies;
                            this.currentLetterId = ld.letter_id;
                        }
                        else
                        {
                            // The API answered but not with success: the no-data label is shown
                            // while the earlier letter data stays in place.
                            noDataLabel.IsVisible = true;
                        }
                    }
                    else
                    {
                        //API取得失敗時
                        webViewFrame.IsVisible = false;
                        // A null result hides the letter body and the replies and shows only the
                        // no-data label.
                        noDataLabel.IsVisible = true;
                        replysStack.IsVisible = false;
                    }
                }
            }
            catch (Exception e)
            {
                if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:DisplayLetterPage.getSelectedLetter()]") != null) return;

                DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
            }
        }

        /// <summary>
        /// お知らせ情報を表示
        /// </summary>
        private void setLetter()
        {
            // Order matters: body HTML, clearing, navigation labels, replies, then the choice or
            // reply UI. Every step reads only ld, rd, letterId and letter_id_dic.
            try
            {
                var htmlSource = new HtmlWebViewSource();
                bool existEl = false;
                string html = "";
                // With an empty or null body the WebView keeps whatever HTML it showed before.
                if (ld.body != "" && ld.body != null)
                {
                    // A body containing <p> or <br> is treated as HTML. Otherwise plain newlines
                    // become <br>, e.g. "Hi\nAll" becomes "Hi<br>All". Because ld.body itself is
                    // rewritten, later calls see <br> and leave it alone.
                    if (ld.body.Contains("<p>") || ld.body.Contains("<br>"))
                    {
                        existEl = true;
                    }
                        
                    if (!existEl)
                    {
                        ld.body = ld.body.Replace("\n", "<br>");
                    }
                    // On load, the script measures the wrapper div's scrollHeight and passes it to
                    // MyCalc.heavyAdd. The callback from RegisterAction receives that value and
                    // sizes the WebView.
                    string script = "<script>window.onload = function() {var wrapper = document.getElementById(\"wrapper\");\n   var width = wrapper.scrollWidth;var height = wrapper.scrollHeight;var size = {scrollWidth: width, scrollHeight: height};MyCalc.heavyAdd(height)};</script>";
                    // Zero paragraph margins and break-all wrapping keep the measured height close
                    // to the text itself.
                    string style = "<style>body{ font-size:13pt;font-family:'MS Pゴシック',sans-serif; word-break: break-all;}  p {margin:0;padding:0;} </style>";

                    string reg = @"http(s)?://([\w-]+\.)+[\w-]+(/[\w-./?%&=]*)?";
                    Regex.Matches(ld.body, reg, RegexOptions.IgnoreCase);

                    // The body sits inside the div with id "wrapper", which is the element the
                    // script measures.
                    html = "<html><head><meta name='viewport' content='width = device-width,initial-scale = 1'>" + style + "</head><body><div id=\"wrapper\" > " + ld.body + "</div>" + script + "</body></html>";
                    htmlSource.Html = html;
                    webView.Source = htmlSource;
                }
                //clear content
                replyListView.ItemsSource = null;
                choiceListView.ItemsSource = null;
                choiceViewStack.IsVisible = false;
                replyMessageButton.IsVisible = false;
                choiceTitleLabel.IsVisible = true;
                choiceList = new List<string>();

                // The letter's own fields, such as the title, bind to letterStack through ld.
                letterStack.BindingContext = ld;

                NextStack.IsVisible = true;
                PrevStack.IsVisible = true;

                string nextLetterId = "";
                string prevLetterId = "";
                string nextTitle = "";
                string prevTitle = "";
                //rightmostIndexItemButton(next)
                if (letter_id_dic.Count !=  letter_id_dic.IndexOf(letterId)+1)
                {
                    int next = (letter_id_dic.IndexOf(letterId)) + 1;

                    nextLetterId = letter_id_dic[next];
                }

                //leftIndexItemButton(prev)
                if (letter_id_dic.IndexOf(letterId)==0)
                {
                    PrevStack.IsVisible = false;
                }
                else
                {
                    int prev = (letter_id_dic.IndexOf(letterId))-1;
                    
                    prevLetterId = letter_id_dic[prev];
                }

                // Titles come from the passed list by matching ids. An empty id matches no entry,
                // so the missing side keeps an empty title.
                foreach (RecentLetters rl in RecentLetters)
                {
                    if (nextLetterId == rl.letter_id) nextTitle = rl.title;
                    if (prevLetterId == rl.letter_id) prevTitle = rl.title;
                }

                string resultText = prevTitle;
                string NresultText = nextTitle;

                // Titles longer than 5 characters are cut to their first 5 plus "..", e.g. "Sports
                // Day" becomes "Sport..".
                if (prevTitle.Length > 5)
                {
                    resultText = prevTitle.Substring(0, 5) + "..";
                }

                if (nextTitle.Length>5)
                {
                    NresultText = nextTitle.Substring(0, 5) + "..";
                }

                prevTitleLabel.Text=resultText;
                nextTitleLabel.Text=NresultText;

                // Same last-item test as above; this one hides the next button.
                if(letter_id_dic.Count == letter_id_dic.IndexOf(letterId) + 1) NextStack.IsVisible = false;

                // With any replies, the list gets a fixed height of 300. With none, it collapses
                // to 0 and the caution and no-reply labels appear.
                if (rd.Count > 0)
                {
                    letterCaution.IsVisible = false;
                    noReplyLabel.IsVisible = false;
                    replyListView.ItemsSource = rd;
                    replyListView.HeightRequest = 300;
                }
                else
                {
                    replyListView.HeightRequest = 0;
                    letterCaution.IsVisible = true;
                    noReplyLabel.IsVisible = true;
                    noReplyLabel.Text = AppResources.No_replies_now;
                }

                // A reply_type of "0" or empty means no choices. "1" is single-choice, and any
                // other value uses the multiple-choice title.
                if (ld.reply_type != "0" && ld.reply_type != "")
                {
                    //Choice type = 選択肢あり
                    choiceViewStack.IsVisible = true;
                    if (ld.reply_type == "1")
                    {
                        choiceTitleLabel.Text = AppResources.Select_from_the_following;
                    }
                    else
                    {
                        choiceTitleLabel.Text = AppResources.Select_from_the_following_multiple;
                    }


                    // Rebuilt from scratch on every call. Each entry becomes a Choice showing its
                    // Value in the unselected light green, and a duplicate key keeps its first
                    // text in selectionDic.
                    rc = new ObservableCollection<Choice>();
                    selectionDic.Clear();
                    if (ld.reply_choices_ml != null)
                    {
                        foreach (var posts in ld.reply_choices_ml)
                        {
                            Choice choicePost = new Choice();
                            choicePost.reply_choice = posts.Value;
                            if(!selectionDic.ContainsKey(posts.Key)) selectionDic.Add(posts.Key, posts.Value);
                            choicePost.choice_color = Color.FromHex("#b0cc77");
                            rc.Add(choicePost);
                        }
                        choiceListView.ItemsSource = rc;
                        reply_type = ld.reply_type;
                    }
                    // The send button for choices takes the page's title color.
                    SendChoiceButton.BackgroundColor = PageTitleColor;
                }
                else
                {

                    choiceTitleLabel.IsVisible = false;
                    // A letter without choices offers a free-text reply button only when reply_flg
                    // is neither "0" nor empty.
                    if (ld.reply_flg != "0" && ld.reply_flg != "")
                    {
                        replyMessageButton.IsVisible = true;
                        replyMessageButton.Text = AppResources.Reply_to_this;
                        replyMessageButton.BackgroundColor = PageTitleColor;
                    }
                }


                // Removing the handler before adding it keeps exactly one subscription, however
                // often setLetter runs.
                webView.Navigating -= browser_Navigated;
                webView.Navigating += browser_Navigated;

                // Registered again on every rebuild so the height callback applies to the newly
                // loaded HTML.
                RegisterAction();

            }
            catch (Exception e)
            {
                if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:DisplayLetterPage.getSelectedLetter()]") != null) return;

                DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
            }
        }
        //返信情報構築
        private void updateReply()
        {
            // Binds the current rd whenever it is non-null, even when it is empty. Callers run it
            // after a fresh fetch.
            if (rd != null)
            {
                replyListView.ItemsSource = rd;
                noReplyLabel.IsVisible = false;
            }
            else
            {
                noReplyLabel.IsVisible = true;
                noReplyLabel.Text = AppResources.No_replies_now;
            }

        }

        private void OnTextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            try
            {

                // Only records the text; nothing is sent until SendButton_Clicked.
                replyMessage = e.NewTextValue;
            }
            catch (Exception err)
            {
                if (new LogMessage().displayError(err, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:DisplayLetterPage.OnTextChanged()]") != null) return;

                DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
            }

        }

        private async void SendButton_Clicked(object sender, EventArgs args)
        {
            try
            {

                // An empty or null message is rejected with an alert before any API call.
                if (replyMessage == "" || replyMessage == null)
                {
                    await DisplayAlert(AppResources.Blank, AppResources.Resend_after_entering, "OK");
                    return;
                }
                else
                {
                    Button senderButton = (Button)sender;
                    // Dimmed as pressed feedback; this handler does not restore the opacity.
                    senderButton.Opacity = 0.7;
                    ApiClient api = ApiClient.GetInstance(config.currentAccount.server_address, config.currentAccount.uid);
                    // Without a CSRF token the message is silently not sent.
                    if (api.existCsrfToken)
                    {
                        // The reply is tied to the letter currently held in ld.
                        RegistRoot result = api.sendReplyMessage(ld.letter_id, replyMessage);

                        if (result.Type == "success")
                        {
                            await DisplayAlert(AppResources.Send_completely, AppResources.Sent_message, "OK");
                            // After success the popup closes and the same letter is fetched again,
                            // so the new reply appears in the list.
                            popupView.IsVisible = false;
                            getSelectedLetter(ld.letter_id,currentLetterId,null);
                            updateReply();
                            setLetter();
                        }
                        else
                        {
                            await DisplayAlert(AppResources.Unable_send_message, result.Message, "OK");
                        }
                    }
                }

            }
            catch (Exception e)
            {
                if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:DisplayLetterPage.SendButton_Clicked()]") != null) return;

                await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                return;
            }

        }

          // ChoiceActivity for ListView
        private async void choiceBtn_Clicked(object sender, EventArgs e)
        {
            try
            {

                // The tapped choice is identified by its button text, which must equal a Choice's
                // reply_choice.
                Xamarin.Forms.Button senderButton = (Xamarin.Forms.Button)sender;
                // Single choice: the tapped item turns dark green, all others turn light green,
                // and choiceList is replaced with just that text.
                if (ld.reply_type == "1")
                {
                    
                    foreach(Choice chs in rc)
                    {
                        if (chs.reply_choice == senderButton.Text)
                        {
                            chs.choice_color = Color.FromHex("#80b418");
                        }
                        else
                         {
                            chs.choice_color = Color.FromHex("#b0cc77");
                        }
                    }
                    choiceList = new List<string>();
                    choiceList.Add(senderButton.Text);
                   
                }
                else if (ld.reply_type == "2")
                {
                    if (!choiceList.Contains(senderButton.Text))
                    {
                        choiceList.Add(senderButton.Text);
                    }
                    else
                    {
                        
                        choiceList.Remove(senderButton.Text);
                    }

                    foreach(Choice chs in rc)
                    {
                        if (choiceList.Contains(chs.reply_choice) )
                        {
                            chs.choice_color = Color.FromHex("#80b418");
                        }
                        else
                        {
                            chs.choice_color = Color.FromHex("#b0cc77");
                        }
                    }

                }
            }
            catch (Exception err)
            {
                if (new LogMessage().displayError(err, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:DisplayLetterPage.choiceBtn_Clicked()]") != null) return;
                await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
            }
        }

        void RegisterAction()
        {
            try
            {
                // The callback receives the height from the page script as a string. For example,
                // "500" gives a WebView height request of 540.
                webView.RegisterAction(data =>
                {
                    webViewHeight = int.Parse(data) +40;
                    webView.HeightRequest = webViewHeight;
                });
                 
            }
            catch (Exception e)
            {
                if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:DisplayLetterPage.RegisterAction()]") != null) return;

                DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
            }
        }
        //When choice type is used
        private async void SendChoiceButton_Clicked(object sender, EventArgs args)
        {
            try
            {
                // Nothing is sent while no choice is selected.
                if (choiceList.Count == 0)
                {
                    await DisplayAlert(AppResources.Blank, AppResources.Resend_after_entering, "OK");
                    return;
                }
                else
                {
                    Button senderButton = (Button)sender;
                    senderButton.Opacity = 0.7;
                    String sendReply = "";
                    // Sorting by display text sets the order of the keys sent, not the order the
                    // user tapped them.
                    choiceList.Sort();
                    foreach (String choices in choiceList)
                    {
                        // Each selected text is turned back into every key whose text matches,
                        // trimmed and followed by a newline. For example, {"A ":"Yes","B":"No"}
                        // with both selected gives "B\nA\n", because "No" sorts before "Yes".
                        foreach (KeyValuePair<string, string> pair in  selectionDic)
                        {
                            if (pair.Value == choices) sendReply += pair.Key.Trim() + "\n";
                        }
                    }
                    ApiClient api = ApiClient.GetInstance(config.currentAccount.server_address, config.currentAccount.uid);
                    // The chosen keys travel as an ordinary reply message for the current letter.
                    RegistRoot result = api.sendReplyMessage(ld.letter_id, sendReply);

                    if (result.Type == "success")
                    {
                        await DisplayAlert(AppResources.Send_completely, AppResources.Sent_message, "OK");
                        popupView.IsVisible = false;
                        // Selections are cleared before the same letter is fetched again and the
                        // page rebuilt.
                        choiceList = new List<string>();
                        getSelectedLetter(ld.letter_id,currentLetterId,null);
                        setLetter();
                        updateReply();
                    }
                    else
                    {
                        await DisplayAlert(AppResources.Unable_send_message, result.Message, "OK");
                    }
                }

            }
            catch (Exception e)
            {
                if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:DisplayLetterPage.SendButton_Clicked()]") != null) return;

                await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                return;
            }

        }
        //popup for send reply Message
        private void MessageButton_Clicked(object sender, EventArgs args)
        {
            try
            {
                // Each opening starts with an empty editor; the popup is tinted with the page
                // title color.
                editor.Text = "";
                Button senderButton = (Button)sender;
                senderButton.Opacity = 0.7;
                popupView.IsVisible = true;

                editorStack.BackgroundColor = PageTitleColor;
                sendButton.BackgroundColor = PageTitleColor;
            }
            catch (Exception e)
            {
                if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:DisplayLetterPage.MessageButton_Clicked()]") != null) return;

                DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
            }
        }
        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            try
            {

                Button senderButton = (Button)sender;
                senderButton.Opacity = 0.7;
                // Only hides the popup: nothing is sent, and the last typed text stays in
                // replyMessage.
                popupView.IsVisible = false;
            }
            catch (Exception err)
            {
                if (new LogMessage().displayError(err, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:DisplayLetterPage.CancelButton_Clicked()]") != null) return;

                DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
            }
        }

        /// <summary>
        /// The header handlers share one pattern: isMenuTapped is set, a navigation call starts
        /// without being awaited, and finally clears the flag as soon as that call returns.
        /// </summary>
        private void OnHeaderLogo_Tapped(object sender)
        {
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    Navigation.PopToRootAsync();
                }
            }
            catch (Exception e)
            {
                // Errors here show the stack trace directly instead of going through LogMessage.
                DisplayAlert("OnHeaderLogo_Tapped", e.StackTrace, "OK");
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        private void OnBackIcon_Tapped(object sender)
        {
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Returns to the page that pushed this one.
                    Navigation.PopAsync();
                }
            }
            catch (Exception e)
            {
                DisplayAlert("OnBackIcon_Tapped", e.StackTrace, "OK");
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        private void OnNewsIcon_Tapped(object sender)
        {
            // This handler has no catch block, so an exception reaches the command's caller after
            // the flag is cleared.
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    Navigation.PushAsync(new NotesListPage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        private void OnFaqIcon_Tapped(object sender)
        {
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    Navigation.PushAsync(new TroublePage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        private void OnSettingIcon_Tapped(object sender)
        {
            try
            {
                if (!isMenuTapped) 
                {
                    isMenuTapped = true;
                    Navigation.PushAsync(new SettingMenuPage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }


        /// <summary>
        /// A right swipe moves to the previous letter when one exists. letterId is updated before
        /// the fetch, so getSelectedLetter receives the new id along with the previous letter's
        /// currentLetterId.
        /// </summary>
        private void RightSwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            try
            {
                int prev = 0;
                if (letter_id_dic.IndexOf(letterId) > 0)
                {
                    prev = (letter_id_dic.IndexOf(letterId)) - 1;
                    letterId = letter_id_dic[prev];
                    getSelectedLetter(letterId, currentLetterId, null);
                    setLetter();
                    
                }
            }
            catch (Exception err)
            {
                if (new LogMessage().displayError(err, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:DisplayLetterPage.RightSwipeGestureRecognizer_Swiped()]") != null) return;

                DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
            }
        }

        /// <summary>
        /// A left swipe moves to the next letter when the current one is not last, using the same
        /// fetch-then-setLetter order.
        /// </summary>
        private void LeftSwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            try
            {
                int next = 0;
                if (letter_id_dic.Count >letter_id_dic.IndexOf(letterId)+1)
                {
                    next = (letter_id_dic.IndexOf(letterId)) + 1;
                    letterId = letter_id_dic[next];
                    getSelectedLetter(letterId, currentLetterId, null);
                    setLetter();
                }
            }
            catch (Exception err)
            {
                if (new LogMessage().displayError(err, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:DisplayLetterPage.LeftSwipeGestureRecognizer_Swiped()]") != null) return;

                DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
            }
        }

        /// <summary>
        /// The tap equivalent of the right swipe, with the same index check and order.
        /// </summary>
        private void PrevTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                int prev = 0;
                if (letter_id_dic.IndexOf(letterId) > 0)
                {
                    prev = (letter_id_dic.IndexOf(letterId)) - 1;
                    letterId = letter_id_dic[prev];
                    getSelectedLetter(letterId, currentLetterId, null);
                    setLetter();

                }
            }
            catch (Exception err)
            {
                if (new LogMessage().displayError(err, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:DisplayLetterPage.RightSwipeGestureRecognizer_Swiped()]") != null) return;

                DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
            }
        }

        /// <summary>
        /// The tap equivalent of the left swipe. For example, with 4 ids and the current one at
        /// index 1, it loads the id at index 2.
        /// </summary>
        private void NextTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                int next = 0;
                if (letter_id_dic.Count > letter_id_dic.IndexOf(letterId) + 1)
                {
                    next = (letter_id_dic.IndexOf(letterId)) + 1;
                    letterId = letter_id_dic[next];
                    getSelectedLetter(letterId, currentLetterId, null);
                    setLetter();
                }
            }
            catch (Exception err)
            {
                if (new LogMessage().displayError(err, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:DisplayLetterPage.LeftSwipeGestureRecognizer_Swiped()]") != null) return;

                DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
            }
        }
    }//class
}//namspace
