/*
 * Lets the user delete one stored account after two confirmations: the page is bound to the chosen
 * account, and the delete handler finds its match in the app-wide account list, logs it out on its
 * server and then removes it from the shared config. The config singleton holds the state shared
 * with other pages: its account list, server dictionaries, current account and cached home data
 * are edited here and persisted with Save. When the deleted account was the current one, another
 * account takes its place or the user is sent to the login page. All header icon handlers share
 * one flag, so only one header navigation runs at a time.
 */
using System;
using CarouselView.FormsPlugin.Abstractions;
using dentatsukun.Controls;
using dentatsukun.Datas;
using dentatsukun.Models;
using dentatsukun.Resx;
using dentatsukun.TemplatePage;
using dentatsukun.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace dentatsukun.Views
{
    public partial class AccountDeletePage : CommonTemplatePage
    {
        /// <summary>
        /// Set while a header navigation is awaited. Each header handler returns at once while it
        /// is true and clears it in finally, so quick repeated taps start only one navigation.
        /// </summary>
        private Boolean isMenuTapped;
        private Boolean isDisplayedOfflineAlert;
        /// <summary>
        /// App-wide shared config: every change made here is seen by other pages and is persisted
        /// only through Save.
        /// </summary>
        private AppConfig config = AppConfig.getInstance();
        /// <summary>
        /// Replaced by the account passed to the constructor.
        /// </summary>
        private Account account = new Account();
        public AccountDeletePage(Account account)
		{
			InitializeComponent();

            this.account = account;

            // The passed account is the binding source, so the page's bindings show the account
            // being deleted, not the current one.
            this.BindingContext = this.account;

            // The header text comes from the current account, not the deleted one: organisation
            // and class joined by a full-width space, then a line break and the user name.
            this.CurrentAccount = config.currentAccount.org_belong + "　" + config.currentAccount.class_belong + "\r\n" + config.currentAccount.user_name;
            this.PageTitle = AppResources.Delete_account;
            this.PageTitleColor = Color.FromHex(ThemeConfig.mainColor);
            this.OnBackIconTapped = new Command(OnBackIcon_Tapped);
            this.OnNewsIconTapped = new Command(OnNewsIcon_Tapped);
            this.OnSettingIconTapped = new Command(OnSettingIcon_Tapped);
            this.OnFaqIconTapped = new Command(OnFaqIcon_Tapped);
            this.OnHeaderLogoTapped = new Command(OnHeaderLogo_Tapped);
        }
        private Login2Result sendLogout(string serverAddress, string uid, string auth_token)
        {
            try
            {
                // The client is looked up by server and uid. Logout is attempted only when it
                // already holds a CSRF token; otherwise the offline alert is shown and null is
                // returned.
                ApiClient client = ApiClient.GetInstance(serverAddress, uid);
                if (client.existCsrfToken)
                {
                    return client.logout();
                }
                this.DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                return null;
            }
            catch (Exception ex)
            {
                // The login-specific logger is used here. When it returns null, the generic
                // offline alert is shown instead.
                if (new LogMessage().displayLoginError(ex, "[ERR:AccountDeletePage.sendLogout()]") == null)
                {
                    this.DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
                // Every failure path returns null, and the caller then stops with nothing deleted.
                return null;
            }
        }
        /// <summary>
        /// Acts only when the server dictionary is not empty and a matching server_address and uid
        /// pair exists in config.accountList. The logout result's Type picks one of three paths:
        /// fail keeps everything, success removes the account and possibly its server entries, and
        /// any other Type still removes the account locally.
        /// </summary>
        private async void DeleteButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The logout call below reads this dictionary by the account's server address, so
                // an empty dictionary ends the handler without any prompt.
                if (config.serverDic2.Count != 0)
                {
                    foreach (var _account in config.accountList)
                    {
                        if (account.server_address == _account.server_address && account.uid == _account.uid)
                        {
                            // Accept is the Cancel label and cancel is OK, so DisplayAlert returns
                            // false when the user taps OK; false here means the user confirmed.
                            if (await this.DisplayAlert(AppResources.Delete_Confirmation, AppResources.Delete_account + "：" + account.user_name, AppResources.Cancel, "OK") == false)
                            {
                                // Second confirmation with the same button layout: true means the
                                // user tapped Cancel, which ends the handler with nothing changed.
                                if (await this.DisplayAlert(AppResources.Really_Delete, AppResources.Reissue_message, AppResources.Cancel, "OK") == true)
                                {
                                    return;
                                }
                                else
                                {
                                    var result = this.sendLogout(account.server_address, account.uid, config.serverDic2[account.server_address].auth_token);
                                    if (result == null)
                                    {
                                        return;
                                    }
                                    if (result.Type == "fail")
                                    {
                                        await this.DisplayAlert(AppResources.Failed_to_delete, result.Message, "OK");
                                        return;
                                    }
                                    else if (result.Type == "success")
                                    {
                                        await this.DisplayAlert(AppResources.Deleted, AppResources.Deleted_account + "：" + account.user_name, "OK");

                                        // Each path that removes an entry leaves the loop right
                                        // after it by return or break, so the iteration never
                                        // continues over the changed list.
                                        config.accountList.Remove(_account);

                                        // This looks for a remaining account on the same server as
                                        // the deleted account. The server entries are dropped only
                                        // when none is left.
                                        Boolean exists = false;
                                        foreach(var updateAccount in config.accountList)
                                        {
                                            if(updateAccount.server_address == account.server_address)
                                            {
                                                exists = true;
                                            }
                                        }
                                        if(!exists)
                                        {
                                            config.serverBadgeDic.Remove(account.server_address.Replace("https://",""));
                                            config.serverDic2.Remove(account.server_address);
                                        }

                                        // Saved before the current account is checked, so the
                                        // removal and server cleanup persist even if the
                                        // navigation below throws.
                                        config.Save();
                                        if (config.currentAccount.uid != null)
                                        {
                                            // When the deleted account was current and others
                                            // remain, the first remaining account becomes current.
                                            // The cached home result is dropped and the attendance
                                            // dates are flagged for update, so later pages reload
                                            // data for the new account.
                                            if (account.uid == config.currentAccount.uid)
                                            {
                                                if (config.accountList.Count > 0)
                                                {
                                                    config.currentAccount = config.accountList[0];
                                                    config.homeResult = null;
                                                    config.needUpdateAttendanceDateList = true;
                                                    config.Save();
                                                    // Control continues to the check below after this
                                                    // push, so the account management page is then
                                                    // pushed on top of the login page.
                                                    await Navigation.PushAsync(new LoginPage(), false);
                                                }
                                                else
                                                {
                                                    // With no accounts left, the current account is
                                                    // reset to an empty one; after the login page push,
                                                    // the break below leaves the loop.
                                                    config.currentAccount = new Account();
                                                    await this.DisplayAlert(AppResources.Go_to_login_page, AppResources.Register_account, "OK");
                                                    await Navigation.PushAsync(new LoginPage(), false);
                                                }
                                            }
                                        }
                                        // With accounts remaining, the management page is pushed
                                        // and the handler returns; with none, break leaves the
                                        // loop and the method ends.
                                        if(config.accountList.Count > 0)
                                        {
                                            await Navigation.PushAsync(new AccountManagementPage(), false);
                                        }
                                        else
                                        {
                                            break;
                                        }
                                        return;
                                    }
                                    else
                                    {
                                        // Reached for any Type other than fail or success. The
                                        // message is shown and the account is still removed from
                                        // the local list, but its server entries are kept.
                                        await this.DisplayAlert(AppResources.Failed_to_get_data, result.Message + "：\r\n" + AppResources.Delete_account + "：" + _account.user_name + "(" + _account.org_belong + ")", "OK");

                                        config.accountList.Remove(_account);

                                        // With no current account, the loop is left here and the
                                        // current-account and cache updates below are skipped.
                                        if (config.currentAccount.uid == null)
                                        {
                                            break;
                                        }
                                        //もしもアカウントマネージメント内で削除をしてしまった場合は
                                        if (_account.uid == config.currentAccount.uid && _account.server_address == config.currentAccount.server_address)
                                        {
                                            //もし現在のアカウントだった場合は
                                            if (config.accountList.Count > 0)
                                            {
                                                //アカウントリストの番号0番目のアカウントに置き換える
                                                config.currentAccount = config.accountList[0];
                                            }
                                            else
                                            {
                                                // With no accounts left, the whole badge dictionary
                                                // is set to null, not just this server's entry.
                                                config.serverBadgeDic = null;
                                                config.currentAccount = new Account();
                                                config.Save();
                                                await this.DisplayAlert(AppResources.Go_to_login_page, AppResources.Register_account, "OK");
                                                await Navigation.PushAsync(new LoginPage());
                                            }
                                        }
                                        // Runs for every path that reaches here, whether or not
                                        // the removed account was current, so cached home data is
                                        // rebuilt on next use.
                                        config.homeResult = null;
                                        config.needUpdateAttendanceDateList = true;
                                        config.Save();
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // When the logger returns null, the handler falls back to the generic offline
                // alert.
                if (new LogMessage().displayError(ex, account.server_address, account.uid, "[ERR:AccountDeletePage.DeleteButton_Clicked()]") == null)
                {
                    await this.DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }
        /// <summary>
        /// Dims the tapped button to show the tap, then goes back one page without deleting
        /// anything.
        /// </summary>
        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                ((Button)sender).Opacity = 0.7;
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AccountSwitchPage.CancelButton_Clicked()]") == null)
                {
                    await this.DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }
        /// <summary>
        /// Returns to the root page. The flag check at entry drops taps while a navigation is still
        /// awaited.
        /// </summary>
        private async void OnHeaderLogo_Tapped(Object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (isMenuTapped == false)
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
        /// Same as the header logo handler: returns to the root page under the shared tap flag.
        /// </summary>
        private async void OnHomeIcon_Tapped(Object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (isMenuTapped == false)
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
        /// Goes back one page under the shared tap flag, like the other header handlers.
        /// </summary>
        private async void OnBackIcon_Tapped(Object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (isMenuTapped == false)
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
        /// Pushes NotesListPage on top of this page under the shared tap flag.
        /// </summary>
        private async void OnNewsIcon_Tapped(Object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (isMenuTapped == false)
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
        /// <summary>
        /// Pushes TroublePage on top of this page under the shared tap flag.
        /// </summary>
        private async void OnFaqIcon_Tapped(Object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (isMenuTapped == false)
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
        /// <summary>
        /// Pushes SettingMenuPage on top of this page under the shared tap flag.
        /// </summary>
        private async void OnSettingIcon_Tapped(Object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (isMenuTapped == false)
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
