// Issue 10: the FAQ, the privacy policy, about the app and the bus page's map, run on the phone.
using System;
using System.IO;
using System.Linq;
using dentatsukun.Controls;
using dentatsukun.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace dentatsukun.Tests
{
    /// <summary>
    /// This class shares the "phone" collection, so it never runs while another phone test is
    /// driving the app.
    /// </summary>
    [Collection("phone")]
    public class InfoPagesTests
    {
        /// <summary>The HTML the shown page's named web view was given.</summary>
        static string Html(string name) =>
            ((HtmlWebViewSource)Application.Current.MainPage.Navigation.NavigationStack.Last().FindByName<WebView>(name).Source).Html;

        [Fact]
        public void FooterFaqShowsTheFaqAndItsBannerOpensLine()
        {
            using var s = new AppSession();
            var texts = s.Store.Data.texts;

            s.Tap("Image", "faq_icon");

            Assert.StartsWith("# TroublePage", s.Screen);
            Assert.Contains("WebView: Q. パスワードを忘れました。 / A. 園にお問い合わせください。", s.Screen);
            // The page inlines the server's faq.css in a style tag, so the raw HTML is checked and
            // not just the text in the dump.
            Assert.Contains("<style>" + texts["faq.css"] + "</style>", Html("webView"));
            // The page is left for News and then shown again, and it must not keep its loading
            // indicator.
            s.Tap("Image", "news_icon_outline");
            s.Screen = s.Phone.Back();
            Assert.DoesNotContain("ActivityIndicator", s.Screen);
            s.Tap("Label", "LINE公式アカウント");
            Assert.Contains("--- Alert: " + AppResources.Jump_Page, s.Screen);
            // The LINE label asks with an alert first, and only OK prints the browser line.
            Assert.Equal("[browser] https://liff.line.me/YOUR_LIFF_ID/?accountId=dentatsukun", TestPhone.Printed(() => s.Answer("OK")).Trim());
        }

        [Fact]
        public void PrivacyPolicyInTheAccountsLanguageMailsAndDials()
        {
            using var s = new AppSession();
            // Setting the server's language to "en" before opening makes the policy come back in
            // English.
            AppConfig.getInstance().serverDic2[s.Store.BaseAddress].lang = "en";
            s.Tap("Image", "setting_icon");

            s.Tap("Label", AppResources.Privacy_policy);

            Assert.StartsWith("# PrivacyPage", s.Screen);
            Assert.Contains("WebView: Privacy / Your data is used only to keep in touch.", s.Screen);
            Assert.Contains("<style>" + s.Store.Data.texts["privacy.css"] + "</style>", Html("hybridWebView"));
            // Shown again after the footer's News: no spinner left, each link handled once.
            s.Tap("Image", "news_icon_outline");
            s.Screen = s.Phone.Back();
            Assert.DoesNotContain("ActivityIndicator", s.Screen);
            // The mailto link opens mail with the subject from the resources and an empty body.
            Assert.Equal("[mail] to: privacy@example.com; subject: " + AppResources.Inquiry_about_Dentatsukuns_privacy_policy + "; body:",
                TestPhone.Printed(() => s.Tap("Link", "mailto:")).Trim());
            Assert.Contains("Link: 000-0000-0000 -> tel:", s.Screen);
            Assert.Equal("[dialer] 000-0000-0000", TestPhone.Printed(() => s.Tap("Link", "tel:")).Trim());
            // After both links the web view still shows the policy, so neither link navigated the
            // page away.
            Assert.Contains("WebView: Privacy / Your data is used only to keep in touch.", s.Screen);
        }

        [Fact]
        public void AboutShowsTheVersionsAndOpensTheWebsite()
        {
            using var s = new AppSession();
            var info = s.Store.Data.release_info;
            s.Tap("Image", "setting_icon");

            s.Tap("Label", AppResources.About);

            Assert.StartsWith("# AboutPage", s.Screen);
            // The label joins a fixed version text with the build that VersionTracking reports.
            Assert.Contains("Label: ver.2.1.6(build " + VersionTracking.CurrentVersion + ")", s.Screen);
            // Each release_info value must be a label of its own. The trailing newline keeps a
            // longer label from matching.
            foreach (var key in new[] { "api_version", "developer", "copyright" }) Assert.Contains("Label: " + info[key] + "\n", s.Screen);
            s.Tap("Label", info["website"]);
            Assert.Contains(info["website"] + "を開きます", s.Screen);
            Assert.Equal("[browser] " + info["website"], TestPhone.Printed(() => s.Answer("OK")).Trim());
        }

        [Fact]
        public void BusMenuShowsTheMapAtTheLastKnownLocationAndTheHeaderWorks()
        {
            using var s = new AppSession();
            // PHONE_LOCATION supplies the phone's last known location. The finally block clears it
            // even if the tap throws, so later tests don't see it.
            Environment.SetEnvironmentVariable("PHONE_LOCATION", "35.68,139.76");
            try
            {
                s.Tap("Label", "バス");
            }
            finally
            {
                Environment.SetEnvironmentVariable("PHONE_LOCATION", null);
            }

            Assert.StartsWith("# BusPage", s.Screen);
            Assert.Equal("func_pitabus", AppConfig.getInstance().funcParams["code"]);
            Assert.Contains("Label: バス\n", s.Screen);
            // The map is centred on the given location, and a pin marks the current position.
            Assert.Contains("Label: Map: 35.68, 139.76 (radius 322 m)\n", s.Screen);
            Assert.Contains("Label: Pin: 現在位置 (35.68, 139.76)\n", s.Screen);
            // The header's bell opens the news list, and its left arrow returns to Home.
            s.Tap("Button", IconFont.Bell);
            Assert.StartsWith("# NotesListPage", s.Screen);
            s.Screen = s.Phone.Back();
            s.Tap("Button", IconFont.ArrowAltCircleLeft);
            Assert.StartsWith("# HomePage", s.Screen);
        }
    }
}
