/*
 * Shows the settings menu as a list of five entries and opens the page that matches the tapped
 * entry. Each time the page appears, OnAppearing fills in the header account text and title, then
 * setListView rebuilds the list and binds it to listView. listView_ItemTapped maps the tapped
 * item's pageName to a new page and pushes it. The header icon handlers share the isMenuTapped
 * flag, so further header taps are ignored while one navigation is still being awaited.
 */
using System;
using System.Collections.ObjectModel;
using dentatsukun.Controls;
using dentatsukun.Datas;
using dentatsukun.Resx;
using Xamarin.Forms;
using dentatsukun.TemplatePage;
using Xamarin.Forms.Xaml;

namespace dentatsukun.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class SettingMenuPage : CommonTemplatePage
    {
        /// <summary>
        /// Replaced with a new collection by setListView on every appearance, and handed to
        /// listView by setting ItemsSource directly.
        /// </summary>
        public ObservableCollection<SettingMenu> menuList { get; set; } = new ObservableCollection<SettingMenu>();

        //ApiClientクラス
        private ApiClient api;
        //Appconfigクラス
        private AppConfig config = AppConfig.getInstance();

        //インターネット未接続のアラートの表示可否
        private bool isDisplayedOfflineAlert = false;
        /// <summary>
        /// Set while a header navigation is awaited and cleared in each handler's finally. One flag
        /// serves all header handlers, so a tap on any icon is dropped while another is still
        /// navigating.
        /// </summary>
        private bool isMenuTapped = false;

        //メニューを表示するクラス
        //メニュー名と遷移先のページ名を保持する
        public class SettingMenu
        {
            //メニュー名
            public string menu_title { get; set; }
            //遷移先のページ名
            public string pageName { get; set; }
        }

        public SettingMenuPage()
        {
            //画面作成
            InitializeComponent();

            // Connects the header icon commands of the base template to this page's handlers; each
            // command passes its parameter to the handler as sender.
            OnBackIconTapped = new Command(OnBackIcon_Tapped);
            OnNewsIconTapped = new Command(OnNewsIcon_Tapped);
            OnSettingIconTapped = new Command(OnSettingIcon_Tapped);
            OnFaqIconTapped = new Command(OnFaqIcon_Tapped);
            OnHeaderLogoTapped = new Command(OnHeaderLogo_Tapped);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            //ヘッダーに表示するアカウント情報
            this.CurrentAccount = config.currentAccount.org_belong + "　" + config.currentAccount.class_belong + "\r\n" + config.currentAccount.user_name;

            PageTitle = AppResources.Setting;

            //タイトルの文字色
            PageTitleColor = Color.FromHex(ThemeConfig.mainColor);

            // Called without await, so exceptions inside it are handled by its own catch and not
            // here.
            setListView();
        }

        private async void setListView()
        {
            try
            {
                // Clears the highlight left by an earlier tap, so on returning no row is still
                // shown as selected.
                this.listView.SelectedItem = null;

                //画面に表示するメニュー一覧        
                this.menuList = new ObservableCollection<SettingMenu>
                {
                    new SettingMenu(){ menu_title = AppResources.Login, pageName = "LoginPage"},
                    new SettingMenu(){ menu_title = AppResources.Account_management, pageName = "AccountManagementPage"},
                    new SettingMenu(){ menu_title = AppResources.FAQ, pageName = "TroublePage"},
                    new SettingMenu(){ menu_title = AppResources.Privacy_policy, pageName = "PrivacyPage"},
                    new SettingMenu(){ menu_title = AppResources.About, pageName = "AboutPage"}
                };

                // Each pageName above must match a case label in listView_ItemTapped.
                this.listView.ItemsSource = menuList;
            }
            catch (Exception ex)
            {
                // Without a uid there is no account to log against, so the error is dropped
                // without any message.
                if (config.currentAccount.uid != null)
                {
                    //ユーザ情報未取得の場合はエラーメッセージを表示しない
                    var result = new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountManagementPage.setListView()]");

                    // A null result from displayError leads to the offline alert.
                    // isDisplayedOfflineAlert is only ever set to true, so this alert appears at
                    // most once per page instance.
                    if (result == null && !isDisplayedOfflineAlert)
                    {
                        await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                        isDisplayedOfflineAlert = true;
                    }
                }
                return;
            }
        }

        //メニューがタップされた場合、タップされたメニュー選択して各メニューページを表示する
        private async void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // e.Item is cast directly below, so the tapped item has to be a SettingMenu from
                // menuList.
                if (e == null) return;

                //メニュー画面で選択されたメニューのページに遷移する
                var selectedItem = (SettingMenu)e.Item;

                //遷移する画面
                Page page = new Page();

                //選択された項目に応じて画面を切り替える
                switch (selectedItem.pageName)
                {
                    //ログイン画面
                    case "LoginPage":
                        page = new LoginPage();
                        break;
                    //アカウント管理画面
                    case "AccountManagementPage":
                        page = new AccountManagementPage();
                        break;
                    //トラブル対応画面
                    case "TroublePage":
                        page = new TroublePage();
                        break;
                    //プライバシーポリシー画面
                    case "PrivacyPage":
                        page = new PrivacyPage();
                        break;
                    //アプリについて画面
                    case "AboutPage":
                        page = new AboutPage();
                        break;
                    //検証用問い合わせ画面
                    case "InquiryPage":
                        page = new InquiryPage();
                        break;
                    // An unmatched pageName keeps the blank Page created above, and that page is
                    // what gets pushed.
                    default:
                        break;
                }

                //メニューのページを遷移する
                await Navigation.PushAsync(page);

            }
            catch (Exception ex)
            {
                // Uses the same logging and the same one-time offline alert rule as setListView.
                if (config.currentAccount.uid != null)
                {
                    //ユーザ情報未取得の場合はエラーメッセージを表示しない
                    var result = new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountManagementPage.listView_ItemTapped()]");
                    if (result == null && !isDisplayedOfflineAlert)
                    {
                        await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                        isDisplayedOfflineAlert = true;
                    }
                }
                return;
            }
        }

        //ヘッダーロゴタップ時
        private async void OnHeaderLogo_Tapped(object sender)
        {
            // This check sits before the try, so a rejected tap returns without running finally.
            // Otherwise finally would clear the flag while the earlier navigation is still in
            // progress.
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                { 
                    this.isMenuTapped = true;
                    await Navigation.PopToRootAsync();
                }
            }
            finally
            {
                // Runs whether the navigation succeeds or throws, so the flag cannot stay set and
                // lock the header.
                isMenuTapped = false;
            }
        }

        //ホームボタンタップ時
        private async void OnHomeIcon_Tapped(object sender)
        {
            // Follows the same guard pattern as OnHeaderLogo_Tapped and also pops to the root.
            if (isMenuTapped) return;
            try
            {
                //ホーム画面に戻る
                if (!isMenuTapped)
                {
                    this.isMenuTapped = true;
                    await Navigation.PopToRootAsync();
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        //戻るボタンタップ時
        private async void OnBackIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    this.isMenuTapped = true;
                    // Pops only this page off the navigation stack.
                    await Navigation.PopAsync();
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        //お知らせボタンタップ時
        private async void OnNewsIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    this.isMenuTapped = true;
                    await Navigation.PushAsync(new NotesListPage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        //FAQボタンタップ時
        private async void OnFaqIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    // Opens the same page as the FAQ entry in the menu list.
                    this.isMenuTapped = true;
                    //トラブル対応画面を表示する
                    await Navigation.PushAsync(new TroublePage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        //設定ボタンタップ時
        private async void OnSettingIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    // Pushes a new SettingMenuPage on top of this one, and that new instance has
                    // its own isMenuTapped flag.
                    this.isMenuTapped = true;
                    //画面遷移          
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
