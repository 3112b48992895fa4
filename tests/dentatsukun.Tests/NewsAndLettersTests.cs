// Issue 6: reading the news, reading and answering a letter, marking all letters read, each as
// the user does it on the phone against the in-process server with the README's sample data.
// Issue 15: the news, letters and files lists keep their page number with the items they show.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using dentatsukun.Resx;
using Xunit;

namespace dentatsukun.Tests
{
    /// <summary>
    /// Same "phone" collection, for the same shared app state.
    /// </summary>
    [Collection("phone")]
    public class NewsAndLettersTests
    {
        [Fact]
        public void ReadTheNewsPageByPageOpenOneMoveToItsNeighbourAndFollowItsLink()
        {
            using var s = new AppSession();
            s.Tap("Image", "news_icon_outline");
            Assert.StartsWith("# NotesListPage", s.Screen);
            // The label uses full-width "：" and "／". The sample notes fill two pages.
            Assert.Contains(AppResources.Pages + "：1／2", s.Screen);
            // Without the single-line flag . does not match a newline, so each .* stays on one
            // line. The four labels must therefore be on consecutive lines.
            Assert.Matches(@"Label: i\n.*Label: 園庭開放\n.*Label: " + s.Store.Data.notes[2].date + @"\n.*Label: 土曜日に園庭を開放します。\n", s.Screen);
            // 写真販売 only appears on page 2.
            Assert.DoesNotContain("写真販売", s.Screen);

            s.Tap("Label", AppResources.Next);
            Assert.Contains(AppResources.Pages + "：2／2", s.Screen);
            Assert.Contains("写真販売", s.Screen);
            s.Tap("Label", AppResources.Prev);

            s.Tap("Label", "園庭開放");
            Assert.StartsWith("# NoteDetailPage", s.Screen);
            Assert.Contains("WebView: 土曜日に園庭を開放します。", s.Screen);
            // The link in the note body opens the browser, and the server records a click for n3
            // by this account.
            Assert.Contains("[browser] " + s.Store.BaseAddress + "/", TestPhone.Printed(() => s.Tap("Label", "詳しく")));
            Assert.Contains(s.Store.Data.clicks, c => c.func == "notes" && c.note_id == "n3" && c.uid == "u1234567");

            // The neighbouring note's title is shortened with ".." in the header. Swiping right on
            // the full title goes back to the previous note.
            s.Tap("Label", "持ち物のお..");
            Assert.Contains("WebView: 着替えを一組お持ちください。", s.Screen);
            s.Screen = s.Phone.Swipe(TestPhone.Find(s.Screen, "Label", "持ち物のお願い"), "right");
            Assert.Contains("WebView: 土曜日に園庭を開放します。", s.Screen);
        }

        [Fact]
        public void WithNoNotesTheNewsListSaysNoData()
        {
            using var s = new AppSession();
            // With no notes on the server, the list shows No_data instead of items.
            s.Store.Data.notes.Clear();
            s.Tap("Image", "news_icon_outline");
            Assert.Contains(AppResources.No_data, s.Screen);
        }

        [Fact]
        public void ItemsWithNoBodyOrABodyOfManyLineBreaksAreListed()
        {
            using var s = new AppSession();
            // A null body and a body made mostly of line breaks must not break the lists. The
            // letters list joins the broken lines into a single label.
            s.Store.Data.notes.Single(n => n.note_id == "n1").body = null;
            s.Store.Data.letters.Single(l => l.letter_id == "l2").body = "懇談会に\n\n\n\n\n\n\n\n\n\n\n\n\n\n\n\n出席されますか。";
            s.Store.Data.letters.Single(l => l.letter_id == "l3").body = null;
            s.Tap("Image", "news_icon_outline");
            Assert.Contains("Label: 今月の予定", s.Screen);

            s.Screen = s.Phone.Back();
            s.Tap("Label", "おたより");
            Assert.Contains("Label: 懇談会に出席されますか。\n", s.Screen);
            Assert.Contains("Label: 参加したい行事", s.Screen);
        }

        [Fact]
        public void ReadALetterAndAnswerIt()
        {
            using var s = new AppSession();
            var letter = s.Store.Data.letters.Single(l => l.letter_id == "l1");
            letter.body += "<a href='" + s.Store.BaseAddress + "/'>詳しく</a>";
            s.Tap("Label", "おたより");
            Assert.Equal("func_letter", AppConfig.getInstance().funcParams["code"]);
            // The row shows a marker, the title, the body cut off with "..." and a count of 1.
            Assert.Matches(@"Label: \*\n.*Label: 遠足のお知らせ\n.*Label: 来週の遠足についてご質問があれば返信して\.\.\.\n.*Label: 1\n", s.Screen);

            s.Tap("Label", "遠足のお知らせ");
            Assert.Contains("WebView: 来週の遠足について / ご質問があれば返信してください。", s.Screen);
            Assert.Contains("雨天の場合は延期します。", s.Screen);
            s.Tap("Button", AppResources.Reply_to_this);
            s.Tap("Button", AppResources.Send);
            // An empty reply gets the Blank alert and is not sent. The letter keeps the single
            // reply it started with.
            Assert.Contains("--- Alert: " + AppResources.Blank + "\n    " + AppResources.Resend_after_entering, s.Screen);
            s.Answer("OK");
            Assert.Single(letter.replies);

            s.Type("Editor", "", "雨具は要りますか");
            s.Tap("Button", AppResources.Send);
            Assert.Contains("--- Alert: " + AppResources.Send_completely + "\n    " + AppResources.Sent_message, s.Screen);
            s.Answer("OK");
            Assert.Contains("Label: 雨具は要りますか", s.Screen);
            // The sent reply is stored as type 1 with the typed text, and opening the letter
            // marked it read.
            Assert.Contains(letter.replies, r => r.uid == "u1234567" && r.type == 1 && r.body == "雨具は要りますか");
            Assert.Contains("u1234567", letter.read);
            Assert.Equal("[browser] " + s.Store.BaseAddress + "/", TestPhone.Printed(() => s.Tap("Link", "詳しく")).Trim());

            s.Screen = s.Phone.Back();
            Assert.Matches(@"Label: 遠足のお知らせ\n.*Label: 来週の遠足についてご質問があれば返信して\.\.\.\n.*Label: 11月", s.Screen);
        }

        [Fact]
        public void AChoiceLetterSendsTheChosenKeysAndShowsTheReply()
        {
            using var s = new AppSession();
            s.Tap("Label", "おたより");
            s.Tap("Label", "遠足のお知らせ");
            // The header label of the neighbouring letter moves from l1 to l2, which is a choice
            // letter with no free reply.
            s.Tap("Label", "懇談会の出..");
            Assert.Contains(AppResources.Select_from_the_following, s.Screen);
            Assert.DoesNotContain(AppResources.Reply_to_this, s.Screen);

            s.Tap("Button", AppResources.Send);
            Assert.Contains("--- Alert: " + AppResources.Blank, s.Screen);
            s.Answer("OK");
            // Tapping 欠席 after 出席 leaves only 欠席 chosen. The body is its key followed by a
            // newline, "2\n".
            s.Tap("Button", "出席");
            s.Tap("Button", "欠席");
            s.Tap("Button", AppResources.Send);
            s.Answer("OK");
            Assert.Equal("2\n", s.Store.Data.letters.Single(l => l.letter_id == "l2").replies.Single().body);
            Assert.Matches(@"\n\[\d+\]\* Label: 2  \(swipe\)\n", s.Screen);

            s.Tap("Label", "参加したい..");
            // Here both choices stay chosen, so the body holds keys 1 and 3, each ending in a
            // newline.
            s.Tap("Button", "運動会");
            s.Tap("Button", "遠足");
            s.Tap("Button", AppResources.Send);
            s.Answer("OK");
            Assert.Equal("1\n3\n", s.Store.Data.letters.Single(l => l.letter_id == "l3").replies.Single().body);
            Assert.Contains("Label: 1 / 3", s.Screen);
        }

        [Fact]
        public void MarkAllLettersReadAfterConfirming()
        {
            using var s = new AppSession();
            var config = AppConfig.getInstance();
            // The account badge starts at 6, with 3 of it from letters.
            Assert.Equal("6", config.currentAccount.badge_num);
            s.Tap("Label", "おたより");
            s.Tap("Button", AppResources.Mark_Read);
            Assert.Contains("--- Alert: " + AppResources.Mark_Read + "\n    " + AppResources.Confirm_Mark_Read, s.Screen);
            // Cancel leaves the server unchanged: only one letter is read by this account.
            s.Answer(AppResources.Cancel);
            Assert.Equal(1, s.Store.Data.letters.Count(l => l.read.Contains("u1234567")));

            s.Tap("Button", AppResources.Mark_Read);
            s.Answer("OK");
            Assert.Contains("--- Alert: " + AppResources.Update + "\n    " + AppResources.Success_to_update, s.Screen);
            s.Answer("OK");
            Assert.All(s.Store.Data.letters, l => Assert.Contains("u1234567", l.read));
            Assert.DoesNotMatch(@"\n\[\d+\]\* Label: 1\n", s.Screen);

            s.Screen = s.Phone.Back();
            // After marking all read, the letters badge is gone from Home, and the account total
            // drops from 6 to 3.
            Assert.DoesNotMatch(@"おたより\n\[\d+\]\* Label: \d+\n", s.Screen);
            Assert.Equal("3", config.currentAccount.badge_num);

            // A refused list request shows the server's message, then says the list can't be shown.
            s.Store.Data.registrations.Clear();
            Assert.Contains("--- Alert: 最近のおたよりを表示できません", s.Tap("Label", "おたより"));
            Assert.Contains("Label: " + AppResources.Cant_display_list, s.Answer("OK"));
        }

        [Fact]
        public void EveryListShowsThePageNumberOfItsItemsAfterReturningMarkingReadAndNarrowing()
        {
            using var s = new AppSession();
            // Eight extra letters and files make those lists span two pages. Their old dates put
            // them on the second page.
            for (int i = 0; i < 8; i++)
            {
                s.Store.Data.letters.Add(new Server.Letter { letter_id = "x" + i, title = "x" + i, body = "", modified = "2000-01-1" + i });
                s.Store.Data.files.Add(new Server.FileItem { fid = "x" + i, jname = "x" + i, file_name = "list.txt", update = "2000-01-1" + i, purpose = "u1" });
            }
            // Shows checks the page label and one item on the same screen.
            void Shows(int page, int pages, string item)
            {
                Assert.Contains(AppResources.Pages + "：" + page + "／" + pages, s.Screen);
                Assert.Contains(item, s.Screen);
            }
            // MarkAllRead confirms and then dismisses the success alert.
            void MarkAllRead()
            {
                s.Tap("Button", AppResources.Mark_Read);
                s.Answer("OK");
                s.Answer("OK");
            }

            s.Tap("Image", "news_icon_outline");
            s.Tap("Label", AppResources.Next);
            s.Tap("Label", "写真販売");
            s.Screen = s.Phone.Back();
            // Returning from the detail page keeps the list on page 2.
            Shows(2, 2, "写真販売");

            s.Screen = s.Phone.Back();
            s.Tap("Label", "おたより");
            s.Tap("Label", AppResources.Next);
            s.Tap("Label", "x0");
            s.Screen = s.Phone.Back();
            Shows(2, 2, "x0");
            // Marking all read reloads the list at page 1.
            MarkAllRead();
            Shows(1, 2, "遠足のお知らせ");

            s.Screen = s.Phone.Back();
            s.Tap("Label", "資料");
            s.Tap("Label", AppResources.Next);
            // Narrowing to 献立 leaves a single page.
            s.Tap("Button", AppResources.Narrow_down);
            s.Tap("Label", "献立");
            Shows(1, 1, "今月の献立表");
            MarkAllRead();
            // Next reaches page 2 of the full list here, so marking read has dropped the
            // narrowing.
            s.Tap("Label", AppResources.Next);
            Shows(2, 2, "x0");
            MarkAllRead();
            Shows(1, 2, "園内の写真");
        }
    }
}
