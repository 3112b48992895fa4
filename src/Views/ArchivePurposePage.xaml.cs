/*
 * Shows the server-supplied purpose options for the current function and records the one the user
 * taps. Each time the page appears it gets an ApiClient for the current account, fetches the
 * select options, picks the label dictionary for the account's language and fills the list from
 * the entry keyed 用途, keeping a key-to-label map alongside. Tapping a label looks it up in that
 * map, saves the matching key to the shared AppConfig and pops back. Header icons navigate back,
 * to the root or to other pages, guarded by a flag so a second tap during navigation is ignored.
 * Caught errors go to LogMessage.displayError, and an offline alert is shown only when that
 * returns null.
 */
using System;
using System.Collections.Generic;
using dentatsukun.Datas;
using dentatsukun.Models;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using dentatsukun.Controls;


namespace dentatsukun.Views
{
    public class PurposeClass
    {
        /// <summary>
        /// Holds one option's display label, the value side of a pair from the language dictionary,
        /// not its key.
        /// </summary>
        public string PurposeStr { get; set; }
    }
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArchivePurposePage : TemplatePage.CommonTemplatePage
    {
        private ApiClient api;
        private AppConfig config = AppConfig.getInstance();
        private ActivityIndicator indicator = new ActivityIndicator();
        private AbsoluteLayout absoluteLayout = new AbsoluteLayout();
        private bool isOutOfService = false;
        private bool isMenuTapped = false;
        private ObservableCollection<PurposeClass> observableCollection = new ObservableCollection<PurposeClass>();
        /// <summary>
        /// Maps option keys to their labels so a tapped label can be turned back into its key; it
        /// is never cleared, so keys from earlier appearances stay and a repeated key overwrites
        /// its label.
        /// </summary>
        private Dictionary<string, string> selectionDic = new Dictionary<string, string>();

        /// <summary>
        /// Keeps the offline alert in OnPurposeTapped to at most one per page instance.
        /// </summary>
        private bool isDisplayedOfflineAlert = false;

        public ArchivePurposePage()
        {
            InitializeComponent();
            // Wires the header icon commands of CommonTemplatePage to this page's handlers.
            OnBackIconTapped = new Command(OnBackIcon_Tapped);
            OnNewsIconTapped = new Command(OnNewsIcon_Tapped);
            OnSettingIconTapped = new Command(OnSettingIcon_Tapped);
            OnFaqIconTapped = new Command(OnFaqIcon_Tapped);
            OnHeaderLogoTapped = new Command(OnHeaderLogo_Tapped);
        }

        /// <summary>
        /// Runs on every appearance, so the list is rebuilt from a fresh fetch each time the page
        /// is returned to.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                initApi();
                // setPurposeList has no handler of its own, so anything it throws, such as a
                // failed language lookup, lands in the catch below.
                setPurposeList();
            }
            catch (Exception ex)
            {
                // A non-null result from displayError ends the handler without the offline alert.
                if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:ArchivePurposePage.OnAppearing()]") != null)
                    return;
                await DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
            }
        }
        private void initApi() 
        {
            try
            {
                // On failure api keeps its old value, which on a first appearance is null.
                api = ApiClient.GetInstance(config.currentAccount.server_address, config.currentAccount.uid);
            }
            catch(Exception ex)
            {
                if (new LogMessage().displayError(ex,config.currentAccount.server_address, config.currentAccount.uid ,"[ERR:SchedulePage.initApi()]") != null)
                    return;
               // Not awaited, since this method is synchronous; setPurposeList still runs
               // afterwards.
               Application.Current.MainPage.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
            }
        }

        private void setPurposeList()
        {
            Dictionary<string, string> cmdDic = new Dictionary<string, string> ();
            // Cleared first so a repeat appearance does not append a second copy of the options.
            observableCollection.Clear();
            // A failed fetch (null) leaves the list empty.
            foreach (KeyValuePair<string, OptionItems> data in getSelectOptionsData() ?? new Dictionary<string, OptionItems>())
            {
                // cmdDic is declared outside the loop. If the account language is not ja, en or
                // pt (tl has none at all), or the entry has no dictionary for that language, the
                // entry's Japanese labels stand in.
                if (data.Value.ja != null)
                    cmdDic = data.Value.ja;
                switch (config.serverDic2[config.currentAccount.server_address].lang)
                {
                    case "ja":
                        if (data.Value.ja == null)
                            break;
                        cmdDic = data.Value.ja;
                        break;
                    case "en":
                        if (data.Value.en == null)
                            break;
                        cmdDic = data.Value.en;
                        break;
                    case "pt":
                        if (data.Value.pt == null)
                            break;
                        cmdDic = data.Value.pt;
                        break;
                }
                // Only the 用途 entry feeds the list; other entries still pass through the language
                // selection but are ignored.
                if (data.Key == "用途") 
                {
                    // Each pair becomes a row showing its value, and the pair is also recorded in
                    // selectionDic for the reverse lookup on tap.
                    foreach (KeyValuePair<string, string> pp in cmdDic)
                    {
                        PurposeClass pc = new PurposeClass();
                        pc.PurposeStr = pp.Value;
                        observableCollection.Add(pc);
                        selectionDic[pp.Key] = pp.Value;
                    }
                    // The same collection instance is assigned each time, so later Clear and Add
                    // calls update the list through its change notifications; if no 用途 entry
                    // arrives, ItemsSource is not set here.
                    listView.ItemsSource = observableCollection;
                }
            }
        }
        private Dictionary<string, OptionItems> getSelectOptionsData()
        {
            try
            {
                // Without a CSRF token the method returns null with no alert, leaving an empty
                // list. If api is still null, this access throws and is handled by the catch
                // below.
                if (api.existCsrfToken)
                {
                    // The function code has "func_" removed before the request, so "func_x" is
                    // sent as "x".
                    SelectOptionsResult res = api.getSelectOptions(config.funcParams["code"].Replace("func_", ""));
                    if (res.Type == "success")
                    {
                        return res.select_options;
                    }
                    // A non-success reply shows the server's message and yields null rather than
                    // partial data.
                    DisplayAlert(Resx.AppResources.Unable_to_display_selection_options, res.Message, "OK");
                    return null;
                }
                return null;
            }
            catch(Exception ex)
            {
                // Either way the method returns null, so the caller shows an empty list instead of
                // failing.
                if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:ArchivePurposePage.getSelectOptionsData()]") == null)
                    DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                return null;
            }
        }

        /// <summary>
        /// Looks up the tapped Label's text against both keys and labels, so a match works whether
        /// the row shows a key or its translation.
        /// </summary>
        private async void OnPurposeTapped(object sender, EventArgs e)
        {
            try
            {
                Label purpose = (Label)sender;
                foreach (KeyValuePair<string, string> kvp in selectionDic)
                {
                    if (kvp.Key == purpose.Text || kvp.Value == purpose.Text)
                    {
                        // Saves the key, not the displayed label, and persists the config before
                        // leaving the page.
                        config.selectedPurposeStr = kvp.Key;
                        config.Save();
                        await Navigation.PopAsync();
                        // Stops at the first match; with no match the page stays open and nothing
                        // is saved.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The alert needs a non-null uid, a null result from displayError and no earlier
                // alert on this page.
                if (config.currentAccount.uid != null
                    && new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:ArchivePurposePage.CancelTapped()]") == null
                    && isDisplayedOfflineAlert == false)
                {
                    await DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    isDisplayedOfflineAlert = true;
                }
            }
        }
        private async void OnCancelClicked(object sender, EventArgs e)
        {
            try
            {
                Button button = (Button)sender;
                // Dims the button as visible feedback before the page is popped.
                button.Opacity = 0.7;
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:ArchivePurposePage.CancelButton_Clicked()]") == null)
                    await DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
            }
            return;
        }

        private async void OnHeaderLogo_Tapped(object sender)
        {
            // Drops a tap while another header navigation is still awaiting; the finally clears
            // the flag even if navigation throws, so later taps still work.
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Returns to the root of the navigation stack rather than one page back.
                    await Navigation.PopToRootAsync();
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }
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
                    // Back goes one page up without saving a selection, the same as Cancel.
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
                    // Pushes a new page instance on each tap; the flag blocks a double push while
                    // the first is in progress.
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
