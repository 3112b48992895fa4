// The home screen (HomePage): what it shows, its banners and website link, its Reload after a
// failed load, and switching accounts (AccountSwitchPage).
using System;
using System.IO;
using System.Linq;
using System.Threading;
using dentatsukun.Resx;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace dentatsukun.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, and these tests share the
    /// Xamarin.Forms Application and the AppConfig instance with the other "phone" test classes.
    /// </summary>
    [Collection("phone")]
    public class HomeTests
    {
        [Fact]
        public void HomeShowsTheAccountsNewsMenuAndBanners()
        {
            // The session opens already registered: later lines expect account u1234567's home
            // screen and its single registration on the server.
            using var s = new AppSession();
            var config = AppConfig.getInstance();

            Assert.Contains("ひまわり保育園\u3000さくら組 / 山田 花子", s.Screen);
            foreach (var text in new[] { "園庭開放", "出欠連絡", "バス", "行事予定", "体調管理", "最新ver.2.2.0", "ひまわり保育園 TEL 000-0000-0000", "banner1.png" })
                Assert.Contains(text, s.Screen);
            // The screen dump puts an item's badge on the line after its label as "[n]* Label:
            // count". The index n varies, hence \d+, and the pattern ties the 3 to おたより rather
            // than to another item.
            Assert.Matches(@"おたより\n\[\d+\]\* Label: 3\n", s.Screen);
            Assert.Equal("#64B5F6", config.homeResult.allow_functions[1].color);
            // The account's badge and the registration's badge_total on the server both read 6,
            // which is the total over the menu items and not the letters item's own 3.
            Assert.Equal("6", config.currentAccount.badge_num);
            Assert.Equal("6", s.Store.Data.registrations.Single().badge_total);
            Assert.True(File.Exists(config.currentAccount.wallPaper.default_image));
            // The expected entry is built from today's year and month, so the check holds on
            // whatever day the test runs.
            Assert.Contains(DateTime.Today.ToString("yyyy-MM") + "-3", config.datesOptionsClosingList);

            // Waits long enough for the banner area to move from banner1 to banner2. Show() dumps
            // the screen again without tapping anything.
            Thread.Sleep(TimeSpan.FromSeconds(5.5));
            Assert.Contains("banner2.png", s.Phone.Show());

            s.Tap("Label", "おたより");
            Assert.StartsWith("# LetterPage", s.Screen);
            // funcParams["code"] records which function the opened page was started for.
            Assert.Equal("func_letter", config.funcParams["code"]);
            // Phone.Back bypasses the session, so its dump is stored back into Screen by hand for
            // the next Tap to search.
            s.Screen = s.Phone.Back();
            s.Tap("Label", "園庭開放");
            Assert.StartsWith("# NoteDetailPage", s.Screen);

            // A function the app has no page for opens nothing and leaves the other items working.
            s.Store.Data.functions["func_other"] = new() { ["jname"] = "連絡帳", ["color"] = "#000000" };
            // The extra function has to be in both the server's function table and the account's
            // list. Restart makes the app load home again so the item appears.
            s.Store.FindAccount("u1234567").functions.Add("func_other");
            s.Restart();
            // Tapping the item with no page returns a dump that still starts with HomePage, so no
            // navigation happened.
            Assert.StartsWith("# HomePage", s.Tap("Label", "連絡帳"));
            Assert.StartsWith("# LetterPage", s.Tap("Label", "おたより"));
        }

        [Fact]
        public void WhenTheServerRefusesTheAccountReloadAsksAgain()
        {
            using var s = new AppSession();
            // The facility removes the phone's registration, and the app is started again.
            var registrations = s.Store.Data.registrations.ToList();
            s.Store.Data.registrations.Clear();
            s.Restart();

            // With no registration the server refuses the account, and home shows the alert with
            // no menu.
            Assert.Contains("Alert: " + AppResources.Failed_to_get_data, s.Screen);
            Assert.DoesNotContain("おたより", s.Screen);

            // The alert must be dismissed before Reload can be tapped. The registrations are
            // restored first so that the retry succeeds.
            s.Answer("OK");
            s.Store.Data.registrations.AddRange(registrations);
            s.Tap("Button", AppResources.Reload);

            Assert.Contains("おたより", s.Screen);
            // The Reload button goes away once the data loads.
            Assert.DoesNotContain("Button: " + AppResources.Reload, s.Screen);
        }

        [Fact]
        public void WhenTheServerCantBeReachedReloadAsksAgain()
        {
            using var s = new AppSession();
            var registrations = s.Store.Data.registrations.ToList();
            // The server goes down, and the app is started again.
            s.Server.DisposeAsync().AsTask().Wait();
            s.Restart();

            Assert.Contains("Alert: " + AppResources.CSRF_Error, s.Screen);
            while (s.Screen.Contains("--- Alert")) s.Answer("OK");
            var server = Server.ServerApp.Start(Path.Combine(AppContext.BaseDirectory, "sample-data.json"), new Uri(s.Store.BaseAddress).Port);
            try
            {
                server.Services.GetRequiredService<Server.Store>().Data.registrations.AddRange(registrations);
                s.Tap("Button", AppResources.Reload);

                Assert.Contains("おたより", s.Screen);
                Assert.DoesNotContain("Button: " + AppResources.Reload, s.Screen);
                // After the reload the footer shows the arrow and the facility's line too, not
                // only the menu.
                Assert.Contains("Label: →\n", s.Screen);
                Assert.Contains("Label: ひまわり保育園 TEL 000-0000-0000\n", s.Screen);
                // Reading a letter changes おたより's count on the next return to Home.
                s.Tap("Label", "おたより");
                s.Tap("Label", "遠足のお知らせ");
                s.Phone.Back();
                s.Screen = s.Phone.Back();
                // Opening 遠足のお知らせ from the letters list and going back twice, first to the list
                // and then to Home, lowers the letters badge from 3 to 2.
                Assert.Matches(@"Label: " + AppResources.Application + @"\n(.*\n)*.*おたより\n\[\d+\]\* Label: 2\n", s.Screen);
            }
            finally
            {
                // This server is not owned by the session, so the test disposes of it itself, even
                // when an assert fails.
                server.DisposeAsync().AsTask().Wait();
            }
        }

        [Fact]
        public void BannersOpenAtOnceTheFooterLinkOnlyAfterOk()
        {
            using var s = new AppSession();
            // Printed captures what the phone writes while the action runs. A banner tap opens the
            // browser at once and records one click on the server.
            Assert.Contains("[browser] " + s.Store.BaseAddress + "/", TestPhone.Printed(() => s.Tap("Image", "/static/banner")));
            var click = s.Store.Data.clicks.Single();
            Assert.Equal(("banners", "u1234567"), (click.func, click.uid));
            // The banner on screen depends on the rotation, so either banner id is accepted.
            Assert.Contains(click.banner_id, new[] { "b1", "b2" });

            // The footer link asks first. Cancel must print no browser line.
            Assert.DoesNotContain("[browser]", TestPhone.Printed(() =>
            {
                s.Tap("Label", "ひまわり保育園 TEL");
                Assert.Contains("Alert: HP表示", s.Screen);
                s.Answer("キャンセル");
            }));

            s.Tap("Label", "ひまわり保育園 TEL");
            Assert.Contains("[browser] " + s.Store.BaseAddress + "/", TestPhone.Printed(() => s.Answer("OK")));
        }

        [Fact]
        public void SwitchingToAnotherAccountShowsItsHomeAndSurvivesARestart()
        {
            using var s = new AppSession();
            var config = AppConfig.getInstance();
            // The outline plus icon on Home starts adding an account, and Register takes the
            // session through registering u7654321 as 父.
            s.Tap("Image", "add_icon_outline");
            s.Register("u7654321", "5678", "父");
            Assert.Contains("もも組 / 佐藤 太郎", s.Screen);
            // The new account's menu has no bus item, unlike u1234567's.
            Assert.DoesNotContain("バス", s.Screen);

            s.Tap("Label", "佐藤 太郎");
            // Tapping the current name opens the account list, which shows the other account with
            // its badge of 6.
            Assert.Matches(@"山田 花子\n\[\d+\]\* Label: 6\n", s.Screen);
            // Returning without switching keeps u7654321 as the current account.
            s.Tap("Button", AppResources.Return_without_Switching);
            Assert.Contains("もも組 / 佐藤 太郎", s.Screen);
            Assert.Equal("u7654321", config.currentAccount.uid);

            // Since then the child has moved class, and the user has chosen English for the server.
            s.Store.Data.accounts.Single(a => a.uid == "u1234567").class_belong = "ばら組";
            config.serverDic2[s.Store.BaseAddress].lang = "en";
            s.Tap("Label", "佐藤 太郎");
            s.Tap("Label", "山田 花子");
            // The confirmation joins the resource text and the name with a full-width colon.
            Assert.Contains(AppResources.Switched_account + "：山田 花子", s.Screen);
            s.Answer("OK");

            Assert.StartsWith("# HomePage", s.Screen);
            Assert.Contains("ばら組 / 山田 花子", s.Screen);
            Assert.Contains("バス", s.Screen);
            Assert.Equal("u1234567", config.currentAccount.uid);
            Assert.Equal("en", AppResources.Culture.Name);

            // ResetConfig drops the loaded config, so Start reads what was saved. This shows that
            // the switch was persisted.
            TestPhone.ResetConfig();
            Assert.Contains("ばら組 / 山田 花子", s.Phone.Start());
        }
    }
}
