/*
 * Shows a fixed menu of account-management options for one account and opens the matching page
 * when an item is tapped. The constructor stores the account it is given, builds the header text
 * from the current account in AppConfig, takes the title from the given account, and wires the
 * header icon commands. OnAppearing rebuilds the list each time the page appears. A tapped item's
 * pageName string is mapped to a new page built with the stored account. The header icon handlers
 * share the isMenuTapped flag, so taps that arrive while one navigation is being awaited are
 * ignored.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using dentatsukun.TemplatePage;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Essentials;
using Xamarin.Forms.Maps;

namespace dentatsukun.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountManagementMenuPage : CommonTemplatePage
    {
        /// <summary>
        /// Shared configuration object; its currentAccount supplies the header text and the server
        /// address and uid passed to every error log call.
        /// </summary>
        private AppConfig config = AppConfig.getInstance();

        /// <summary>
        /// 二重遷移防止フラグ
        /// </summary>
        private bool isMenuTapped = false;

        /// <summary>
        /// Replaced in the constructor by the account passed in; that same instance is handed to
        /// every page opened from the menu.
        /// </summary>
        private Models.Account account = new Models.Account();
        /// <summary>
        /// setListView assigns a new collection here and then sets listView.ItemsSource to it
        /// directly, so the view shows whichever instance was assigned last.
        /// </summary>
        public ObservableCollection<SettingMenu> menuList { get; set; } = new ObservableCollection<SettingMenu>();
        /// <summary>
        /// Set to true after setListView or listView_ItemTapped shows the offline alert, and never
        /// reset in this class, so later failures in those two methods show no alert.
        /// </summary>
        private bool isDisplayedOfflineAlert;

        /// <summary>
        /// The indicator lives inside absoluteLayout, and DisplayLoading adds that overlay to or
        /// removes it from the page grid.
        /// </summary>
        private ActivityIndicator indicator = new ActivityIndicator();
        private AbsoluteLayout absoluteLayout = new AbsoluteLayout();

        public AccountManagementMenuPage(Models.Account account)
        {
            InitializeComponent();

            this.account = account;

            // Uses the logged-in account from AppConfig, not the account parameter, so the header
            // and the title can name different accounts; a full-width space separates org and
            // class, and the user name goes on a second line.
            this.CurrentAccount = config.currentAccount.org_belong + "　" + config.currentAccount.class_belong + "\r\n" + config.currentAccount.user_name;
            this.PageTitle = account.user_name;
            this.PageTitleColor = Color.FromHex(ThemeConfig.mainColor);

            this.OnBackIconTapped = new Command(OnBackIcon_Tapped);
            this.OnNewsIconTapped = new Command(OnNewsIcon_Tapped);
            this.OnSettingIconTapped = new Command(OnSettingIcon_Tapped);
            this.OnFaqIconTapped = new Command(OnFaqIcon_Tapped);
            this.OnHeaderLogoTapped = new Command(OnHeaderLogo_Tapped);
        }

        /// <summary>
        /// The menu is rebuilt on every appearance, including when the user returns from a page
        /// pushed from this one.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // setListView is async void and handles its own exceptions.
                this.setListView();
            }
            catch (Exception ex)
            {
                var log = new LogMessage();
                if (log.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountManagementMenuPage.OnAppearing()]") == null)
                {
                    await DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
            }
            finally
            {
                // DisplayLoading toggles, so calling it while the indicator runs removes the
                // overlay; nothing is shown if it is not running.
                if (indicator.IsRunning)
                {
                    DisplayLoading();
                }
            }
        }

        // ローディング表示
        private void DisplayLoading()
        {
            try
            {
                // Toggle: if the indicator is running it is stopped, hidden and its overlay
                // removed; otherwise it is set up and shown.
                if (indicator.IsRunning)
                {
                    indicator.IsRunning = false;
                    indicator.IsVisible = false;
                    grid.Children.Remove(absoluteLayout);
                }
                else
                {
                    AbsoluteLayout.SetLayoutFlags(indicator, AbsoluteLayoutFlags.PositionProportional);
                    // PositionProportional with x and y of .5 centres the indicator, while 60 by
                    // 60 stays an absolute size in device units.
                    AbsoluteLayout.SetLayoutBounds(indicator, new Rectangle(.5, .5, 60, 60));
                    indicator.BackgroundColor = Color.FromRgba(0, 0, 0, 0.5);
                    indicator.Color = Color.FromRgba(255, 255, 255, 0.9);
                    absoluteLayout.Children.Add(indicator);
                    grid.Children.Add(absoluteLayout);
                    indicator.IsRunning = true;
                    indicator.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                // When no uid is set the exception is swallowed with no log and no alert.
                if (config.currentAccount.uid != null)
                {

                    var log = new LogMessage();
                    if (log.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountManagementMenuPage.DisplayLoading()]") == null)
                    {
                        // Not awaited because this method is synchronous, so the alert is started
                        // and the method returns at once.
                        DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }

        private async void setListView()
        {
            try
            {
                // Clears the selection left by the previous tap before the list is replaced.
                listView.SelectedItem = null;

                // Entry order is the display order; each pageName must match a case label in
                // listView_ItemTapped.
                menuList = new ObservableCollection<SettingMenu>
                {
                    new SettingMenu{ menu_title = Resx.AppResources.Account_setting, pageName = "AccountMailPage"},
                    new SettingMenu{ menu_title = Resx.AppResources.Change_wallpaper, pageName = "WallPaperMenuPage"},
                    new SettingMenu{ menu_title = Resx.AppResources.Language, pageName = "LocalizePage"},
                    new SettingMenu{ menu_title = Resx.AppResources.Add_Device, pageName = "AddAccountPage"},
                    new SettingMenu{ menu_title = Resx.AppResources.Device_info, pageName = "DeviceInfoPage"},
                    new SettingMenu{ menu_title = Resx.AppResources.Delete_account, pageName = "AccountDeletePage"}
                };
                

                listView.ItemsSource = menuList;
            }
            catch (Exception ex)
            {

                if (config.currentAccount.uid != null)
                {
                    var log = new LogMessage();
                    if (log.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountManagementMenuPage.setListView()]") == null && !isDisplayedOfflineAlert)
                    {
                        await DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                        isDisplayedOfflineAlert = true;
                    }                    
                }
            }

            
        }

        private async void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // A null event argument ends the handler without navigating.
                if (e == null)
                {
                    return; // has been set to null, do not 'process' tapped event
                }

                // The as cast yields null for an item that is not a SettingMenu; reading pageName
                // then throws, and the catch below handles it.
                var Item = e.Item as SettingMenu;

                // Default target: a pageName that matches no case pushes this blank page.
                Page nextPage = new Page();

                switch (Item.pageName)
                {
                    case "AccountMailPage":
                        nextPage = new AccountMailPage(account);
                        break;

                    case "WallPaperMenuPage":
                        nextPage = new WallPaperMenuPage(account);
                        break;

                    case "LocalizePage":
                        nextPage = new LocalizePage(account);
                        break;

                    case "AddAccountPage":
                        nextPage = new AddAccountPage(account);
                        break;
                    
                    case "DeviceInfoPage":
                        nextPage = new DeviceInfoPage(account);
                        break;

                    case "AccountDeletePage":
                        nextPage = new AccountDeletePage(account);
                        break;
                }

                // Every target page is pushed onto the same navigation stack, so the back icon on
                // that page returns here.
                await Navigation.PushAsync(nextPage);

            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    var log = new LogMessage();
                    // Alerts only when displayError returns null and no offline alert has been
                    // shown yet by this page instance.
                    if (log.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountManagementMenuPage.listView_ItemTapped()]") == null && !isDisplayedOfflineAlert)
                    {
                        await DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                        isDisplayedOfflineAlert = true;
                    }                      
                }

                return;
            }
        }

        /// <summary>
        /// Every icon handler follows one pattern: return if a navigation is in progress, set the
        /// flag, await the navigation, then clear the flag in finally.
        /// </summary>
        private async void OnHeaderLogo_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;

                    // Pops every page above the root of the navigation stack.
                    await Navigation.PopToRootAsync();
                }
            }
            finally
            {
                // Runs even when navigation throws, so one failure does not leave the icons
                // locked.
                isMenuTapped = false;
            }
        }

        /// <summary>
        /// Same as OnHeaderLogo_Tapped: pops to the root of the stack.
        /// </summary>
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

        private async void OnBackIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;

                    // Goes back one page, to whichever page pushed this one.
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

                    // Pushes the news list page on top of this one.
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

                    // Pushes the FAQ page on top of this one.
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

                    // Pushes the general settings page on top of this one.
                    await Navigation.PushAsync(new SettingMenuPage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        /// <summary>
        /// One menu row: menu_title holds the localized text, and pageName is the key that
        /// listView_ItemTapped switches on to choose the page to open.
        /// </summary>
        public class SettingMenu
        {
            public string menu_title { get; set; }
            public string pageName { get; set; }
        }
    }
}
