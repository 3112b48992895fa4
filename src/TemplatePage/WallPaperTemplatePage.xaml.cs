/*
 * Serves as a shared page frame with a header and a footer. Bindable properties hold the title,
 * colors, footer text and link, account, icons and a logo-tap command. The constructor loads the
 * navigation icons from embedded resources and fills the footer from the app config's home result.
 * The footer tap handlers move through the page's Navigation stack. A shared isMenuTapped flag
 * makes most of them ignore taps while a navigation they started is still in effect, and
 * OnAppearing clears that flag again.
 */
using dentatsukun.Controls;
using dentatsukun.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reflection;
using dentatsukun.Resx;

namespace dentatsukun.TemplatePage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WallPaperTemplatePage : ContentPage
    {
        ControlTemplate pageTemplate;
        /// <summary>
        /// Shared AppConfig instance from getInstance; it supplies the footer data and the
        /// account's server address and uid for error logging.
        /// </summary>
        AppConfig config = AppConfig.getInstance();

        /// <summary>
        /// Each property below is registered here and wrapped by a CLR property that only calls
        /// GetValue/SetValue, so assigning through the wrapper raises the change notification that
        /// bindings rely on.
        /// </summary>
        public static readonly BindableProperty PageTitleProperty = BindableProperty.Create(nameof(PageTitle), typeof(string), typeof(WallPaperTemplatePage));
        public static readonly BindableProperty PageTitleColorProperty = BindableProperty.Create(nameof(PageTitleColor), typeof(Color), typeof(WallPaperTemplatePage));
        public static readonly BindableProperty FooterTextProperty = BindableProperty.Create(nameof(FooterText), typeof(string), typeof(WallPaperTemplatePage));
        public static readonly BindableProperty FooterUrlProperty = BindableProperty.Create(nameof(FooterUrl), typeof(string), typeof(WallPaperTemplatePage));
        public static readonly BindableProperty CurrentAccountProperty = BindableProperty.Create(nameof(CurrentAccount), typeof(string), typeof(WallPaperTemplatePage));
        public static readonly BindableProperty HeaderIconProperty = BindableProperty.Create(nameof(HeaderIcon), typeof(ImageSource), typeof(WallPaperTemplatePage));
        public static readonly BindableProperty BackIconProperty = BindableProperty.Create(nameof(BackIcon), typeof(ImageSource), typeof(WallPaperTemplatePage));
        public static readonly BindableProperty HomeIconProperty = BindableProperty.Create(nameof(HomeIcon), typeof(ImageSource), typeof(WallPaperTemplatePage));
        public static readonly BindableProperty NewsIconProperty = BindableProperty.Create(nameof(NewsIcon), typeof(ImageSource), typeof(WallPaperTemplatePage));
        public static readonly BindableProperty FaqIconProperty = BindableProperty.Create(nameof(FaqIcon), typeof(ImageSource), typeof(WallPaperTemplatePage));
        public static readonly BindableProperty SettingIconProperty = BindableProperty.Create(nameof(SettingIcon), typeof(ImageSource), typeof(WallPaperTemplatePage));
        public static readonly BindableProperty OnHeaderLogoTappedProperty = BindableProperty.Create(nameof(OnHeaderLogoTapped), typeof(Command), typeof(WallPaperTemplatePage));
        public Command OnHeaderLogoTapped
        {
            get => (Command)GetValue(OnHeaderLogoTappedProperty);
            set => SetValue(OnHeaderLogoTappedProperty, value);
        }
        /// <summary>
        /// Registered under nameof(_StartColor), so the bindable property name keeps the leading
        /// underscore and binding paths must use "_StartColor"; the same holds for _EndColor below.
        /// </summary>
        public static readonly BindableProperty StartColorProperty = BindableProperty.Create(nameof(_StartColor), typeof(Color), typeof(WallPaperTemplatePage));
        public Color _StartColor
        {
            get => (Color)GetValue(StartColorProperty);
            set => SetValue(StartColorProperty, value);
        }
        public static readonly BindableProperty EndColorProperty = BindableProperty.Create(nameof(_EndColor), typeof(Color), typeof(WallPaperTemplatePage));
        public Color _EndColor
        {
            get => (Color)GetValue(EndColorProperty);
            set => SetValue(EndColorProperty, value);
        }
        public string CurrentAccount
        {
            get => (string)GetValue(CurrentAccountProperty);
            set => SetValue(CurrentAccountProperty, value);
        }
        public string PageTitle
        {
            get => (string)GetValue(PageTitleProperty);
            set => SetValue(PageTitleProperty, value);
        }
        public Color PageTitleColor
        {
            get => (Color)GetValue(PageTitleColorProperty);
            set => SetValue(PageTitleColorProperty, value);
        }
        public string FooterText
        {
            get => (string)GetValue(FooterTextProperty);
            set => SetValue(FooterTextProperty, value);
        }
        public string FooterUrl
        {
            get => (string)GetValue(FooterUrlProperty);
            set => SetValue(FooterUrlProperty, value);
        }

        public ImageSource HeaderIcon
        {
            get { return (ImageSource)GetValue(HeaderIconProperty); }
            set { SetValue(HeaderIconProperty, value); }
        }
        public ImageSource BackIcon
        {
            get { return (ImageSource)GetValue(BackIconProperty); }
            set { SetValue(BackIconProperty, value); }
        }
        public ImageSource HomeIcon
        {
            get { return (ImageSource)GetValue(HomeIconProperty); }
            set { SetValue(HomeIconProperty, value); }
        }
        public ImageSource NewsIcon
        {
            get { return (ImageSource)GetValue(NewsIconProperty); }
            set { SetValue(NewsIconProperty, value); }
        }
        public ImageSource FaqIcon
        {
            get { return (ImageSource)GetValue(FaqIconProperty); }
            set { SetValue(FaqIconProperty, value); }
        }
        public ImageSource SettingIcon
        {
            get { return (ImageSource)GetValue(SettingIconProperty); }
            set { SetValue(SettingIconProperty, value); }
        }
        /// <summary>
        /// Nothing in this class changes the backing field, so OriginalTemplate always reads true
        /// here.
        /// </summary>
        bool originalTemplate = true;
        public bool OriginalTemplate { get => originalTemplate; }
        /// <summary>
        /// Parsed from ThemeConfig.mainColor on every read; the setter discards the value, so
        /// assigning MainColor has no effect and raises no notification.
        /// </summary>
        public Color MainColor
        {
            get => Color.FromHex(ThemeConfig.mainColor);
            set { }
        }
        public WallPaperTemplatePage()
        {
            InitializeComponent();
            try
            {
                // Each icon is an embedded resource looked up by its manifest name in this class's
                // assembly, so the strings must match the resource IDs exactly.
                HeaderIcon = ImageSource.FromResource("dentatsukun.img.dentatsu_icon.png", typeof(WallPaperTemplatePage).GetTypeInfo().Assembly);
                BackIcon = ImageSource.FromResource("dentatsukun.img.back_icon_outline.png", typeof(WallPaperTemplatePage).GetTypeInfo().Assembly);
                HomeIcon = ImageSource.FromResource("dentatsukun.img.home_icon_outline.png", typeof(WallPaperTemplatePage).GetTypeInfo().Assembly);
                NewsIcon = ImageSource.FromResource("dentatsukun.img.news_icon_outline.png", typeof(WallPaperTemplatePage).GetTypeInfo().Assembly);
                FaqIcon = ImageSource.FromResource("dentatsukun.img.faq_icon_outline.png", typeof(WallPaperTemplatePage).GetTypeInfo().Assembly);
                SettingIcon = ImageSource.FromResource("dentatsukun.img.setting_icon_outline.png", typeof(WallPaperTemplatePage).GetTypeInfo().Assembly);
                // The footer is filled only when homeResult has already been loaded; otherwise
                // FooterText and FooterUrl keep their unset values.
                if (config.homeResult != null)
                {
                    FooterText = config.homeResult.footer.text;
                    FooterUrl = config.homeResult.footer.link;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the icon or footer setup is passed to displayError with the
                // current account's server and uid. A null result is treated as being offline, and
                // the offline alert is shown on the app's main page. The alert is not awaited
                // because a constructor cannot await.
                LogMessage log = new LogMessage();
                var result = log.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HeaderFooterPage.HeaderFooterPage()]");
                if (result == null)
                {
                    Application.Current.MainPage.DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                    return;
                }
            }
        }

        /// <summary>
        /// Shared by the tap handlers below. Most of them set it before navigating, so a second tap
        /// on any guarded icon is ignored until the flag is cleared.
        /// </summary>
        bool isMenuTapped = false;
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clearing the flag here re-enables the menu when this page becomes visible again, for
            // example after the user returns from a pushed page.
            isMenuTapped = false;
        }

        /// <summary>
        /// Opens the account switch page. Like the other guarded handlers, it returns early while
        /// another menu navigation is in effect.
        /// </summary>
        async void OnAccountTapped(object sender, EventArgs e)
        {
            if (isMenuTapped) return;
            try
            {
                isMenuTapped = true;
                await Navigation.PushAsync(new AccountSwitchPage());
            }
            catch (Exception ex)
            {
                // The push failed, so the menus react again.
                isMenuTapped = false;
                // The error is logged only when an account uid is known; a null displayError
                // result then shows the offline alert.
                if (config.currentAccount.uid != null)
                {
                    LogMessage log = new LogMessage();
                    var result = log.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:TemplatePage.AccountTapped()]");
                    if (result == null)
                    {
                        await DisplayAlert(AppResources.Internet_Offline, AppResources.Check_signal_status, "OK");
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Dims the tapped icon to 0.7 as press feedback and returns to the root page. Neither the
        /// opacity nor the flag is reset here; the flag is cleared only by OnAppearing.
        /// </summary>
        async void OnHomeIconTapped(object sender, EventArgs e)
        {
            if (!isMenuTapped)
            {
                isMenuTapped = true;
                Image image = (Image)sender;
                image.Opacity = 0.7;
                await Navigation.PopToRootAsync();
            }
        }
        /// <summary>
        /// Works the same way as the home icon, but pops a single page.
        /// </summary>
        async void OnBackIconTapped(object sender, EventArgs e)
        {
            if (!isMenuTapped)
            {
                isMenuTapped = true;
                Image image = (Image)sender;
                image.Opacity = 0.7;
                await Navigation.PopAsync();
            }
        }
        /// <summary>
        /// Neither reads nor sets isMenuTapped. The icon returns to full opacity once the awaited
        /// push of the notes page completes.
        /// </summary>
        async void OnNewsIconTapped(object sender, EventArgs e)
        {
            Image image = (Image)sender;
            image.Opacity = 0.7;
            await Navigation.PushAsync(new NotesListPage());
            image.Opacity = 1;
        }

        /// <summary>
        /// The guard compares PageTitle with the literal "FAQ" exactly, case included.
        /// </summary>
        async void OnFaqIconTapped(object sender, EventArgs e)
        {
            if (!isMenuTapped)
            {
                // On the FAQ page itself no TroublePage is pushed, so isMenuTapped is set only
                // for the push and the other footer buttons stay active.
                if (PageTitle != "FAQ")
                {
                    isMenuTapped = true;
                    Image image = (Image)sender;
                    image.Opacity = 0.7;
                    await Navigation.PushAsync(new TroublePage());
                }
            }
        }
        /// <summary>
        /// Dims the icon and pushes the settings menu. The flag stays set until this page appears
        /// again.
        /// </summary>
        async void OnSettingIconTapped(object sender, EventArgs e)
        {
            if (!isMenuTapped)
            {
                isMenuTapped = true;
                Image image = (Image)sender;
                image.Opacity = 0.7;
                await Navigation.PushAsync(new SettingMenuPage());
            }
        }
    }
}
