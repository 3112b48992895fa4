/*
 * Shows and edits the mail, nickname, notification and relation settings of one Account, with a
 * header of shared navigation icons. The constructor calls initApi, getAccountInfo and setData in
 * that order: both later steps need the ApiClient, and setData reads the fields that
 * getAccountInfo copies into the account. setData fetches the relation option sets and fills the
 * labels, entries, switch and relation picker. The Update button checks the form and sends
 * nickname, email, a "1"/"0" notify flag and the relation key through registDeviceToken, then
 * closes the page on success. Each method catches its own exceptions and logs them through
 * LogMessage.displayError, showing an offline alert when that call returns null.
 */
using System;
using System.Collections.Generic;
using dentatsukun.Controls; 
using dentatsukun.Datas;
using dentatsukun.Models;
using dentatsukun.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dentatsukun.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountMailPage : TemplatePage.CommonTemplatePage
    {
        /// <summary>
        /// Shared configuration; currentAccount is the signed-in user shown in the header and used
        /// for most error logging, which may differ from the account being edited.
        /// </summary>
        private AppConfig config = AppConfig.getInstance();
        /// <summary>
        /// Assigned by initApi; if GetInstance throws it stays null, and every later api call then
        /// throws inside its caller's try block.
        /// </summary>
        private ApiClient api;
        /// <summary>
        /// The indicator and absoluteLayout form the loading overlay that DisplayLoading adds to
        /// and removes from the grid.
        /// </summary>
        private ActivityIndicator indicator = new ActivityIndicator();
        private AbsoluteLayout absoluteLayout = new AbsoluteLayout();
        private Account account { get; set; } = new Account();
        /// <summary>
        /// Set while a header navigation awaits, so a second tap during that await is ignored.
        /// </summary>
        private bool isMenuTapped;
        /// <summary>
        /// Set by setData once a relation dictionary has filled the picker; from then on
        /// UpdateButton_Clicked refuses to submit without a relation.
        /// </summary>
        private bool existRelationDic;
        /// <summary>
        /// Holds the relation key to send; the empty string means nothing is chosen. setData seeds
        /// it from the stored relation and the picker handler maps a chosen label back to its key.
        /// </summary>
        private string relationStr = "";
        private string mailStr = "";
        private string nicknamestr = "";
        /// <summary>
        /// Keeps the offline alert from getAccountInfo and registDeviceToken to one showing for the
        /// life of the page.
        /// </summary>
        private bool isDisplayedOfflineAlert;
        /// <summary>
        /// Option sets returned by the server, each holding label dictionaries for ja, en, pt and
        /// tl.
        /// </summary>
        Dictionary<string, OptionItems> selectionData = new Dictionary<string, OptionItems>();
        /// <summary>
        /// Key-to-label map for the server's language; the picker handler searches it to turn a
        /// label back into a key.
        /// </summary>
        Dictionary<string, string> selectionDic = new Dictionary<string, string>();
        List<string> collection = new List<string>();
        /// <summary>
        /// The passed account replaces the field default before any api call, so initApi and
        /// getAccountInfo act on the caller's account.
        /// </summary>
        public AccountMailPage(Account account)
        {
            try
            {
                InitializeComponent();
                // Header text: organisation and class joined by a full-width space, then a CRLF
                // and the user name.
                CurrentAccount = config.currentAccount.org_belong + "　" + config.currentAccount.class_belong + "\r\n" + config.currentAccount.user_name;
                PageTitle = AppResources.Account_setting;
                PageTitleColor = Color.FromHex(ThemeConfig.mainColor);
                this.account = account;
                initApi();
                getAccountInfo();
                setData();
                OnBackIconTapped = new Command(OnBackIcon_Tapped);
                OnNewsIconTapped = new Command(OnNewsIcon_Tapped);
                OnSettingIconTapped = new Command(OnSettingIcon_Tapped);
                OnFaqIconTapped = new Command(OnFaqIcon_Tapped);
                OnHeaderLogoTapped = new Command(OnHeaderLogo_Tapped);
            }
            catch (System.Exception e)
            {
                // With no signed-in uid, a failure is neither logged nor alerted.
                if (config.currentAccount.uid != null)
                {
                    // A non-null result from displayError ends the handling; only a null result
                    // leads to the offline alert, which is not awaited here.
                    if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountMail.construcor()]") != null)
                    {
                    }
                    else
                    {
                        DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // The dictionary lookup throws when account.server_address has no serverDic2
                // entry, sending that case through the error path below.
                config.serverDic2[account.server_address].last_password_change.ToString();
            }
            catch (System.Exception e)
            {
                if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountMailPage.OnAppearing()]") != null)
                {
                }
                else
                {
                    await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
            finally
            {
                // Runs even after an exception; when the overlay is showing, DisplayLoading
                // toggles it off and removes it from the grid.
                if (indicator.IsRunning)
                {
                    DisplayLoading();
                }
            }
        }
        /// <summary>
        /// Example: with relation "b" and a label map {"a":"Father","b":"Mother"}, keyCollection is
        /// [a, b], the picker lists [Father, Mother] and SelectedIndex becomes 1.
        /// </summary>
        private void setData()
        {
            try
            {
                // Null when the fetch fails, when there is no CSRF token, or when the server
                // reports anything but success; the loop below is then skipped and the picker
                // section keeps its XAML visibility.
                selectionData = setSelectRelation(account);
                org_belong.Text = account.org_belong;
                class_belong.Text = account.class_belong;
                user_name.Text = account.user_name;
                NicknameTextName.Text = account.nickname;
                EmailTextName.Text = account.email;
                switch_notification.IsToggled = account.notify_email;
                selectionDic = new Dictionary<string, string>();
                if (selectionData != null)
                {
                    // Each entry that has a dictionary replaces selectionDic, so the last one
                    // decides the picker contents.
                    foreach (KeyValuePair<string, OptionItems> kvp in selectionData)
                    {
                        // The Japanese labels stand in when the entry has none for the server's
                        // language (tl has none at all).
                        if (kvp.Value.ja != null)
                            selectionDic = kvp.Value.ja;
                        // Throws when the server address has no serverDic2 entry, which skips the
                        // rest of setData. A language other than ja, en or pt keeps the Japanese
                        // fallback, or the map left from an earlier entry.
                        switch (config.serverDic2[account.server_address].lang)
                        {
                            case "ja":
                                if (kvp.Value.ja == null)
                                    break;
                                selectionDic = kvp.Value.ja;
                                break;
                            case "en":
                                if (kvp.Value.en == null)
                                    break;
                                selectionDic = kvp.Value.en;
                                break;
                            case "pt":
                                if (kvp.Value.pt != null)
                                    selectionDic = kvp.Value.pt;
                                break;
                        }
                        // Both lists are rebuilt for each entry, so the picker ends up with the
                        // items of the last entry processed.
                        collection = new List<string>();
                        List<string> keyCollection = new List<string>();
                        if (selectionDic != null)
                        {
                            relationStack.IsVisible = true;
                            foreach (KeyValuePair<string, string> option in selectionDic)
                            {
                                keyCollection.Add(option.Key);
                                collection.Add(option.Value);
                                if (!selectionDic.TryGetValue(option.Key, out _))
                                    selectionDic[option.Key] = option.Value;
                            }
                            relationLabel.Text = account.user_name + "さんとの間柄";
                            relationPicker.ItemsSource = collection;
                            // A null or empty stored relation leaves relationStr at "" and the
                            // picker unselected, so Update will ask for a relation.
                            if (account.relation != null && account.relation != "")
                            {
                                relationStr = account.relation;
                                // IndexOf gives -1 when the stored key is absent from this
                                // language's map, leaving the picker blank while relationStr still
                                // holds the stored key. The index is set before the handler is
                                // attached below, so this first selection does not trigger it.
                                relationPicker.SelectedIndex = keyCollection.IndexOf(account.relation);
                            }
                            existRelationDic = true;
                            relationPicker.SelectedIndexChanged += OnPickerSelectedIndexChanged;
                        }
                        else
                        {
                            relationStack.IsVisible = false;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                if (config.currentAccount.uid != null)
                {
                    if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountMail.setData()]") != null)
                    {
                    }
                    else
                    {
                        DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }
        /// <summary>
        /// Must run before any method that reads api.
        /// </summary>
        private void initApi()
        {
            try
            {
                api = ApiClient.GetInstance(account.server_address, account.uid);
            }
            catch (System.Exception e)
            {
                if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountMailPage.initApi()]") != null)
                {
                }
                else
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }
        /// <summary>
        /// Returns the option sets, or null after logging when the fetch throws.
        /// </summary>
        private Dictionary<string, OptionItems> setSelectRelation(Account account)
        {
            try
            {
                return getSelectOptionsData(account);
            }
            catch (System.Exception e)
            {
                if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountMailPage.setSelectRelation()]") != null)
                {
                }
                else
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
                return null;
            }
        }
        /// <summary>
        /// Asks the server for the "account" option sets. A null reply gets a no-data alert, while
        /// a reply whose Type is not "success" returns null with no alert.
        /// </summary>
        private Dictionary<string, OptionItems> getSelectOptionsData(Account account)
        {
            try
            {

                // Without a CSRF token no request is made and null comes back silently.
                if (api.existCsrfToken == true)
                {
                    var result = api.getSelectOptions("account");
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
                        DisplayAlert(AppResources.No_data, AppResources.Unable_to_connect_to_server, "OK");
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (System.Exception e)
            {
                if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountMailPage.getSelectOptionsData()]") != null)
                {
                }
                else
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
                return null;
            }
        }
        /// <summary>
        /// Toggles the overlay: when the indicator is running it is stopped, hidden and its layout
        /// removed from the grid, otherwise the layout is built and shown.
        /// </summary>
        private void DisplayLoading()
        {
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
                    // The position is proportional, centring the indicator, while 60 by 60 is an
                    // absolute size in device units.
                    AbsoluteLayout.SetLayoutBounds(indicator, new Rectangle(0.5, 0.5, 60, 60));
                    indicator.BackgroundColor = Color.FromRgba(0, 0, 0, 0.5);
                    indicator.Color = Color.FromRgba(255, 255, 255, 0.9);
                    absoluteLayout.Children.Add(indicator);
                    this.grid.Children.Add(absoluteLayout);
                    indicator.IsRunning = true;
                    indicator.IsVisible = true;
                }
            }
            catch (System.Exception e)
            {
                if (config.currentAccount.uid != null)
                {
                    if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountMail.DisplayLoading()]") != null)
                    {
                    }
                    else
                    {
                        DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }
        /// <summary>
        /// Copies email, notify flag, nickname and relation from the server into account only on a
        /// "success" reply. Otherwise account keeps the values it was passed with, and setData
        /// shows those.
        /// </summary>
        private void getAccountInfo()
        {
            try
            {
                if (api.existCsrfToken == true)
                {
                    PersonalInfoResult personalInfo = api.getAccountInfo();
                    if (personalInfo != null && personalInfo.Type == "success" )
                    {
                        account.email = personalInfo.user_info.email;
                        account.notify_email = personalInfo.user_info.notify_email;
                        account.nickname = personalInfo.user_info.nickname;
                        account.relation = personalInfo.user_info.relation;
                    }
                }
            }
            catch (System.Exception e)
            {
                if (config.currentAccount.uid != null )
                {
                    if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountMail.getAccountInfo()]") != null )
                    {
                    }
                    else if(isDisplayedOfflineAlert == false)
                    {
                        DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                        isDisplayedOfflineAlert = true;
                    }
                }
            }
        }
        /// <summary>
        /// Sends the form values together with the device id, the server entry's auth token and
        /// language, and the notification permission as a string. Returns null when there is no
        /// CSRF token or the call throws.
        /// </summary>
        private DeviceTokenRoot registDeviceToken(string nicknameStr, string email, string email_notify, string relation)
        {
            try
            {
                if (api.existCsrfToken == true)
                {
                    return api.registDeviceToken(config.device_id, config.serverDic2[account.server_address].auth_token, config.serverDic2[account.server_address].lang, nicknameStr, email, email_notify, relation, config.allowedNotification.ToString());
                }
                else
                {
                    return null;
                }
            }
            catch (System.Exception e)
            {
                if (config.currentAccount.uid != null )
                {
                    // Logs under the edited account's server and uid, unlike most handlers, which
                    // use currentAccount.
                    if (new LogMessage().displayError(e, account.server_address, account.uid, "[ERR:AccountMail.registDeviceToken()]") != null )
                    {
                    }
                    else if(isDisplayedOfflineAlert == false)
                    {
                        DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                        isDisplayedOfflineAlert = true;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Checks run in order: a missing relation when a relation list was loaded, then a missing
        /// email while notifications are on. Only after both pass is the request sent.
        /// </summary>
        private async void UpdateButton_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                if (existRelationDic == true && relationStr == "")
                {
                    await DisplayAlert(AppResources.Not_entered, AppResources.Input_Relation, " OK");
                }
                else
                {
                    if (switch_notification.IsToggled == true)
                    {
                        // Email is required only with the switch on; with it off an empty address
                        // is sent as "".
                        if (EmailTextName.Text == null || EmailTextName.Text == "")
                        {
                            await DisplayAlert(AppResources.Not_entered, AppResources.Input_Email, " OK");
                            return;
                        }
                    }
                    string check_state = "";
                    if (switch_notification.IsToggled == true)
                    {
                        check_state = "1";
                    }
                    else
                    {
                        check_state = "0";
                    }
                    if (EmailTextName.Text != null && EmailTextName.Text != "")
                    {
                        mailStr = EmailTextName.Text;
                    }
                    else
                    {
                        mailStr = "";
                    }
                    if (NicknameTextName.Text != null && NicknameTextName.Text != "")
                    {
                        nicknamestr = NicknameTextName.Text;
                    }
                    else
                    {
                        nicknamestr = "";
                    }
                    // A null result ends the handler without a message of its own; any alert then
                    // comes from registDeviceToken's error path.
                    DeviceTokenRoot result = registDeviceToken(nicknamestr, mailStr, check_state, relationStr);
                    if (result != null)
                    {
                        if (result.Type == "success")
                        {
                            // The entries are cleared after the alert is dismissed and before the
                            // page is popped.
                            await DisplayAlert(AppResources.Update, AppResources.Updated_account, "OK");
                            mailStr = "";
                            nicknamestr = "";
                            EmailTextName.Text = "";
                            NicknameTextName.Text = "";
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            // The server's Message is shown and the page stays open for another
                            // try.
                            await DisplayAlert(AppResources.Failed_to_update, result.Message, "OK");
                            return;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (new LogMessage().displayError(ex, account.server_address, account.uid, "[ERR:AccountMail.UpdateButton_Clicked()]") != null)
                {
                }
                else
                {
                    await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
                return;
            }
        }
        /// <summary>
        /// Returns to the root page. The flag is cleared in finally, so a failed navigation still
        /// re-enables the icons.
        /// </summary>
        async void OnHeaderLogo_Tapped(object sender)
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
        /// Same guarded pattern as the logo handler, returning to the root page.
        /// </summary>
        async void OnHomeIcon_Tapped(object sender)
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
        /// Pops this page without saving the form.
        /// </summary>
        async void OnBackIcon_Tapped(object sender)
        {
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
        /// <summary>
        /// Each push below makes a new page instance; the flag blocks a second push while the first
        /// is in progress.
        /// </summary>
        async void OnNewsIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    await Navigation.PushAsync(new NotesListPage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }
        async void OnFaqIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    await Navigation.PushAsync(new TroublePage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }
        async void OnSettingIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    await Navigation.PushAsync(new SettingMenuPage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }
        /// <summary>
        /// Items holds labels, so relationStr briefly holds a label until the loop replaces it with
        /// the matching key. Example: choosing "Mother" from {"a":"Father","b":"Mother"} sets
        /// relationStr to "b".
        /// </summary>
        private async void OnPickerSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                Picker picker = (Picker)sender;
                int selectedIndex = picker.SelectedIndex;
                // At index -1 the previous relationStr is kept; it is already a key, so the loop
                // leaves it unchanged.
                if (selectedIndex != -1)
                {
                    relationStr = picker.Items[selectedIndex];
                }
                foreach (KeyValuePair<string, string> selection in selectionDic)
                {
                    if (selection.Key == relationStr || selection.Value == relationStr)
                    {
                        relationStr = selection.Key;
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountMail.OnPickerSelectedIndexChanged()]") != null)
                    {
                    }
                    else
                    {
                        await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }
    }
}
