/*
 * Shows a two-entry menu for changing the wallpaper of the account passed in, one entry leading to
 * a color page and one to an image page, and pushes the entry's page when tapped. Header icons are
 * wired to commands that navigate back, to the root, or to the news, FAQ and settings pages. Each
 * of these is guarded by isMenuTapped, so repeated taps are ignored while a navigation is awaited.
 * Exceptions are passed to LogMessage.displayError; when it returns null an offline alert appears,
 * and isDisplayedOfflineAlert keeps list setup and tap handling from showing it more than once per
 * page instance.
 */
using dentatsukun.Controls;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace dentatsukun.Views
{
    public partial class WallPaperMenuPage : TemplatePage.CommonTemplatePage
    {
        // 画面情報
        public class SettingMenu
        {
            /// <summary>
            /// One menu row: the text shown and the page pushed when the row is tapped.
            /// </summary>
            public string menu_title { get; set; }
            public Page page { get; set; }
        }
        /// <summary>
        /// Replaced wholesale in setListView, and the list view is pointed at the new instance
        /// there.
        /// </summary>
        public ObservableCollection<SettingMenu> menuList { get; set; } = new ObservableCollection<SettingMenu>();
        
        /// <summary>
        /// True while a header navigation is awaited; every header handler checks it first and
        /// clears it in finally.
        /// </summary>
        private bool isMenuTapped = false;
        /// <summary>
        /// Set after the first offline alert from list setup or item taps; OnAppearing does not
        /// read it.
        /// </summary>
        private bool isDisplayedOfflineAlert = false;
        private AppConfig config = AppConfig.getInstance();
        /// <summary>
        /// Overwritten by the constructor argument.
        /// </summary>
        private Models.Account account = new Models.Account();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WallPaperMenuPage(Models.Account account)
        {
            InitializeComponent();
            this.account = account;

            // The header shows the logged-in account from AppConfig, organization and class
            // separated by a full-width space, then the user name on a new line; this can differ
            // from the account passed in.
            this.CurrentAccount = this.config.currentAccount.org_belong + "　" + this.config.currentAccount.class_belong + "\r\n" + this.config.currentAccount.user_name;
            // The title names the passed account instead.
            this.PageTitle = Resx.AppResources.Change_wallpaper + "：" + account.user_name;
            this.PageTitleColor = Color.FromHex(ThemeConfig.mainColor);
            // Although async void and not awaited, its try block has no await, so the list is
            // filled before the constructor continues unless it throws.
            this.setListView();
            
            this.OnBackIconTapped = new Command(this.OnBackIcon_Tapped);
            this.OnNewsIconTapped = new Command(this.OnNewsIcon_Tapped);
            this.OnSettingIconTapped = new Command(this.OnSettingIcon_Tapped);
            this.OnFaqIconTapped = new Command(this.OnFaqIcon_Tapped);
            this.OnHeaderLogoTapped = new Command(this.OnHeaderLogo_Tapped);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Clears the row highlight left by the previous tap when the page shows again.
                this.listView.SelectedItem = null;
            }
            catch (Exception ex)
            {
                // A null result from displayError leads to the offline alert; this path neither
                // checks nor sets the alert flag.
                if (new LogMessage().displayError(ex, this.config.currentAccount.server_address, this.config.currentAccount.uid, "[ERR:WallPaperMenuPage.OnAppearing()]") == null)
                {
                    await this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
            }
        }

        private async void setListView()
        {
            try
            {
                // Both target pages are built once here and the same instances are pushed on every
                // tap.
                this.menuList = new ObservableCollection<SettingMenu>() {
                        new SettingMenu() { menu_title = Resx.AppResources.Select_color, page = new WallPaperColorPage(this.account) },       // 壁紙の色
                        new SettingMenu() { menu_title = Resx.AppResources.Select_image, page = new WallPaperImagePage(this.account) }         // 壁紙の画像
                };
                this.listView.ItemsSource = this.menuList;
            }
            catch (Exception ex)
            {
                // Without a uid the exception is dropped with no log or alert.
                if (this.config.currentAccount.uid != null)
                {
                    if (new LogMessage().displayError(ex, this.config.currentAccount.server_address, this.config.currentAccount.uid, "[ERR:WallPaperMenuPage.setListView()]") == null && !this.isDisplayedOfflineAlert)
                    {
                        await this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                        // Set only after the alert is dismissed, since DisplayAlert is awaited.
                        this.isDisplayedOfflineAlert = true;
                    }
                }
            }
        }

        private async void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Null arguments end the handler without navigation.
                if (e == null)
                {
                    return;
                }
                // Items come from menuList, so the cast expects a SettingMenu; any other item
                // throws into the catch below.
                SettingMenu result = (SettingMenu)e.Item;
                await this.Navigation.PushAsync(result.page);
            }
            catch (Exception ex)
            {
                if (this.config.currentAccount.uid != null)
                {
                    if (new LogMessage().displayError(ex, this.config.currentAccount.server_address, this.config.currentAccount.uid, "[ERR:WallPaperMenuPage.listView_ItemTapped()]") == null && !this.isDisplayedOfflineAlert)
                    {
                        await this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                        this.isDisplayedOfflineAlert = true;
                    }
                }
                return;
            }
        }

        /// <summary>
        /// HeaderLogo_Tappedイベント
        /// </summary>
        /// <param name="sender"></param>
        private async void OnHeaderLogo_Tapped(object sender)
        {
            // Returns at once while another header navigation is in progress; the finally resets
            // the flag even when navigation throws, so later taps work again.
            if (this.isMenuTapped) return;
            try
            {
                if (!this.isMenuTapped)
                {
                    this.isMenuTapped = true;

                    await this.Navigation.PopToRootAsync();
                }
            }
            finally
            {
                this.isMenuTapped = false;
            }
        }

        /// <summary>
        /// HomeIcon_Tappedイベント
        /// </summary>
        /// <param name="sender"></param>
        private async void OnHomeIcon_Tapped(object sender)
        {
            // Same guard and root navigation as the header logo handler.
            if (this.isMenuTapped) return;
            try
            {
                if (!this.isMenuTapped)
                {
                    this.isMenuTapped = true;

                    await this.Navigation.PopToRootAsync();
                }
            }
            finally
            {
                this.isMenuTapped = false;
            }
        }


        /// <summary>
        /// BackIconTapped イベント
        /// </summary>
        /// <param name="sender"></param>
        private async void OnBackIcon_Tapped(object sender)
        {
            if (this.isMenuTapped) return;
            try
            {
                if (!this.isMenuTapped)
                {
                    this.isMenuTapped = true;

                    await this.Navigation.PopAsync();
                }
            }
            finally
            {
                this.isMenuTapped = false;
            }
        }

        /// <summary>
        /// News_Tapped イベント
        /// </summary>
        /// <param name="sender"></param>
        private async void OnNewsIcon_Tapped(object sender)
        {
            if (this.isMenuTapped) return;
            try
            {
                if (!this.isMenuTapped)
                {
                    this.isMenuTapped = true;

                    // A new page is created on each tap, unlike the menu entries' pages.
                    await this.Navigation.PushAsync(new NotesListPage());
                }
            }
            finally
            {
                this.isMenuTapped = false;
            }
        }

        /// <summary>
        /// FaqIcon_Tapped イベント
        /// </summary>
        /// <param name="sender"></param>
        private async void OnFaqIcon_Tapped(object sender)
        {
            if (this.isMenuTapped) return;
            try
            {
                if (!this.isMenuTapped)
                {
                    this.isMenuTapped = true;

                    await this.Navigation.PushAsync(new TroublePage());
                }
            }
            finally
            {
                this.isMenuTapped = false;
            }
        }

        /// <summary>
        /// Setting_Tapped イベント
        /// </summary>
        /// <param name="sender"></param>
        private async void OnSettingIcon_Tapped(object sender)
        {
            if (this.isMenuTapped) return;
            try
            {
                if (!this.isMenuTapped)
                {
                    this.isMenuTapped = true;

                    await this.Navigation.PushAsync(new SettingMenuPage());
                }
            }
            finally
            {
                this.isMenuTapped = false;
            }
        }
    }
}
