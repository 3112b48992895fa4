/*
 * Shows and edits one health record, made of a temperature picked digit by digit, a set of
 * condition checkboxes and a free-text detail, and sends it to the server through ApiClient. The
 * constructor gets the client first. Then setHealthInput loads the existing record when an id was
 * passed, loads the selectable conditions for the current language and builds the list view. The
 * picker, editor and checkbox handlers write into the page's fields and set isUpdated, and
 * SaveButton_Clicked reads those fields, builds the strings to send and pops the page. The tap and
 * isMenuTapped flags keep the save and header buttons from starting twice.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using dentatsukun.Models;
using dentatsukun.Datas;
using dentatsukun.TemplatePage;
using dentatsukun.Controls;
using Newtonsoft.Json;
using System.Threading.Tasks;
using dentatsukun.Resx;

namespace dentatsukun.Views
{
    public partial class HealthDetailPage : CommonTemplatePage
    {

        /// <summary>
        /// Set once by initApi and used for every request on this page: loading the record, loading
        /// the options and saving.
        /// </summary>
        ApiClient api;               // APIアクセス用インスタンス
        AppConfig config = AppConfig.getInstance();

        bool tap = false;            // 二度押し防止用bool変数
        bool isUpdated = false;      // 更新したか確認用bool変数

        private string hid = "";
        private string pageColorStr = "";
        /// <summary>
        /// Save text passed by the caller; it labels the save button and is also part of the cancel
        /// button label.
        /// </summary>
        private string registStr = "";
        /// <summary>
        /// Free-text detail sent on save; it is filled from the loaded record and then from the
        /// editor.
        /// </summary>
        private string detailStr = "";
        /// <summary>
        /// Digits of the temperature sent on save. The defaults 3, 6 and 0 make a new record start
        /// at 36.0, and the picker handlers overwrite them.
        /// </summary>
        private string _temperatureTensStr = "3";
        private string _temperatureOneStr = "6";
        private string _temperaturePointStr = "0";

        bool isMenuTapped = false;      // メニューボタン2度押し防止用bool変数

        /// <summary>
        /// Id of the record being edited. When it is empty, nothing is loaded and the empty id is
        /// passed to sendPhysicalCondition as is.
        /// </summary>
        string hidStr = "";
        /// <summary>
        /// Keys of the checked conditions. setHealthInput fills it from the loaded record, checkbox
        /// changes add and remove keys, and save joins the keys in order.
        /// </summary>
        private List<string> list = new List<string>();
        private Dictionary<string,string> conditionSelectList = new Dictionary<string,string>();

        /// <summary>
        /// Set after the first cannot-connect alert in getSelectOptionsData, so that alert is shown
        /// at most once per page instance.
        /// </summary>
        private bool isOutOfService = false;

        // コンストラクタ
        public HealthDetailPage(string hid, string registStr)
        {
            // Must run first, because setHealthInput writes to the buttons, pickers and list view
            // created here.
            InitializeComponent();

            // The title and its color come from the current function's parameters in AppConfig;
            // Color.FromHex expects a hex color string.
            PageTitle = config.funcParams["jname"];
            PageTitleColor = Color.FromHex(config.funcParams["color"]);
            // Organization and class are joined by an ideographic space, with the user name on a
            // second line.
            CurrentAccount = config.currentAccount.org_belong + "\u3000" +
                  config.currentAccount.class_belong + "\r\n" + config.currentAccount.user_name;

            this.registStr = registStr;
            hidStr = hid;
            list = new List<string>();

            // API初期化
            initApi();
            // initApi must come before this call, because loading the record and the options both
            // go through api. setHealthInput is async void and not awaited, but its only await is
            // in its catch block, so unless it fails its work is done before the header commands
            // are set.
            setHealthInput();


            //ヘッダーボタンクリック時の動作
            OnBackIconTapped   = new Command(OnBackIcon_Tapped);
            OnNewsIconTapped   = new Command(OnNewsIcon_Tapped);
            OnSettingIconTapped= new Command(OnSettingIcon_Tapped);
            OnFaqIconTapped    = new Command(OnFaqIcon_Tapped);
            OnHeaderLogoTapped = new Command(OnHeaderLogo_Tapped);

        }
        protected override void OnAppearing()
        {
        base.OnAppearing();

        }

        // 体調入力用開始処理
        private async void setHealthInput()
        {
            try
            {
                // The cancel label normally puts the return-without text before the save text; for
                // a Japanese server the save text comes first and no space is added.
                SaveButton.Text = registStr;
                string strCancel = AppResources.Return_without + " " + registStr;
                // The language is looked up in the server dictionary by the current account's
                // server address.
                if(config.serverDic2[config.currentAccount.server_address].lang == "ja")
                {
                    strCancel = registStr + AppResources.Return_without;
                }
                CancelButton.Text = strCancel;

                // The tens digit allows only 3 or 4, so the pickers can express 30.0 to 49.9; the
                // ones and tenths pickers share one 0 to 9 list.
                var tens = new List<string> { "3", "4" };
                var oneAndDecimalPoint = new List<string> { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };

                TenPlacePicker.ItemsSource = tens;
                OnePlacePicker.ItemsSource = oneAndDecimalPoint;
                DecimalPointPicker.ItemsSource = oneAndDecimalPoint;

                if (hidStr != "")
                {
                    HealthDetailData healthDetailData = new HealthDetailData();
                    healthDetailData = getHealthDetailData();

                    // Each stored digit is looked up in its list, so a stored 36.5 gives indexes
                    // 0, 6 and 5. A value not in the list gives -1, which the SelectedIndexChanged
                    // handlers ignore, so the field keeps its default digit.
                    TenPlacePicker.SelectedIndex = tens.IndexOf(healthDetailData.temperatureTensStr);
                    OnePlacePicker.SelectedIndex = oneAndDecimalPoint.IndexOf(healthDetailData.temperatureOneStr);
                    // A record with no tenths digit shows 0.
                    if (healthDetailData.temperaturePointStr==null)
                    {
                        DecimalPointPicker.SelectedIndex = oneAndDecimalPoint.IndexOf("0");
                    }else
                    {
                        DecimalPointPicker.SelectedIndex = oneAndDecimalPoint.IndexOf(healthDetailData.temperaturePointStr);
                    }
                    

                    detailStr = healthDetailData.detail;
                    detailEditor.Text = detailStr;

                    // The stored conditions are one string with one character per checked key, so
                    // "25" becomes the entries "2" and "5"; only single-character option keys can
                    // match these entries.
                    for (int i = 0; i < healthDetailData.conditions.Length; i++)
                    {
                        string st = healthDetailData.conditions.Substring(i, 1);
                        list.Add(st);
                    }

                    // The loaded record becomes the page's binding context; for a new record the
                    // binding context is left unset.
                    BindingContext = healthDetailData;
                }
                else
                {
                    // A new record shows the default digits held in the fields, that is 36.0.
                    TenPlacePicker.SelectedIndex = tens.IndexOf(_temperatureTensStr);
                    OnePlacePicker.SelectedIndex = oneAndDecimalPoint.IndexOf(_temperatureOneStr);
                    DecimalPointPicker.SelectedIndex = oneAndDecimalPoint.IndexOf(_temperaturePointStr);
                }
                // Setting SelectedIndex above raises the SelectedIndexChanged handlers, which set
                // isUpdated to true before the user touches anything, so it is cleared here.
                isUpdated = false;

                Dictionary<string, OptionItems> optionItemsList = getSelectOptionsData();
                Dictionary<string, string> optionList = new Dictionary<string, string>();

                // When several option groups are returned, the last group wins. A group without
                // the current language (tl has none at all) offers its Japanese labels.
                foreach (var optionItems in optionItemsList)
                {
                    if (optionItems.Value.ja != null)
                        optionList = optionItems.Value.ja;
                    // A language code other than ja, en and pt matches no case and keeps the
                    // Japanese labels set just above.
                    switch (config.serverDic2[config.currentAccount.server_address].lang)
                    {
                        case "ja":
                            if (optionItems.Value.ja != null)
                            {
                                optionList = optionItems.Value.ja;
                            }
                            break;
                        case "en":
                            if (optionItems.Value.en != null)
                            {
                                optionList = optionItems.Value.en;
                            }
                            break;
                        case "pt":
                            if (optionItems.Value.pt != null)
                            {
                                optionList = optionItems.Value.pt;
                            }
                            break;
                    }
                }

                ObservableCollection<Conditions> conditionsList = new ObservableCollection<Conditions>();
                // Each option becomes one row keyed by its option key, and a row starts checked
                // when its key is already in list.
                foreach (var item in optionList)
                {
                    Conditions conditions = new Conditions();

                    if (list.Count > 0)
                    {
                        foreach (var str in list)
                        {
                            if (str == item.Key)
                            {
                                conditions.is_checked = true;
                            };
                        }
                    }
                    conditions.automation_id = item.Key;
                    conditions.conditions_title = item.Value;
                    // Tapping a row runs OnCheckItemTapped with that row's Conditions object as
                    // the parameter.
                    conditions.ItemTappedCommand = new Command(OnCheckItemTapped);

                    conditionsList.Add(conditions);
                }
                conditionListView.ItemsSource = conditionsList;
            }
            catch (Exception ex)
            {
                // displayError logs the exception, and a null result from it leads to the offline
                // alert; the same pattern is used in every catch block on this page.
                LogMessage LogMessageClass = new LogMessage();
                var result = LogMessageClass.displayError(ex, config.currentAccount.server_address,
                                  config.currentAccount.uid, "[ERR:HealthDetailPage.getHealthDetailData()]");
                if (result == null)
                {
                    await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }

        // 選択肢リスト登録処理
        private Dictionary<string, OptionItems> getSelectOptionsData()
        {
            try
            {
                // Without a CSRF token no request is made, and null is returned without any alert.
                if (api.existCsrfToken)
                {
                    // The function code is sent without its func_ prefix, so func_12 becomes 12.
                    string code = config.funcParams["code"].Replace("func_", "");
                    SelectOptionsResult selectOptionsResult = api.getHealthcareOptions(code);

                    if (selectOptionsResult != null)
                    {
                        if (selectOptionsResult.Type == "success")
                        {
                            return selectOptionsResult.select_options;
                        }
                        else
                        {
                            // Shows the server's own message; the alert is not awaited, so null is
                            // returned at once.
                            Application.Current.MainPage.DisplayAlert(AppResources.Unable_to_display_selection_options, selectOptionsResult.Message, "OK");
                            return null;
                        }
                    }
                    else
                    {
                        if (!isOutOfService)
                        {
                            Application.Current.MainPage.DisplayAlert(AppResources.No_data,
                                                                   AppResources.Unable_to_connect_to_server,
                                                                   "OK");
                            isOutOfService = true;
                        }
                        return null;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                LogMessage LogMessageClass = new LogMessage();
                var result = LogMessageClass.displayError(ex, config.currentAccount.server_address,
                                         config.currentAccount.uid, "[ERR:AttendanecePage.getSelectOptionsData()]");
                if (result == null)
                {
                    Application.Current.MainPage.DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
            return null;
        }

        // 体調リスト登録処理
        private HealthDetailData getHealthDetailData()
        {
            try
            {
                // A synchronous request for the record with id hidStr; setHealthInput calls this
                // only when hidStr is not empty.
                FunctionDataResult functionDataResult = api.getDetailCondition(hidStr);

                // On failure the server message is shown and null goes back to setHealthInput.
                if (functionDataResult.Type == "success")
                {
                    return functionDataResult.health_data;
                }
                else
                {
                    DisplayAlert(AppResources.Failed_to_get_data, functionDataResult.Message, "OK");
                    return null;
                }
            }
            catch (Exception ex)
            {
                LogMessage LogMessageClass = new LogMessage();
                var result = LogMessageClass.displayError(ex, config.currentAccount.server_address,
                                  config.currentAccount.uid, "[ERR:HealthDetailPage.getHealthDetailData()]");
                if (result == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
            return null;
        }


        // API初期化
        private void initApi()
        {
            try
            {
                // One client per server address and user id of the current account. If this
                // throws, api stays null, and later calls through it end in the callers' catch
                // blocks.
                api = ApiClient.GetInstance(config.currentAccount.server_address, config.currentAccount.uid);
            }
            catch (Exception ex)
            {
                LogMessage LogMessageClass = new LogMessage();
                var result = LogMessageClass.displayError(ex, config.currentAccount.server_address,
                                  config.currentAccount.uid, "[ERR:HealthDetailPage.initApi()]");
                if (result == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }

        /// <summary>
        /// Runs from a row's ItemTappedCommand with the row as parameter. It flips is_checked and
        /// marks the page as changed, so save skips its confirmation prompt.
        /// </summary>
        void OnCheckItemTapped(object sender)
        {
            Conditions item = (Conditions)sender;
            isUpdated = true;
            item.is_checked = item.is_checked ? false : true;
        }

        // 送信ボタン押下
        async void SaveButton_Clicked(object sender, EventArgs e)
        {
            // This guards against a double tap while a send is in progress. tap is reset after a
            // normal finish and when an exception is caught, so the button can be tapped again.
            if (tap)
            {
                return;
            }
            tap = true;

            if (tap == true)
            {
                try
                {
                    Button button = (Button)sender;
                    // The button is dimmed while sending, and Task.Delay(2) yields once before the
                    // synchronous API call below.
                    button.Opacity = 0.7;
                    await Task.Delay(2);

                    // 空欄はなしかと聞く
                    string conditionStr = "";
                    // The digit fields give the temperature text, so the digits 3, 6 and 5 become
                    // "36.5".
                    string temperatureStr = _temperatureTensStr + _temperatureOneStr + "." + _temperaturePointStr;
                    // Keys are joined in list order, so the checked keys "2" and "5" give "25",
                    // the same one-character-per-key form that setHealthInput splits.
                    foreach (string str in list)
                    {
                        conditionStr += str;
                    }

                    // When nothing changed since loading, the user is asked to confirm sending as
                    // is. Choosing Cancel keeps the page open with nothing sent.
                    if (isUpdated == false)
                    {
                        bool check = await DisplayAlert(AppResources.Not_entered, AppResources.Send_as_is, "OK", AppResources.Cancel);

                        if (check)
                        {
                            // After the result alert the page is popped, whether or not the server
                            // reported success.
                            RegistRoot root = api.sendPhysicalCondition(hidStr, temperatureStr, conditionStr, detailStr);

                            if (root.Type == "success")
                            {
                                await DisplayAlert(AppResources.Registration_complete, AppResources.Registered_your_health, "OK");
                            }
                            else
                            {
                                await DisplayAlert(AppResources.Unable_to_register_health_status, root.Message, "OK");
                            }

                            await Navigation.PopAsync();
                        }
                    }
                    else
                    {
                        // Changed input is sent at once, without asking.
                        RegistRoot root = api.sendPhysicalCondition(hidStr, temperatureStr, conditionStr, detailStr);
                        if (root.Type == "success")
                        {
                            await DisplayAlert(AppResources.Registration_complete, AppResources.Registered_your_health, "OK");
                        }
                        else
                        {
                            await DisplayAlert(AppResources.Failed_to_update, root.Message, "OK");
                        }

                        await Navigation.PopAsync();
                    }

                }
                catch (Exception ex)
                {
                    LogMessage LogMessageClass = new LogMessage();
                    var result = LogMessageClass.displayError(ex, config.currentAccount.server_address,
                                      config.currentAccount.uid, "[ERR:HealthDetailPage.SaveButton_Clicked]");
                    tap = false;
                    if (result == null)
                    {
                        await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                    return;
                }

                tap = false;
            }
            return;
        }

        // 戻るボタン処理
        void CancelButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Leaves without sending, and the values entered are dropped with the page.
                Button button = (Button)sender;
                button.Opacity = 0.7;

                Navigation.PopAsync();

            }
            catch (Exception ex)
            {
                LogMessage LogMessageClass = new LogMessage();
                var result = LogMessageClass.displayError(ex, config.currentAccount.server_address,
                                      config.currentAccount.uid, "[ERR:HealthDetailPage.cancelButton_Clicked()]");
                if (result == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
                return;
            }

        }

        // 詳細入力欄完了時
        void EditorCompleted(object sender, EventArgs e)
        {

            // Completed does not fire on every keystroke, so TextChanged calls this too: text typed
            // without completing the editor is stored in detailStr as well.
            Editor edit = (Editor)sender;

            // Any edit marks the page as changed, so save will not ask for confirmation.
            detailStr = edit.Text;
            isUpdated = true;

        }

        // 熱
        void TenPlacePicker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            var picker = (Picker)sender;
            int selectedIndex = picker.SelectedIndex;

            // -1 means no item is selected, for example when a stored digit was not in the list;
            // the field then keeps its previous digit.
            if (selectedIndex != -1)
            {
                _temperatureTensStr = picker.Items[selectedIndex];
                isUpdated = true;
            }
        }

        void OnePlacePicker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            var picker = (Picker)sender;
            int selectedIndex = picker.SelectedIndex;

            if (selectedIndex != -1)
            {
                // Same as the tens picker; this stores the ones digit used in temperatureStr.
                _temperatureOneStr = picker.Items[selectedIndex];
                isUpdated = true;
            }
        }

        void DecimalPointPicker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            var picker = (Picker)sender;
            int selectedIndex = picker.SelectedIndex;

            if (selectedIndex != -1)
            {
                // Same as the tens picker; this stores the tenths digit that follows the point in
                // temperatureStr.
                _temperaturePointStr = picker.Items[selectedIndex];
                isUpdated = true;
            }
        }

        // 体調状態のチェックボックスの値が変わったとき
        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                CheckBox checkBox = (CheckBox)sender;
                // list works as a set of checked keys: the Contains checks keep each key once and
                // skip removing a key that is not there.
                if (e.Value)
                {
                    if (!list.Contains(checkBox.AutomationId))
                    {
                        // リストに選択値がなければ追加
                        list.Add(checkBox.AutomationId);
                    }
                }
                else
                {
                    if (list.Contains(checkBox.AutomationId))
                    {
                        // リストに選択値があったら削除
                        list.Remove(checkBox.AutomationId);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessage LogMessageClass = new LogMessage();
                var result = LogMessageClass.displayError(ex, config.currentAccount.server_address,
                                      config.currentAccount.uid, "[ERR:HealthDetailPage.CheckBox_CheckedChanged]");
                if (result == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }

        // メニューアイコン押下
        private async void OnHeaderLogo_Tapped(object sender)
        {
            // isMenuTapped is shared by all header handlers, so one navigation blocks the others
            // until its await finishes. The finally block clears the flag even if navigation
            // throws.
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

        // ホームボタン押下
        private async void OnHomeIcon_Tapped(object sender)
        {
            // Same guard as the logo handler; this also returns to the root page.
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

        // 戻るボタン押下
        private async void OnBackIcon_Tapped(object sender)
        {
            // Pops only this page, without saving.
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

        // ニュースボタン押下
        private async void OnNewsIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Pushes a new notes list page on top of this one; this page stays on the
                    // stack with its input kept.
                    await Navigation.PushAsync(new NotesListPage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        // よくある質問ボタン押下
        private async void OnFaqIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Pushes a new trouble page with the same guard; this form stays below it.
                    await Navigation.PushAsync(new TroublePage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        // 設定ボタン押下
        private async void OnSettingIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Pushes a new settings menu page with the same guard; this form stays below
                    // it.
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
