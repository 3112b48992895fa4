/*
 * Runs a per-day attendance form: the user picks a day on a calendar, sees the saved selections
 * for it, and sends or cancels them through ApiClient. The constructor starts the loading overlay,
 * sets the culture from the server language, wires the header commands, gets the API client and
 * builds the calendar. OnAppearing then reloads the closing and sent date sets from AppConfig,
 * builds the input form for the selected day (tempDate) unless that day is closed, paints the
 * calendar events and stops the overlay. Day taps rebuild the form, and picker and editor events
 * fill the string fields that the send and cancel handlers post to the server. The changed_input
 * flag is shared by all handlers, so leaving the page or switching day while a pick is in progress
 * asks for confirmation first, and every date set compares days as "yyyy-MM-d" strings.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Plugin.Calendar.Controls;
using Xamarin.Plugin.Calendar.Models;
using Xamarin.Plugin.Calendar.Enums;
using System.Globalization;
using System.Collections.ObjectModel;
using dentatsukun.Datas;
using System.Collections.Generic;
using dentatsukun.Controls;
using dentatsukun.Resx;
using Calendar = Xamarin.Plugin.Calendar.Controls.Calendar;


namespace dentatsukun.Views
{
    public partial class AttendancePage : TemplatePage.CommonTemplatePage
    {
        // [START 色々宣言]
        private AppConfig config = AppConfig.getInstance();
        /// <summary>
        /// Null until initApi runs in the constructor; every server call below first checks
        /// existCsrfToken and quietly does nothing when it is false.
        /// </summary>
        private ApiClient api;  // APIクラスインスタンス
        /// <summary>
        /// DisplayLoading uses IsRunning as its on/off switch, so the same instance must be kept
        /// for the whole life of the page.
        /// </summary>
        private ActivityIndicator indicator = new ActivityIndicator();  // アニメーションインスタンス
        /// <summary>
        /// Overlay container that holds the indicator; DisplayLoading adds it to the grid and
        /// removes it again.
        /// </summary>
        private AbsoluteLayout absoluteLayout = new AbsoluteLayout();

        /// <summary>
        /// setCalendar replaces this instance with a new Calendar, so any events assigned earlier
        /// must be assigned again by setEventsToCalendar.
        /// </summary>
        private Calendar calendar = new Calendar();     // カレンダーインスタンス
        /// <summary>
        /// setEventsToCalendar replaces it on every call, while UpdateButton_Clicked and
        /// CancelButton_Clicked add to or remove from whatever instance is current at that moment.
        /// </summary>
        private EventCollection eventCollection = new Xamarin.Plugin.Calendar.Models.EventCollection(); // カレンダーにイベントをつける

        /// <summary>
        /// Defaults to Japanese; setLangToCalendar overwrites it before the calendar and the date
        /// label use it.
        /// </summary>
        private CultureInfo culture = new CultureInfo("ja-JP", false);     // カレンダー表示用言語設定
        /// <summary>
        /// Together with isChangedReason, gates sending: each is true when the server data already
        /// holds a value or the user has picked one.
        /// </summary>
        private bool isChangedAttendance = false;
        private bool isChangedReason = false;
        /// <summary>
        /// CancelButton_Clicked declares a local with the same name, so inside that method this
        /// field is not the one used.
        /// </summary>
        private string dateStr = DateTime.Today.ToString("yyyy-MM-dd");
        /// <summary>
        /// The day whose form is shown; DayTapped changes it only when the tap is accepted, and
        /// send and cancel both act on it.
        /// </summary>
        private DateTime tempDate = DateTime.Today;
        /// <summary>
        /// The four selection fields hold option keys rather than displayed labels, after
        /// OnPickerSelectedIndexChanged maps a label back to its key.
        /// </summary>
        private string attendanceStr = "";
        private string transferStr = "";
        private string pickupStr = "";
        private string reasonStr = "";
        /// <summary>
        /// Taken from the attendance data returned by getPresetData.
        /// </summary>
        private string read_flg = "";
        /// <summary>
        /// Free reason text, filled from the saved data or by Editor_Completed and sent with the
        /// other selections.
        /// </summary>
        private string reasonOtherStr = "";
        /// <summary>
        /// Makes DayTapped show its offline alert only once per page instance.
        /// </summary>
        private bool isDisplayedOfflineAlert = false;
        private bool isMenuTapped = false;
        /// <summary>
        /// Dirty flag: set when a picker gets focus or the editor completes, and cleared by an
        /// accepted day tap, a send or a cancel; the navigation handlers ask for confirmation while
        /// it is true.
        /// </summary>
        private bool changed_input = false;
        /// <summary>
        /// Days stored as "yyyy-MM-d" strings (day without a leading zero); empty until OnAppearing
        /// assigns the config set.
        /// </summary>
        private SortedSet<string> closingDates = new SortedSet<string>();
        /// <summary>
        /// Days whose attendance was already sent, in the same string format; membership selects
        /// the cancel row, the update wording and the "modified" calendar colour.
        /// </summary>
        private SortedSet<string> modifiedDates = new SortedSet<string>();
        /// <summary>
        /// Makes the "cannot connect" alert in getSelectOptionsData appear only once.
        /// </summary>
        private bool isOutOfService = false;
        private bool callCalendar = false;
        /// <summary>
        /// True when the shown day is already sent or has just been sent; it selects the button
        /// text and the wording of the success alert.
        /// </summary>
        private bool isUpdateAttendance = false;
        /// <summary>
        /// Maps option keys to labels across every option group and language processed; the first
        /// label stored for a key is kept and later ones are ignored.
        /// </summary>
        private Dictionary<string, string> selectionDic = new Dictionary<string, string>();
        private ObservableCollection<ViewModels.AttendanceListModel> attendanceMenuList = new ObservableCollection<ViewModels.AttendanceListModel>();
        private ViewModels.AttendanceListModel attendanceInputModel = new ViewModels.AttendanceListModel();
        public ObservableCollection<ViewModels.AttendanceListModel> AttendanceMenuList => attendanceMenuList;
        public ViewModels.AttendanceListModel AttendanceInputModel => attendanceInputModel;
        // [END 色々宣言]


        /// <summary>
        /// 
        /// 出欠入力ページ初期化
        /// 
        /// </summary>
        public AttendancePage()
        {
            // Must run first, because the named XAML elements (grid, dateLabel, calendarStack and
            // the others) are used below.
            InitializeComponent();

            try
            {
                // Starts the overlay; OnAppearing's finally block stops it, because DisplayLoading
                // toggles.
                DisplayLoading();


                // The culture must be set before setCalendar and the date label below use it.
                setLangToCalendar();

                // header関連初期設定
                Models.Account currentAccount = config.currentAccount;
                // Organisation and class are joined by a full-width space, then a line break, then
                // the user name.
                CurrentAccount = currentAccount.org_belong + "　" + currentAccount.class_belong + "\r\n" + currentAccount.user_name;
                PageTitle = config.funcParams["jname"];
                // The function's hex colour also feeds the calendar arrows, the "modified" events
                // and the update button, so it must be set before setCalendar.
                PageTitleColor = Color.FromHex(config.funcParams["color"]);
                // These commands wire the header icons to the navigation handlers near the end of
                // the class.
                OnBackIconTapped = new Command(OnBackIcon_Tapped);
                OnNewsIconTapped = new Command(OnNewsIcon_Tapped);      // お知らせボタンイベント
                OnSettingIconTapped = new Command(OnSettingIcon_Tapped);
                OnFaqIconTapped = new Command(OnFaqIcon_Tapped);
                OnHeaderLogoTapped = new Command(OnHeaderLogo_Tapped);

                // The API client must exist before OnAppearing asks for options and preset data.
                initApi();
                setCalendar();   // カレンダー初期化;

                tempDate = DateTime.Today;
                // The month-day pattern and the abbreviated weekday in the chosen culture are
                // combined as "monthday(weekday)"; DayTapped builds the label the same way.
                string dateNumTitle = tempDate.ToString("M", culture);
                string dayJpTitle = tempDate.ToString("ddd", culture);
                dateLabel.Text = dateNumTitle + "(" + dayJpTitle + ")";
                
                

            }
            catch (Exception ex)
            {
                // Every catch in this class follows the same pattern: the error goes to
                // LogMessage.displayError, and a null return leads to the offline alert.
                if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AttendancePage.constructor]")==null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }

        // 基本モックアップ仕様：［+－チェック］
        protected override void OnAppearing()
        {
            // Runs on every appearance, including a return from a pushed page, so the form and
            // calendar events are rebuilt each time.
            base.OnAppearing();
            


            try
            {
                // Re-read from config on each appearance so the page uses the current sets kept by
                // AppConfig.
                closingDates = config.datesOptionsClosingList;
                modifiedDates = config.datesOptionsModifiedList;
                // Both flags are reset here and then set again by setInputArea from the server
                // data.
                isChangedAttendance = false;
                isChangedReason = false;

                // 選択中の日付（画面の開始時は「今日」）の情報を表示する
                string todayStr = tempDate.ToString("yyyy-MM-d");
               
                // A closed day gets no form; the "yyyy-MM-d" string must match the format used in
                // the closing set.
                if (!closingDates.Contains(todayStr))
                {
                    setInputArea(todayStr);
                }
                // Events are painted after the form is built, whether or not the day is closed.
                setEventsToCalendar();

            }
            catch (Exception error)
            {
                if(new LogMessage().displayError(error, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:TrpublePage.OnAppearing()]")==null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
            finally
            {
                // Because DisplayLoading toggles, calling it while the indicator is running hides
                // the overlay started in the constructor.
                if (indicator.IsRunning)
                {
                    DisplayLoading();
                }
            }
        }


        /// <summary>
        /// 
        /// 「入力エリア」を表示するメソッド
        /// 
        /// </summary>
        /// <param name="ymd"></param>
        private void setInputArea(string ymd)
        {
            // Rebuilds the whole input form for one day from server data; the caller passes the
            // day as "yyyy-MM-d".
            try
            {
                // Re-shows the date header, which DayTapped hides for closed days that were never
                // sent.
                dateWrapperStack.IsVisible = true;
                // A null result makes the first member access below throw, which ends in this
                // method's catch.
                Models.AttendanceData data = getPresetData(ymd);

                // The form is rebuilt from scratch on each call, so the old pickers and their
                // handlers are dropped.
                inputStack.Children.Clear();
                


                // dataの中身を入力エリアで表示
                if (data.attendance != null)
                {
                    isChangedAttendance = true;
                }
                else
                {
                    isChangedAttendance = false;
                }

                // The same applies to a saved reason.
                if (data.reason != null)
                {
                    isChangedReason = true;
                }
                else
                {
                    isChangedReason = false;
                }

                // 選択された日付が送信済みだったら「取消」を表示する
                if (modifiedDates.Contains(ymd))
                {
                    cancelStack.IsVisible = true;
                }
                else
                {
                    cancelStack.IsVisible = false;
                }

                // 選択された日付がすでに「確認済み」だったら確認完了のUIを表示する
                if (data.@checked != null)
                {
                    checkedStack.IsVisible = true;
                    checkedDateLabel.Text = "(" + data.@checked + ")";
                }
                else
                {
                    checkedStack.IsVisible = false;
                    checkedDateLabel.Text = "";
                }

                // Options are fetched on every rebuild; a null result makes the foreach throw into
                // the catch, and each entry is one option group keyed by its Japanese name.
                Dictionary<string, Models.OptionItems> optionsData = getSelectOptionsData();
                Dictionary<string, string> selecetions = new Dictionary<string, string>();
                foreach (KeyValuePair<string, Models.OptionItems> option in optionsData)
                {
                    // The server's language picks which label set is shown. If the language is
                    // none of these (tl), or the matching set is null, the option's own Japanese
                    // labels are shown.
                    selecetions = option.Value.ja ?? new Dictionary<string, string>();
                    switch (config.serverDic2[config.currentAccount.server_address].lang)
                    {
                        case "ja":
                            if (option.Value.ja != null)
                            {
                                selecetions = option.Value.ja;
                            }
                            break;
                        case "en":
                            if (option.Value.en != null)
                            {
                                selecetions = option.Value.en;
                            }
                            break;
                        case "pt":
                            if (option.Value.pt != null)
                            {
                                selecetions = option.Value.pt;
                            }
                            break;
                    }

                    // keys and values are parallel lists: the picker shows values, and a saved key
                    // is turned into an index through keys.
                    List<string> values = new List<string>();
                    List<string> keys = new List<string>();
                    foreach (KeyValuePair<string, string> select in selecetions)
                    {
                        keys.Add(select.Key);
                        values.Add(select.Value);

                        // The first label seen for a key wins, so switching language later does
                        // not change the mapping already stored.
                        if (!selectionDic.ContainsKey(select.Key))
                        {
                            selectionDic[select.Key] = select.Value;
                        }
                    }

                    MainLabel titleLabel = new MainLabel
                    {
                        FontSize = 20,
                        FontAttributes = FontAttributes.Bold,
                        HorizontalTextAlignment = TextAlignment.Center
                    };

                    // OnPickerSelectedIndexChanged finds the group by searching this Title for the
                    // group key, so the key must stay in the title, inside full-width parentheses.
                    Picker picker = new Picker
                    {
                        Title = AppResources.SelectTitle + "（" + option.Key + "）",
                        SelectedIndex = -1,
                        ItemsSource = values,
                        HeightRequest = 50
                    };

                    PickerBorderFrame pickerBorderWrapper = new PickerBorderFrame
                    {
                        Content = picker,
                        Margin = new Thickness (10, 0, 10, 10)
                    };

                    // The handlers are attached before the preset SelectedIndex assignments below,
                    // so presetting a value also runs the handler, which stores the key and sets
                    // the flag.
                    picker.SelectedIndexChanged += OnPickerSelectedIndexChanged;
                    // Focus alone marks the form as being edited.
                    picker.Focused += OnPickeFocused;
                    // reasonOtherStr is cleared on every group pass and refilled only in the
                    // reason case.
                    bool isReason = false;
                    string reasonOther = "";
                    reasonOtherStr = "";
                    switch (option.Key)
                    {
                        case "出欠":
                            titleLabel.Text = AppResources.Attendance;
                            if (data.attendance != null)
                            {
                                // IndexOf gives -1 when the saved key is not among the options,
                                // which leaves the picker unselected while attendanceStr still
                                // holds the saved key.
                                picker.SelectedIndex = keys.IndexOf(data.attendance);
                                attendanceStr = data.attendance;
                            }
                            break;

                        case "送迎":
                            titleLabel.Text = AppResources.PickUp;
                            if (data.transfer != null)
                            {
                                picker.SelectedIndex = keys.IndexOf(data.transfer);
                                transferStr = data.transfer;
                            }
                            // use_pitabus is parsed as a Boolean string; "false" hides the
                            // transfer row, and null or any other text throws into the catch.
                            if (!Boolean.Parse(data.use_pitabus))
                            {
                                titleLabel.IsVisible = false;
                                pickerBorderWrapper.IsVisible = false;
                            }
                            break;

                        case "お迎え":
                            titleLabel.Text = AppResources.DropOff;
                            if (data.pickup != null)
                            {
                                picker.SelectedIndex = keys.IndexOf(data.pickup);
                                pickupStr = data.pickup;
                            }
                            // The pickup row follows the same use_pitabus rule as the transfer
                            // row.
                            if (!Boolean.Parse(data.use_pitabus))
                            {
                                titleLabel.IsVisible = false;
                                pickerBorderWrapper.IsVisible = false;
                            }
                            break;

                        // Only the reason group gets the free-text editor added below.
                        case "理由":
                            titleLabel.Text = AppResources.Reason;
                            if (data.reason != null)
                            {
                                picker.SelectedIndex = keys.IndexOf(data.reason);
                                reasonStr = data.reason;
                                reasonOtherStr = data.reason_other;
                            }
                            // The saved free text goes into the editor even when no reason key is
                            // saved.
                            reasonOther = data.reason_other;
                            isReason = true;
                            break;
                    }

                    // Each option group becomes one vertical block: title, bordered picker and,
                    // for the reason group, the editor.
                    StackLayout stackLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        Spacing = 5
                    };

                    stackLayout.Children.Add(titleLabel);
                    stackLayout.Children.Add(pickerBorderWrapper);

                    if (isReason)
                    {
                        Editor reasonTextArea = new Editor
                        {
                            HeightRequest = 120,
                            Placeholder = AppResources.Enter_above_reason_here,
                            Text = reasonOther,
                            Margin = 0
                        };
                        PickerBorderFrame reasonTextWrapper = new PickerBorderFrame()
                        {
                            Content = reasonTextArea,
                            Padding = new Thickness(10, 0, 10, 0),
                            HeightRequest = 130,
                            Margin = new Thickness(10, 0, 10, 0)
                        };
                        // Only Completed is handled, so the text reaches reasonOtherStr when the
                        // editor reports completion, not on each keystroke.
                        reasonTextArea.Completed += Editor_Completed;
                        stackLayout.Children.Add(reasonTextWrapper);
                    }

                    inputStack.Children.Add(stackLayout);
                   
                }
                // The button is shown again here because DayTapped hides it for closed days.
                updateButton.IsVisible = true;
                updateButton.BackgroundColor = PageTitleColor;

                // 送信済みなら「変更」、未送信なら「送信」をボタンに表示する
                if (isUpdateAttendance)
                {
                    updateButton.Text = AppResources.Change;
                }
                else
                {
                    updateButton.Text = AppResources.Send;
                }
            }
            catch (Exception ex)
            {
                if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AttendancePage.setInputArea()]")==null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }



        /// <summary>
        /// 
        /// カレンダーの初期状態を入れる
        /// 
        /// </summary>
        private void setCalendar()
        {
            try
            {
                // Clearing first keeps repeated calls, such as those from CalendarButton_Clicked,
                // from stacking several calendars.
                calendarStack.Children.Clear();
                // Style for the control
                Setter normalLabelFontAttributesSetter = new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold };
                Setter normalTextColorSetter = new Setter { Property = Label.TextColorProperty, Value = Color.Red };
                Setter boldLabelFontSizeSetter = new Setter { Property = Label.FontSizeProperty, Value = 20 };
                Style boldLabelStyle = new Style(typeof(Label))
                {
                    Setters =
               {
                   normalLabelFontAttributesSetter,    // FontAttributes の Setterをセット登録
                   normalTextColorSetter,              // TextColor の Setterをセット登録
                   boldLabelFontSizeSetter            
               }
                };

                // A new instance replaces the field, so events must be set again afterwards;
                // MinimumDate disables every day before today.
                calendar = new Calendar
                {
                    ShowYearPicker = false,
                    SwipeUpToHideEnabled = false,
                    OtherMonthDayIsVisible = false,     // 前後の月は今の画面に表示しない
                    FooterArrowVisible = false,         // フッターの前月・次月ボタンを表示しない
                    FooterSectionVisible = false,       // フッターを表示しない
                    HeaderSectionVisible = true,        // ヘッダーを表示する
                    Culture = culture,                  // 言語
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TodayFillColor = Color.Pink,        // 今日の日付の色
                    TodayTextColor = Color.Black,
                    DisabledDayColor = Color.Gray,
                    EventIndicatorTextColor = Color.Black,
                    DeselectedDayTextColor = Color.Orange,
                    MonthLabelColor = Color.Gray,
                    OtherMonthDayColor = Color.Gray,
                    ArrowsColor = PageTitleColor,           // 前月・次月ボタン
                    DayViewCornerRadius = 3,            // カレンダー表示を丸くする
                    DaysLabelStyle = boldLabelStyle,    // 曜日表示に色を付ける
                    MinimumDate = DateTime.Today,
                    DayTappedCommand = new Command(DayTapped),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    EventIndicatorType = EventIndicatorType.Background,
                    Padding = 0
                };

                // Replaces the default header with the CalendarHeader control.
                CalendarHeader calendarHeader = new CalendarHeader();
                calendar.HeaderSectionTemplate = calendarHeader;

                calendar.EventIndicatorTextColor = Color.Black;
                calendarStack.Children.Add(calendar);
            }
            catch(Exception ex)
            {
                if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AttendanecePage.setCalendar()]")==null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }



        /// <summary>
        /// 
        /// カレンダーの指定日付にイベントを登録するメソッド
        /// 
        /// </summary>
        private void setEventsToCalendar()
        {
            try
            {
                // Starting from an empty collection means events removed from the sets disappear
                // from the calendar.
                eventCollection = new EventCollection();

                //休業日登録
                foreach (string date in closingDates)
                {
                    DateTime d = DateTime.Parse(date);
                    // Past days are skipped, matching the calendar's MinimumDate.
                    if (d >= DateTime.Today)
                    {
                        // Closing days are added first and shown in red.
                        eventCollection.Add(d, new Models.DayEventCollection<Models.AdvancedEventModel>
                        {
                            Status = "closed",
                            EventIndicatorColor = Color.Red,
                            EventIndicatorSelectedColor = Color.Red,
                            EventIndicatorSelectedTextColor = Color.Black
                        });
                    }
                }

                //　「変更」後の色が被らないよう修正
                foreach (string date in modifiedDates)
                {
                    // A day already marked closed keeps its red mark, and the check keeps Add from
                    // meeting a duplicate key.
                    if (!eventCollection.ContainsKey(DateTime.Parse(date)))
                    {
                        if (DateTime.Parse(date) >= DateTime.Today)
                        {
                            eventCollection.Add(DateTime.Parse(date), new Models.DayEventCollection<Models.AdvancedEventModel>
                            {
                                Status = "modified",
                                EventIndicatorColor = PageTitleColor,
                                EventIndicatorSelectedColor = Color.YellowGreen,
                                EventIndicatorSelectedTextColor = Color.Black
                            });
                        }
                    }
                }

                // Assigning the new collection is what makes the calendar show it.
                calendar.Events = eventCollection;
            }
            catch(Exception ex)
            {
                if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AttendanecePage.setEventsToCalendar()]")==null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }



        /// <summary>
        /// 
        /// カレンダーの言語を動的に変更するメソッド
        /// 
        /// </summary>
        private void setLangToCalendar()
        {
            try
            {
                // The server entry's language picks the culture; a value outside these four leaves
                // the culture as it was.
                switch (config.serverDic2[config.currentAccount.server_address].lang)
                {
                    case "ja":
                        culture = new CultureInfo("ja-JP", false);
                        break;
                    case "pt":
                        culture = new CultureInfo("pt-BR", false);
                        break;
                    case "en":
                        culture = new CultureInfo("en-US", false);
                        break;
                    case "tl":
                        // Filipino is used for "tl".
                        culture = new CultureInfo("fil-PH", false);
                        break;
                }
            }
            catch( Exception ex)
            {
                if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AttendanecePage.setLangToCalendar()]")==null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }



        /// <summary>
        /// 
        /// option情報を Dictionary で取得
        /// 
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, Models.OptionItems> getSelectOptionsData()
        {
            try
            {
                // Without a CSRF token nothing is requested and null is returned.
                if (api.existCsrfToken)
                {
                    // The function code loses its "func_" prefix before it is sent; for example
                    // "func_12" becomes "12".
                    Models.SelectOptionsResult rp = api.getSelectOptions(config.funcParams["code"].Replace("func_", ""));
                    // A null response is treated as a connection failure and is reported only once
                    // per page.
                    if (rp != null)
                    {
                        if (rp.Type == "success")
                        {
                            return rp.select_options;
                        }
                        else
                        {
                            // A message mentioning CSRF leads to exactly one retry of the same
                            // call; if the retry fails too, the method returns null without an
                            // alert.
                            if (rp.Message.Contains("CSRF"))
                            {
                                Models.SelectOptionsResult res = api.getSelectOptions(config.funcParams["code"].Replace("func_", ""));
                                if (res != null && res.Type == "success")
                                {
                                    return res.select_options;
                                }
                            }
                            else
                            {
                                // For other errors the message is shown and the page is popped;
                                // neither call is awaited, so null is returned right away.
                                DisplayAlert(AppResources.Unable_to_display_selection_options, rp.Message, "OK");
                                Navigation.PopAsync();
                            }
                        }
                    }
                    else
                    {
                        if (!isOutOfService)
                        {
                            DisplayAlert(AppResources.No_data, AppResources.Unable_to_connect_to_server, "OK");
                            isOutOfService = true;
                        }
                    }
                    return null;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AttendanecePage.getSelectOptionsData()]")==null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
                return null;
            }
        }



        /// <summary>
        /// 
        /// 日付を指定してapiの出欠情報の詳細データを取得するメソッド
        /// 
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private Models.AttendanceData getPresetData(string date)
        {
            try
            {
                // As with the options, no token means no request and a null result.
                if (api.existCsrfToken)
                {
                    // Callers pass the date as "yyyy-MM-d", the same format used by modifiedDates
                    // below.
                    Models.FunctionDataResult rp = api.getFunctionData(date, "", config.funcParams["code"].Replace("func_", ""));
                    // A null response throws here and ends in the catch, returning null.
                    if (rp.Type == "success")
                    {
                        read_flg = rp.attendance.read_flg;
                        // Whether the day was already sent decides between the send and update
                        // wording for this form.
                        if (modifiedDates.Contains(date))
                        {
                            isUpdateAttendance = true;
                        }
                        else
                        {
                            isUpdateAttendance = false;
                        }
                        return rp.attendance;
                    }
                    else
                    {
                        // The message is shown and the page popped without awaiting either call,
                        // then null is returned.
                        DisplayAlert(AppResources.Can_t_show_attendance_data, rp.Message, "OK");
                        Navigation.PopAsync();
                    }
                    return null;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AttendanecePage.getPresetData()]")==null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
                return null;
            }
        }



        /// <summary>
        /// 
        /// Apiクラスを生成し、インスタンスを取得
        /// 
        /// </summary>
        private void initApi()
        {
            try
            {
                // The client is looked up by server address and user id of the current account.
                api = ApiClient.GetInstance(config.currentAccount.server_address, config.currentAccount.uid);
            }
            catch (Exception ex)
            {
                if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:SchedulePage.initApi()]")==null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }



        /// <summary>
        /// 
        /// 理由の自由記述メソッド
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Editor_Completed(object sender, EventArgs e)
        {

            try
            {
                // The sender is the reason editor created in setInputArea.
                Editor editor = (Editor)sender;
                reasonOtherStr = editor.Text;
                // Completing the editor counts as unsaved input for the navigation guards.
                changed_input = true;
            }
            catch(Exception ex)
            {
                if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AttendancePage.Editor_Completed()]")==null)
                {
                    await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }



        /// <summary>
        /// 
        /// ローディングメソッド
        /// 
        /// </summary>
        private void DisplayLoading()
        {
            try
            {
                // Toggles: a running indicator is stopped and its overlay removed from the grid,
                // otherwise the overlay is built and started.
                if (indicator.IsRunning)
                {
                    indicator.IsRunning = false;
                    indicator.IsVisible = false;
                    grid.Children.Remove(absoluteLayout);
                }
                else
                {
                    // Centred by proportional position at 0.5, 0.5 with a fixed 60 by 60 size.
                    AbsoluteLayout.SetLayoutFlags(indicator, AbsoluteLayoutFlags.PositionProportional);
                    AbsoluteLayout.SetLayoutBounds(indicator, new Rectangle(0.5, 0.5, 60, 60));
                    // A half-transparent black background with a near-opaque white spinner.
                    indicator.BackgroundColor = Color.FromRgba(0f, 0f, 0f, 0.5);
                    indicator.Color = Color.FromRgba(255, 255, 255, 0.9);
                    absoluteLayout.Children.Add(indicator);
                    grid.Children.Add(absoluteLayout);
                    indicator.IsRunning = true;

                    indicator.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                // The error is logged only when a user id is present.
                if(config.currentAccount.uid!=null)
                {
                    if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AttendancePage.DisplayLoading()]")==null)
                    {
                        DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }



        /// <summary>
        /// 
        /// カレンダー上にある任意の日付をタップした際の処理
        /// 
        /// </summary>
        /// <param name="obj"></param>
        private async void DayTapped(object obj)
        {
            try
            {
                // The calendar's DayTappedCommand passes the tapped day as a boxed DateTime.
                var tapped_date = (DateTime)obj;


                bool isCanCalendarCommand = true;
                
                // 入力中にカレンダーをタップしたら確認のアラート
                if (changed_input)
                {
                    if (await DisplayAlert(AppResources.Warning, AppResources.Middle_of_Input, "OK", AppResources.Cancel))
                    {
                        // 入力中にカレンダータップOK
                        isCanCalendarCommand = true;
                    }
                    else
                    {
                        // 入力中にカレンダータップキャンセル
                        isCanCalendarCommand = false;
                    }
                }

                // When the tap is accepted the dirty flag is dropped, since the form will be
                // rebuilt.
                if (isCanCalendarCommand)
                {
                    // カレンダーコマンド実行
                    changed_input = false;


                    // 選択値初期化
                    attendanceStr = null;
                    transferStr = null;
                    pickupStr = null;
                    reasonStr = null;

                    // 日付が業務可能日付か休業日かを判断して表示内容を分岐 DayLabel
                    string tappedDateStr = tapped_date.ToString("yyyy-MM-d");
                    // An open day gets its form, the date label and an animated scroll to y 350 to
                    // bring the form into view.
                    if (!closingDates.Contains(tappedDateStr))
                    {
                        setInputArea(tappedDateStr);
                        string dateNumTitle = tapped_date.ToString("M", culture);
                        string dayJpTitle = tapped_date.ToString("ddd", culture);
                        dateLabel.Text = dateNumTitle + "(" + dayJpTitle + ")";
                        await scrollView.ScrollToAsync(0, 350, true);
                    }
                    else
                    {
                        // A closed day first clears the form and hides the button.
                        inputStack.Children.Clear();
                        updateButton.IsVisible = false;
                        // A closed day that was already sent is still shown, so setInputArea makes
                        // the form and button visible again.
                        if (modifiedDates.Contains(tappedDateStr))
                        {
                            setInputArea(tappedDateStr);
                            string dateNumTitle = tapped_date.ToString("M", culture);
                            string dayJpTitle = tapped_date.ToString("ddd", culture);
                            dateLabel.Text = dateNumTitle + "(" + dayJpTitle + ")";
                            await scrollView.ScrollToAsync(0, 350, true);
                        }
                        else
                        {
                            // A closed day that was never sent hides the whole input area and
                            // shows the holiday alert.
                            inputStack.Children.Clear();
                            updateButton.IsVisible = false;
                            cancelStack.IsVisible = false;
                            dateWrapperStack.IsVisible = false;
                            await DisplayAlert(AppResources.Holiday, AppResources.This_day_is_off, "Ok");
                        }
                    }

                    // The selection moves only on accepted taps, so send and cancel act on the day
                    // whose form is shown.
                    tempDate = tapped_date;
                }
                else
                {
                    // On a declined tap the calendar selection goes back to the day whose form is
                    // still shown.
                    calendar.SelectedDate = tempDate;
                }
            }
            catch (Exception ex)
            {
                if(config.currentAccount.uid!=null)
                {
                    if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.AccountTapped()]")==null)
                    {
                        // The offline alert appears only on the first failure.
                        if (!isDisplayedOfflineAlert)
                        {
                            await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                            isDisplayedOfflineAlert = true;
                        }
                    }
                }
            }
        }



        /// <summary>
        /// 
        /// カレンダーのボタンをタップした際の処理
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void CalendarButton_Clicked(object sender, EventArgs e)
        {
            // The cast sits outside the try so that the finally block can reset the button colour.
            Button button = (Button)sender;
            try
            {
                // The button takes the function colour while the calendar is rebuilt.
                button.TextColor = Color.FromHex(config.funcParams["color"]);
                // Awaiting a one-millisecond delay hands control back to the UI loop before the
                // rebuild starts.
                await System.Threading.Tasks.Task.Delay(1);
                // The calendar must be rebuilt before the events are set, because setCalendar
                // replaces the instance that receives them.
                setCalendar();
                setEventsToCalendar();
            }
            catch(Exception ex)
            {
                if(config.currentAccount.uid!=null)
                {
                    if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AttendancePage.CalendarButton_Clicked()]")==null)
                    {
                        await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }
            finally
            {
                // Reset to orange whether or not the rebuild failed.
                button.TextColor = Color.Orange;
            }
        }



        /// <summary>
        /// 
        /// カレンダー下部の「送る」ボタンをタップした際の処理
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The server call and the event key use "yyyy-MM-dd", while the config list below
                // uses "yyyy-MM-d".
                string date = tempDate.ToString("yyyy-MM-dd");

                // 出欠と理由が入力済みなら送信する
                if (isChangedAttendance && isChangedReason)
                {
                    // Without a token nothing is sent and no alert is shown, but the dirty flag is
                    // still cleared at the end.
                    if (api.existCsrfToken)
                    {
                        // A null response throws here and ends in the catch.
                        Models.RegistRoot rp = api.sendAttendanceData(date, attendanceStr, transferStr, pickupStr, reasonStr, reasonOtherStr);
                        if (rp.Type == "success")
                        {
                            // The alert wording depends on whether the day had been sent before.
                            if (isUpdateAttendance)
                            {
                                DisplayAlert(AppResources.Update_complete, AppResources.Updated_attendance_data, "OK");
                            }
                            else
                            {
                                DisplayAlert(AppResources.Send_completely, AppResources.Submitted_attendance_data, "OK");
                            }

                            // Marks the day as sent on the calendar unless it already has an
                            // event, such as a closing day.
                            if (!eventCollection.ContainsKey(DateTime.Parse(date)))
                            {
                                eventCollection.Add(DateTime.Parse(date), new Models.DayEventCollection<Models.AdvancedEventModel>
                                {
                                    Status = "modified",
                                    EventIndicatorColor = PageTitleColor,
                                    EventIndicatorSelectedColor = Color.YellowGreen,
                                    EventIndicatorSelectedTextColor = Color.Black
                                });
                            }
                            // The field values stay as the form shows them, and the next send
                            // is an update.
                            isUpdateAttendance = true;
                            // The config's sent-day list is kept in "yyyy-MM-d" form and gets no
                            // duplicates.
                            if(!(config.datesOptionsModifiedList.Contains(tempDate.ToString("yyyy-MM-d"))))
                            {
                                config.datesOptionsModifiedList.Add(tempDate.ToString("yyyy-MM-d"));
                            }
                            // The config flag and Save store the change so the sent-day list can
                            // be refreshed.
                            config.needUpdateAttendanceDateList = true;
                            config.Save();
                            // The cancel row and the "update" button text now reflect the sent
                            // state.
                            cancelStack.IsVisible = true;
                            updateButton.Text = AppResources.Update;
                        }
                        else
                        {
                            DisplayAlert(AppResources.Unable_to_send_attendance_data, rp.Message, "OK");
                        }
                    }
                }
                else
                {
                    // Builds the list of missing fields; with both missing it gives two bullet
                    // lines, attendance then reason, separated by "\r\n".
                    string missingItems = "";       // => 未入力
                    if (!isChangedAttendance)
                    {
                        missingItems = "・" + AppResources.Attendance;
                        if(!isChangedReason) {
                            missingItems = missingItems + "\r\n";
                        }
                    }
                    if (!isChangedReason)
                    {
                        missingItems = missingItems + "・" + AppResources.Reason;
                    }

                    DisplayAlert(AppResources.Enter_Below, missingItems, "OK");
                }

                // Runs after a send, a failed send or a validation alert; only an exception skips
                // it.
                changed_input = false;
            }
            catch (Exception ex)
            {
                if(config.currentAccount.uid!=null)
                {
                    if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AttendancePage.ExecuteUpdateButtonCommand()]")==null)
                    {
                        DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }

        }



        /// <summary>
        /// 
        /// 「変更」を炊いた際に変更前状態に戻すメソッド
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Cleared before the confirmation, so the flag stays cleared even if the user
                // declines.
                changed_input = false;

                string dateStr = tempDate.ToString("yyyy-MM-dd");
                // Nothing is sent unless the user confirms with OK.
                bool canCancel = await DisplayAlert(AppResources.DataCancel, AppResources.CancelConfirm, "OK", AppResources.Cancel);
                if (canCancel)
                {
                    if (api.existCsrfToken)
                    {
                        // Cancels the saved attendance for the shown day on the server.
                        Models.RegistRoot root = api.cancelAttendance(dateStr);
                        if (root.Type == "success")
                        {
                            await DisplayAlert(AppResources.DataCancel, AppResources.Canceled, "OK");

                            // カレンダーの該当日付を消す
                            eventCollection.Remove(DateTime.Parse(dateStr));

                            // 各種項目初期化
                            attendanceStr = "";
                            transferStr = "";
                            pickupStr = "";
                            reasonStr = "";
                            reasonOtherStr = "";
                            // setInputArea reloads the now-cancelled data and sets the flags and
                            // visibility from it.
                            setInputArea(dateStr);

                            // The "yyyy-MM-d" entry is taken out of the config's sent-day list.
                            if (config.datesOptionsModifiedList.Contains(tempDate.ToString("yyyy-MM-d")))
                            {
                                config.datesOptionsModifiedList.Remove(tempDate.ToString("yyyy-MM-d"));
                            }
                            config.needUpdateAttendanceDateList = true;
                            config.Save();
                            // These two statements override the cancel row and button text that
                            // setInputArea chose.
                            cancelStack.IsVisible = false;
                            updateButton.Text = AppResources.Send;
                        }
                        else
                        {
                            await DisplayAlert(AppResources.Unable_to_send_attendance_data, root.Message, "OK");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if(config.currentAccount.uid!=null)
                {
                    if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AttendancePage.ExecuteUpdateButtonCommand()]")==null)
                    {
                        await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }


        /// <summary>
        /// 
        /// 入力途中を検知するメソッド
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPickeFocused(object sender, EventArgs e)
        {
            // Focus alone marks the form dirty, even if nothing is picked.
            changed_input = true;
        }


        /// <summary>
        /// 
        /// プルダウンメニューに選択肢が入ったらその内容のインデックスを取得，保持するメソッド
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPickerSelectedIndexChanged(object sender, EventArgs e)
        {

            try
            {
                Picker picker = (Picker)sender;
                int selectedIndex = picker.SelectedIndex;

                // -1 means nothing is selected and is ignored.
                if (selectedIndex != -1)
                {
                    // The group is found by its Japanese key inside the picker title set in
                    // setInputArea.
                    if (picker.Title.Contains("出欠"))
                    {
                        // The picked item is a label; the loop below replaces it with its key. If
                        // selectionDic maps key "a" to label "A", picking "A" stores "a", and an
                        // item that is already a key stays as it is.
                        attendanceStr = picker.Items[selectedIndex];
                        isChangedAttendance = true;
                        foreach (KeyValuePair<string, string> select in selectionDic)
                        {
                            if (select.Key == attendanceStr || select.Value == attendanceStr)
                            {
                                attendanceStr = select.Key;
                            }

                        }
                    }
                    else if (picker.Title.Contains("送迎"))
                    {
                        // Transfer is optional, so no flag is set for it.
                        transferStr = picker.Items[selectedIndex];
                        foreach (KeyValuePair<string, string> select in selectionDic)
                        {
                            if (select.Key == transferStr || select.Value == transferStr)
                            {
                                transferStr = select.Key;
                            }

                        }
                    }
                    else if (picker.Title.Contains("お迎え"))
                    {
                        pickupStr = picker.Items[selectedIndex];
                        foreach (KeyValuePair<string, string> select in selectionDic)
                        {
                            if (select.Key == pickupStr || select.Value == pickupStr)
                            {
                                pickupStr = select.Key;
                            }

                        }
                    }
                    else if (picker.Title.Contains("理由"))
                    {
                        // A reason pick sets the second flag required by UpdateButton_Clicked.
                        reasonStr = picker.Items[selectedIndex];
                        isChangedReason = true;
                        foreach (KeyValuePair<string, string> select in selectionDic)
                        {
                            if (select.Key == reasonStr || select.Value == reasonStr)
                            {
                                reasonStr = select.Key;
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if(config.currentAccount.uid!=null)
                {
                    if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AttendancePage.OnPickerSelectedIndexChanged()]")==null)
                    {
                        DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }

        /// <summary>
        /// 
        /// header logo tap => OnHomeIcon_Tapped
        /// 
        /// </summary>
        /// <param name="sender"></param>
        private async void OnHeaderLogo_Tapped(object sender)
        {
            try
            {
                // With unsaved input, leaving needs OK; Cancel keeps the user on this page.
                if (changed_input)
                {
                    if (await DisplayAlert(AppResources.Warning, AppResources.Middle_of_Input, "OK", AppResources.Cancel))
                    {
                        // Returns to the root page of the navigation stack.
                        await Navigation.PopToRootAsync();
                    }
                }
                else
                {
                    await Navigation.PopToRootAsync();
                }
            }
            catch (Exception ex)
            {
                if(config.currentAccount.uid!=null)
                {
                    if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AttendancePage.OnHeaderLogo_Tapped()]")==null)
                    {
                        await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }

        /// <summary>
        /// 
        /// home icon
        /// 
        /// </summary>
        /// <param name="sender"></param>
        private async void OnHomeIcon_Tapped(object sender)
        {
            try
            {
                // Uses the same guard as the logo tap and pops to the root page.
                if (changed_input)
                {
                    if (await DisplayAlert(AppResources.Warning, AppResources.Middle_of_Input, "OK", AppResources.Cancel))
                    {
                        await Navigation.PopToRootAsync();
                    }
                }
                else
                {
                    await Navigation.PopToRootAsync();
                }
            }
            catch (Exception ex)
            {
                if(config.currentAccount.uid!=null)
                {
                    if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AttendancePage.OnHomeIcon_Tapped()]")==null)
                    {
                        await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }

        /// <summary>
        /// 
        /// 「戻る」アイコンを押したときに呼ばれる処理
        /// 
        /// </summary>
        /// <param name="sender"></param>
        private async void OnBackIcon_Tapped(object sender)
        {
            try
            {
                // Same guard, but goes back only one page.
                if (changed_input)
                {
                    if (await DisplayAlert(AppResources.Warning, AppResources.Middle_of_Input, "OK", AppResources.Cancel))
                    {
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                if(config.currentAccount.uid!=null)
                {
                    if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AttendancePage.OnBackIcon_Tapped()]")==null)
                    {
                        await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }

        /// <summary>
        /// 
        /// 「お知らせ」アイコンを押したときに呼ばれる処理
        /// 
        /// </summary>
        /// <param name="sender"></param>
        private async void OnNewsIcon_Tapped(object sender)
        {
            try
            {
                // With confirmation when input is unsaved, opens the notices list.
                if (changed_input)
                {
                    if (await DisplayAlert(AppResources.Warning, AppResources.Middle_of_Input, "OK", AppResources.Cancel))
                    {
                        await Navigation.PushAsync(new NotesListPage());
                    }
                }
                else
                {
                    await Navigation.PushAsync(new NotesListPage());
                }
            }
            catch (Exception ex)
            {
                if(config.currentAccount.uid!=null)
                {
                    if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AttendancePage.OnNewsIcon_Tapped()]")==null)
                    {
                        await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }

        /// <summary>
        /// 
        /// 「FAQ」アイコンを押したときに呼ばれる処理
        /// 
        /// </summary>
        /// <param name="sender"></param>
        private async void OnFaqIcon_Tapped(object sender)
        {
            try
            {
                if (changed_input)
                {
                    if (await DisplayAlert(AppResources.Warning, AppResources.Middle_of_Input, "OK", AppResources.Cancel))
                    {
                        // Checks the page title so the trouble page is not pushed while this
                        // page's title is "FAQ".
                        if (PageTitle != "FAQ")
                        {
                            await Navigation.PushAsync(new TroublePage());
                        }
                    }
                }
                else
                {
                    if (PageTitle != "FAQ")
                    {
                        await Navigation.PushAsync(new TroublePage());
                    }
                }
            }
            catch (Exception ex)
            {
                if(config.currentAccount.uid!=null)
                {
                    if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AttendancePage.OnFaqIcon_Tapped()]")==null)
                    {
                        await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }
        
        /// <summary>
        /// 
        /// 設定アイコンを押した時の処理
        /// 
        /// </summary>
        /// <param name="sender"></param>
        private async void OnSettingIcon_Tapped(object sender)
        {
            try
            {
                // With confirmation when input is unsaved, opens the settings menu.
                if (changed_input)
                {
                    if (await DisplayAlert(AppResources.Warning, AppResources.Middle_of_Input, "OK", AppResources.Cancel))
                    {
                        await Navigation.PushAsync(new SettingMenuPage());
                    }
                }
                else
                {
                    await Navigation.PushAsync(new SettingMenuPage());
                }
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid!=null)
                {
                    if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AttendancePage.OnSettingIcon_Tapped()]")==null)
                    {
                        await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }
    } 
} 
