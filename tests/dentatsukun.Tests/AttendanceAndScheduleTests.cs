// Attendance reports (AttendancePage) and the month's schedule (SchedulePage, ScheduleDetailPage)
// as the user runs them on the stand-in phone, against the sample server's data.
using System;
using System.IO;
using System.Linq;
using dentatsukun.Resx;
using Xamarin.Essentials;
using Xunit;

namespace dentatsukun.Tests
{
    /// <summary>
    /// Drives the attendance and schedule screens through one session per test by tapping, picking
    /// and typing the texts each screen lists. Each test then checks the screen text that comes
    /// back and the store the server answers from. Report starts from Home and then uses TapDay and
    /// Pick, so Home must be the current screen when it is called. The "phone" collection keeps
    /// xUnit from running these tests in parallel with the other classes that share AppConfig's
    /// single instance. TestPhone.ResetConfig reloads that instance from storage, so a test can
    /// check what was saved.
    /// </summary>
    [Collection("phone")]
    public class AttendanceAndScheduleTests
    {
        /// <summary>
        /// The current month as yyyy-MM, the prefix of the schedule's dates and of the cached PDF's
        /// name.
        /// </summary>
        static readonly string Ym = DateTime.Today.ToString("yyyy-MM");

        // The first day of next month that the server has open, or closed: a one-digit day, in the
        // form the calendar and Home's saved lists write without a leading zero.
        static DateTime Day(AppSession s, bool closed) =>
            Enumerable.Range(0, 60).Select(i => DateTime.Today.AddDays(1 - DateTime.Today.Day).AddMonths(1).AddDays(i)).First(d => s.Store.Closed(d) == closed);

        // Moves the calendar from the shown month to the day's month with the header's arrows and taps the day.
        static void TapDay(AppSession s, DateTime shown, DateTime day)
        {
            // The loop runs once for each month between the two: a calendar showing November and a
            // day in January of the next year gives 1*12 + 1 - 11 = 2 taps on "→". A negative
            // difference taps "←", and i steps toward zero by its sign.
            for (int i = (day.Year - shown.Year) * 12 + day.Month - shown.Month; i != 0; i -= Math.Sign(i)) s.Tap("Label", i > 0 ? "→" : "←");
            // Exact matching keeps day 1 from landing on 10 to 19 or 31, whose labels also contain
            // the digit.
            s.TapExactly("Button", day.Day.ToString());
        }

        /// <summary>
        /// A picker is found by its bracketed title, so group "出欠" looks for "（出欠）". The choice is
        /// then picked by its label, and the screen that comes back becomes s.Screen.
        /// </summary>
        static void Pick(AppSession s, string group, string label) => s.Screen = s.Phone.Pick(TestPhone.Find(s.Screen, "Picker", "（" + group + "）"), label);

        // From Home: opens the attendance page, taps the day, picks attendance and reason and sends them.
        static void Report(AppSession s, DateTime day, string attendance, string reason, string other = null)
        {
            s.TapExactly("Label", "出欠連絡");
            // The attendance calendar opens on today's month, so the arrows are counted from
            // DateTime.Today.
            TapDay(s, DateTime.Today, day);
            Pick(s, "出欠", attendance);
            Pick(s, "理由", reason);
            // The free-text editor is found by its placeholder and is filled only when a reason of
            // the user's own is given.
            if (other != null) s.Type("Editor", AppResources.Enter_above_reason_here, other);
            s.Tap("Button", AppResources.Send);
        }

        [Fact]
        public void AReportIsSentMarkedSavedAndUpdatedWhenSentAgain()
        {
            using var s = new AppSession();
            var day = Day(s, false);

            Report(s, day, "欠席", "体調不良", "熱があります");

            Assert.Contains(AppResources.Send_completely, s.Screen);
            Assert.Contains(AppResources.Submitted_attendance_data, s.Screen);
            var sent = Assert.Single(s.Store.Data.attendance);
            // The labels reach the server as codes: 欠席 becomes a2, 体調不良 becomes e2, and the date
            // is sent as zero-padded yyyy-MM-dd.
            Assert.Equal(("u1234567", day.ToString("yyyy-MM-dd"), "a2", "e2", "熱があります"), (sent.uid, sent.date, sent.attendance, sent.reason, sent.reason_other));
            s.Answer("OK");
            // Once the alert is closed, the calendar colours the reported day's button, and a
            // closed day is shown in #FFFF0000.
            Assert.Matches($@"\* Button: {day.Day} \[#", s.Screen);
            Assert.Contains($"* Button: {Day(s, true).Day} [#FFFF0000]", s.Screen);
            // Changing the pick on a day that was already sent turns the send button into Update.
            Pick(s, "出欠", "早退");
            s.TapExactly("Button", AppResources.Update);
            Assert.Contains(AppResources.Update_complete, s.Screen);
            s.Answer("OK");

            // The shown month already equals the day's month, so no arrow is tapped and only the
            // day is reloaded.
            TapDay(s, day, day);
            Assert.Contains("（出欠） = 早退", s.Screen);
            Pick(s, "出欠", "遅刻");
            s.Tap("Button", AppResources.Change);

            Assert.Contains(AppResources.Update_complete, s.Screen);
            Assert.Contains(AppResources.Updated_attendance_data, s.Screen);
            // An update replaces the one record: 遅刻 is stored as a3, and there is still a single
            // entry.
            Assert.Equal("a3", Assert.Single(s.Store.Data.attendance).attendance);
            s.Answer("OK");
            // Going to the news page and coming back rebuilds the attendance page from the server,
            // which now holds 遅刻.
            s.Tap("Image", "news_icon_outline");
            s.Screen = s.Phone.Back();
            Assert.Contains("（出欠） = 遅刻", s.Screen);
            TestPhone.ResetConfig();
            // The saved list writes the day without a leading zero, in yyyy-MM-d form.
            Assert.Contains(day.ToString("yyyy-MM-d"), AppConfig.getInstance().datesOptionsModifiedList);
        }

        [Fact]
        public void MissingItemsUnfinishedInputAndClosedDaysSendNothing()
        {
            using var s = new AppSession();
            var day = Day(s, false);
            s.TapExactly("Label", "出欠連絡");
            TapDay(s, DateTime.Today, day);

            // With nothing picked, both missing items are listed, joined by " / ".
            s.Tap("Button", AppResources.Send);
            Assert.Contains(AppResources.Enter_Below, s.Screen);
            Assert.Contains("・" + AppResources.Attendance + " / ・" + AppResources.Reason, s.Screen);
            s.Answer("OK");
            Pick(s, "出欠", "出席");
            s.Tap("Button", AppResources.Send);
            Assert.Contains("・" + AppResources.Reason, s.Screen);
            Assert.DoesNotContain("・" + AppResources.Attendance, s.Screen);
            s.Answer("OK");

            // An unsent pick makes leaving ask first, and Cancel keeps the user on AttendancePage.
            Pick(s, "出欠", "出席");
            s.Tap("Image", "back_icon");
            Assert.Contains(AppResources.Middle_of_Input, s.Screen);
            s.Answer(AppResources.Cancel);
            Assert.StartsWith("# AttendancePage", s.Screen);
            // Moving to a closed day with unsent input also asks first. OK drops the input and
            // shows the holiday notice, and nothing reaches the server.
            TapDay(s, day, Day(s, true));
            Assert.Contains(AppResources.Middle_of_Input, s.Screen);
            s.Answer("OK");
            Assert.Contains(AppResources.Holiday, s.Screen);
            Assert.Contains(AppResources.This_day_is_off, s.Screen);
            Assert.Empty(s.Store.Data.attendance);
        }

        [Fact]
        public void InTagalogEachPickerOffersItsOwnJapaneseChoices()
        {
            using var s = new AppSession();
            // Only the server's language is switched to tl. The pickers keep their Japanese
            // choices, and the codes sent stay the same.
            AppConfig.getInstance().serverDic2[s.Store.BaseAddress].lang = "tl";
            var day = Day(s, false);
            Report(s, day, "欠席", "体調不良");
            // A picker left untouched shows (none) with its numbered choices.
            Assert.Contains("（送迎） = (none)  {0: バスに乗る | 1: バスに乗らない}", s.Screen);
            Assert.Contains(AppResources.Submitted_attendance_data, s.Screen);
            var sent = Assert.Single(s.Store.Data.attendance);
            Assert.Equal(("a2", "e2"), (sent.attendance, sent.reason));
        }

        [Fact]
        public void WithdrawingAReportAsksThenDeletesItItsMarkAndItsSavedDate()
        {
            using var s = new AppSession();
            var day = Day(s, false);
            Report(s, day, "出席", "通常");
            s.Answer("OK");

            // Cancelling the confirmation leaves the record on the server.
            s.Tap("Button", AppResources.DataCancel);
            Assert.Contains(AppResources.CancelConfirm, s.Screen);
            s.Answer(AppResources.Cancel);
            Assert.Single(s.Store.Data.attendance);

            s.Tap("Button", AppResources.DataCancel);
            s.Answer("OK");

            Assert.Contains(AppResources.Canceled, s.Screen);
            s.Answer("OK");
            Assert.Empty(s.Store.Data.attendance);
            // After withdrawal the day loses its mark, and the withdraw button is gone.
            Assert.DoesNotMatch($@"\* Button: {day.Day} \[#", s.Screen);
            Assert.DoesNotContain(AppResources.DataCancel, s.Screen);
            TestPhone.ResetConfig();
            Assert.DoesNotContain(day.ToString("yyyy-MM-d"), AppConfig.getInstance().datesOptionsModifiedList);
        }

        [Fact]
        public void TheScheduleListsTheMonthsEventsTheirDetailsAndOtherMonths()
        {
            using var s = new AppSession();
            s.TapExactly("Label", "行事予定");

            Assert.StartsWith("# SchedulePage", s.Screen);
            // Only this month's events are listed, and 遠足 belongs to a later month.
            Assert.All(new[] { "身体測定", "誕生会", "さくら組懇談会" }, title => Assert.Contains("Label: " + title, s.Screen));
            Assert.DoesNotContain("遠足", s.Screen);

            s.Tap("Label", "身体測定");
            Assert.StartsWith("# ScheduleDetailPage", s.Screen);
            Assert.All(new[] { Ym + "-08", "10:00", "ホール", "身体測定", "体操服でお越しください。" }, text => Assert.Contains("Label: " + text, s.Screen));
            // A title tapped on the detail page opens that event's own details.
            s.Tap("Label", "誕生会");
            Assert.Contains("Label: " + Ym + "-20", s.Screen);

            s.Screen = s.Phone.Back();
            // The previous month has no events, and two steps forward from there reach next month
            // with 遠足.
            s.Tap("Label", "＜");
            Assert.Contains("Label: " + AppResources.No_data, s.Screen);
            s.Tap("Label", "＞");
            s.Tap("Label", "＞");
            Assert.Contains("Label: 遠足", s.Screen);

            // Refused by the server: after its alert the month and the links to others show all the same.
            s.Screen = s.Phone.Back();
            // With no registrations left the server refuses the request, which brings up the
            // alert.
            s.Store.Data.registrations.Clear();
            s.TapExactly("Label", "行事予定");
            s.Answer("OK");
            Assert.Contains("Label: " + AppResources.Next_month + " ＞", s.Screen);
        }

        [Fact]
        public void TheMonthsPdfIsDownloadedIntoTheCacheAndHandedToTheFileViewer()
        {
            using var s = new AppSession();
            s.TapExactly("Label", "行事予定");
            // Printed captures the console output, where opening a file is logged as "[open
            // file]".
            var output = TestPhone.Printed(() => s.Tap("Image", "pdf.png"));

            var path = Path.Combine(FileSystem.CacheDirectory, Ym + "schedule.pdf");
            Assert.Contains("[open file] " + path, output);
            // The cached copy must match, byte for byte, the file whose fid the server lists for
            // this month's schedule PDF.
            var pdf = s.Store.Data.files.Single(f => f.fid == s.Store.Data.schedule_pdfs[Ym]);
            Assert.Equal(File.ReadAllBytes(Path.Combine(s.Store.FilesDir, pdf.file_name)), File.ReadAllBytes(path));
        }
    }
}
