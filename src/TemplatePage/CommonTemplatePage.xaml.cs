/*
 * Serves as a Xamarin.Forms page whose bindable properties feed a shared header and footer: the
 * title and its color, footer text and link, the current account label, icon images and tap
 * commands. The constructor loads the icons from embedded resources and copies the footer from the
 * singleton AppConfig's home result when one exists. Errors are passed to LogMessage, and when it
 * returns null an offline alert is shown. The isMenuTapped flag blocks repeat taps on the
 * account-switch control while a navigation is under way, and OnAppearing clears it when the page
 * is shown again.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using dentatsukun.Models;

namespace dentatsukun.TemplatePage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommonTemplatePage : ContentPage
    {
        /// <summary>
        /// Every property in this block defaults to BindingMode.TwoWay and starts at null, or at
        /// default(Color) for the title color, until something assigns it.
        /// </summary>
        public static readonly BindableProperty PageTitleProperty =
             BindableProperty.Create(nameof(PageTitle), typeof(string), typeof(CommonTemplatePage), default(string), BindingMode.TwoWay);

        public static readonly BindableProperty PageTitleColorProperty =
             BindableProperty.Create(nameof(PageTitleColor), typeof(Color), typeof(CommonTemplatePage), default(Color), BindingMode.TwoWay);

        public static readonly BindableProperty FooterTextProperty =
             BindableProperty.Create(nameof(FooterText), typeof(string), typeof(CommonTemplatePage), default(string), BindingMode.TwoWay);

        public static readonly BindableProperty FooterUrlProperty =
             BindableProperty.Create(nameof(FooterUrl), typeof(string), typeof(CommonTemplatePage), default(string), BindingMode.TwoWay);

        public static readonly BindableProperty CurrentAccountProperty =
             BindableProperty.Create(nameof(CurrentAccount), typeof(string), typeof(CommonTemplatePage), default(string), BindingMode.TwoWay);

        public static readonly BindableProperty HeaderIconProperty =
            BindableProperty.Create(nameof(HeaderIcon), typeof(ImageSource), typeof(CommonTemplatePage), default(ImageSource), BindingMode.TwoWay);
        public static readonly BindableProperty BackIconProperty =
            BindableProperty.Create(nameof(BackIcon), typeof(ImageSource), typeof(CommonTemplatePage), default(ImageSource), BindingMode.TwoWay);
        public static readonly BindableProperty HomeIconProperty =
            BindableProperty.Create(nameof(HomeIcon), typeof(ImageSource), typeof(CommonTemplatePage), default(ImageSource), BindingMode.TwoWay);
        public static readonly BindableProperty NewsIconProperty =
            BindableProperty.Create(nameof(NewsIcon), typeof(ImageSource), typeof(CommonTemplatePage), default(ImageSource), BindingMode.TwoWay);
        public static readonly BindableProperty FaqIconProperty =
            BindableProperty.Create(nameof(FaqIcon), typeof(ImageSource), typeof(CommonTemplatePage), default(ImageSource), BindingMode.TwoWay);
        public static readonly BindableProperty SettingIconProperty =
            BindableProperty.Create(nameof(SettingIcon), typeof(ImageSource), typeof(CommonTemplatePage), default(ImageSource), BindingMode.TwoWay);

        /// <summary>
        /// These Command properties hold actions for the header controls; nothing in this class
        /// runs them, so a null command gives that control nothing to do.
        /// </summary>
        public static readonly BindableProperty OnHeaderLogoTappedProperty =
             BindableProperty.Create(nameof(OnHeaderLogoTapped), typeof(Command), typeof(CommonTemplatePage), default(Command), BindingMode.TwoWay);

        public static readonly BindableProperty OnBackIconTappedProperty =
             BindableProperty.Create(nameof(OnBackIconTapped), typeof(Command), typeof(CommonTemplatePage), default(Command), BindingMode.TwoWay);
        public static readonly BindableProperty OnNewsIconTappedProperty =
             BindableProperty.Create(nameof(OnNewsIconTapped), typeof(Command), typeof(CommonTemplatePage), default(Command), BindingMode.TwoWay);
        public static readonly BindableProperty OnFaqIconTappedProperty =
             BindableProperty.Create(nameof(OnFaqIconTapped), typeof(Command), typeof(CommonTemplatePage), default(Command), BindingMode.TwoWay);
        public static readonly BindableProperty OnSettingIconTappedProperty =
             BindableProperty.Create(nameof(OnSettingIconTapped), typeof(Command), typeof(CommonTemplatePage), default(Command), BindingMode.TwoWay);


        /// <summary>
        /// The shared configuration instance; the constructor reads homeResult and currentAccount
        /// from it, and the account-tap handler reads currentAccount.
        /// </summary>
        private AppConfig config = AppConfig.getInstance();

        private ControlTemplate pageTemplate;
        /// <summary>
        /// Starts true and is exposed only through the read-only OriginalTemplate property.
        /// </summary>
        private bool originalTemplate = true;
        /// <summary>
        /// True from the moment an account-switch push starts until OnAppearing runs or the push
        /// throws; while it is true, OnAccountTapped returns at once.
        /// </summary>
        private bool isMenuTapped;

        // コンストラクター
        public CommonTemplatePage()
        {
            // Builds the XAML-defined content first, so any bindings it declares exist before the
            // property assignments below push values into them.
            InitializeComponent();

            try
            {
                // Each name is an embedded manifest resource in this assembly, so renaming or
                // moving an image file means changing these strings too.
                HeaderIcon = ImageSource.FromResource("dentatsukun.img.dentatsu_icon.png");
                BackIcon = ImageSource.FromResource("dentatsukun.img.back_icon_outline.png");
                HomeIcon = ImageSource.FromResource("dentatsukun.img.home_icon.png");
                NewsIcon = ImageSource.FromResource("dentatsukun.img.news_icon_outline.png");
                FaqIcon = ImageSource.FromResource("dentatsukun.img.faq_icon_outline.png");
                SettingIcon = ImageSource.FromResource("dentatsukun.img.setting_icon_outline.png");

                // homeResult may not be loaded yet, and then the footer properties stay null; a
                // loaded result with a null footer throws here and goes to the catch block.
                if (config.homeResult != null)
                {
                    FooterText = config.homeResult.footer.text;
                    FooterUrl = config.homeResult.footer.link;
                }
            }
            catch (Exception e)
            {
                // The alert goes through the application's main page because this page is still
                // being built; it is not awaited because a constructor cannot be async. This line
                // also reads config.currentAccount, which must be set for the error path to run.
                if (new LogMessage().displayError(e, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HeaderFooterPage.HeaderFooterPage()]") == null)
                {
                    Application.Current.MainPage.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
            }
        }

        protected override void OnAppearing()
        {
            // Calls the base first, then clears the tap guard.
            base.OnAppearing();

            // メニューボタンをタップした直後に表示したら、アカウント切り替えボタンを再度トリガーさせる
            isMenuTapped = false;
        }

        /// <summary>
        /// An async void event handler, so each exception has to be handled inside it; nothing
        /// outside can catch one.
        /// </summary>
        private async void OnAccountTapped(object sender, EventArgs e)
        {
            // For example, on a double tap the first tap sets the flag and starts the push, and
            // the second returns here, so only one AccountSwitchPage is pushed. Coming back to
            // this page runs OnAppearing, which clears the flag.
            if (isMenuTapped) return;
            try
            {
                // The flag is set before the await so that a tap arriving while the push is under
                // way is rejected.
                isMenuTapped = true;
                await Navigation.PushAsync(new Views.AccountSwitchPage());
            }
            catch (Exception ex)
            {
                // The push failed, so the button reacts again.
                isMenuTapped = false;
                // The error is logged and shown only when an account uid is known; otherwise the
                // failure is dropped with no message.
                if (config.currentAccount.uid != null)
                {
                    if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:TemplatePage.AccountTapped()]") == null)
                    {
                        await DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Typed wrappers over the bindable properties above; each getter casts the stored value,
        /// and each setter goes through SetValue, so bindings and change notifications apply.
        /// </summary>
        public Command OnBackIconTapped
        {
            get { return (Command)GetValue(OnBackIconTappedProperty); }
            set { SetValue(OnBackIconTappedProperty, value); }
        }

        public Command OnNewsIconTapped
        {
            get { return (Command)GetValue(OnNewsIconTappedProperty); }
            set { SetValue(OnNewsIconTappedProperty, value); }
        }

        public Command OnFaqIconTapped
        {
            get { return (Command)GetValue(OnFaqIconTappedProperty); }
            set { SetValue(OnFaqIconTappedProperty, value); }
        }

        public Command OnSettingIconTapped
        {
            get { return (Command)GetValue(OnSettingIconTappedProperty); }
            set { SetValue(OnSettingIconTappedProperty, value); }
        }

        public Command OnHeaderLogoTapped
        {
            get { return (Command)GetValue(OnHeaderLogoTappedProperty); }
            set { SetValue(OnHeaderLogoTappedProperty, value); }
        }

        /// <summary>
        /// A label value for the header; this class only stores it and never fills it in.
        /// </summary>
        public string CurrentAccount
        {
            get { return (string)GetValue(CurrentAccountProperty); }
            set { SetValue(CurrentAccountProperty, value); }
        }
        public string PageTitle
        {
            get { return (string)GetValue(PageTitleProperty); }
            set { SetValue(PageTitleProperty, value); }
        }

        /// <summary>
        /// Unboxed as Color, so it yields default(Color) until a value is set.
        /// </summary>
        public Color PageTitleColor
        {
            get { return (Color)GetValue(PageTitleColorProperty); }
            set { SetValue(PageTitleColorProperty, value); }
        }

        public string FooterText
        {
            get { return (string)GetValue(FooterTextProperty); }
            set { SetValue(FooterTextProperty, value); }
        }

        public string FooterUrl
        {
            get { return (string)GetValue(FooterUrlProperty); }
            set { SetValue(FooterUrlProperty, value); }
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
        /// Has no setter, so only the field's value, which starts true, is ever seen from outside.
        /// </summary>
        public bool OriginalTemplate
        {
            get { return originalTemplate; }
        }

        public Color MainColor
        {
            // Parses ThemeConfig.mainColor as a hex string on every read, so a change to that
            // value shows on the next read. This is a plain CLR property and raises no change
            // notification.
            get { return Color.FromHex(ThemeConfig.mainColor); }
            // The setter throws away its value, so assigning MainColor from XAML or code does
            // nothing.
            set { }
        }
    }
}
