/*
 * Lists the accounts held in the shared app configuration as tappable rows, highlights the current
 * one, and routes header icon taps to other pages. The constructor fills the header template with
 * the current account and binds each icon command to a handler. OnAppearing rebuilds the list on
 * every showing, so changes made on pages pushed from here appear on return. Every catch hands the
 * exception to LogMessage.displayError, and when that returns null an offline alert is shown,
 * unless isDisplayedOfflineAlert is already set.
 */
using dentatsukun.Models;
using dentatsukun.Resx;
using dentatsukun.TemplatePage;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dentatsukun.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountManagementPage : CommonTemplatePage
    {
        /// <summary>
        /// Shared configuration object; its accountList and currentAccount drive both the list and
        /// the header text.
        /// </summary>
        private AppConfig config = AppConfig.getInstance();
        /// <summary>
        /// Guard shared by all five header handlers, so only one header navigation runs at a time
        /// and a second tap during the await is dropped.
        /// </summary>
        private bool isMenuTapped;
        /// <summary>
        /// Replaced by a new collection on each refresh rather than cleared, so setListView points
        /// the list view at the new instance itself.
        /// </summary>
        public ObservableCollection<Account> accountList { get; set; } = new ObservableCollection<Account>();
        /// <summary>
        /// Holds the most recently tapped row.
        /// </summary>
        private Account account = new Account();
        private bool isDisplayedOfflineAlert;
        private ActivityIndicator indicator = new ActivityIndicator();
        private AbsoluteLayout absoluteLayout = new AbsoluteLayout();

        public AccountManagementPage()
        {
            try
            {
                InitializeComponent();
                CurrentAccount = config.currentAccount.org_belong + "　" + config.currentAccount.class_belong + "\r\n" + config.currentAccount.user_name;
                PageTitle = AppResources.Account_management;
                PageTitleColor = Color.FromHex(ThemeConfig.mainColor);
                OnBackIconTapped = new Command(OnBackIcon_Tapped);
                OnNewsIconTapped = new Command(OnNewsIcon_Tapped);
                OnSettingIconTapped = new Command(OnSettingIcon_Tapped);
                OnFaqIconTapped = new Command(OnFaqIcon_Tapped);
                OnHeaderLogoTapped = new Command(OnHeaderLogo_Tapped);
            }
            catch (System.Exception e)
            {
                // The uid check comes first, so no log call is made without an account id; the
                // constructor cannot await, so the alert is fired without waiting and the flag is
                // set at once.
                if (null != config.currentAccount.uid && null == new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountManagementPage.constructor()]") && !isDisplayedOfflineAlert)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    isDisplayedOfflineAlert = true;
                }
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // Rebuilding here rather than in the constructor keeps the rows in step with edits
                // made on the account menu page.
                setListView();
            }
            catch (System.Exception e)
            {
                if (null != config.currentAccount.uid && null == new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountManagementPage.OnAppearing()]") && !isDisplayedOfflineAlert)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    isDisplayedOfflineAlert = true;
                }
            }
        }

        private async void setListView()
        {
            try
            {
                // Clears the previous selection so no row stays highlighted after returning to
                // this page.
                listView.SelectedItem = null;
                if (0 < config.accountList.Count)
                {
                    accountList = new ObservableCollection<Account>();
                    foreach (Account account in config.accountList)
                    {
                        // These Account objects are the ones held in config.accountList, so the
                        // colour is written onto them; every other row is reset to Transparent so
                        // a formerly current account loses its highlight.
                        if (config.currentAccount == account)
                        {
                            // Red 255, green 241, blue 0 at alpha 24 of 255 gives a faint yellow
                            // tint behind the current account's row.
                            account.current_backcolor = Color.FromRgba(255, 241, 0, 24);
                        }
                        else
                        {
                            account.current_backcolor = Color.Transparent;
                        }
                        accountList.Add(account);
                    }
                    listView.ItemsSource = accountList;
                    noDataLabel.IsVisible = false;
                }
                else
                {
                    // An empty list drops the rows shown before, and the label says so.
                    listView.ItemsSource = null;
                    noDataLabel.IsVisible = true;
                }
            }
            catch (System.Exception e)
            {
                if (null != config.currentAccount.uid && null == new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountManagementPage.setListView()]") && !isDisplayedOfflineAlert)
                {
                    await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    isDisplayedOfflineAlert = true;
                }
            }
        }

        private async void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Null event data ends the handler without navigating.
                if (null == e)
                {
                    return;
                }
                // An item that is not an Account throws here, and the catch below reports it.
                account = (Account)e.Item;
                await Navigation.PushAsync(new AccountManagementMenuPage(account));
            }
            catch (System.Exception e1)
            {
                if (null != config.currentAccount.uid && null == new LogMessage().displayError(e1, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountManagementPage.listView_ItemTapped()]") && !isDisplayedOfflineAlert)
                {
                    await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    isDisplayedOfflineAlert = true;
                }
                return;
            }
        }

        private async void OnHeaderLogo_Tapped(object sender)
        {
            // The flag is tested before the try, so an ignored tap does not run the finally and
            // clear the flag set by the navigation still in progress.
            if (isMenuTapped) return;
            try
            {
                if (true != isMenuTapped)
                {
                    isMenuTapped = true;
                    // Returns to the root page of the navigation stack.
                    await Navigation.PopToRootAsync();
                }
            }
            finally
            {
                // Reset whether the navigation completes or throws, so a failed navigation cannot
                // leave the header locked.
                isMenuTapped = false;
            }
        }

        private async void OnBackIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (true != isMenuTapped)
                {
                    isMenuTapped = true;
                    // Goes back one page.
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
                if (true != isMenuTapped)
                {
                    isMenuTapped = true;
                    // Opens the notes list as a new page on the stack.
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
                if (true != isMenuTapped)
                {
                    isMenuTapped = true;
                    // Opens the trouble page as a new page on the stack.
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
                if (true != isMenuTapped)
                {
                    isMenuTapped = true;
                    // Opens the settings menu as a new page on the stack.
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
