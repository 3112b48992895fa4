/*
 * Sets up the app at launch and keeps its theme in step with the system. The constructor reads the
 * shared config singleton, applies a light or dark theme, and on iOS and Android picks the UI
 * culture: the current account's server language when server entries exist, or else the device
 * culture. It then opens HomePage or LoginPage depending on whether accounts are stored. The theme
 * is reapplied on sleep and resume. AccountClass compares accounts by the pair of server address
 * and uid.
 */
using Xamarin.Forms;
using dentatsukun.Resx;
using dentatsukunv2.Resx;
using System;
using System.Globalization;
using System.Linq;
using dentatsukun.Interfaces;
using dentatsukun.Views;
using Xamarin.Essentials;
using dentatsukun.Models;
using dentatsukun.Resources;

namespace dentatsukun
{
    public partial class App : Application
    {
        /// <summary>
        /// Shared config singleton; the constructor reads currentAccount, serverDic2 and
        /// accountList from it.
        /// </summary>
        AppConfig config = AppConfig.getInstance();
        public App()
        {
            try
            {
                InitializeComponent();
                ApplyTheme();
                if (DeviceInfo.Platform == DevicePlatform.iOS || DeviceInfo.Platform == DevicePlatform.Android)
                {

                    if (config.currentAccount != null)
                    {
                        // With a current account but no server entries, the else branch takes the
                        // culture from the device instead. With no current account, the culture is
                        // left unchanged.
                        if (config.serverDic2.Count > 0 && config.currentAccount != null)
                        {
                            // The indexer throws KeyNotFoundException when the account's server
                            // address is missing; the catch below then reports it as a login error
                            // and the first page is set after it.
                            if (config.serverDic2[config.currentAccount.server_address].lang != null && config.serverDic2[config.currentAccount.server_address].lang != "")
                            {
                                string ln = config.serverDic2[config.currentAccount.server_address].lang;
                                string lang = "";
                                // Maps the server's language code to a culture name, for example
                                // "pt" becomes "pt-BR" and "tl" becomes "fil-PH". Any other code
                                // leaves lang at its initial value.
                                switch (ln)
                                {
                                    case "ja":
                                        lang = ln;
                                        break;
                                    case "en":
                                        lang = ln;
                                        break;
                                    case "pt":
                                        lang = "pt-BR";
                                        break;
                                    case "tl":
                                        lang = "fil-PH";
                                        break;
                                }
                                CultureInfo ci = new CultureInfo(lang);
                                AppResources.Culture = ci;
                                // Both steps are needed: AppResources.Culture drives the resx
                                // string lookups, and the ILocalize service applies the locale on
                                // the platform side.
                                DependencyService.Get<ILocalize>().SetLocale(ci);
                            }
                        }
                        else
                        {
                            CultureInfo ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();

                            string lang = "";
                            // Uses the device culture's two-letter name. Filipino reports "fil"
                            // here, while the server map uses "tl".
                            switch (ci.TwoLetterISOLanguageName)
                            {
                                case "ja":
                                    lang = "ja";
                                    break;
                                case "en":
                                    lang = "en";
                                    break;
                                case "pt":
                                    lang = "pt-BR";
                                    break;
                                case "fil":
                                    lang = "fil-PH";
                                    break;
                            }
                            CultureInfo cl = new CultureInfo(lang);
                            AppResources.Culture = cl;
                            DependencyService.Get<ILocalize>().SetLocale(cl);
                        }
                    }
                }
            }
            catch (Exception error)
            {
                // Any exception in the setup above ends up here, including a failed culture lookup
                // or a missing dependency service.
                LogMessage lm = new LogMessage();

                lm.displayLoginError(error, "[ERR:App.App()]");
            }
            // Any stored account opens HomePage directly; with none, or a null list, the user
            // starts at LoginPage, also after a failed setup above.
            NavigationPage np = new NavigationPage(new LoginPage());
            if(config.accountList != null && config.accountList.Count() > 0)
            {
                np = new NavigationPage(new HomePage());
            }
            MainPage = np;
        }

        protected override void OnStart()
        {
             
        }

       
        protected override void OnSleep()
        {
            // Reapplied on sleep and on resume, so a theme change made while the app was in the
            // background shows when it comes back.
            ApplyTheme();
        }

        protected override void OnResume()
        {
            ApplyTheme();
        }

        /// <summary>
        /// Replaces the whole application resource dictionary with the theme's dictionary, so any
        /// other entries in Current.Resources are dropped. It is static, so code outside App can
        /// call it too.
        /// </summary>
        public static void ApplyTheme()
        {
            if (AppInfo.RequestedTheme == AppTheme.Dark)

            {
                Current.Resources = new DarkTheme();
            }
            else
            {
                Current.Resources = new LightTheme();
            }
        }

    }
    /// <summary>
    /// Two instances are equal when both the server address and the uid match, which lets them
    /// serve as keys in sets and dictionaries.
    /// </summary>
    public  class AccountClass : IEquatable<AccountClass>
    {
        private readonly string ServerAddress ;
        private readonly string Uid;

        public AccountClass(string server_address,string uid)
        {
            ServerAddress = server_address;
            Uid = uid;
        }

        public bool Equals(AccountClass other)
        {
            if (other == null) return false;
            return (this.ServerAddress == other.ServerAddress) && (this.Uid == other.Uid);
        }

        /// <summary>
        /// Any argument that is not an AccountClass becomes null through "as", so the comparison
        /// returns false.
        /// </summary>
        public override bool Equals(Object other) => this.Equals(other as AccountClass);


        /// <summary>
        /// Uid must parse as an int, for example "42" hashes to 42; a non-numeric uid throws
        /// FormatException. Equal accounts share a uid, so they also share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return int.Parse(Uid);
        }
    }
}
