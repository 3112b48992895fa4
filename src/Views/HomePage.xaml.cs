/*
 * Builds and refreshes the home screen for the current account, keeping most of its state in the
 * shared AppConfig singleton. Each OnAppearing re-reads the account, rebuilds the API client, and
 * fetches the menu, news notes and banners only while config.isSameServer is false; the
 * constructor clears that flag and OnAppearing sets it after the fetch. Wallpaper images live in
 * MyDocuments under a prefix plus the server host and uid, and setWallPaper chooses between them
 * and a gradient. Header icons, menu items and note cards push other pages behind tap flags that
 * are cleared again on reappearance. Each step logs and swallows its own errors, so later steps
 * still run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using dentatsukun.Controls;
using dentatsukun.Datas;
using dentatsukun.Models;
using dentatsukun.Resx;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace dentatsukun.Views
{
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Client for the current account's server and uid. It is replaced on every appearance by
        /// initApi and again by the reload button.
        /// </summary>
        private ApiClient api;
        /// <summary>
        /// Single-navigation guard for the header icons, the menu items and the footer link. Each
        /// handler sets it before pushing, and it goes back to false only at the end of
        /// OnAppearing.
        /// </summary>
        private bool isMenuTapped;
        /// <summary>
        /// True once setListView has fetched the menu in the current pass, so updateMenuLabels does
        /// not call getMenuItem a second time. OnAppearing and the reload button set it back to
        /// false at their end.
        /// </summary>
        private bool getMenu;
        /// <summary>
        /// Guard for note-card taps, separate from isMenuTapped. The card's tap handler clears it
        /// in its finally block once the push completes.
        /// </summary>
        private bool tap;
        private AppConfig config = AppConfig.getInstance();
        /// <summary>
        /// Menu items bound to menuListView. setListView replaces the whole collection, while
        /// updateMenuLabels edits the labels of existing items in place.
        /// </summary>
        public ObservableCollection<HomeMenu> homeMenus { get; set; } = new ObservableCollection<HomeMenu>();
        /// <summary>
        /// Reset to an empty collection on every appearance.
        /// </summary>
        public ObservableCollection<Account> notFoundAccountList = new ObservableCollection<Account>();
        /// <summary>
        /// Loading spinner. DisplayLoading shows it inside absoluteLayout, laid over contentGrid,
        /// and its IsRunning value is what the callers check to decide whether to show or hide it.
        /// </summary>
        private ActivityIndicator indicator = new ActivityIndicator();
        private AbsoluteLayout absoluteLayout = new AbsoluteLayout();
        /// <summary>
        /// Footer link and text copied from homeResult.footer by setListView. A failed menu load
        /// sets both to null, and setHeaderFooter shows footerTxt.
        /// </summary>
        private string HPlinkStr = "";
        private string footerTxt = "";
        private string currentServerAddress = "";
        private HashSet<string> banner_ids = new HashSet<string>();
        private string currentUid = "";
        /// <summary>
        /// File name prefixes. A full name is prefix + "_" + host + "_" + uid, for example
        /// "default_image_host_u1" for host "host" and uid "u1".
        /// </summary>
        private string defaultimageStr = "default_image";
        private string selectedimageStr = "selected_image";

        /// <summary>
        /// Caches the account identity and clears isSameServer so the first OnAppearing fetches the
        /// menu, notes and banners. It also sets platform-specific header and footer sizes.
        /// </summary>
        public HomePage()
        {
            InitializeComponent();
            try
            {
                currentServerAddress = config.currentAccount.server_address.Replace("https://", "");
                currentUid = config.currentAccount.uid;
                config.isSameServer = false;
                // iOS gets 122/110 row heights and a 40-unit top header padding, Android 72/80
                // with no top padding. Any other platform keeps the heights from the XAML.
                switch (Device.RuntimePlatform)
                {
                    case "iOS":
                        HeaderRow.Height = 122;
                        FooterRow.Height = 110;
                        headerstack.Padding = new Thickness(10, 40, 10, 0);
                        break;
                    case "Android":
                        HeaderRow.Height = 72;
                        FooterRow.Height = 80;
                        headerstack.Padding = new Thickness(10, 0, 10, 0);
                        break;
                }
                // With this cleared, setAttendanceDateList does nothing on the first appearance,
                // and the date lists come from the getDatesOptions call inside
                // normalizeAccountList.
                config.needUpdateAttendanceDateList = false;
                homeScrollView.HeightRequest = config.deviceHeight;
            }
            catch (Exception ex)
            {
                new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.cnstructor()]");
            }
        }

        /// <summary>
        /// Refreshes every part of the page in a fixed order while the spinner is shown, then
        /// re-enables taps.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // DisplayLoading toggles, so the check ensures this call turns the spinner on.
                // When a tap handler already started it, this call is skipped.
                if (!indicator.IsRunning)
                {
                    DisplayLoading();
                }
                // These values are read again here and not only in the constructor, so a current
                // account that has changed since the last appearance is used for the file names
                // and for the API client built by initApi.
                currentServerAddress = config.currentAccount.server_address.Replace("https://", "");
                currentUid = config.currentAccount.uid;
                notFoundAccountList = new ObservableCollection<Account>();
                homeNewsTitleLabel.Text = AppResources.News;
                homeMenuTitleLabel.Text = AppResources.Application;
                initApi();
                homeMenuTitleLabel.IsVisible = false;
                // Cleared so that only a menu fetched during this pass is used. If isSameServer is
                // true, setListView is skipped and getMenu is false, so updateMenuLabels calls
                // getMenuItem itself and updates the existing items' labels. If isSameServer is
                // false, setListView fetches the menu, sets getMenu, and updateMenuLabels reuses
                // that result.
                config.homeResult = null;
                if (!config.isSameServer)
                {
                    setListView();
                    setNotes();
                    setBanners();
                    config.isSameServer = true;
                }
                // Header/footer and wallpaper run after setListView, because setListView is what
                // fills footerTxt.
                setHeaderFooter();
                setWallPaper();
                updateMenuLabels();
                if (config.needUpdateIconBadge)
                {
                    // updateBadgeTotal is async void and is not awaited. Because getBadgeTotal
                    // contains no await, it still completes before the next line.
                    updateBadgeTotal();
                }
                // Reset after updateMenuLabels so that the next appearance starts from the state
                // traced above.
                getMenu = false;
                // normalizeAccountList is async void but only awaits inside its catch block. Its
                // list cleanup, release check and date fetch therefore run to completion before
                // the next line.
                normalizeAccountList();
                setAttendanceDateList();
                // This runs after setWallPaper, so a default image written here is only shown the
                // next time setWallPaper runs.
                setDefaultImageWallpaper();
                // Cleared last, so taps made while the page was loading stay ignored.
                isMenuTapped = false;
            }
            catch (Exception ex)
            {
                new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.OnAppearing()]");
            }
            finally
            {
                // Hides the spinner whether the steps above succeeded or threw.
                if (indicator.IsRunning)
                {
                    DisplayLoading();
                }
            }
        }

        /// <summary>
        /// Asks the server to update the badge total and then clears needUpdateIconBadge.
        /// getBadgeTotal catches its own errors, so the flag is cleared even when that request
        /// fails.
        /// </summary>
        private async void updateBadgeTotal()
        {
            try
            {
                await getBadgeTotal();
                config.needUpdateIconBadge = false;
            }
            catch (Exception ex)
            {
                new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.updateBadgeTotal()]");
            }
        }

        /// <summary>
        /// Runs only while wallPaper.needUpdateDefaultImage is set. It first moves any picked image
        /// held as bytes in image_source into the selected-image file. It then downloads the
        /// server's home image into the default-image file.
        /// </summary>
        private void setDefaultImageWallpaper()
        {
            try
            {
                if (config.currentAccount.wallPaper.needUpdateDefaultImage)
                {
                    if (config.currentAccount.wallPaper.image_source != null)
                    {
                        saveSelectedImage(config.currentAccount.wallPaper.image_source);
                        // The bytes are removed from the current account and from every
                        // accountList entry with the same uid and server address before Save, so
                        // the saved config keeps only the file path written by saveSelectedImage.
                        config.currentAccount.wallPaper.image_source = null;
                        foreach (Account account in config.accountList)
                        {
                            if (account.uid == config.currentAccount.uid && account.server_address == config.currentAccount.server_address)
                            {
                                account.wallPaper.image_source = null;
                            }
                        }
                        config.Save();
                    }
                    byte[] imageData = getHomeImageData();
                    // A null result (no CSRF token or a failed request) leaves
                    // needUpdateDefaultImage set, so the download is attempted again on the next
                    // appearance.
                    if (imageData != null)
                    {
                        saveDefaultImage(imageData);
                        config.currentAccount.wallPaper.needUpdateDefaultImage = false;
                        config.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.setDefaultWallpaper()]");
            }
        }

        /// <summary>
        /// Gets the client for the current server and uid. Every API call in this page goes through
        /// the client stored here.
        /// </summary>
        private void initApi()
        {
            try
            {
                api = ApiClient.GetInstance(config.currentAccount.server_address, config.currentAccount.uid);
            }
            catch (Exception ex)
            {
                new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.initApi()]");
            }
        }

        /// <summary>
        /// Refreshes the attendance date lists for the current month only when another part of the
        /// program has set config.needUpdateAttendanceDateList, then clears it.
        /// </summary>
        private void setAttendanceDateList()
        {
            try
            {
                if (config.needUpdateAttendanceDateList)
                {
                    getDatesOptions(DateTime.Today);
                    config.needUpdateAttendanceDateList = false;
                }
            }
            catch (Exception ex)
            {
                new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.setParts()]");
            }
        }

        private void setHeaderFooter()
        {
            try
            {
                accountLabel.Text = config.currentAccount.org_belong + "\u3000" + config.currentAccount.class_belong + "\r\n" + config.currentAccount.user_name;
                // Icons are embedded resources addressed by assembly-qualified resource names.
                homeIconImage.Source = ImageSource.FromResource("dentatsukun.img.dentatsu_icon.png");
                // footerTxt is whatever setListView last stored. It is an empty string before any
                // successful fetch and null after a failed menu load.
                FooterCopyright.Text = footerTxt;
                FaqIconImage.Source = ImageSource.FromResource("dentatsukun.img.faq_icon_outline.png");
                AddIconImage.Source = ImageSource.FromResource("dentatsukun.img.add_icon_outline.png");
                NewsIconImage.Source = ImageSource.FromResource("dentatsukun.img.news_icon_outline.png");
                SettingIconImage.Source = ImageSource.FromResource("dentatsukun.img.setting_icon_outline.png");
            }
            catch (Exception ex)
            {
                new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.setHeaderFooter()]");
            }
        }

        /// <summary>
        /// Returns the home image bytes, or null when the client has no CSRF token or the request
        /// throws. setDefaultImageWallpaper treats null as "try again later".
        /// </summary>
        private byte[] getHomeImageData()
        {
            try
            {
                if (api.existCsrfToken)
                {
                    return api.getHomeImage(null);
                }
                return null;
            }
            catch (Exception ex)
            {
                new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.getHomeImage()]");
                return null;
            }
        }

        /// <summary>
        /// Chooses the wallpaper in priority order: an explicit gradient choice, then a picked
        /// image, then the server default image, and otherwise the gradient. For example, with
        /// selectedGradient false, selected_image null and default_image set, the default image is
        /// shown.
        /// </summary>
        private void setWallPaper()
        {
            try
            {
                if (config.currentAccount.wallPaper.selectedGradient)
                {
                    setGradation();
                }
                else if (config.currentAccount.wallPaper.selected_image != null)
                {
                    setSelectedWallPaper();
                }
                else if (config.currentAccount.wallPaper.default_image != null)
                {
                    setDefaultWallPaper();
                }
                else
                {
                    setGradation();
                }
            }
            catch (Exception ex)
            {
                new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.setWallPaper()]");
            }
        }

        /// <summary>
        /// Shows the picked image from MyDocuments, scaled by wallPaper.scale. If the file is
        /// missing, it clears selected_image in memory without saving and falls back to the default
        /// image or to the gradient.
        /// </summary>
        private void setSelectedWallPaper()
        {
            try
            {
                // Example: with host "host" and uid "u1", this builds "selected_image_host_u1".
                // Because the name depends on both values, every account has its own file.
                string fileName = selectedimageStr + "_" + currentServerAddress + "_" + currentUid;
                string imagePath = "";
                string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), fileName);
                if (File.Exists(filePath))
                {
                    imagePath = filePath;
                }
                else
                {
                    config.currentAccount.wallPaper.selected_image = null;
                    if (config.currentAccount.wallPaper.default_image != null)
                    {
                        setDefaultWallPaper();
                        return;
                    }
                    setGradation();
                    return;
                }
                // The existing children are compared with a source built from the same path. The
                // stack is cleared and a new full-screen Image added only when no child matches.
                bool alreadySet = false;
                if (WallPaperStack.Children != null)
                {
                    foreach (View child in WallPaperStack.Children)
                    {
                        if (child is Image && ((Image)child).Source == ImageSource.FromFile(imagePath))
                        {
                            alreadySet = true;
                        }
                    }
                }
                if (!alreadySet)
                {
                    WallPaperStack.Children.Clear();
                    Image wallPaper = new Image
                    {
                        Source = ImageSource.FromFile(imagePath),
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Aspect = Aspect.AspectFill,
                        WidthRequest = config.deviceWidth,
                        HeightRequest = config.deviceHeight,
                        Scale = config.currentAccount.wallPaper.scale
                    };
                    WallPaperStack.Children.Add(wallPaper);
                }
            }
            catch (Exception ex)
            {
                new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.setSelectedWallPaper()]");
            }
        }

        /// <summary>
        /// Shows the downloaded default image from MyDocuments. Unlike the picked image, it is not
        /// scaled.
        /// </summary>
        private void setDefaultWallPaper()
        {
            try
            {
                // Same naming scheme as saveDefaultImage, so this reads the file that method
                // writes.
                string fileName = defaultimageStr + "_" + currentServerAddress + "_" + currentUid;
                string imagePath = "";
                string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), fileName);
                if (File.Exists(filePath))
                {
                    imagePath = filePath;
                }
                else
                {
                    // When the file is missing, the gradient is drawn and default_image is cleared
                    // in memory, so setWallPaper does not pick this branch again until a new file
                    // is saved.
                    setGradation();
                    config.currentAccount.wallPaper.default_image = null;
                }
                bool alreadySet = false;
                if (WallPaperStack.Children != null)
                {
                    foreach (View child in WallPaperStack.Children)
                    {
                        if (child is Image && ((Image)child).Source == ImageSource.FromFile(imagePath))
                        {
                            alreadySet = true;
                        }
                    }
                }
                if (!alreadySet)
                {
                    WallPaperStack.Children.Clear();
                    Image wallPaper = new Image
                    {
                        Source = ImageSource.FromFile(imagePath),
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Aspect = Aspect.AspectFill,
                        WidthRequest = config.deviceWidth,
                        HeightRequest = config.deviceHeight
                    };
                    WallPaperStack.Children.Add(wallPaper);
                }
            }
            catch (Exception ex)
            {
                new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.setDefaultWallPaper()]");
            }
        }

        /// <summary>
        /// Writes the server home image to the default-image file, replacing any earlier file. It
        /// records the path and a "yyyy-MM-dd HH:mm:ss" save time on the current account and on
        /// every accountList entry with the same uid and server address, then saves the config.
        /// </summary>
        private void saveDefaultImage(byte[] image_data)
        {
            try
            {
                if (image_data != null)
                {
                    string fileName = defaultimageStr + "_" + currentServerAddress + "_" + currentUid;
                    string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), fileName);
                    File.WriteAllBytes(filePath, image_data);
                    config.currentAccount.wallPaper.default_image = filePath;
                    config.currentAccount.wallPaper.default_saved = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    foreach (Account account in config.accountList)
                    {
                        if (config.currentAccount.uid == account.uid && config.currentAccount.server_address == account.server_address)
                        {
                            account.wallPaper.default_image = filePath;
                            account.wallPaper.default_saved = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                    }
                    config.Save();
                }
            }
            catch (Exception ex)
            {
                new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.saveDefaultImage()]");
            }
        }

        /// <summary>
        /// Writes picked image bytes to the selected-image file and records its path on the current
        /// account and on its matching accountList entries, then saves the config. A null array
        /// makes WriteAllBytes throw, and the catch below logs it.
        /// </summary>
        private void saveSelectedImage(byte[] image_data)
        {
            try
            {
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                string fileName = selectedimageStr + "_" + currentServerAddress + "_" + currentUid;
                string filePath = Path.Combine(folder, fileName);
                File.WriteAllBytes(filePath, image_data);
                config.currentAccount.wallPaper.selected_image = filePath;
                foreach (Account account in config.accountList)
                {
                    if (config.currentAccount.uid == account.uid && config.currentAccount.server_address == account.server_address)
                    {
                        account.wallPaper.selected_image = filePath;
                    }
                }
                config.Save();
            }
            catch (Exception ex)
            {
                new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.saveSelectedImage()]");
            }
        }

        /// <summary>
        /// Replaces the wallpaper with a vertical gradient between the account's start_color and
        /// end_color hex strings, painted as the stack's background brush.
        /// </summary>
        private void setGradation()
        {
            try
            {
                WallPaperStack.Children.Clear();
                // An empty child sized to the device, so the stack covers the screen behind the
                // gradient.
                StackLayout gradationStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = config.deviceWidth,
                    HeightRequest = (int)config.deviceHeight
                };
                // With the brush's default start point of (0,0) and this end point of (0,1), the
                // gradient runs from top to bottom.
                LinearGradientBrush brush = new LinearGradientBrush
                {
                    EndPoint = new Point(0, 1)
                };
                // The start stop at offset 0.1 keeps roughly the top tenth of the stack in the
                // solid start color before the blend begins.
                brush.GradientStops.Add(new GradientStop(Color.FromHex(config.currentAccount.wallPaper.start_color), 0.1f));
                brush.GradientStops.Add(new GradientStop(Color.FromHex(config.currentAccount.wallPaper.end_color), 1f));
                WallPaperStack.Background = brush;
                WallPaperStack.Children.Add(gradationStack);
            }
            catch (Exception ex)
            {
                new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AttendanecePage.setGradation()]");
            }
        }

        /// <summary>
        /// Fetches the menu unless setListView already did so in this pass. It then copies each
        /// server label onto the matching menu item (matched by jname) and stores the sum of the
        /// labels as the account's badge count.
        /// </summary>
        private void updateMenuLabels()
        {
            try
            {
                if (!getMenu)
                {
                    getMenuItem();
                }
                int badgeTotal = 0;
                if (config.homeResult != null && config.homeResult.allow_functions != null)
                {
                    foreach (HomeMenu function in config.homeResult.allow_functions)
                    {
                        if (function.label != "" && function.label != null)
                        {
                            // Labels are badge counts as text. Labels "3", "" and "2" give a total
                            // of 5. A label that is not a number makes int.Parse throw, the catch
                            // logs it, and badge_num is left unchanged.
                            badgeTotal += int.Parse(function.label);
                        }
                        foreach (HomeMenu menu in homeMenus)
                        {
                            if (menu.jname == function.jname && menu.label != function.label)
                            {
                                menu.label = function.label;
                            }
                        }
                    }
                }
                // When no menu result is available, the total stays 0 and the badge is saved as
                // "0".
                config.currentAccount.badge_num = badgeTotal.ToString();
                config.Save();
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.updateMenuLabels()]");
                }
            }
        }

        /// <summary>
        /// Fetches the home menu. It returns without changes when the server has no stored auth
        /// token, and a server address missing from serverDic2 makes the lookup throw into the
        /// catch. On a "success" result it stores the result in config.homeResult. A result with
        /// another Type, or null, leaves homeResult as it was.
        /// </summary>
        private void getMenuItem()
        {
            try
            {
                if (config.currentAccount.server_address != null)
                {
                    if (config.serverDic2[config.currentAccount.server_address].auth_token == null)
                    {
                        return;
                    }
                    if (api.existCsrfToken)
                    {
                        HomeResult result = api.getHome();
                        if (result == null)
                        {
                            return;
                        }
                        if (result.Type == "success")
                        {
                            homeMenuTitleLabel.IsVisible = true;
                            config.homeResult = result;
                            config.Save();
                            // When the server sends an auth token that differs from the stored
                            // one, the new token is written back into serverDic2 and
                            // last_password_change is set to now.
                            if (result.auth_token != null)
                            {
                                if (config.serverDic2[config.currentAccount.server_address].auth_token != result.auth_token)
                                {
                                    Server server = config.serverDic2[config.currentAccount.server_address];
                                    server.auth_token = result.auth_token;
                                    server.last_password_change = DateTime.Now;
                                    config.serverDic2[config.currentAccount.server_address] = server;
                                    config.Save();
                                }
                            }
                            else
                            {
                                new LogMessage().displayLoginError(new Exception(), "[ERR:HomePage.api.getHome.\"result.auth_token == null\"]");
                            }
                        }
                    }
                    else
                    {
                        // Without a CSRF token, the menu is emptied, homeResult is cleared and the
                        // reload button is shown, so the user can retry through
                        // reloadButton_Clicked.
                        homeMenus = new ObservableCollection<HomeMenu>();
                        menuListView.ItemsSource = homeMenus;
                        config.homeResult = null;
                        reloadButton.IsVisible = true;
                        DisplayAlert(AppResources.CSRF_Error, AppResources.Press_reload_button, "OK");
                        DisplayAlert(AppResources.CSRF_Error, AppResources.CSRF_Error_Message, "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.getMenuItem()]");
                }
            }
        }

        /// <summary>
        /// Asks the client to refresh the badge total when a CSRF token exists. The method has no
        /// await, so it completes synchronously, and it logs its own failures.
        /// </summary>
        private async Task getBadgeTotal()
        {
            try
            {
                if (api.existCsrfToken)
                {
                    api.updateBadgeTotal(null);
                }
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.getBadgeTotal()]");
                }
            }
        }

        /// <summary>
        /// Returns release information, or null when the server has no auth token, the client has
        /// no CSRF token, the call returns null, or it throws.
        /// </summary>
        private ReleaseInfoResult getReleaseInfo()
        {
            try
            {
                if (config.serverDic2[config.currentAccount.server_address].auth_token == null)
                {
                    return null;
                }
                if (api.existCsrfToken)
                {
                    ReleaseInfoResult result = api.getReleaseInfo();
                    if (result != null)
                    {
                        return result;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.getReleaseInfo()]");
                    DisplayAlert(ex.Message, ex.StackTrace, "OK");
                }
                return null;
            }
        }

        /// <summary>
        /// Fetches the menu and builds the list, the footer data and the badge count from
        /// config.homeResult. When nothing was fetched, it switches the page into its reload state.
        /// </summary>
        public void setListView()
        {
            try
            {
                reloadButton.IsVisible = false;
                getMenuItem();
                // Tells updateMenuLabels that the menu was already fetched in this pass.
                getMenu = true;
                if (config.homeResult != null)
                {
                    if (config.homeResult.footer != null)
                    {
                        footerTxt = config.homeResult.footer.text;
                        HPlinkStr = config.homeResult.footer.link;
                        // An underline marks the footer text as tappable whenever a link exists.
                        // OnCopyrightTapped checks the same condition before opening the link.
                        if (config.homeResult.footer.link != null && config.homeResult.footer.link != "")
                        {
                            FooterCopyright.TextDecorations = TextDecorations.Underline;
                        }
                        else
                        {
                            FooterCopyright.TextDecorations = TextDecorations.None;
                        }
                    }
                    homeMenus = new ObservableCollection<HomeMenu>();
                    int badgeTotal = 0;
                    foreach (HomeMenu function in config.homeResult.allow_functions)
                    {
                        if (function.label != "" && function.label != null)
                        {
                            badgeTotal += int.Parse(function.label);
                        }
                        // The running total is saved after each item, so once the loop ends
                        // badge_num holds the full sum. A label that is not a number stops the
                        // loop at that item and leaves the list unbound.
                        config.currentAccount.badge_num = badgeTotal.ToString();
                        config.Save();
                        homeMenus.Add(function);
                    }
                    menuListView.ItemsSource = homeMenus;
                    // Fixed 70 units per row, so four items give a 280-unit list inside the scroll
                    // view.
                    menuListView.HeightRequest = config.homeResult.allow_functions.Count * 70;
                }
                else
                {
                    // Failure state: the banners, menu, arrow and footer are cleared and the
                    // reload button is shown. setHeaderFooter later writes the null footerTxt back
                    // to the footer.
                    DisplayAlert(AppResources.Failed_to_get_data, AppResources.Press_reload_button, "OK");
                    reloadButton.IsVisible = true;
                    carousel_wrapper.IsVisible = false;
                    menuListView.ItemsSource = null;
                    arrowLabel.Text = null;
                    FooterCopyright.Text = null;
                    footerTxt = null;
                    HPlinkStr = null;
                }
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.setListView()]");
                }
            }
        }

        /// <summary>
        /// Binds the server banners to the carousel. It does nothing when no menu result exists, so
        /// the carousel keeps whatever it showed before.
        /// </summary>
        private void setBanners()
        {
            try
            {
                if (config.homeResult != null)
                {
                    carousel_wrapper.IsVisible = false;
                    // Banner height is one fifth of the width left after 20 units of margin. A
                    // device width of 375 gives (375 − 20) × 0.2 = 71.
                    double bannerHeight = (config.deviceWidth - 20) * 0.2;
                    carousel.ItemsSource = null;
                    if (config.homeResult.banners != null)
                    {
                        if (carousel != null)
                        {
                            carousel.ItemsSource = config.homeResult.banners;
                        }
                        foreach (Banner banner in config.homeResult.banners)
                        {
                            // Each banner carries the height its carousel template uses.
                            banner.carousel_height = bannerHeight;
                        }
                        // Default autoplay interval of 5. A server value is used only if it parses
                        // to a number above zero, so "0" keeps 5.
                        int interval = 5;
                        if (config.homeResult.banner_interval != null && int.Parse(config.homeResult.banner_interval) > 0)
                        {
                            interval = int.Parse(config.homeResult.banner_interval);
                        }
                        carousel_wrapper.IsVisible = true;
                        carousel_wrapper.HeightRequest = bannerHeight;
                        carousel.AutoplayInterval = interval;
                    }
                    else
                    {
                        carousel_wrapper.IsVisible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.setBanners()]");
                }
            }
        }

        /// <summary>
        /// Returns the news result only when its Type is "success", and null otherwise. A missing
        /// CSRF token is thrown into its own catch, so that case is logged and also returns null.
        /// </summary>
        private HomeResult getNotes()
        {
            try
            {
                if (api.existCsrfToken)
                {
                    if (api.getNotes().Type == "success")
                    {
                        return api.getNotes();
                    }
                    return null;
                }
                throw new Exception("api.existCsrfToken is false");
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.getNewsData()]");
                }
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the news list from scratch, one tappable card per note. When there are no notes
        /// or the request fails, the news title is hidden.
        /// </summary>
        private void setNotes()
        {
            try
            {
                newsWrapperStack.Children.Clear();
                HomeResult result = getNotes();
                // A result whose notes is null makes Count throw, and the catch below handles it.
                if (result != null && result.Type == "success" && result.notes.Count > 0)
                {
                    homeNewsTitleLabel.IsVisible = true;
                    foreach (NotesData note in result.notes)
                    {
                        // Each card holds a 40-unit column with the category badge above the date,
                        // and a second column with the bold title above the shortened body text.
                        SecondaryLabel dateLabel = new SecondaryLabel
                        {
                            Text = note.date,
                            FontSize = 12,
                            Margin = new Thickness(0, 2, 0, 0),
                            HorizontalTextAlignment = TextAlignment.Center
                        };
                        SecondaryLabel titleLabel = new SecondaryLabel
                        {
                            FontSize = 20,
                            Text = note.title,
                            FontAttributes = FontAttributes.Bold,
                            Margin = new Thickness(0, 0, 0, 5)
                        };
                        SecondaryLabel bodyLabel = new SecondaryLabel
                        {
                            Text = note.body_cut,
                            FontSize = 14
                        };
                        StackLayout textStack = new StackLayout();
                        textStack.Children.Add(titleLabel);
                        textStack.Children.Add(bodyLabel);
                        textStack.Spacing = 0;

                        CategoryLabel categoryLabel = new CategoryLabel
                        {
                            Text = note.type,
                            TextColor = note.categoryTextColor
                        };
                        CategoryFrame categoryFrame = new CategoryFrame
                        {
                            Content = categoryLabel,
                            BackgroundColor = note.categoryBackColor
                        };
                        StackLayout categoryStack = new StackLayout();
                        categoryStack.Children.Add(categoryFrame);
                        categoryStack.Children.Add(dateLabel);
                        categoryStack.Spacing = 0;

                        Grid noteGrid = new Grid();
                        noteGrid.RowDefinitions.Add(new RowDefinition());
                        noteGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
                        noteGrid.ColumnDefinitions.Add(new ColumnDefinition());
                        noteGrid.Children.Add(categoryStack, 0, 0);
                        noteGrid.Children.Add(textStack, 1, 0);

                        CardFrame cardFrame = new CardFrame
                        {
                            Content = noteGrid
                        };
                        TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                        // The handler captures this note and the full note list, so the detail
                        // page gets both.
                        tapGesture.Tapped += async (sender, e) =>
                        {
                            // The tap flag ignores further taps until the current push finishes.
                            // The card is dimmed to 0.5 opacity in the meantime and restored in
                            // finally.
                            if (tap)
                            {
                                return;
                            }
                            tap = true;
                            try
                            {
                                cardFrame.Opacity = 0.5;
                                await Navigation.PushAsync(new NoteDetailPage(note, result.notes));
                            }
                            catch (Exception ex)
                            {
                                new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:LetterPage.getLetterData()]");
                            }
                            finally
                            {
                                cardFrame.Opacity = 1;
                                tap = false;
                            }
                        };
                        cardFrame.GestureRecognizers.Add(tapGesture);
                        newsWrapperStack.Children.Add(cardFrame);
                    }
                }
                else
                {
                    homeNewsTitleLabel.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.setNotes()]");
                }
            }
        }

        /// <summary>
        /// Refreshes name, organisation and class for every stored account, each through its own
        /// server's client. The config is saved after each successful account.
        /// </summary>
        private async Task getAccountInfo()
        {
            try
            {
                if (config.accountList != null && config.accountList.Count > 0)
                {
                    foreach (Account account in config.accountList)
                    {
                        ApiClient accountApi = ApiClient.GetInstance(account.server_address, account.uid);
                        if (accountApi.existCsrfToken)
                        {
                            PersonalInfoResult result = accountApi.getAccountInfo();
                            if (result != null && result.Type == "success")
                            {
                                account.user_name = result.user_info.user_name;
                                account.org_belong = result.user_info.org_belong;
                                account.class_belong = result.user_info.class_belong;
                                // Only the uid is compared here, so the current account's fields
                                // are copied from any account sharing its uid.
                                if (config.currentAccount.uid == account.uid)
                                {
                                    config.currentAccount.user_name = result.user_info.user_name;
                                    config.currentAccount.org_belong = result.user_info.org_belong;
                                    config.currentAccount.class_belong = result.user_info.class_belong;
                                }
                                config.Save();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.getAccountInfo()]");
                    await DisplayAlert(ex.Message, ex.StackTrace, "OK");
                }
            }
        }

        /// <summary>
        /// Ensures the account list holds exactly one entry for the current account and no entries
        /// without a server or uid. It then shows a newer supported version if the server reports
        /// one, and reloads the date lists.
        /// </summary>
        private async void normalizeAccountList()
        {
            try
            {
                if (config.accountList != null && config.accountList.Count != 0)
                {
                    List<Account> duplicateAccounts = new List<Account>();
                    foreach (Account account in config.accountList)
                    {
                        // Every entry with the same server and uid is removed, and the
                        // currentAccount object itself is appended. This leaves a single entry for
                        // it, placed at the end of the list.
                        if (account.server_address == config.currentAccount.server_address && account.uid == config.currentAccount.uid)
                        {
                            duplicateAccounts.Add(account);
                        }
                    }
                    foreach (Account account in duplicateAccounts)
                    {
                        config.accountList.Remove(account);
                    }
                    config.accountList.Add(config.currentAccount);
                }
                // Entries lacking a server address or uid are collected first and removed
                // afterwards, because removing items while enumerating a List throws.
                List<Account> invalidAccounts = new List<Account>();
                foreach (Account account in config.accountList)
                {
                    if (account.server_address == null || account.uid == null)
                    {
                        invalidAccounts.Add(account);
                    }
                }
                foreach (Account account in invalidAccounts)
                {
                    config.accountList.Remove(account);
                }
                config.Save();
                ReleaseInfoResult releaseInfo = getReleaseInfo();
                // The app version without its "ver." prefix is compared with client_supported as
                // strings. For example, "1.2.0" against "1.3.0" gives a negative result, and the
                // label then shows the supported version.
                if (releaseInfo != null && releaseInfo.Type == "success" && ConstantsValues.AppVersion.Replace("ver.", "").CompareTo(releaseInfo.release_info.client_supported) < 0)
                {
                    currentVersion.Text = "最新ver." + releaseInfo.release_info.client_supported;
                }
                // This fetch runs on every appearance, whatever needUpdateAttendanceDateList says.
                getDatesOptions(DateTime.Today);
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.normalizeAccountList()]");
                    await DisplayAlert(ex.Message, ex.StackTrace, "OK");
                }
            }
        }

        /// <summary>
        /// Loads the modified and closing dates for the month of the given date and stores them in
        /// config as sorted sets of full date strings.
        /// </summary>
        private void getDatesOptions(DateTime date)
        {
            try
            {
                // Emptied before the request, so if the call fails or there is no CSRF token, the
                // modified list stays empty while the closing list keeps its old contents.
                config.datesOptionsModifiedList = new SortedSet<string>();
                // The month is sent as "yyyy-MM", together with the fixed argument "3".
                string month = date.ToString("yyyy-MM");
                if (api.existCsrfToken)
                {
                    DatesOptionsResult result = api.getDatesOptions(month, "3");
                    if (result != null)
                    {
                        if (result.Type == "success")
                        {
                            config.datesOptionsClosingList = new SortedSet<string>();
                            config.datesOptionsModifiedList = new SortedSet<string>();
                            string yearMonth = "";
                            // Each dictionary maps a "yyyy-MM" key to day strings. A key K with
                            // the days "01" and "15" adds "K-01" and "K-15". The SortedSet drops
                            // duplicates and keeps the strings in order.
                            foreach (KeyValuePair<string, List<string>> modified in result.dates_modified_dic)
                            {
                                yearMonth = modified.Key;
                                foreach (string day in modified.Value)
                                {
                                    string fullDate = yearMonth + "-" + day;
                                    config.datesOptionsModifiedList.Add(fullDate);
                                }
                            }
                            foreach (KeyValuePair<string, List<string>> closing in result.dates_closing_dic)
                            {
                                yearMonth = closing.Key;
                                foreach (string day in closing.Value)
                                {
                                    string fullDate = yearMonth + "-" + day;
                                    config.datesOptionsClosingList.Add(fullDate);
                                }
                            }
                            config.Save();
                        }
                        else
                        {
                            // A result with another Type is logged with its server message, and
                            // neither list is saved.
                            new LogMessage().displayError(result.Message, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.getDatesOptions_Fail]");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.getDatesOptions()]");
            }
        }

        /// <summary>
        /// Toggles the spinner overlay: it hides and removes it when it is running, and otherwise
        /// adds it to contentGrid and starts it. Callers check IsRunning first, so each call has
        /// the intended effect.
        /// </summary>
        private void DisplayLoading()
        {
            try
            {
                if (indicator.IsRunning)
                {
                    indicator.IsRunning = false;
                    indicator.IsVisible = false;
                    contentGrid.Children.Remove(absoluteLayout);
                }
                else
                {
                    AbsoluteLayout.SetLayoutFlags(indicator, AbsoluteLayoutFlags.PositionProportional);
                    // Proportional position flags with absolute size: a 60×60 box centred on the
                    // page.
                    AbsoluteLayout.SetLayoutBounds(indicator, new Rectangle(0.5, 0.5, 60, 60));
                    indicator.BackgroundColor = Color.FromRgba(0, 0, 0, 0.5);
                    indicator.Color = Color.FromRgba(255d, 255d, 255d, 0.9);
                    absoluteLayout.Children.Add(indicator);
                    contentGrid.Children.Add(absoluteLayout);
                    indicator.IsRunning = true;
                    indicator.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.DisplayLoading()]");
                }
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back button, so this page cannot be popped with it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// After a confirmation dialog, opens the footer link in the system browser. It is blocked
        /// while a menu navigation is pending, and a null footer makes the condition throw into the
        /// catch.
        /// </summary>
        private async void OnCopyrightTapped(object sender, EventArgs args)
        {
            try
            {
                if (!isMenuTapped && config.homeResult != null && config.homeResult.footer.link != "" && config.homeResult.footer.link != null)
                {
                    string siteName = "";
                    if (await DisplayAlert("HP表示", siteName + "のWEBサイトを開きます", "OK", "キャンセル"))
                    {
                        await Xamarin.Essentials.Launcher.OpenAsync(new Uri(config.homeResult.footer.link));
                    }
                }
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.CopyrightTapped()]");
                }
            }
        }

        /// <summary>
        /// Pushes the account switch page. The flag stays set until this page appears again.
        /// </summary>
        private async void OnAccountTapped(object sender, EventArgs e)
        {
            try
            {
                if (isMenuTapped)
                {
                    return;
                }
                isMenuTapped = true;
                await Navigation.PushAsync(new AccountSwitchPage());
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.AccountTapped()]");
                }
            }
        }

        /// <summary>
        /// Pushes the login page so another account can be added, behind the same tap guard.
        /// </summary>
        private async void OnAddIconTapped(object sender, EventArgs e)
        {
            try
            {
                if (isMenuTapped)
                {
                    return;
                }
                isMenuTapped = true;
                await Navigation.PushAsync(new LoginPage());
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.OnAddIconTapped()]");
                }
            }
        }

        /// <summary>
        /// Pushes the news list with the spinner running. The next OnAppearing sees it running,
        /// skips starting it, and hides it in its finally block.
        /// </summary>
        private async void OnNewsIconTapped(object sender, EventArgs e)
        {
            try
            {
                if (isMenuTapped)
                {
                    return;
                }
                isMenuTapped = true;
                DisplayLoading();
                await Navigation.PushAsync(new NotesListPage());
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.OnNewsIconTapped()]");
                }
            }
        }

        /// <summary>
        /// Pushes the FAQ page behind the shared tap guard.
        /// </summary>
        private async void OnFaqIconTapped(object sender, EventArgs e)
        {
            try
            {
                if (isMenuTapped)
                {
                    return;
                }
                isMenuTapped = true;
                await Navigation.PushAsync(new TroublePage());
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.OnFaqIconTapped()]");
                }
            }
        }

        /// <summary>
        /// Pushes the settings page behind the shared tap guard. The flag is cleared only by the
        /// next OnAppearing.
        /// </summary>
        private async void OnSettingIconTapped(object sender, EventArgs e)
        {
            try
            {
                if (isMenuTapped)
                {
                    return;
                }
                isMenuTapped = true;
                await Navigation.PushAsync(new SettingMenuPage());
                isMenuTapped = true;
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.OnSettingIconTapped()]");
                }
            }
        }

        /// <summary>
        /// Paints a diagonal gradient from the top-left to the bottom-right pixel of the canvas,
        /// using the account's start and end colors. Clamp keeps the end colors beyond the
        /// gradient's ends.
        /// </summary>
        private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKCanvas canvas = args.Surface.Canvas;
            canvas.Clear();
            Color startColor = Color.FromHex(config.currentAccount.wallPaper.start_color);
            Color endColor = Color.FromHex(config.currentAccount.wallPaper.end_color);
            using (SKPaint paint = new SKPaint())
            {
                paint.Shader = SKShader.CreateLinearGradient(
                    new SKPoint(0, 0),
                    new SKPoint(info.Width, info.Height),
                    new SKColor[] { startColor.ToSKColor(), endColor.ToSKColor() },
                    new float[] { 0, 1 },
                    SKShaderTileMode.Clamp);
                canvas.DrawRect(info.Rect, paint);
            }
        }

        /// <summary>
        /// Reports the banner tap to the server through sendFollowLink with the banner id, then
        /// opens the banner link. OpenAsync is not awaited, so the handler returns immediately.
        /// </summary>
        private void OnBannerTapped(object sender, EventArgs e)
        {
            try
            {
                // The tapped StackLayout's BindingContext is the Banner from the carousel items.
                // If it is another type, `as` yields null and nothing happens.
                Banner banner = ((StackLayout)sender).BindingContext as Banner;
                if (banner != null)
                {
                    api.sendFollowLink("banners", null, banner.id);
                    Xamarin.Essentials.Launcher.OpenAsync(banner.link);
                }
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.OnBannerTapped()]");
                }
            }
        }

        /// <summary>
        /// Handles a tap on a menu row. It stores the item's code, jname and color in
        /// config.funcParams and saves the config before navigating, then pushes the page for that
        /// code.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (isMenuTapped)
            {
                return;
            }
            try
            {
                DisplayLoading();
                if (!isMenuTapped)
                {
                    // The row's BindingContext is the HomeMenu item. If it is not one, menu is
                    // null and the Add calls throw into the catch.
                    HomeMenu menu = ((StackLayout)sender).BindingContext as HomeMenu;
                    config.funcParams = new Dictionary<string, string>();
                    config.funcParams.Add("code", menu.code);
                    config.funcParams.Add("jname", menu.jname);
                    config.funcParams.Add("color", menu.color);
                    config.Save();
                    isMenuTapped = false;
                    // Codes not listed here push no page and return with the flag cleared, so
                    // further taps still work; after a push the flag stays set until the page
                    // reappears.
                    switch (menu.code)
                    {
                        case "func_attendance":
                            if (isMenuTapped)
                            {
                                break;
                            }
                            isMenuTapped = true;
                            await Navigation.PushAsync(new AttendancePage());
                            break;
                        case "func_letter":
                            if (isMenuTapped)
                            {
                                break;
                            }
                            isMenuTapped = true;
                            await Navigation.PushAsync(new LetterPage());
                            break;
                        case "func_pitabus":
                            if (isMenuTapped)
                            {
                                break;
                            }
                            isMenuTapped = true;
                            await Navigation.PushAsync(new BusPage());
                            break;
                        case "func_schedule":
                            if (isMenuTapped)
                            {
                                break;
                            }
                            isMenuTapped = true;
                            await Navigation.PushAsync(new SchedulePage());
                            break;
                        case "func_archive":
                            if (isMenuTapped)
                            {
                                break;
                            }
                            isMenuTapped = true;
                            await Navigation.PushAsync(new ArchivePage());
                            break;
                        case "func_healthcare":
                            if (isMenuTapped)
                            {
                                break;
                            }
                            isMenuTapped = true;
                            await Navigation.PushAsync(new HealthcarePage());
                            break;
                        default:
                            return;
                    }
                    isMenuTapped = true;
                }
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.menuListView.ItemTapped()]");
                }
                // This early return skips the final assignment below, so a failed tap leaves the
                // flag as it was at the moment of failure.
                return;
            }
            finally
            {
                // Hides the spinner started above on every path, including the default case that
                // returns early.
                if (indicator.IsRunning)
                {
                    DisplayLoading();
                }
            }
            isMenuTapped = true;
        }

        /// <summary>
        /// Retries the server-driven parts of the page after a failed load or a missing CSRF token.
        /// The button is dimmed to 0.8 opacity while it runs and restored in finally.
        /// </summary>
        private void reloadButton_Clicked(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            try
            {
                button.Opacity = 0.8;
                api = ApiClient.GetInstance("", "");
                // A new client for the current account is stored in api before any request is
                // made.
                api = ApiClient.GetInstance(config.currentAccount.server_address, config.currentAccount.uid);
                // The wallpaper is chosen again first, as on an appearance, so the background is
                // set before the content is rebuilt.
                setWallPaper();
                // The order matches the first appearance: menu, labels, notes, then banners. The
                // arrow and the footer text that a failed load cleared are set again, and getMenu
                // is cleared afterwards, as OnAppearing does, so the next appearance fetches the
                // menu again.
                homeMenuTitleLabel.IsVisible = false;
                arrowLabel.Text = "→";
                setListView();
                updateMenuLabels();
                setNotes();
                setBanners();
                setHeaderFooter();
                getMenu = false;
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.menuListView.ItemTapped()]");
                }
            }
            finally
            {
                button.Opacity = 1;
            }
        }
    }
}
