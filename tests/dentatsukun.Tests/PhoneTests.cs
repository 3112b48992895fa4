// The app as the stand-in phone starts it (App.xaml.cs's choice of the first page, its theme again on
// resume) and its first touch (LoginPage's Login button).
using System;
using System.IO;
using dentatsukun.Models;
using dentatsukun.Resx;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;
using Xunit;

namespace dentatsukun.Tests
{
    /// <summary>
    /// Part of the "phone" collection, because each test starts the shared app.
    /// </summary>
    [Collection("phone")]
    public class PhoneTests
    {
        [Fact]
        public void WithNoStoredAccountTheFirstPageIsLoginPage()
        {
            // A fresh phone with nothing saved starts on LoginPage.
            var screen = TestPhone.Fresh().Start();
            Assert.StartsWith("# LoginPage", screen);
        }

        [Fact]
        public void WithAStoredAccountTheFirstPageIsHomePage()
        {
            var phone = TestPhone.Fresh();
            // Port 0 lets the server take a free port. The real address is then read from its
            // Store.
            var server = Server.ServerApp.Start(Path.Combine(AppContext.BaseDirectory, "data", "server-data.json"), 0);
            try
            {
                var address = server.Services.GetRequiredService<Server.Store>().BaseAddress;
                // An account and its server are written to the saved config. ResetConfig then
                // makes Start read them back from storage.
                var config = AppConfig.getInstance();
                var account = new Models.Account { server_address = address, uid = "u0000001", user_name = "テスト 一郎", org_belong = "テスト園", class_belong = "1組" };
                config.accountList.Add(account);
                config.currentAccount = account;
                config.serverDic2[address] = new Models.Server { server_address = address };
                config.Save();
                TestPhone.ResetConfig();

                var screen = phone.Start();

                Assert.StartsWith("# HomePage", screen);
                Assert.Contains("テスト 一郎", screen);

                // The account's server missing from the stored servers: the language fails, the first page stays.
                config.serverDic2 = new() { ["https://localhost:1"] = new Models.Server { server_address = "https://localhost:1" } };
                config.Save();
                TestPhone.ResetConfig();
                Assert.StartsWith("# HomePage", phone.Start());
            }
            finally
            {
                server.DisposeAsync().AsTask().Wait();
            }
        }

        [Fact]
        public void AThemeChangedWhileInTheBackgroundShowsOnResume()
        {
            var phone = TestPhone.Fresh();
            phone.Start();
            phone.Sleep();
            // PHONE_THEME is set while the app sleeps and read on resume. The finally block clears
            // it for later tests.
            Environment.SetEnvironmentVariable("PHONE_THEME", "Dark");
            try
            {
                phone.Resume();
                Assert.IsType<Resources.DarkTheme>(Application.Current.Resources);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PHONE_THEME", null);
            }
        }

        [Fact]
        public void TappingLoginOpensTheScannerPage()
        {
            var phone = TestPhone.Fresh();
            var screen = phone.Start();

            screen = phone.Tap(TestPhone.Find(screen, "Button", AppResources.Login));

            // The Login button opens the QR scanner page.
            Assert.StartsWith("# ZXingScannerPage", screen);
        }
    }
}
