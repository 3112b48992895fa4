/*
 * Lets the signed-in user pick an inquiry category, type a message and send both to the server.
 * Each time the page appears it fetches the API client for the current account, then loads the
 * category options in the language set for that account's server and fills the list with the first
 * option preselected. Category taps and editor edits keep categoryStr and editorStr current, and
 * OnSendTapped reads those two fields. Header commands navigate away, and one shared flag blocks
 * repeated taps. Failures go to LogMessage, and an offline alert is shown when it returns null.
 */
using dentatsukun.Datas;
using dentatsukun.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dentatsukun.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InquiryPage : TemplatePage.CommonTemplatePage
    {
        /// <summary>
        /// The shared config supplies the current account and the per-server settings that every
        /// method below reads.
        /// </summary>
        AppConfig config = AppConfig.getInstance();
        private ApiClient api;
        /// <summary>
        /// Holds the key of the selected category, not its title. It is set to the first option's
        /// key on load and changed on tap, and stays empty if no options loaded.
        /// </summary>
        private string categoryStr = "";
        /// <summary>
        /// Mirrors the editor text through editor_TextChanged, so sending uses whatever was typed
        /// last.
        /// </summary>
        private string editorStr = "";
        /// <summary>
        /// Backing collection for categoryListView; it is cleared and refilled on every appearance
        /// rather than replaced.
        /// </summary>
        private ObservableCollection<Models.InquiryCategories> categoryList = new ObservableCollection<InquiryCategories>();
        /// <summary>
        /// One flag shared by all header handlers, so while any one navigation is awaited, every
        /// other header tap is ignored.
        /// </summary>
        private bool isMenuTapped = false;
        /// <summary>
        /// Guards the send button the same way, so a second tap during an in-flight send does
        /// nothing.
        /// </summary>
        private bool tapped = false;

        public InquiryPage()
        {
            InitializeComponent();

            var userMessage = config.currentAccount;

            //ページタイトルをセットする
            CurrentAccount = config.currentAccount.org_belong + "　" + config.currentAccount.class_belong + "\r\n" + config.currentAccount.user_name;
            PageTitle = Resx.AppResources.InquiryTitle;
            PageTitleColor = Color.FromHex(ThemeConfig.mainColor);

            //コマンドを設定する
            OnBackIconTapped = new Command(OnBackIcon_Tapped);
            // These commands bind the template page's header icons to the handlers at the end of
            // this class.
            OnNewsIconTapped = new Command(OnNewsIcon_Tapped);
            OnSettingIconTapped = new Command(OnSettingIcon_Tapped);
            OnFaqIconTapped = new Command(OnFaqIcon_Tapped);
            OnHeaderLogoTapped = new Command(OnHeaderLogo_Tapped);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // initApi must run first because setInquiryForm reads api. setInquiryForm is async
                // void, so failures after its first await are handled inside it, not by this
                // catch.
                initApi();
                setInquiryForm();
            }
            catch (Exception ex)
            {
                LogMessage log = new LogMessage();
                log.displayLoginError(ex, "[ERR:InquiryPage.OnAppearing()]");
            }

        }

        private void initApi()
        {
            try
            {
                // If this throws, api is not assigned; on a first appearance it stays null, and
                // getSelectOptionsDic then fails and logs through its own catch.
                api = ApiClient.GetInstance(config.currentAccount.server_address, config.currentAccount.uid);
            }
            catch (Exception ex)
            {
                LogMessage log = new LogMessage();
                // A null result from displayError is the cue to show the offline alert.
                // DisplayAlert is not awaited here because initApi is synchronous.
                if (log.displayError(ex, config.currentAccount.server_address
                                        , config.currentAccount.uid, "[ERR:InquiryPage.initApi()]") == null)
                {
                    DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }

            }
        }

        private async void setInquiryForm()
        {
            try
            {
                // When getSelectOptionsDic returns null, the foreach below throws and the catch
                // handles it like any other failure.
                Dictionary<string, string> selection = await getSelectOptionsDic();
                categoryList.Clear();
                int i = 0;
                foreach (var item in selection)
                {
                    InquiryCategories categoryData = new InquiryCategories();
                    // The first entry in dictionary order is checked and becomes categoryStr, so
                    // sending without tapping uses it. For options {A:"x", B:"y"}, A is checked
                    // and categoryStr is "A".
                    if (i == 0)
                    {
                        categoryData.is_checked = true;
                        categoryStr = item.Key;
                    }
                    categoryData.automation_id = item.Key;
                    categoryData.category_title = item.Value;
                    categoryList.Add(categoryData);
                    i++;
                }

                // Assigned after filling so the list shows the rebuilt items.
                categoryListView.ItemsSource = categoryList;
            }

            catch (Exception ex)
            {
                LogMessage log = new LogMessage();
                if (log.displayError(ex, config.currentAccount.server_address
                                        , config.currentAccount.uid, "[ERR:InquiryPage.setInquiryForm()]") == null)
                {
                    await DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
            }
        }

        /// <summary>
        /// Returns the key-to-title map for the account's language, or null on any failure. Some
        /// null paths show an alert, and one also leaves the page.
        /// </summary>
        async Task<Dictionary<string, string>> getSelectOptionsDic()
        {
            try
            {
                // Without a CSRF token no request is made and null is returned silently.
                if (api.existCsrfToken)
                {
                    //選択肢を取得する
                    var select_response = api.getSelectOptions("inquiry");

                    if (select_response != null)
                    {
                        if (select_response.Type == "success")
                        {
                            // Reads one fixed key from select_options; if the server omits it,
                            // KeyNotFoundException is caught below.
                            OptionItems selection = select_response.select_options["\u8981\u4ef6"];
                            // The language comes from the settings stored for the current server
                            // address. Only "en", "ja" and "pt" yield options; any other value
                            // falls through to null.
                            switch (config.serverDic2[config.currentAccount.server_address].lang)
                            {
                                case "en":
                                    return selection.en;
                                case "ja":
                                    return selection.ja;
                                case "pt":
                                    return selection.pt;
                            }
                            return null;
                        }
                        else
                        {
                            // Shows the server's own message when the response type is not
                            // "success".
                            await DisplayAlert(Resx.AppResources.Unable_to_display_selection_options, select_response.Message, "OK");
                            return null;
                        }
                    }
                    else
                    {
                        // A null response means the page cannot be built, so after the alert the
                        // user is sent back to the previous page.
                        await DisplayAlert(Resx.AppResources.Failed_to_get_data, Resx.AppResources.Cant_display_page, "OK");
                        await Navigation.PopAsync();
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                LogMessage log = new LogMessage();
                if (log.displayError(ex, config.currentAccount.server_address
                                        , config.currentAccount.uid, "[ERR:InquiryPage.getSelectOptionsData()]") == null)
                {
                    await DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
                return null;
            }
        }


        private async void OnSendTapped(object sender, System.EventArgs args)
        {
            // tapped is reset in finally, so even failed or early-returning sends unlock the
            // button.
            if (tapped) return;
            try
            {
                if (!tapped)
                {
                    tapped = true;
                    // Sends the current category key and editor text as they are; both can be
                    // empty strings.
                    var response = api.sendInquiry(categoryStr, editorStr);
                    // A null response shows nothing, and the user stays on the page.
                    if (response != null)
                    {
                        if (response.Type == "success")
                        {
                            await DisplayAlert(Resx.AppResources.Registration_complete, Resx.AppResources.Registered_your_inquiry, "OK");
                            // The page closes only after the user dismisses the success alert.
                            await base.Navigation.PopAsync();
                        }
                        else
                        {

                            await DisplayAlert(Resx.AppResources.Unable_send_message, response.Message, "OK");
                            // On a server-side refusal the page stays open with the text intact so
                            // the user can retry; finally still clears tapped.
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessage log = new LogMessage();
                // With no uid, neither logging nor the offline alert happens, and the exception is
                // dropped.
                if (config.currentAccount.uid != null && log.displayError(ex, config.currentAccount.server_address
                                                       , config.currentAccount.uid, "[ERR:InquiryPage.OnSendTapped()]") == null)
                {
                    await DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
            }
            finally
            {
                tapped = false;
            }
        }


        private async void OnCancelTapped(object sender, System.EventArgs args)
        {
            try
            {
                // Cancel discards the form by popping the page; editorStr is not persisted
                // anywhere.
                await base.Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                LogMessage log = new LogMessage();
                if (config.currentAccount.uid != null && log.displayError(ex, config.currentAccount.server_address
                                                       , config.currentAccount.uid, "[ERR:InquiryPage.OnCancelTapped()]") == null)
                {
                    await DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
            }
        }

        private void editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps editorStr in step with each edit, so no editor read is needed at send time.
            editorStr = e.NewTextValue;
        }

        private void categoryListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var seletedData = (Models.InquiryCategories)e.Item;
            foreach (InquiryCategories data in categoryList)
            {
                // Matching is by automation_id, so exactly one row is checked when keys are
                // unique. Tapping the already checked row leaves the state unchanged.
                if (data.automation_id == seletedData.automation_id)
                {
                    data.is_checked = true;
                    categoryStr = data.automation_id;
                }
                else
                {
                    data.is_checked = false;
                }
            }
        }

        private async void OnHeaderLogo_Tapped(object sender)
        {
            // The early return and inner check both test the shared flag; finally clears it
            // whether navigation succeeds or throws.
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Goes to the navigation root, not just one page back.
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
                    // Same guarded pattern as the header logo, also returning to the root.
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
                    // Back pops a single page, like Cancel but guarded by the menu flag.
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
                    // Pushes a fresh notes list each time; a repeat tap during the push is
                    // ignored.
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
                    // Pushes a new trouble page under the same flag guard.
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
                    // Pushes a new settings menu page; the flag is cleared once the push
                    // completes.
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
