/*
 * Shows one schedule entry at a time and lets the user step to the entry before or after it by
 * swiping or by tapping the previous and next panels. The constructor copies the passed collection
 * into a dictionary keyed by position, finds the position of the chosen entry, and calls
 * setScheduleView. That method fills the labels from the entry at scheduleId and hides whichever
 * neighbour panel has no entry. Swipe and tap handlers only move scheduleId by one within the
 * dictionary's bounds and then redraw. Header icon handlers share the isMenuTapped flag so that
 * one navigation runs at a time, and errors go through LogMessage, where a null result brings up
 * an offline alert.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dentatsukun.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScheduleDetailPage : TemplatePage.CommonTemplatePage
    {
        /// <summary>
        /// Shared singleton that supplies the current account for the header and for error logging,
        /// and the function parameters for the page title.
        /// </summary>
        AppConfig config = AppConfig.getInstance();
        ActivityIndicator indicator = new ActivityIndicator();
        AbsoluteLayout absoluteLayout = new AbsoluteLayout();
        Models.ScheduleData scheduleData = new Models.ScheduleData();
        /// <summary>
        /// Maps positions 0 to n-1 of the list passed to the constructor to its entries; scheduleId
        /// indexes into it, so neighbours are found by adding or subtracting one.
        /// </summary>
        Dictionary<int, Models.ScheduleData> scheduleDic = new Dictionary<int, Models.ScheduleData>();
        /// <summary>
        /// Set while a header navigation is awaited so that repeated taps start no second
        /// navigation; each handler clears it in its finally block.
        /// </summary>
        private bool isMenuTapped = false;
        /// <summary>
        /// Index into scheduleDic of the entry on screen; the handlers that change it keep it
        /// between 0 and Count - 1.
        /// </summary>
        private int scheduleId;

        /// <summary>
        /// The schedule argument picks which entry of scheduleDatas is shown first; it is matched
        /// by target_date and target_time, not by reference.
        /// </summary>
        public ScheduleDetailPage(Models.ScheduleData schedule, ObservableCollection<Models.ScheduleData> scheduleDatas)
        {
            try
            {
                InitializeComponent();

                // Organisation and class go on the first header line, separated by a full-width
                // space, and the user name goes on the second.
                CurrentAccount = config.currentAccount.org_belong + "　" + config.currentAccount.class_belong + "\r\n"
                    + config.currentAccount.user_name;

                // The title and its colour are read from config.funcParams under "jname" and
                // "color"; the colour must be a hex string that Color.FromHex accepts.
                PageTitle = config.funcParams["jname"];
                PageTitleColor = Color.FromHex(config.funcParams["color"]);

                // Numbers the entries in list order and sets scheduleId for each one matching the
                // chosen entry's date and time. With duplicates the last match wins, and with no
                // match scheduleId stays 0, so the first entry is shown.
                int i = 0;
                foreach (Models.ScheduleData model in scheduleDatas)
                {
                    scheduleDic.Add(i, model);
                    if (model.target_date == schedule.target_date && model.target_time == schedule.target_time)
                    {
                        scheduleId = i;
                    }
                    i += 1;
                }
                // setScheduleView replaces this with scheduleDic[scheduleId], so the entry shown
                // is the one found by the loop above.
                scheduleData = schedule;


                // Must run after the loop, because it reads both scheduleDic and scheduleId.
                setScheduleView();

                //イベントハンドラ設定
                OnBackIconTapped = new Xamarin.Forms.Command(OnBackIcon_Tapped);
                OnNewsIconTapped = new Xamarin.Forms.Command(OnNewsIcon_Tapped);
                OnSettingIconTapped = new Xamarin.Forms.Command(OnSettingIcon_Tapped);
                OnFaqIconTapped = new Xamarin.Forms.Command(OnFaqIcon_Tapped);
                OnHeaderLogoTapped = new Xamarin.Forms.Command(OnHeaderLogo_Tapped);
            }
            catch (Exception e)
            {
                // Logging needs a signed-in uid; without one the error is dropped silently. A null
                // result from displayError is taken as no connection, and the alert is not awaited
                // because a constructor cannot await.
                if (config.currentAccount.uid != null)
                {
                    var logResult = (new LogMessage()).displayError(
                        e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:ScheduleDetailPage.constructor()]"
                        );
                    if (logResult == null)
                    {
                        DisplayAlert(dentatsukun.Resx.AppResources.Internet_Offline,
                            dentatsukun.Resx.AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }

        /// <summary>
        /// Redraws the page for scheduleId: neighbour titles, panel visibility and the entry's
        /// fields. It is async void so the catch can await the alert, and callers do not wait for
        /// it.
        /// </summary>
        private async void setScheduleView()
        {
            try
            {
                // Both panels start visible on every redraw, so a panel hidden at one end
                // reappears after moving away from it.
                NextStack.IsVisible = true;
                PrevStack.IsVisible = true;

                Models.ScheduleData prevModel = new Models.ScheduleData();
                Models.ScheduleData nextModel = new Models.ScheduleData();
                String prevTitle = "";
                String nextTitle = "";

                // A next entry exists unless scheduleId is the last index. For example, with 3
                // entries and scheduleId 2, Count equals 3, so nextTitle stays empty. With no
                // entries, Count 0 differs from 1 and looking up key 1 throws, which lands in the
                // catch below.
                if (scheduleDic.Count != scheduleId + 1)
                {
                    nextModel = scheduleDic[scheduleId + 1];
                    nextTitle = nextModel.title;
                }
                if (scheduleId == 0)
                {
                    PrevStack.IsVisible = false;
                }
                else
                {
                    prevModel = scheduleDic[scheduleId - 1];
                    prevTitle = prevModel.title;
                }

                String prevTitleView = prevTitle;
                String nextTitleView = nextTitle;
                // Titles longer than five characters are cut to five characters plus two dots to
                // fit the panels, so "Sports Day" shows as "Sport.."; a title of exactly five
                // characters is shown whole.
                if (prevTitle.Length > 5)
                {
                    prevTitleView = prevTitle.Substring(0, 5) + "..";
                }
                if (nextTitle.Length > 5)
                {
                    nextTitleView = nextTitle.Substring(0, 5) + "..";
                }
                prevTitleLabel.Text = prevTitleView;
                nextTitleLabel.Text = nextTitleView;

                // Uses the same last-index test as above and hides the next panel when no entry
                // follows.
                if (scheduleDic.Count == scheduleId + 1)
                {
                    NextStack.IsVisible = false;
                }
                
                // Takes the entry from the dictionary rather than from the constructor argument,
                // so after a swipe scheduleData follows scheduleId.
                scheduleData = scheduleDic[scheduleId];
                
                target_date.Text = scheduleData.target_date;
                target_time.Text = scheduleData.target_time;

                place.Text = scheduleData.place;
                title.Text = scheduleData.title;
                detail.Text = scheduleData.detail;
            }
            catch (Exception exception)
            {
                // Follows the same logging pattern as the constructor, but here the offline alert
                // is awaited.
                if (config.currentAccount.uid != null)
                {
                    var logResult = (new LogMessage()).displayError(
                        exception, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:ScheduleDetailPage.setScheduleView()]"
                        );
                    if (logResult == null)
                    {
                        await DisplayAlert(dentatsukun.Resx.AppResources.Internet_Offline,
                            dentatsukun.Resx.AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }

        /// <summary>
        /// ヘッダーロゴタップイベントハンドラ
        /// </summary>
        private async void OnHeaderLogo_Tapped(object sender)
        {
            // Returns at once while another header navigation is in progress.
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    //ホーム画面に戻る
                    await Navigation.PopToRootAsync();
                }
            }
            finally
            {
                // A skipped tap returned before the try, so only the tap that navigated clears
                // the flag.
                isMenuTapped = false;
            }
        }

        /// <summary>
        /// ホーム画面遷移
        /// </summary>
        private async void OnHomeIcon_Tapped(object sender)
        {
            // Uses the same guard and reset as the logo handler and pops back to the root page.
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    await Navigation.PopToRootAsync();
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        /// <summary>
        /// 戻る
        /// </summary>
        private async void OnBackIcon_Tapped(object sender)
        {
            // Goes back one page under the same flag guard.
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    await Navigation.PopAsync();
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        //「通信情報」を押した
        private async void OnNewsIcon_Tapped(object sender)
        {
            // Pushes the notes list page on top of this one under the same guard.
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    await Navigation.PushAsync(new NotesListPage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        //「困ったときは」を押した
        private async void OnFaqIcon_Tapped(object sender)
        {
            // Pushes the trouble page under the same guard.
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    await Navigation.PushAsync(new TroublePage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        /// <summary>
        /// Pushes the settings menu page, following the same flag pattern as the other header
        /// handlers.
        /// </summary>
        private async void OnSettingIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    await Navigation.PushAsync(new SettingMenuPage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        /// <summary>
        /// Swiping right shows the previous entry; at index 0 nothing changes.
        /// </summary>
        private void RightSwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            try
            {
                if (scheduleId > 0)
                {
                    scheduleId -= 1;
                    setScheduleView();
                }
            }
            catch (Exception exception)
            {
                // Unlike the constructor and setScheduleView, this handler logs without checking
                // uid first.
                var logResult = (new LogMessage()).displayError(
                         exception, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:ScheduleDetailPage.RightSwipeGestureRecognizer_Swiped()]"
                          );
                if (logResult == null)
                {
                    DisplayAlert(dentatsukun.Resx.AppResources.Internet_Offline,
                        dentatsukun.Resx.AppResources.Check_signal_status, "OK");
                }
            }
        }

        private void LeftSwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            try
            {
                // Moves forward only while an entry follows. With 4 entries and scheduleId 3, 4 >
                // 4 is false, so the swipe is ignored.
                if (scheduleDic.Count > scheduleId + 1)
                {
                    scheduleId += 1;
                    setScheduleView();
                }
            }
            catch (Exception exception)
            {
                var logResult = (new LogMessage()).displayError(
                         exception, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:DisplayLetterPage.LeftSwipeGestureRecognizer_Swiped()]"
                          );
                if (logResult == null)
                {
                    DisplayAlert(dentatsukun.Resx.AppResources.Internet_Offline,
                        dentatsukun.Resx.AppResources.Check_signal_status, "OK");
                }
            }
        }

        /// <summary>
        /// Tapping the previous panel does the same as a right swipe, with the same lower bound.
        /// </summary>
        private void PrevTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (scheduleId > 0)
                {
                    scheduleId -= 1;
                    setScheduleView();
                }
            }
            catch (Exception exception)
            {
                var logResult = (new LogMessage()).displayError(
                         exception, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:ScheduleDetailPage.RightSwipeGestureRecognizer_Swiped()]"
                          );
                if (logResult == null)
                {
                    DisplayAlert(dentatsukun.Resx.AppResources.Internet_Offline,
                        dentatsukun.Resx.AppResources.Check_signal_status, "OK");
                }
            }
        }

        /// <summary>
        /// Tapping the next panel does the same as a left swipe. The panel is already hidden at the
        /// last entry, and this bound check enforces the same limit.
        /// </summary>
        private void NextTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (scheduleDic.Count > scheduleId + 1)
                {
                    scheduleId += 1;
                    setScheduleView();
                }
            }
            catch (Exception exception)
            {
                var logResult = (new LogMessage()).displayError(
                         exception, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:ScheduleDetailPage.LeftSwipeGestureRecognizer_Swiped()]"
                          );
                if (logResult == null)
                {
                    DisplayAlert(dentatsukun.Resx.AppResources.Internet_Offline,
                        dentatsukun.Resx.AppResources.Check_signal_status, "OK");
                }
            }
        }
    }
}
