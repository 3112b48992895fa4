/*
 * Lets the user pick the display language for one server account. When the page appears, it gets
 * an API client for the account, asks the server which languages are allowed, and fills the list
 * with rows labelled in the account's current language. Tapping a row saves the new code in the
 * per-server config and re-registers the device token, which sends that code to the server. Only
 * if registration succeeds are the app culture, platform locale, labels and list updated. The
 * header icon handlers share one flag so that taps arriving during a navigation are ignored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using dentatsukun.Datas;
using dentatsukun.Resx;
using dentatsukun.Interfaces;
using dentatsukun.Controls;
using dentatsukun.TemplatePage;
using dentatsukun.Models;

namespace dentatsukun.Views
{
    /// <summary>
    /// Row item for the language list: l_key is the language code, l_name the label and l_color the
    /// tint. Only l_color raises PropertyChanged, so reassigning it on a bound row refreshes the
    /// view, while changes to l_key or l_name after binding are not announced.
    /// </summary>
    public class Lungs : INotifyPropertyChanged
    {
        private Color _l_color;

        public event PropertyChangedEventHandler PropertyChanged;

        public string l_key { get; set; }

        public string l_name { get; set; }

        public Color l_color
        {
            get => _l_color;
            set
            {
                _l_color = value;
                // The name is a literal string and must stay equal to the property name for
                // bindings to react.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("l_color"));
            }
        }
    }

	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocalizePage : CommonTemplatePage
    {
        /// <summary>
        /// Shared settings; serverDic2, keyed by server address, holds the lang and auth_token read
        /// and written on this page, and Save() persists them.
        /// </summary>
        private AppConfig config = AppConfig.getInstance();
        /// <summary>
        /// Null until initApi runs from OnAppearing; setAllowedLang and registDeviceToken
        /// dereference it, so if GetInstance failed, their calls end in their catch blocks.
        /// </summary>
        private ApiClient api = null;
        private List<Dictionary<string, List<Dictionary<string, string>>>> langList = new List<Dictionary<string, List<Dictionary<string, string>>>>();

        /// <summary>
        /// Set while a navigation call is awaited and cleared in finally; each header handler
        /// returns at once while it is set.
        /// </summary>
        private bool isMenuTapped = false;
        /// <summary>
        /// Once set by registDeviceToken, it is never cleared on this instance, so the offline
        /// alert there appears at most once per page.
        /// </summary>
        private bool isDisplayedOfflineAlert = false;

        /// <summary>
        /// The account whose server_address selects the serverDic2 entry and whose uid builds the
        /// API client; error logging and the header text use config.currentAccount instead.
        /// </summary>
        private Models.Account account = new Models.Account();
        /// <summary>
        /// Replaced by a new collection on every successful fetch in setAllowedLang and then
        /// assigned to listView.ItemsSource.
        /// </summary>
        private ObservableCollection<Lungs> Lungs = new ObservableCollection<Lungs>();

        public LocalizePage(Models.Account account)
        {
            InitializeComponent();
            this.account = account;

            PageTitle = AppResources.Language;
            PageTitleColor = Color.FromHex(ThemeConfig.mainColor);
            // Organization and class are joined by a full-width space, then a line break and the
            // user name.
            CurrentAccount = config.currentAccount.org_belong + "　" + config.currentAccount.class_belong + "\r\n" + config.currentAccount.user_name;
            selectLanguageLabel.Text = AppResources.Select_language;

            OnBackIconTapped = new Xamarin.Forms.Command(OnBackIcon_Tapped);
            OnNewsIconTapped = new Xamarin.Forms.Command(OnNewsIcon_Tapped);
            OnSettingIconTapped = new Xamarin.Forms.Command(OnSettingIcon_Tapped);
            OnFaqIconTapped = new Xamarin.Forms.Command(OnFaqIcon_Tapped);
            OnHeaderLogoTapped = new Xamarin.Forms.Command(OnHeaderLogo_Tapped);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // initApi must run first because setAllowedLang reads api; both run on every
                // appearance, so returning to the page refetches the list.
                this.initApi();
                this.setAllowedLang();
            }
            catch (Exception ex)
            {
                new LogMessage().displayLoginError(ex, "[ERR:LocalizePage.OnAppearing()]");
            }
        }

        private void initApi()
        {
            try
            {
                // If this throws, api keeps its earlier value, which is null on the first
                // appearance.
                api = ApiClient.GetInstance(account.server_address, account.uid);
            }
            catch(Exception ex)
            {
                // The offline alert is shown only when displayError returns null.
                if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:LetterPage.initApi()]") == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                }
            }
        }

        void setAllowedLang()
        {
            try
            {
                // Without a CSRF token nothing is fetched and the list keeps whatever it showed
                // before.
                if (api.existCsrfToken)
                {
                    AllowLangsResult r = api.getAllowLangs();
                    if (r != null)
                    {
                        if (r.Type == "success")
                        {
                            // The old source is detached before the collection is rebuilt and
                            // attached again at the end.
                            listView.ItemsSource = null;
                            this.Lungs = new ObservableCollection<Lungs>();

                            // Each table gives the names of the four supported codes written in
                            // one language: lang_d in Japanese, lang_e in English, lang_p in
                            // Portuguese, lang_t in Tagalog.
                            Dictionary<string, string> lang_d = new Dictionary<string, string>()
                            {
                                { "ja", "日本語" },
                                { "en", "英語" },
                                { "pt", "ポルトガル語"},
                                { "tl", "タガログ語" }
                            };
                            Dictionary<string, string> lang_e = new Dictionary<string, string>()
                            {
                                { "ja", "Japanese" },
                                { "en", "English" },
                                { "pt", "Portuguese" },
                                { "tl", "Tagalog" }
                            };
                            Dictionary<string, string> lang_p = new Dictionary<string, string>()
                            {
                                { "ja", "japonês" },
                                { "en", "Inglês" },
                                { "pt", "Português" },
                                { "tl", "tagalo" }
                            };
                            Dictionary<string, string> lang_t = new Dictionary<string, string>()
                            {
                                { "ja", "Hapon" },
                                { "en", "Ingles" },
                                { "pt", "Portuges" },
                                { "tl", "Tagalog" }
                            };

                            Dictionary<string, string> allowLangs = r.allow_langs;
                            // The table for the saved language is trimmed to the codes the server
                            // allows and replaces the server's labels. Example: the server allows
                            // ja and en and the saved lang is pt, so lang_p keeps ja → japonês and
                            // en → Inglês. Allowed codes missing from the table are dropped. For
                            // any other saved language, the default branch keeps r.allow_langs
                            // with the server's own labels.
                            switch (config.serverDic2[account.server_address].lang)
                            {
                                case "ja":
                                    // Keys are copied with ToList so that removing entries inside
                                    // the loop does not break the enumeration.
                                    foreach (string key in lang_d.Keys.ToList())
                                    {
                                        if (!allowLangs.ContainsKey(key))
                                        {
                                            lang_d.Remove(key);
                                        }
                                    }
                                    allowLangs = lang_d;
                                    break;
                                case "en":
                                    foreach (string key in lang_e.Keys.ToList())
                                    {
                                        if (!allowLangs.ContainsKey(key))
                                        {
                                            lang_e.Remove(key);
                                        }
                                    }
                                    allowLangs = lang_e;
                                    break;
                                case "pt":
                                    foreach (string key in lang_p.Keys.ToList())
                                    {
                                        if (!allowLangs.ContainsKey(key))
                                        {
                                            lang_p.Remove(key);
                                        }
                                    }
                                    allowLangs = lang_p;
                                    break;
                                case "tl":
                                    foreach (string key in lang_t.Keys.ToList())
                                    {
                                        if (!allowLangs.ContainsKey(key))
                                        {
                                            lang_t.Remove(key);
                                        }
                                    }
                                    allowLangs = lang_t;
                                    break;
                                default:
                                    break;
                            }

                            // Every row starts with the main theme color; the row whose key equals
                            // the saved language is tinted with Color.Accent.
                            foreach (KeyValuePair<string, string> kvText in allowLangs)
                            {
                                Lungs lungs = new Lungs();
                                lungs.l_name = kvText.Value;
                                lungs.l_color = Color.FromHex(ThemeConfig.mainColor);
                                lungs.l_key = kvText.Key;
                                if (config.serverDic2[account.server_address].lang == kvText.Key)
                                {
                                    lungs.l_color = Color.Accent;
                                }
                                this.Lungs.Add(lungs);
                            }
                            listView.ItemsSource = this.Lungs;
                        }
                        else
                        {
                            // The title joins fixed Japanese text with funcParams["jname"], and
                            // the server's message is the body.
                            DisplayAlert("最近の" + config.funcParams["jname"] + "を表示できません", r.Message, "OK");
                            return;
                        }
                    }
                    else
                    {
                        // A null result is reported as no data from the server.
                        DisplayAlert(AppResources.No_data, AppResources.Unable_to_connect_to_server, "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:LetterPage.getRecents()]") == null)
                {
                    DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    return;
                }
            }
        }

        /// <summary>
        /// Sends the language currently saved in serverDic2, so callers must store the new code
        /// before calling. Returns the server's Type string. It returns null when there is no auth
        /// token or CSRF token and on any exception, including a null reply, whose Type access
        /// throws.
        /// </summary>
        async Task<string> registDeviceToken()
        {
            try
            {
                if (config.serverDic2[account.server_address].auth_token != null && api.existCsrfToken)
                {
                    Models.DeviceTokenRoot r = api.registDeviceToken(config.device_id, config.serverDic2[account.server_address].auth_token, config.serverDic2[account.server_address].lang, null, null, null, null, config.allowedNotification.ToString());
                    return r.Type;
                }
                return null;
            }
            catch(Exception ex)
            {
                // Errors are reported only when the current account has a uid; otherwise null is
                // returned silently.
                if(config.currentAccount.uid != null)
                {
                    if(new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:LocalizePage.registDeviceToken()]") == null)
                    {
                        if(isDisplayedOfflineAlert == false)
                        {
                            await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                            isDisplayedOfflineAlert = true;
                        }
                    }
                }
                return null;
            }
        }

        // リストの行をクリック
        async void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // The language is saved before registration, which sends it; if registration
                // fails the earlier language is saved back, as the interface culture and highlight
                // have not changed.
                Lungs item = (Lungs)e.Item;
                string message = "";
                string tag_lang = "";
                // Kept so the earlier code can be saved back if registration does not succeed.
                string oldLang = config.serverDic2[account.server_address].lang;

                // Cleared before registration, so it stays empty whether or not the change
                // succeeds.
                config.homeResult = null;
                config.serverDic2[account.server_address].lang = item.l_key;
                config.Save();

                string r = await this.registDeviceToken();
                // Any other result, null included, takes the rollback branch.
                if (r == "success")
                {
                    // ja and en are used as culture names directly, pt becomes pt-BR and tl
                    // becomes fil-PH. Any other key leaves tag_lang empty, and CultureInfo("")
                    // gives the invariant culture.
                    switch (item.l_key)
                    {
                        case "ja": tag_lang = item.l_key; break;
                        case "en": tag_lang = item.l_key; break;
                        case "pt": tag_lang = "pt-BR"; break;
                        case "tl": tag_lang = "fil-PH"; break;
                    }
                    CultureInfo culture = new System.Globalization.CultureInfo(tag_lang);
                    // AppResources.Culture picks which resource strings are returned from now on,
                    // and ILocalize, resolved through DependencyService, passes the culture to the
                    // platform.
                    AppResources.Culture = culture;
                    DependencyService.Get<ILocalize>().SetLocale(culture);

                    // These strings are read again so the header and prompt appear in the new
                    // language at once.
                    PageTitle = AppResources.Language;
                    selectLanguageLabel.Text = AppResources.Select_language;

                    switch (item.l_key)
                    {
                        case "ja":
                            // The Japanese message is a fixed Japanese sentence; the others join
                            // Changed_Language and the language name with a connector in that
                            // language.
                            message = "表示言語を" + AppResources.Japanese + "に設定しました";
                            break;
                        case "en":
                            message = AppResources.Changed_Language + " to " + AppResources.English;
                            break;
                        case "pt":
                            message = AppResources.Changed_Language + " para " + AppResources.Portuguese;
                            break;
                        case "tl":
                            message = AppResources.Changed_Language + " sa " + AppResources.Tagalog;
                            break;
                    }

                    // All rows return to the main color and the tapped row takes the accent, which
                    // immediately recolors rows bound through l_color.
                    foreach (Lungs lungs in this.Lungs)
                    {
                        lungs.l_color = Color.FromHex(ThemeConfig.mainColor);
                    }
                    item.l_color = Color.Accent;

                    // The list is rebuilt so its labels come from the new language's table, and
                    // the highlight follows the saved code.
                    this.setAllowedLang();

                    await DisplayAlert(AppResources.Changed_Language, message, "OK");
                }
                else
                {
                    // The earlier code is restored and saved; culture, labels and highlight were
                    // never changed in this branch.
                    config.serverDic2[account.server_address].lang = oldLang;
                    config.Save();
                }
            }
            catch (Exception ex)
            {
                if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:LocalePage.listView_ItemTapped()]") == null)
                {
                    await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    return;
                }
            }            
        }

        // ヘッダークリック
        private async void OnHeaderLogo_Tapped(object sender)
        {
            // A tap while another navigation is awaited returns here; finally clears the flag even
            // if navigation throws.
            if (isMenuTapped) return;
            try
            {
                if (isMenuTapped == false)
                {
                    isMenuTapped = true;
                    // Pops every page above the root of the navigation stack.
                    await this.Navigation.PopToRootAsync();
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        // ホームアイコン押下
        private async void OnHomeIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (isMenuTapped == false)
                {
                    isMenuTapped = true;
                    // Same guard and PopToRootAsync as the header logo handler.
                    await this.Navigation.PopToRootAsync();
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        // 戻るアイコン押下
        private async void OnBackIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (isMenuTapped == false)
                {
                    isMenuTapped = true;
                    // Pops this page and returns to the page that pushed it.
                    await this.Navigation.PopAsync();
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        // お知らせアイコン押下 
        private async void OnNewsIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (isMenuTapped == false)
                {
                    isMenuTapped = true;
                    // A new page instance is pushed on each accepted tap.
                    await this.Navigation.PushAsync(new NotesListPage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        // よくある質問押下
        private async void OnFaqIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (isMenuTapped == false)
                {
                    isMenuTapped = true;
                    // A new page instance is pushed, guarded by the shared flag like the other
                    // handlers.
                    await this.Navigation.PushAsync(new TroublePage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        // 設定アイコン押下
        private async void OnSettingIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (isMenuTapped == false)
                {
                    isMenuTapped = true;
                    // A new settings page is pushed on each accepted tap, and the flag is cleared
                    // once the push completes or fails.
                    await this.Navigation.PushAsync(new SettingMenuPage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }
    }
}
