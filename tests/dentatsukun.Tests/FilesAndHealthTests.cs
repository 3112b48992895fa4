// Issue 8: the facility's files (ArchivePage, ArchivePurposePage, FilePage) and the health records
// (HealthcarePage, HealthDetailPage), driven through the phone against the sample server.
using System;
using System.IO;
using System.Linq;
using dentatsukun.Resx;
using Xunit;

namespace dentatsukun.Tests
{
    /// <summary>
    /// Walks the facility's files list, its purpose filter and the file pages, then the health list
    /// and its entry page, all through taps in one session per test. Tests check the screen text,
    /// the store the server answers from, the files written to the cache directory, and AppConfig.
    /// Between taps they change s.Store.Data so the server returns other data or fails. Clearing
    /// registrations makes requests refused, setting health to null makes a send fail, and
    /// disposing s.Server cuts the connection. The "phone" collection keeps xUnit from running
    /// these tests in parallel with the other classes that share AppConfig.
    /// </summary>
    [Collection("phone")]
    public class FilesAndHealthTests
    {
        /// <summary>
        /// Downloads are written to this folder and are checked there.
        /// </summary>
        static readonly string Cache = Xamarin.Essentials.FileSystem.CacheDirectory;

        /// <summary>
        /// The bytes the server serves for a file name, used to check downloaded copies.
        /// </summary>
        static byte[] ServerFile(AppSession s, string name) => File.ReadAllBytes(Path.Combine(s.Store.FilesDir, name));

        [Fact]
        public void FilesAreListedAndFilteredByPurpose()
        {
            using var s = new AppSession();
            // The list is built with one file that has no comment.
            s.Store.Data.files.Single(f => f.fid == "f2").comment = null;
            var screen = s.Tap("Label", "資料");

            Assert.StartsWith("# ArchivePage", screen);
            var photo = s.Store.Data.files.First(f => f.fid == "f1");
            Assert.Contains("Label: " + photo.update + "更新", screen);
            Assert.Contains("Label: [お知らせ]", screen);
            Assert.Contains("Image: dentatsukun.img.image.png", screen);
            Assert.Contains("Label: 砂場で遊びました。", screen);
            // Counting the lines that end in "Label: 1" counts the unread badges.
            Assert.Equal(3, screen.Split('\n').Count(l => l.EndsWith("Label: 1")));   // f3 is read already

            screen = s.Tap("Button", AppResources.Narrow_down);
            Assert.StartsWith("# ArchivePurposePage", screen);
            Assert.Contains("Label: お知らせ", screen);
            screen = s.Tap("Label", "献立");
            Assert.StartsWith("# ArchivePage", screen);
            Assert.Contains("今月の献立表", screen);
            Assert.DoesNotContain("園内の写真", screen);
            // Picking 献立 stores its purpose code u2 in AppConfig, so the filter stays in place
            // when the list is shown again.
            Assert.Equal("u2", AppConfig.getInstance().selectedPurposeStr);

            s.Tap("Button", AppResources.Narrow_down);
            // Cancel on the purpose page leaves the filter as it was.
            screen = s.Tap("Button", AppResources.Cancel);
            Assert.DoesNotContain("園内の写真", screen);

            // Show all clears the stored purpose, and coming back from a file page keeps the full
            // list.
            s.Tap("Button", AppResources.Show_all);
            Assert.Null(AppConfig.getInstance().selectedPurposeStr);
            s.Tap("Label", "持ち物リスト");
            screen = s.Screen = s.Phone.Back();
            Assert.Contains("園内の写真", screen);
            Assert.Contains("今月の献立表", screen);

            // Once every u2 file is gone, the 献立 filter shows the no-data label.
            s.Store.Data.files.RemoveAll(f => f.purpose == "u2");
            s.Tap("Button", AppResources.Narrow_down);
            screen = s.Tap("Label", "献立");
            Assert.Contains("Label: " + AppResources.No_data, screen);
        }

        [Fact]
        public void AFailedFetchLeavesNoOldRowsAndNoErrorBehind()
        {
            using var s = new AppSession();
            s.Tap("Label", "資料");
            s.Store.Data.select_options.Remove("archive");
            s.Tap("Button", AppResources.Narrow_down);
            // The server's log list gets no entry from the purpose page, even though the archive
            // options are missing.
            Assert.DoesNotContain(s.Store.Data.logs, log => log.detail.Contains("ArchivePurposePage.OnAppearing"));
            s.Tap("Button", AppResources.Cancel);

            // A refused fetch shows its alert and then an empty list, and the rows from the
            // earlier fetch are gone.
            s.Store.Data.registrations.Clear();
            s.Tap("Button", AppResources.Show_all);
            Assert.Contains(AppResources.Cant_display_list, s.Screen);
            s.Answer("OK");
            Assert.DoesNotContain("園内の写真", s.Screen);
            Assert.Contains("Label: " + AppResources.No_data, s.Screen);
        }

        [Fact]
        public void AFileIsShownOpenedSharedAndPagedThrough()
        {
            using var s = new AppSession();
            s.Tap("Label", "資料");

            var screen = s.Tap("Label", "園内の写真");
            Assert.StartsWith("# FilePage", screen);
            Assert.Contains("Label: photo.png", screen);
            Assert.Contains("Label: 砂場で遊びました。", screen);
            // The image shown is as large as the file the server holds.
            Assert.Contains($"Image: image, {ServerFile(s, "photo.png").Length} bytes", screen);
            Assert.Contains(s.Store.Data.files.First(f => f.fid == "f1").update + "更新", screen);

            screen = s.Tap("Label", "今月の献立");
            Assert.Contains("Label: menu.pdf", screen);
            var pdf = Path.Combine(Cache, "menu.pdf");
            // The preview downloads the PDF into the cache under its file name and opens it there.
            Assert.Contains("[open file] " + pdf, TestPhone.Printed(() => s.Tap("Button", AppResources.PDF_preview)));
            Assert.Equal(ServerFile(s, "menu.pdf"), File.ReadAllBytes(pdf));
            // Get data shares the same cached path.
            Assert.Contains("[share] menu.pdf: " + pdf, TestPhone.Printed(() => s.Tap("Button", AppResources.Get_data)));

            s.Tap("Label", "行事予定");
            // Tap matches part of a label, so "持ち物リス" opens 持ち物リスト, a text file with no preview
            // button.
            screen = s.Tap("Label", "持ち物リス");
            Assert.Contains("Label: list.txt", screen);
            Assert.DoesNotContain(AppResources.PDF_preview, screen);
            screen = s.Tap("Label", "行事予定");
            Assert.Contains("Label: schedule.pdf", screen);
        }

        [Fact]
        public void APdfIsDownloadedAgainOnlyWhenTheServersDateIsNewer()
        {
            using var s = new AppSession();
            s.Tap("Label", "資料");
            s.Tap("Label", "今月の献立");
            s.Tap("Button", AppResources.PDF_preview);
            var pdf = Path.Combine(Cache, "menu.pdf");
            // One byte written over the cached copy shows whether a later preview downloads the
            // file again.
            File.WriteAllBytes(pdf, new byte[] { 1 });

            s.Tap("Button", AppResources.PDF_preview);
            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(pdf));

            // An update time one hour ahead makes the server's copy newer than the cached one.
            s.Store.Data.files.First(f => f.fid == "f2").update = DateTime.Now.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss");
            // Reopening the page picks up the new update time from the list.
            s.Screen = s.Phone.Back();
            s.Tap("Label", "今月の献立");
            s.Tap("Button", AppResources.PDF_preview);
            Assert.Equal(ServerFile(s, "menu.pdf"), File.ReadAllBytes(pdf));

            // With the server out of reach the cached copy is kept and opened, and a file never
            // fetched is not shared but reported.
            s.Server.DisposeAsync().AsTask().Wait();
            File.WriteAllBytes(pdf, new byte[] { 1 });
            Assert.Contains("[open file] " + pdf, TestPhone.Printed(() => s.Tap("Button", AppResources.PDF_preview)));
            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(pdf));
            File.Delete(pdf);
            // With the cached copy deleted and the server gone, Get data can only report a
            // download error.
            Assert.Contains("--- Alert: " + AppResources.Download_error, s.Tap("Button", AppResources.Get_data));
        }

        [Fact]
        public void AFileNameOutsideTheCacheFolderIsRefused()
        {
            using var s = new AppSession();
            // A name starting with ../ would place the download one folder above the cache.
            s.Store.Data.files.First(f => f.fid == "f2").file_name = "../menu.pdf";
            s.Tap("Label", "資料");
            s.Tap("Label", "今月の献立");

            var screen = s.Tap("Button", AppResources.Get_data);
            // A first "Error" alert comes before the download error, and nothing is written above
            // the cache.
            Assert.Contains("--- Alert: Error", screen);
            screen = s.Answer("Ok");
            Assert.Contains("--- Alert: " + AppResources.Download_error, screen);
            Assert.False(File.Exists(Path.Combine(Cache, "..", "menu.pdf")));
        }

        [Fact]
        public void MarkingAllFilesReadClearsTheBadges()
        {
            using var s = new AppSession();
            s.Tap("Label", "資料");

            s.Tap("Button", AppResources.Mark_Read);
            Assert.Contains(AppResources.Confirm_Mark_Read, s.Screen);
            s.Answer(AppResources.Cancel);
            // After Cancel the user's uid is still missing from the read list.
            Assert.DoesNotContain("u1234567", s.Store.Data.files.First(f => f.fid == "f1").read);

            s.Tap("Button", AppResources.Mark_Read);
            var screen = s.Answer("OK");
            Assert.Contains(AppResources.Success_to_update, screen);
            screen = s.Answer("OK");
            Assert.StartsWith("# ArchivePage", screen);
            // After marking all files read, no row shows an unread badge, and every file's read
            // list holds the uid.
            Assert.DoesNotContain("Label: 1\n", screen);
            Assert.All(s.Store.Data.files, f => Assert.Contains("u1234567", f.read));
        }

        [Fact]
        public void AHealthReportIsRecordedAndHeadsTheList()
        {
            using var s = new AppSession();
            var screen = s.Tap("Label", "体調管理");
            Assert.StartsWith("# HealthcarePage", screen);
            Assert.Contains("Label: 36.5", screen);

            screen = s.Tap("Button", AppResources.Enter_health);
            Assert.StartsWith("# HealthDetailPage", screen);
            // Sending untouched input asks first, and Cancel stores nothing, so the one sample
            // record stays alone.
            s.Tap("Button", AppResources.Regist);
            Assert.Contains(AppResources.Send_as_is, s.Screen);
            s.Answer(AppResources.Cancel);
            Assert.Single(s.Store.Data.health);
            // The temperature pickers go from 6 and 0 to 7 and 2, which is sent as 37.2.
            s.Screen = s.Phone.Pick(TestPhone.Find(screen, "Picker", "= 6"), "7");
            s.Screen = s.Phone.Pick(TestPhone.Find(s.Screen, "Picker", "= 0"), "2");
            // Tapping せき's label checks it. 頭痛's box is the element just before its label and is
            // toggled directly, and together the two give conditions "13".
            s.Tap("Label", "せき");
            s.Screen = s.Phone.Toggle(TestPhone.Find(s.Screen, "Label", "頭痛") - 1);
            s.Type("Editor", "", "のどが痛い");
            screen = s.Tap("Button", AppResources.Regist);
            Assert.Contains("--- Alert: " + AppResources.Registration_complete, screen);
            Assert.Contains(AppResources.Registered_your_health, screen);

            screen = s.Answer("OK");
            var added = s.Store.Data.health.Single(h => h.hid != "h1");
            Assert.Equal((37.2, "13", "のどが痛い"), (added.temperature, added.conditions, added.detail));
            Assert.StartsWith("# HealthcarePage", screen);
            // The new record's time comes first, 37.2 is on the next line, and 36.5 follows
            // further down, so the newest record heads the list.
            Assert.Matches($@"Label: {added.regist_time}\n[^\n]*Label: 37.2\n(?s:.*)Label: 36.5", screen);

            // Confirming an untouched form stores the default temperature, 36.0.
            s.Tap("Button", AppResources.Enter_health);
            s.Tap("Button", AppResources.Regist);
            s.Answer("OK");
            Assert.Contains(AppResources.Registration_complete, s.Screen);
            Assert.Contains(s.Store.Data.health, h => h.temperature == 36.0);
        }

        [Fact]
        public void APastRecordIsCorrectedInPlace()
        {
            using var s = new AppSession();
            s.Tap("Label", "体調管理");

            // Tapping a record opens it with its checkbox and detail already filled in.
            var screen = s.Tap("Label", "36.5");
            Assert.StartsWith("# HealthDetailPage", screen);
            Assert.Contains("CheckBox: checked", screen);
            Assert.Contains("Editor: 少しせき", screen);
            s.Screen = s.Phone.Pick(TestPhone.Find(screen, "Picker", "= 6"), "7");
            // The server fails on the first send; the button still takes the next tap.
            var health = s.Store.Data.health;
            s.Store.Data.health = null;
            s.Tap("Button", AppResources.Update);
            s.Store.Data.health = health;
            s.Tap("Button", AppResources.Update);
            screen = s.Answer("OK");

            Assert.Contains("Label: 37.5", screen);
            var record = Assert.Single(s.Store.Data.health);
            // The record keeps hid h1, and there is still only one, now at 37.5.
            Assert.Equal(("h1", 37.5, "1", "少しせき"), (record.hid, record.temperature, record.conditions, record.detail));
        }

        [Fact]
        public void HealthRecordsAreShownTenAPage()
        {
            using var s = new AppSession();
            // Ten records dated 2099 sort ahead of h1, so the list has eleven entries and two
            // pages of ten.
            for (int i = 10; i < 20; i++)
                s.Store.Data.health.Add(new Server.Health { hid = "x" + i, uid = "u1234567", temperature = 36.0, conditions = "", detail = "", regist_time = $"2099-01-{i} 07:00:00" });

            var screen = s.Tap("Label", "体調管理");
            Assert.Contains(AppResources.Pages + "：1／2", screen);
            Assert.DoesNotContain("36.5", screen);
            screen = s.Tap("Label", AppResources.Next);
            Assert.Contains(AppResources.Pages + "：2／2", screen);
            Assert.Contains("Label: 36.5", screen);
            // The second page holds only the older h1.
            Assert.DoesNotContain("2099", screen);

            // A refused list request shows the server's message, then the empty list.
            s.Screen = s.Phone.Back();
            s.Store.Data.registrations.Clear();
            // The refused request shows its alert first, and OK leaves the no-data label.
            Assert.Contains("--- Alert: " + AppResources.Cant_display_list, s.Tap("Label", "体調管理"));
            Assert.Contains("Label: " + AppResources.No_data, s.Answer("OK"));
        }
    }
}
