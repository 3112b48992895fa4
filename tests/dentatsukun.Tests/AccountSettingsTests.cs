// Account settings as the user reaches them: the footer's Settings icon, Account management, an
// account, then one item of AccountManagementMenuPage.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using dentatsukun.Resx;
using Newtonsoft.Json;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace dentatsukun.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time. These tests need that because they
    /// share process-wide state such as Application.Current, AppConfig.getInstance() and
    /// AppResources.Culture.
    /// </summary>
    [Collection("phone")]
    public class AccountSettingsTests
    {
        /// <summary>
        /// Hanako is the account name these tests open for uid u1234567. Taro is the name HomePage
        /// lists once u7654321 has been registered.
        /// </summary>
        const string Hanako = "山田 花子", Taro = "佐藤 太郎";

        /// <summary>
        /// Gives the expected text of an alert block on the screen. For example, Alert("Update",
        /// "Done") gives "--- Alert: Update\n    Done\n". An alert that offers a choice has a
        /// further "    buttons: ..." line after the message, as at 1046.
        /// </summary>
        static string Alert(string title, string message) => $"--- Alert: {title}\n    {message}\n";

        /// <summary>From HomePage: Settings, Account management, the account, then the menu item.</summary>
        static string Open(AppSession s, string name, string item)
        {
            s.Tap("Image", "setting_icon");
            s.Tap("Label", AppResources.Account_management);
            s.TapExactly("Label", name);
            return s.Tap("Label", item);
        }

        /// <summary>The AppConfig as the app saved it last (the newest file in its isolated store).</summary>
        static AppConfig Stored() => JsonConvert.DeserializeObject<AppConfig>(File.ReadAllText(
            Directory.GetFiles(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "app_data_*.json", SearchOption.AllDirectories).Max()));

        [Fact]
        public void ContactDetailsAreShownUpdatedAndShownAgain()
        {
            using var s = new AppSession();
            Open(s, Hanako, AppResources.Account_setting);
            Assert.Contains("Editor: hanako@example.com", s.Screen);
            Assert.Contains("Editor: はなこママ", s.Screen);
            // A Picker shows as its title, "=", the picked item and then its item list. Here the
            // account's relation starts as 母.
            Assert.Contains("Picker: Please select = 母  {", s.Screen);

            s.Type("Editor", "hanako@example.com", "new@example.com");
            s.Type("Editor", "はなこママ", "ハナ");
            // Calls on s.Phone return the new screen. Storing it in s.Screen lets later Tap, Type
            // and Find calls search the page as it now is.
            s.Screen = s.Phone.Toggle(TestPhone.Find(s.Screen, "Switch", "off"));
            s.Screen = s.Phone.Pick(TestPhone.Find(s.Screen, "Picker", ""), "父");
            s.Tap("Button", AppResources.Update);
            // The alert must be answered before the app moves on. After OK it is back on
            // AccountManagementMenuPage.
            Assert.Contains(Alert(AppResources.Update, AppResources.Updated_account), s.Screen);
            s.Answer("OK");

            Assert.StartsWith("# AccountManagementMenuPage", s.Screen);
            var account = s.Store.FindAccount("u1234567");
            // Picking 父 at 832 is saved as relation "r1", the same code the Tagalog test expects.
            // notify_email is true because the switch was toggled from off.
            Assert.Equal(("new@example.com", "ハナ", true, "r1"), (account.email, account.nickname, account.notify_email, account.relation));
            // Opening the page again reads the saved values back, so the four checks below show
            // what Update actually stored.
            s.Tap("Label", AppResources.Account_setting);
            Assert.Contains("Editor: new@example.com", s.Screen);
            Assert.Contains("Editor: ハナ", s.Screen);
            Assert.Contains("Switch: on", s.Screen);
            Assert.Contains("Picker: Please select = 父  {", s.Screen);
        }

        [Fact]
        public void ContactDetailsNeedAnEmailForNotificationsAndARelation()
        {
            using var s = new AppSession();
            Open(s, Hanako, AppResources.Account_setting);
            // With the email cleared and notifications switched on, Update must refuse, because
            // there is nowhere to send them.
            s.Type("Editor", "hanako@example.com", "");
            s.Screen = s.Phone.Toggle(TestPhone.Find(s.Screen, "Switch", "off"));
            s.Tap("Button", AppResources.Update);
            Assert.Contains(Alert(AppResources.Not_entered, AppResources.Input_Email), s.Screen);
            s.Answer("OK");

            var account = s.Store.FindAccount("u1234567");
            // Changing the store's account directly and reopening the page (Back, then the menu
            // item) makes it load an account with no relation. That shows as "(none)".
            account.relation = "";
            s.Screen = s.Phone.Back();
            s.Tap("Label", AppResources.Account_setting);
            Assert.Contains("Picker: Please select = (none)", s.Screen);
            s.Tap("Button", AppResources.Update);
            Assert.Contains(Alert(AppResources.Not_entered, AppResources.Input_Relation), s.Screen);
            // These are the values from before either Update: both refused updates saved nothing.
            // The empty relation is the one the test set at 859.
            Assert.Equal(("hanako@example.com", false, ""), (account.email, account.notify_email, account.relation));
        }

        [Fact]
        public void InTagalogContactDetailsFilesHealthAndAnotherChildOfferTheJapaneseChoices()
        {
            using var s = new AppSession();
            Open(s, Hanako, AppResources.Language);
            s.TapExactly("Label", "タガログ語");
            s.Answer("OK");
            // Clearing the relation makes the page start with nothing picked, so the pick of 父
            // below is what Update must save under the Tagalog setting.
            s.Store.FindAccount("u1234567").relation = "";
            s.Screen = s.Phone.Back();
            s.Tap("Label", AppResources.Account_setting);
            s.Screen = s.Phone.Pick(TestPhone.Find(s.Screen, "Picker", ""), "父");
            s.Tap("Button", AppResources.Update);
            Assert.Contains(Alert(AppResources.Update, AppResources.Updated_account), s.Screen);
            // The relation code does not depend on the language: 父 is "r1" as in Japanese.
            Assert.Equal("r1", s.Store.FindAccount("u1234567").relation);

            s.Answer("OK");
            s.Tap("Image", "dentatsu_icon");
            s.Tap("Label", "資料");
            // Tap returns the new screen. The narrowing list and, below, the health symptoms still
            // offer their Japanese items.
            Assert.Contains("Label: 献立", s.Tap("Button", AppResources.Narrow_down));
            s.Screen = s.Phone.Back();
            s.Tap("Image", "dentatsu_icon");
            s.Tap("Label", "体調管理");
            Assert.Contains("Label: せき", s.Tap("Button", AppResources.Enter_health));
            s.Tap("Image", "dentatsu_icon");
            s.Tap("Image", "add_icon");
            // Scanning u7654321 on the add screen reaches the relation Picker. Its items are
            // listed as index and Japanese text.
            Assert.Contains("{0: 父 | 1: 母 | 2: 祖父母 | 3: その他}", s.Scan("u7654321"));
        }

        [Fact]
        public void TheChosenLanguageIsUsedByLaterPagesAndAfterARestart()
        {
            using var s = new AppSession();
            Open(s, Hanako, AppResources.Language);
            // The language page marks the current language, which is Japanese at the start.
            Assert.Contains("Label: 日本語", s.Screen);

            s.TapExactly("Label", "英語");
            // AppResources.Culture has already become "en" here (checked at 906), so these
            // expected strings are the English ones the app now shows.
            Assert.Contains(Alert(AppResources.Changed_Language, AppResources.Changed_Language + " to " + AppResources.English), s.Screen);
            Assert.Contains("Label: English", s.Screen);
            Assert.Equal(("en", "en"), (AppResources.Culture.Name, CultureInfo.DefaultThreadCurrentUICulture.Name));
            // The choice is also sent to the server's record of the account.
            Assert.Equal("en", s.Store.FindAccount("u1234567").lang);
            s.Answer("OK");
            s.Screen = s.Phone.Back();
            s.Tap("Label", AppResources.Account_setting);
            // The same relation as before, 母, now shows in English.
            Assert.Contains("Picker: Please select = Mother  {", s.Screen);
            s.Screen = s.Phone.Back();
            s.Tap("Label", AppResources.Device_info);
            // The device page formats the last password change in the new culture. The "\n" makes
            // the date end the line, so it matches the whole formatted value.
            Assert.Contains("Label: " + Stored().serverDic2[s.Store.BaseAddress].last_password_change.ToString(new CultureInfo("en")) + "\n", s.Screen);

            // The saved config holds "en". Resetting AppResources.Culture to null before Restart
            // proves that the "en" found after the restart comes from that file and not from this
            // run.
            Assert.Equal("en", Stored().serverDic2[s.Store.BaseAddress].lang);
            AppResources.Culture = null;
            s.Restart();
            Assert.Equal("en", AppResources.Culture.Name);
            Open(s, Hanako, AppResources.Language);
            Assert.Contains("Label: English", s.Screen);
        }

        [Fact]
        public void TwoColoursBecomeTheHomeGradient()
        {
            using var s = new AppSession();
            Open(s, Hanako, AppResources.Change_wallpaper);
            s.Tap("Label", AppResources.Select_color);
            // Each Entry is found by the colour it shows and is overwritten with a new one.
            s.Type("Entry", "#C34E98", "#112233");
            s.Type("Entry", "#FFF462", "#AABBCC");
            s.Tap("Button", AppResources.Regist);
            Assert.Contains(Alert(AppResources.Gradation, AppResources.Changed_to_Gradation), s.Screen);
            s.Answer("OK");

            var wallPaper = Stored().currentAccount.wallPaper;
            // Two colours saved this way also switch the wallpaper to the gradient.
            Assert.Equal(("#112233", "#AABBCC", true), (wallPaper.start_color, wallPaper.end_color, wallPaper.selectedGradient));
            s.Tap("Image", "dentatsu_icon");
            // HomePage draws the gradient with an opaque alpha prefix: #112233 becomes #FF112233.
            Assert.StartsWith("# HomePage\n[1] Gradient: #FF112233 -> #FFAABBCC\n", s.Screen);
        }

        [Fact]
        public void APhotoBecomesTheWallpaperIsZoomedAndGivesWayToTheDefaultAndTheGradient()
        {
            using var s = new AppSession();
            var photo = Path.Combine(s.Store.FilesDir, "photo.png");
            Open(s, Hanako, AppResources.Change_wallpaper);
            s.Tap("Label", AppResources.Select_image);
            s.Tap("Button", AppResources.Upload_image);
            // Answering the picker with an empty path chooses nothing, so no selected image is
            // saved.
            s.Answer("");
            Assert.Null(Stored().currentAccount.wallPaper.selected_image);

            s.Tap("Button", AppResources.Upload_image);
            s.Answer(photo);
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "selected_image_" + s.Store.BaseAddress.Replace("https://", "") + "_u1234567");
            Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(file));
            Assert.Contains("Image: " + file, s.Screen);
            // Choosing a photo turns the gradient off.
            Assert.Equal((file, false), (Stored().currentAccount.wallPaper.selected_image, Stored().currentAccount.wallPaper.selectedGradient));

            // A pinch of 1.5 is both shown and saved as the wallpaper's scale.
            s.Screen = s.Phone.Pinch(TestPhone.Find(s.Screen, "Image", file), 1.5);
            Assert.Contains(file + " (zoomed x1.5)", s.Screen);
            Assert.Equal(1.5, Stored().currentAccount.wallPaper.scale);
            // Opened anew, the page's next pinch goes on from the saved zoom.
            s.Screen = s.Phone.Back();
            s.Screen = s.Phone.Back();
            s.Tap("Label", AppResources.Change_wallpaper);
            s.Tap("Label", AppResources.Select_image);
            // The saved 1.5 times this pinch of 2 gives the x3 asserted next.
            s.Screen = s.Phone.Pinch(TestPhone.Find(s.Screen, "Image", file), 2);
            Assert.Contains(file + " (zoomed x3)", s.Screen);

            // Restore_Default shows only when the page appears with a photo set.
            s.Screen = s.Phone.Back();
            s.Tap("Label", AppResources.Select_image);
            s.Tap("Button", AppResources.Restore_Default);
            Assert.Contains("Image: " + Stored().currentAccount.wallPaper.default_image, s.Screen);
            Assert.Null(Stored().currentAccount.wallPaper.selected_image);

            // With the photo removed, the wallpaper falls back to the gradient, as the alert and
            // the saved selectedGradient show.
            s.Tap("Button", AppResources.Delete_image);
            Assert.Contains(Alert(AppResources.Change_wallpaper, AppResources.Changed_to_Gradation), s.Screen);
            s.Answer("OK");
            Assert.True(Stored().currentAccount.wallPaper.selectedGradient);
        }

        [Fact]
        public async Task AnotherPhoneRegistersWithTheShownQrCodeAndPassword()
        {
            using var s = new AppSession();
            Open(s, Hanako, AppResources.Add_Device);
            // The initial password is the element right after its label.
            Assert.Contains("Label: " + AppResources.Initial_password + "\n[6] Label: 1234\n", s.Screen);
            // The QR image is read from the page object itself, because the screen text does not
            // carry its pixels.
            var page = ((NavigationPage)Application.Current.MainPage).CurrentPage;
            using var png = await ((StreamImageSource)page.FindByName<Image>("QRImage").Source).Stream(CancellationToken.None);
            using var bitmap = SKBitmap.Decode(png);
            // Each SKColor pixel becomes three bytes in R, G, B order. This gives the RGB24
            // layout, width × height × 3 bytes, that RGBLuminanceSource is told to expect.
            var rgb = bitmap.Pixels.SelectMany(p => new[] { p.Red, p.Green, p.Blue }).ToArray();
            // Text is the registration data encoded in the shown QR code.
            var text = new ZXing.BarcodeReaderGeneric().Decode(new ZXing.RGBLuminanceSource(rgb, bitmap.Width, bitmap.Height, ZXing.RGBLuminanceSource.BitmapFormat.RGB24)).Text;

            // A second, fresh phone logs in with the decoded text, the shown password and a
            // relation.
            var phone = TestPhone.Fresh();
            var screen = phone.Start();
            screen = phone.Tap(TestPhone.Find(screen, "Button", AppResources.Login));
            screen = phone.Type(TestPhone.Find(screen, "Entry", "QR code"), text);
            screen = phone.Type(TestPhone.Find(screen, "Entry", AppResources.Input_Initial_Password), "1234");
            screen = phone.Pick(TestPhone.Find(screen, "Picker", ""), "父");
            Assert.StartsWith("# HomePage", phone.Tap(TestPhone.Find(screen, "Button", AppResources.Regist)));
            // The server now counts two devices for the account: this phone and the new one.
            Assert.Equal(2, s.Store.DeviceCount("u1234567"));
        }

        [Fact]
        public void AnotherPhoneRefusedByTheServerClosesThePage()
        {
            using var s = new AppSession();
            // With room for one device, already used by this phone, the server refuses to add
            // another.
            s.Store.FindAccount("u1234567").max_device_count = 1;
            Open(s, Hanako, AppResources.Add_Device);
            Assert.StartsWith("# AccountManagementMenuPage", s.Screen);
            // The alert carries the server's own message.
            Assert.Contains(Alert(AppResources.Failed_to_Add_Device, "登録できる端末の数を超えています"), s.Screen);
        }

        [Fact]
        public void DeviceDetailsShowTheMaskedIdThePasswordChangeAndTheServersCounts()
        {
            using var s = new AppSession();
            s.Store.FindAccount("u1234567").max_device_count = 5;
            var config = AppConfig.getInstance();
            var id = config.device_id;
            Open(s, Hanako, AppResources.Device_info);
            // The first half of the device id is masked. An 8-character id "abcd1234" shows as
            // "****1234"; a 9-character one gets 4 stars and its last 5 characters.
            Assert.Contains(new string('*', id.Length / 2) + id.Substring(id.Length / 2), s.Screen);
            Assert.Contains("Label: " + config.serverDic2[s.Store.BaseAddress].last_password_change, s.Screen);
            // The count is the element right after its label. Only this phone is registered,
            // against the maximum of 5 set above.
            Assert.Contains("Label: " + AppResources.DeviceCount + "\n[9] Label: 1\n", s.Screen);
            Assert.Contains("Label: " + AppResources.MaxDeviceCount + "\n[11] Label: 5\n", s.Screen);
        }

        [Fact]
        public void DeletingAccountsLeadsToAccountManagementThenToLogin()
        {
            using var s = new AppSession();
            s.Tap("Image", "setting_icon");
            s.Tap("Label", AppResources.Login);
            // A second account is registered first, so that deleting Hanako leaves one account.
            s.Register("u7654321", "5678", "父");

            Open(s, Hanako, AppResources.Delete_account);
            s.Tap("Button", AppResources.Delete);
            Assert.Contains(Alert(AppResources.Delete_Confirmation, AppResources.Delete_account + "：" + Hanako), s.Screen);
            // Cancelling the first confirmation leaves the page and the server's device untouched.
            s.Answer(AppResources.Cancel);
            Assert.StartsWith("# AccountDeletePage", s.Screen);
            Assert.Equal(1, s.Store.DeviceCount("u1234567"));
            s.Tap("Button", AppResources.Delete);
            s.Answer("OK");
            // The second confirmation offers Cancel and OK.
            Assert.Contains(Alert(AppResources.Really_Delete, AppResources.Reissue_message) + "    buttons: Cancel | OK", s.Screen);
            s.Answer("OK");
            Assert.Contains(Alert(AppResources.Deleted, AppResources.Deleted_account + "：" + Hanako), s.Screen);
            s.Answer("OK");
            Assert.StartsWith("# AccountManagementPage", s.Screen);
            Assert.DoesNotContain(Hanako, s.Screen);
            // The server no longer counts a device for Hanako, and only u7654321 is saved.
            Assert.Equal(0, s.Store.DeviceCount("u1234567"));
            Assert.Equal(new[] { "u7654321" }, Stored().accountList.Select(a => a.uid));
            // The server is kept because Taro's account still uses it.
            Assert.Contains(s.Store.BaseAddress, AppConfig.getInstance().serverDic2.Keys);

            // After a restart the app opens on HomePage with the remaining account.
            Assert.StartsWith("# HomePage", s.Restart());
            Assert.Contains(Taro, s.Screen);
            Open(s, Taro, AppResources.Delete_account);
            s.Tap("Button", AppResources.Delete);
            // These three answers go to the first confirmation, the second confirmation and the
            // Deleted alert.
            s.Answer("OK");
            s.Answer("OK");
            s.Answer("OK");
            // With no account left, the app sends the user to the login page.
            Assert.Contains(Alert(AppResources.Go_to_login_page, AppResources.Register_account), s.Screen);
            s.Answer("OK");
            Assert.StartsWith("# LoginPage", s.Screen);
            Assert.Empty(Stored().accountList);
            // Deleting the last account also empties the saved accounts and servers, so a restart
            // lands on LoginPage.
            Assert.Empty(AppConfig.getInstance().serverDic2);
            Assert.StartsWith("# LoginPage", s.Restart());
        }

        [Fact]
        public void DeletingDropsTheDeletedAccountsServerAndNeedsTheServer()
        {
            using var s = new AppSession();
            // The same server under another address is another server to the app.
            var other = s.Store.BaseAddress.Replace("localhost", "127.0.0.1");
            s.Tap("Image", "setting_icon");
            s.Tap("Label", AppResources.Login);
            s.Tap("Button", AppResources.Login);
            // The QR code text is typed in as JSON, naming the other address, uid u7654321 and an
            // empty did.
            s.Type("Entry", "QR code", "{\"access_regserver\":{\"server_address\":\"" + other + "\",\"uid\":\"u7654321\",\"did\":\"\"}}");
            s.Type("Entry", AppResources.Input_Initial_Password, "5678");
            s.Screen = s.Phone.Pick(TestPhone.Find(s.Screen, "Picker", ""), "父");
            s.Tap("Button", AppResources.Regist);

            Open(s, Hanako, AppResources.Delete_account);
            s.Tap("Button", AppResources.Delete);
            s.Answer("OK");
            s.Answer("OK");
            s.Answer("OK");
            // Only the address the deleted account used is dropped from the saved servers; Taro's
            // address stays.
            Assert.Equal(new[] { other }, Stored().serverDic2.Keys);

            s.TapExactly("Label", Taro);
            s.Tap("Label", AppResources.Delete_account);
            // Stopping the server before the delete makes the delete request fail.
            s.Server.DisposeAsync().AsTask().Wait();
            s.Tap("Button", AppResources.Delete);
            s.Answer("OK");
            s.Answer("OK");
            // Splitting on the alert header and skipping the first part leaves one part per
            // offline alert, and there must be exactly one.
            Assert.Single(s.Screen.Split("--- Alert: " + AppResources.Internet_Offline).Skip(1));
            s.Answer("OK");
            // After the failure the app stays on the delete page and keeps the account.
            Assert.StartsWith("# AccountDeletePage", s.Screen);
            Assert.Single(Stored().accountList);
        }
    }
}
