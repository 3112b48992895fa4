// The login jobs: registering the phone with the QR code and initial password, adding another
// account, and the support links of LoginPage (the LINE banner, the saved settings sent as a log).
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using dentatsukun.Datas;
using dentatsukun.Resx;
using Xunit;

namespace dentatsukun.Tests
{
    /// <summary>
    /// The "phone" collection keeps these tests from running alongside others that use the same app
    /// and config.
    /// </summary>
    [Collection("phone")]
    public class LoginTests
    {
        [Fact]
        public void RegisteringWithTheQrCodeAndInitialPasswordOpensHomePageForTheAccount()
        {
            // This constructor registers through the login pages with a uid, a password and a
            // relation. 祖父母 ends up stored as r3 on both the registration and the account.
            using var s = new AppSession("u1234567", "1234", "祖父母");

            Assert.StartsWith("# HomePage", s.Screen);
            Assert.Contains("ひまわり保育園　さくら組 / 山田 花子", s.Screen);
            var registration = Assert.Single(s.Store.Data.registrations);
            Assert.Equal(("u1234567", "r3"), (registration.uid, registration.relation));
            Assert.Equal("r3", s.Store.FindAccount("u1234567").relation);
            // After ResetConfig the asserts read the saved config. They check the stored token
            // against the server's registration and check that the wallpaper file was downloaded.
            TestPhone.ResetConfig();
            var config = AppConfig.getInstance();
            Assert.Equal("u1234567", Assert.Single(config.accountList).uid);
            Assert.Equal(("u1234567", "r3"), (config.currentAccount.uid, config.currentAccount.relation));
            Assert.Equal(registration.auth_token, config.serverDic2[s.Store.BaseAddress].auth_token);
            Assert.True(File.Exists(config.currentAccount.wallPaper.default_image));
            Assert.Equal("#c34e98", config.currentAccount.wallPaper.start_color);
        }

        [Fact]
        public void InitialSettingPageAsksForRelationAndPasswordAndStaysOnARefusedPassword()
        {
            using var s = new AppSession();
            // The add icon on Home starts the login flow.
            s.Tap("Image", "add_icon");
            // A QR code that is not the registration text is reported on the login page.
            Assert.DoesNotContain("unhandled exception", TestPhone.Printed(() =>
            {
                s.Tap("Button", AppResources.Login);
                s.Type("Entry", "QR code", "hello");
            }));
            Assert.StartsWith("# LoginPage", s.Screen);
            Assert.Contains("--- Alert: " + AppResources.Internet_Offline, s.Screen);
            s.Answer("OK");

            // Scanning a valid code opens InitialSettingPage with the child's class and name, and
            // the picker's choices listed as index: text.
            var screen = s.Scan("u7654321");
            Assert.StartsWith("# InitialSettingPage", screen);
            Assert.Contains("もも組", screen);
            Assert.Contains("佐藤 太郎さんとの間柄", screen);
            Assert.Contains("{0: 父 | 1: 母 | 2: 祖父母 | 3: その他}", screen);

            // Regist checks the relation before the password, so each missing field gets its own
            // alert in that order.
            Assert.Contains(AppResources.Input_Relation, s.Tap("Button", AppResources.Regist));
            s.Answer("OK");
            // The relation picker has an empty label, so it is found by "".
            s.Screen = s.Phone.Pick(TestPhone.Find(s.Screen, "Picker", ""), "父");
            Assert.Contains("--- Alert: " + AppResources.Not_entered + "\n    " + AppResources.Input_Password, s.Tap("Button", AppResources.Regist));
            s.Answer("OK");
            s.Type("Entry", AppResources.Input_Initial_Password, "0000");
            // The server's refusal is shown as its own title and message.
            Assert.Contains("--- Alert: 登録できません\n    パスワードが違います", s.Tap("Button", AppResources.Regist));

            // After OK the page stays, and neither the server nor the saved account list gains
            // u7654321.
            Assert.StartsWith("# InitialSettingPage", s.Answer("OK"));
            Assert.DoesNotContain(s.Store.Data.registrations, r => r.uid == "u7654321");
            Assert.Single(AppConfig.getInstance().accountList);
        }

        [Fact]
        public void AnotherAccountIsAddedMadeCurrentAndOpenedWhenTheAppStartsAgain()
        {
            using var s = new AppSession();
            s.Tap("Image", "add_icon");
            s.Register("u7654321", "5678", "父");

            Assert.StartsWith("# HomePage", s.Screen);
            Assert.Contains("ひまわり保育園　もも組 / 佐藤 太郎", s.Screen);
            // Choosing 父 is stored as r1.
            Assert.Equal("r1", s.Store.FindAccount("u7654321").relation);
            TestPhone.ResetConfig();
            var config = AppConfig.getInstance();
            // The new account is appended after the first one and made current.
            Assert.Equal(new[] { "u1234567", "u7654321" }, config.accountList.Select(a => a.uid));
            Assert.Equal("u7654321", config.currentAccount.uid);

            TestPhone.ResetConfig();
            // A freshly started phone reading the saved config opens Home for the newer account.
            var screen = new Phone.StandInPhone().Start();
            Assert.StartsWith("# HomePage", screen);
            Assert.Contains("佐藤 太郎", screen);
        }

        [Fact]
        public void TheLineBannerOpensTheSupportPageInTheBrowserOnlyAfterOk()
        {
            // Fresh gives a phone with no saved account, so it starts on LoginPage.
            var phone = TestPhone.Fresh();
            var screen = phone.Start();
            var banner = TestPhone.Find(screen, "Label", "LINE公式アカウント");
            // Cancel must print nothing at all, so the captured output must be an empty string.
            Assert.Equal("", TestPhone.Printed(() =>
            {
                Assert.Contains("--- Alert: " + AppResources.Jump_Page, phone.Tap(banner));
                phone.Answer(AppResources.Cancel);
            }));

            phone.Tap(banner);
            Assert.Equal("[browser] https://liff.line.me/YOUR_LIFF_ID/?accountId=YOUR_ACCOUNT_ID", TestPhone.Printed(() =>
                Assert.StartsWith("# LoginPage", phone.Answer("OK"))).Trim());
        }

        [Fact]
        public void HoldingTheSavedTimeSendsTheConfigToTheSupportHostAndShowsNothingWhenNoAnswerComes()
        {
            var phone = TestPhone.Fresh();
            var screen = phone.Start();

            // Holding the "(hold)" label sends the saved settings, and no alert follows when no
            // answer comes.
            screen = phone.Hold(TestPhone.Find(screen, "Label", "(hold)"));

            Assert.StartsWith("# LoginPage", screen);
            Assert.DoesNotContain("--- Alert", screen);
            // The private static _inctances dictionary is read by reflection. Its key joins the
            // support host address and a uid with "_", and existCsrfToken false shows that no
            // token was obtained.
            var clients = (IDictionary)typeof(ApiClient).GetField("_inctances", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.False(((ApiClient)clients["https://test.service.example_u0000000"]).existCsrfToken);
        }
    }
}
