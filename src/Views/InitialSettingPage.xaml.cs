/*
 * Runs first-time registration of an account on this device: it shows a relation picker and a
 * password entry, then signs in and stores the new account. When the page appears, initApi must
 * run first, because the relation-option fetch and the later calls all read the api field. Next
 * the option fetch fills selectionData, and setParts turns it into picker labels in the server's
 * language. The register button signs in with the typed password and relation, then fills the
 * shared AppConfig with a server entry, wallpaper, current account and account list, and saves it.
 * Finally it registers the device token and swaps the app's main page to HomePage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Picker = Xamarin.Forms.Picker;
using dentatsukun.Datas;
using dentatsukun.Models;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using System.IO;

namespace dentatsukun.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InitialSettingPage : ContentPage
    {
        /// <summary>
        /// Shared app configuration. This page both reads it (server languages, device id) and
        /// writes the new account, server entry and update flags into it.
        /// </summary>
        AppConfig config = AppConfig.getInstance();

        /// <summary>
        /// Client for the registering account's server and uid. It stays null until initApi
        /// succeeds, and every API method here reads it.
        /// </summary>
        ApiClient api;              //API
        /// <summary>
        /// Latest text from the password entry, kept by passwordTextChanged and read by
        /// setMainLoginData; an empty value blocks sign-in.
        /// </summary>
        string password = "";
        bool selectedOption;
        /// <summary>
        /// Set to false when no relation options could be loaded, so the register button then lets
        /// an empty relation through.
        /// </summary>
        bool existRelationOption = true;
        /// <summary>
        /// Holds the chosen relation as its option key, not its displayed label. It is sent with
        /// sign-in and device-token registration and stored on the account.
        /// </summary>
        string relationStr = "";

        /// <summary>
        /// Account being registered. It is bound to the page and later becomes
        /// config.currentAccount and an entry in config.accountList.
        /// </summary>
        Account userInfo = new Account();

        /// <summary>
        /// Raw relation options from the server, keyed by option name, each with per-language label
        /// dictionaries. It is null when the fetch fails.
        /// </summary>
        Dictionary<string, OptionItems> selectionData = new Dictionary<string, OptionItems>();
        /// <summary>
        /// Key-to-label map for the chosen language. The picker shows its values, and the selection
        /// handler maps a picked label back to its key.
        /// </summary>
        Dictionary<string, string> selectionDic = new Dictionary<string, string>();
        List<string> collection = new List<string>();

        /// <summary>
        /// Base name of the saved home image file, extended with server and uid in
        /// saveDefaultImage.
        /// </summary>
        string defaultimageStr = "default_image";              //デフォルトファイル名
        /// <summary>
        /// Takes the account to register and makes it the binding context, so the XAML bindings
        /// read its fields; on iOS content is kept inside the safe area.
        /// </summary>
        public InitialSettingPage(Account userInfo)
        {
            InitializeComponent();

            this.userInfo = userInfo;
            On<iOS>().SetUseSafeArea(true);

            BindingContext = this.userInfo;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // Each of these three catches its own errors, so one failing does not stop the
                // next. If initApi fails on first appearance, api stays null. The option fetch
                // then throws inside its own try and returns null, and setParts hides the relation
                // section.
                initApi();
                setSelectRelation();
                setParts();
            }
            catch (Exception e)
            {
                new LogMessage().displayLoginError(e, "[ERR:InitialSettingPage.OnAppearing()]");
            }
        }
        // 端末情報登録
        void registDeviceToken(string deviceToken, string authToken)
        {
            try
            {
                // The request is made only when the client reports a CSRF token. The success
                // branch is empty, so the server's answer does not change anything on this page.
                if (api.existCsrfToken)
                {
                    // The four nulls fill optional arguments of the registration call. The
                    // relation key and the notification setting, as text, are sent along with the
                    // tokens.
                    var result = api.registDeviceToken(deviceToken, authToken, null, null, null, null, relationStr, config.allowedNotification.ToString());

                    if (result.Type == "success")
                    {
                        //成功
                    }
                }
            }
            catch (Exception e)
            {
                // CSRF Error の場合もある
                new LogMessage().displayLoginError(e, "[ERR:InitialSettingPage.registDeviceToken()]");
                // Errors are logged and swallowed, so a failed token registration does not keep
                // registButtonClicked from moving on to the home page.
                return;
            }
        }

        //ホーム画像取得
        byte[] getHomeImageData(Account account)
        {
            // Returns the server's home image bytes, or null when there is no CSRF token or the
            // call throws. The caller picks a gradient wallpaper on null.
            try
            {
                if (api.existCsrfToken)
                {
                    return api.getHomeImage(null);
                }
                else
                {
                    //CSRF Error
                    return null;
                }
            }
            catch (Exception e)
            {
                // Here and in the other handlers, the offline alert appears only when the logger
                // returns null for the exception.
                if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:InitialSettingPage.getHomeImageData()]") == null)
                {
                    DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
                return null;
            }
        }

        //各パーツに値をセット
        void setParts()
        {
            try
            {

                //ロゴ
                logoImage.Source = ImageSource.FromResource(ThemeConfig.logoImageStr);

                //フッター
                footerStack.Children.Clear();

                // The footer is cleared first and then refilled, so appearing again replaces the
                // label instead of stacking copies.
                Label footerlabel = new Label()
                {
                    Text = "copyright(c)DRADENIA Co.,LTD.",
                    TextColor = Color.Black,
                    FontSize = 16,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                footerStack.Children.Add(footerlabel);

                // Japanese is the default. The server's own language is used only when serverDic2
                // has an entry for this address with a non-empty lang, so an entry with lang ""
                // keeps "ja".
                string lang = "ja";
                if (config.serverDic2.Count > 0 && config.serverDic2.ContainsKey(userInfo.server_address) && config.serverDic2[userInfo.server_address].lang != null && config.serverDic2[userInfo.server_address].lang != "")
                {
                    lang = config.serverDic2[userInfo.server_address].lang;
                }

                //間柄
                selectionDic = new Dictionary<string, string>();

                // Null selectionData (fetch failed, non-success answer or no CSRF token) hides the
                // relation section and lifts the relation requirement in registButtonClicked.
                if (selectionData != null)
                {
                    // Each option entry rebuilds collection and assigns it to the picker, so with
                    // several entries the picker ends up showing the last entry's labels.
                    foreach (var data in selectionData)
                    {
                        // Only "ja", "en" and "pt" select a dictionary. For any other language
                        // (tl has none at all), or when that language's entry is null, the
                        // entry's Japanese labels stand in.
                        if (data.Value.ja != null)
                            selectionDic = data.Value.ja;
                        switch (lang)
                        {
                            case "ja":
                                if (data.Value.ja != null)
                                {
                                    selectionDic = data.Value.ja;
                                }
                                break;
                            case "en":
                                if (data.Value.en != null)
                                {
                                    selectionDic = data.Value.en;
                                }
                                break;
                            case "pt":
                                if (data.Value.pt != null)
                                {
                                    selectionDic = data.Value.pt;
                                }
                                break;
                        }

                        // A fresh list per entry means labels from an earlier entry or an earlier
                        // appearance are not carried over.
                        collection = new List<string>();

                        List<string> keyCollection = new List<string>();

                        // The picker shows the dictionary's values (labels), in the dictionary's
                        // order. Keys are collected alongside, but only relationStr, set through
                        // the selection handler, carries a key out of this page.
                        foreach (var item in selectionDic)
                        {
                            keyCollection.Add(item.Key);
                            collection.Add(item.Value);

                            if (!selectionDic.ContainsKey(item.Key))
                            {
                                selectionDic[item.Key] = item.Value;
                            }
                        }

                        //常駐者の間柄を見えるように
                        relationStack.IsVisible = true;

                        //間柄設定
                        relationLabel.Text = userInfo.user_name + "さんとの間柄";
                        relationPicker.ItemsSource = collection;
                        relationPicker.SelectedIndexChanged += OnPickerSelectedIndexChanged;
                    }
                }
                else
                {
                    //常駐者の間柄を見えないように
                    relationStack.IsVisible = false;
                    existRelationOption = false;
                }
            }
            catch (Exception e)
            {
                if (new LogMessage().displayLoginError(e, "[ERR:InitialSettingPage.setParts()]") == null)
                {
                    DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
                return;
            }

        }

        //API使用前提条件
        void initApi()
        {
            // A client is obtained for this account's server address and uid. On failure api keeps
            // its previous value, which is null on first appearance.
            try
            {
                api = ApiClient.GetInstance(userInfo.server_address, userInfo.uid);
            }
            catch (Exception e)
            {
                if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:InitialSettingPage.initApi()]") == null)
                {
                    DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
                return;
            }
            return;
        }

        //間柄
        void setSelectRelation()
        {
            try
            {
                // A null result is stored as-is; setParts treats null as "no relation options".
                selectionData = getSelectOptionsData();
            }
            catch (Exception e)
            {
                if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:InitialSettingPage.setSelectRelation()]") == null)
                {
                    DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
                return;
            }
            return;
        }

        /// <summary>
        /// Asks the server for the "account" select options. It returns them only on a "success"
        /// answer. A non-success answer or a missing CSRF token returns null without an alert,
        /// while a null response also shows a no-data alert.
        /// </summary>
        Dictionary<string, OptionItems> getSelectOptionsData()
        {
            //アカウント
            try
            {
                if (api.existCsrfToken)
                {
                    SelectOptionsResult result = api.getSelectOptions("account");

                    if (result != null)
                    {
                        if (result.Type == "success")
                        {
                            return result.select_options;

                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        DisplayAlert(Resx.AppResources.No_data, Resx.AppResources.Unable_to_connect_to_server, "OK");
                        return null;
                    }
                }
                else
                {
                    //CSRF Error
                    return null;
                } 
            }
            catch (Exception e)
            {
                if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:InitialSettingPage.getSelectOptionsData()]") == null)
                {
                    DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
                return null;
            }
        }

        //パスワード入力
        void passwordTextChanged(object sender, TextChangedEventArgs e)
        {
            // Stores each edit, so the field always holds the entry's current text when the
            // register button is pressed.
            password = e.NewTextValue;
        }

        //常駐者端末情報登録
        Login2Result setMainLoginData()         //常駐者端末情報登録
        {
            // Signs in with the device id, typed password, any already-known did and the relation
            // key. It returns the result only on success and shows an alert and returns null in
            // all other handled cases. On success it also runs refreshPassword before returning.
            try
            {
                string did = "";

                //既に自IDが登録されていたらDIDを取得して格納
                if (userInfo.did != null && userInfo.did != "")
                {
                    did = userInfo.did;
                }

                // An empty password never reaches the server; the user is asked to type one.
                if (password != "")
                {
                    if (api.existCsrfToken)
                    {
                        Login2Result result = api.login2(config.device_id, password, did, relationStr);

                        if (result != null)
                        {
                            if (result.Type == "success")
                            {
                                //パスワード本人なら
                                //パスワード更新
                                refreshPassword(password, userInfo);         //変化していればSave()されます

                                return result;
                            }
                            else
                            {
                                // The server's own message is shown, and null is returned, so the
                                // caller treats a rejected sign-in like any other failure.
                                DisplayAlert("登録できません", result.Message, "OK");
                                return null;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        //CSRF Error
                        return null;
                    }
                }
                else
                {
                    //入力されていない
                    DisplayAlert(Resx.AppResources.Not_entered, Resx.AppResources.Input_Password, "OK");
                    return null;
                }
            }
            catch (Exception e)
            {
                if (new LogMessage().displayLoginError(e, "[ERR:InitialSettingPage.setMainLoginData()]") == null)
                {
                    DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
                return null;
            }
        }

        // パスワード更新
        void refreshPassword(string auth_token_old, Account account)
        {
            // Asks the server for the current auth token. If the token is non-null and differs
            // from the value passed in (here, the typed password), it writes the token into the
            // server entry for this address and saves the config. An entry is created if none
            // exists yet.
            try
            {
                if (api.existCsrfToken)
                {
                    RefleshPasswordResult result = api.refreshPassword();

                    // A null result throws here and ends up in the catch below.
                    if (result.Type == "success")
                    {
                        if (result.auth_token != null)
                        {
                            //パスワード変更されている場合
                            if (result.auth_token != auth_token_old)
                            {
                                Server server = new Server();

                                if (config.serverDic2.ContainsKey(account.server_address))
                                {
                                    server = config.serverDic2[account.server_address];
                                }

                                //古いトークンを更新して上書き
                                server.auth_token = result.auth_token;
                                // The change time is stamped alongside the token so the stored
                                // entry records when the token was last replaced.
                                server.last_password_change = DateTime.Now;

                                // registButtonClicked later overwrites this same serverDic2 key
                                // with a new Server built from the sign-in token.
                                config.serverDic2[account.server_address] = server;
                                config.Save();
                            }
                        }
                        else
                        {
                            new LogMessage().displayLoginError(new Exception(), "[ERR:InitialSettingPage.refreshPassword().\"result.auth_token == null\"]");
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (new LogMessage().displayLoginError(ex, "[ERR:InitialSettingPage.refreshPassword()]") == null)
                {
                    DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
                return;
            }
        }

        //個人情報取得
        void getAccountInfo(Account account)
        {
            // Fetches the account's name, organisation and class through a client taken for that
            // account, not through the api field. It copies them onto the account, and onto
            // config.currentAccount when the uids match.
            try
            {
                if (account != null)
                {
                    // アカウント情報（個人情報取得）
                    PersonalInfoResult result = ApiClient.GetInstance(account.server_address, account.uid).getAccountInfo();

                    if (result != null)
                    {
                        if (result.Type == "success")
                        {
                            //基本情報書き換え
                            account.user_name = result.user_info.user_name;
                            account.org_belong = result.user_info.org_belong;
                            account.class_belong = result.user_info.class_belong;

                            //保存
                            if (config.currentAccount.uid == account.uid) //他ユーザの情報を取得した時に自分だったら
                            {
                                config.currentAccount.user_name = result.user_info.user_name;
                                config.currentAccount.org_belong = result.user_info.org_belong;
                                config.currentAccount.class_belong = result.user_info.class_belong;
                            }

                            // The first answer saves the config whether or not the uids match.
                            config.Save();
                        }
                        else
                        {
                            //CSRF Error
                            if (result.Message.Contains("CSRF"))
                            {
                                // A non-success answer whose message mentions CSRF is retried
                                // once. After the retry the config is saved only inside the uid
                                // match.
                                PersonalInfoResult result2 = ApiClient.GetInstance(account.server_address, account.uid).getAccountInfo();
                                if (result2 != null)
                                {
                                    if (result2.Type == "success")
                                    {
                                        //基本情報書き換え
                                        account.user_name = result2.user_info.user_name;
                                        account.org_belong = result2.user_info.org_belong;
                                        account.class_belong = result2.user_info.class_belong;

                                        //保存
                                        if (config.currentAccount.uid == account.uid) //他ユーザの情報を取得した時に自分だったら
                                        {
                                            config.currentAccount.user_name = result2.user_info.user_name;
                                            config.currentAccount.org_belong = result2.user_info.org_belong;
                                            config.currentAccount.class_belong = result2.user_info.class_belong;

                                            //保存
                                            config.Save();
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged and the offline alert shown only when a current account uid
                // exists.
                if (config.currentAccount.uid != null && new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:InitialSettingPage.getAccountInfo()]") == null)
                {
                    DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
            }
        }

        //登録ボタン
        async void registButtonClicked(object sender, EventArgs e)
        {
            // Registration handler. It requires a relation when options exist, signs in, and then
            // builds and saves the new account. Finally it registers the device token and replaces
            // the whole navigation stack with HomePage, so this page is dropped.
            Button btn = (Button)sender;

            try
            {
                //間柄
                if (relationStr == "" && (existRelationOption))
                {
                    // The check runs before the button is dimmed, so a missing relation returns
                    // without touching the button.
                    await DisplayAlert(Resx.AppResources.Not_entered, Resx.AppResources.Input_Relation, " OK");
                    return;
                }

                // Dimmed as press feedback. The finally block restores it on every exit, including
                // the early returns and exceptions below.
                btn.Opacity = 0.7;

                // Returns non-null only on success; a null result skips the block below, and the
                // user has already been alerted inside.
                Login2Result result = setMainLoginData();         //常駐者端末情報登録

                if (result != null)
                {
                    if (result.Type == "success")
                    {
                        //サーバ情報を初期化
                        Server server = new Server();
                        // A fresh server entry holds the sign-in token, the change time and the
                        // address. It replaces any entry refreshPassword may have just saved.
                        server.auth_token = result.auth_token;
                        server.last_password_change = DateTime.Now;
                        server.server_address = userInfo.server_address;

                        //辞書に設定
                        config.serverDic2[userInfo.server_address] = server;

                        //壁紙初期化
                        WallPaper wp = new WallPaper();
                        // Start and end colors of the default gradient, used when no home image is
                        // available.
                        wp.start_color = "#c34e98";
                        wp.end_color = "#fff462";

                        //間柄初期化
                        userInfo.wallPaper = wp;
                        userInfo.relation = relationStr;

                        //AccountにOptions追加して保存する処理
                        byte[] bytes;

                        // The wallpaper must be assigned before this point, because
                        // saveDefaultImage writes its path and save time into userInfo.wallPaper.
                        bytes = getHomeImageData(userInfo);

                        if (bytes != null)
                        {
                            saveDefaultImage(bytes, userInfo);
                            userInfo.wallPaper.selectedGradient = false;        //グラデーション設定をFalseに
                        }
                        else
                        {
                            userInfo.wallPaper.selectedGradient = true;         //グラデーション設定をTrueに
                        }

                        userInfo.wallPaper.needUpdateDefaultImage = false;        //ホーム画面の更新確認をFalseに

                        // Set before getAccountInfo so its uid check matches and the fetched name
                        // reaches the current account.
                        config.currentAccount = userInfo;           //登録したアカウントを現在のアカウントに設定

                        // Added to the end of the list. The Save below writes the list and the
                        // current account together.
                        config.accountList.Add(userInfo);               //ユーザアカウント一覧に追加

                        //個人情報取得
                        getAccountInfo(userInfo);

                        // 勤怠表情報を更新
                        config.needUpdateAttendanceDateList = true;

                        //バッジ更新必要
                        config.needUpdateIconBadge = true;

                        //同じサーバではないので、
                        config.isSameServer = false;

                        //すべてのデータを保存（userInfoが配列の最後になるので、今使っているアカウント含め、ユーザ一覧も保存）
                        config.Save();

                        //端末情報登録
                        registDeviceToken(config.device_id, result.auth_token);

                        //メイン画面へ
                        Application.Current.MainPage = new NavigationPage(new HomePage());
                    }
                    else
                    {
                        //共通
                        btn.Opacity = 1;

                        await DisplayAlert(Resx.AppResources.Unable_to_Regist, result.Message, "OK");
                        return;
                    }
                }

            }
            catch (Exception ex)
            {
                if (new LogMessage().displayLoginError(ex, "[ERR:InitialSettingPage.registButtonClicked()]") == null)
                {
                    await DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
                return;
            }
            finally
            {
                //共通
                btn.Opacity = 1;
            }
        }

        //デフォルトファイル保存
        async void saveDefaultImage(byte[] image_data, Account account)
        {
            // Writes the image bytes to the documents folder under a name built from server and
            // uid, then records the path and a "yyyy-MM-dd HH:mm:ss" save time on userInfo's
            // wallpaper.
            try
            {
                string _defaultimageStr = defaultimageStr + "_" + account.server_address.Replace("https://", "") + "_" + account.uid;
                var MyDocuments = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                var imageStrPath = Path.Combine(MyDocuments, _defaultimageStr);

                File.WriteAllBytes(imageStrPath, image_data);

                // The path and time go to userInfo's wallpaper, not the account argument's; in
                // registButtonClicked both are the same object.
                userInfo.wallPaper.default_image = imageStrPath;
                userInfo.wallPaper.default_saved = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            catch (Exception e)
            {
                if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:InitialSettingPage.saveDefaultImage()]") == null)
                {
                    await Application.Current.MainPage.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
            }
        }

        //間柄選択
        async void OnPickerSelectedIndexChanged(object sender, EventArgs e)
        {
            // Turns the picked label back into its option key. For example, with selectionDic
            // {"father": "父"}, picking "父" leaves relationStr as "father". A value that already
            // equals a key stays that key.
            try
            {
                var picker = (Picker)sender;
                int selectedIndex = picker.SelectedIndex;

                // Index -1 (no selection) keeps the previous relationStr, which is then checked
                // against the dictionary again.
                if (selectedIndex != -1)
                {
                    relationStr = picker.Items[selectedIndex];
                }

                //辞書に含まれている値かどうか
                foreach (var data in selectionDic)
                {
                    //辞書に含まれていれば変換する
                    if (data.Key == relationStr || data.Value == relationStr)
                    {
                        relationStr = data.Key;
                    }
                }
            }
            catch (Exception er)
            {
                if (config.currentAccount.uid != null && new LogMessage().displayError(er, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:InitialSettingPage.OnPickerSelectedIndexChanged()]") == null)
                {
                    await DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
            }
        }
    }

}
