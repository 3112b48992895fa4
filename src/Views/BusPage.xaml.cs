/*
 * Shows a street map centred on the device's last known location and offers header icons that move
 * around the navigation stack. The constructor fills the header from the shared configuration's
 * current account and function parameters, and binds each icon to its own handler. Every time the
 * page appears, InitMap clears the template's map container, awaits a location lookup and adds a
 * fresh map with a pin. The navigation handlers share one flag, so a tap that arrives while
 * another navigation is still being awaited is ignored.
 */
using dentatsukun.Controls;
using dentatsukun.Datas;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dentatsukun.Views
{
    //---------------------------------------------------------------
    // バス運行情報画面
    //---------------------------------------------------------------
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusPage : TemplatePage.CommonTemplatePage
    {
        /// <summary>
        /// Assigned only by initApi from ApiClient.GetInstance using the account's server address
        /// and uid, and left unassigned if that call throws.
        /// </summary>
        private Datas.ApiClient api;  //DB操作用API共通クラス
        /// <summary>
        /// Shared by every navigation handler and true only while one of them awaits a navigation.
        /// </summary>
        private bool isMenuTapped;
        private AppConfig config = AppConfig.getInstance();

        /// <summary>
        /// Replaced only when a lookup returns a position, so a failed lookup keeps the previous
        /// value, which on first load is the default-constructed Location.
        /// </summary>
        private Location location = new Location();

        /// <summary>
        /// Resolved from the applied control template on each access rather than stored.
        /// </summary>
        private StackLayout mapStack => (StackLayout)GetTemplateChild("mapStack");

        //-----------------------------------------------------------
        //画面初期処理
        //-----------------------------------------------------------
        public BusPage()
        {
            InitializeComponent();
            // Joins organisation and class with a full-width space, then a CRLF line break and the
            // user name, so the header shows two lines.
            CurrentAccount = config.currentAccount.org_belong + "　" + config.currentAccount.class_belong + "\r\n" + config.currentAccount.user_name;
            PageTitle = config.funcParams["jname"];    //画面タイトル
            // The "color" entry must be a hex colour string that Color.FromHex can parse.
            PageTitleColor = Color.FromHex(config.funcParams["color"]);

            OnBackIconTapped = new Command(OnBackIcon_Tapped);      //戻る
            OnNewsIconTapped = new Command(OnNewsIcon_Tapped);      //お知らせ
            OnSettingIconTapped = new Command(OnSettingIcon_Tapped);  //設定
            OnFaqIconTapped = new Command(OnFaqIcon_Tapped);       //FAQ
            OnHeaderLogoTapped = new Command(OnHeaderLogo_Tapped);    //ホームアイコン
        }

        //----------------------------------------------------------------
        // 表示された時に呼び出されます
        //----------------------------------------------------------------
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // InitMap is async void, so OnAppearing returns before the map exists. Because it runs
            // on every appearance, including a return from a pushed page, the map is rebuilt each
            // time.
            InitMap();
        }

        //----------------------------------------------------------------
        private void initApi()
        {
            try
            {
                api = ApiClient.GetInstance(config.currentAccount.server_address, config.currentAccount.uid);
            }
            catch (Exception ex)
            {
                // The offline alert appears only when displayError returns null, and it is not
                // awaited.
                var log = new LogMessage();
                //処理なしの場合は通信不可の表示
                if (log.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:AttendanecePage.initApi()]") == null) DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
            }
        }

        private async void GetPosition()
        {
        }

        //----------------------------------------------------------------
        private async void InitMap()
        {
            try
            {
                // Clearing first keeps a single map in the container after the page reappears.
                mapStack.Children.Clear();

                // Awaited so the new map centres on the refreshed location rather than on the
                // previous one.
                await getCurrentUserLocation();
                // The initial view spans a radius of 0.2 miles around the location.
                var map = new Xamarin.Forms.Maps.Map(
                   Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius(
                       new Xamarin.Forms.Maps.Position(
                           location.Latitude, location.Longitude)
                       , Xamarin.Forms.Maps.Distance.FromMiles(0.2)))
                {
                    MapType = Xamarin.Forms.Maps.MapType.Street,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    IsShowingUser = true,
                };

                var pin = new Xamarin.Forms.Maps.Pin()
                {
                    Type = Xamarin.Forms.Maps.PinType.Place,
                    Position = new Xamarin.Forms.Maps.Position(location.Latitude, location.Longitude),
                    Label = "現在位置",
                    Address = ""
                };

                map.Pins.Add(pin);

                mapStack.Children.Add(map);

            }
            catch (Exception ex)
            {
                // Exceptions whose message contains "grpc" are dropped with no log or alert. Any
                // other exception is passed to displayError, and an alert follows only on a null
                // result.
                if (!ex.Message.Contains("grpc"))
                {
                    var log = new LogMessage();
                    //処理なしの場合は通信不可の表示
                    if (log.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:BusPage.InitMap()]") == null)
                        DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                }
            }
        }

        private async Task getCurrentUserLocation()
        {
            try
            {
                // Returns the device's cached fix rather than requesting a new one, and may return
                // null when there is none.
                var position = await Xamarin.Essentials.Geolocation.GetLastKnownLocationAsync();
                if (position != null)
                {
                    // Every exception type caught below is swallowed, so InitMap always goes on
                    // with whatever location currently holds.
                    location = position;
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Handle not supported on device exception
            }
            catch (FeatureNotEnabledException fneEx)
            {
                // Handle not enabled on device exception
            }
            catch (PermissionException pEx)
            {
                // Handle permission exception
            }
            catch (Exception ex)
            {
                // Unable to get location
            }
        }


        // ヘッダロゴ押下
        //------------------------------------------
        private async void OnHeaderLogo_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Returns to the root page of the navigation stack.
                    await Navigation.PopToRootAsync();
                }
            }
            finally
            {
                // An ignored tap returns before the try, so it cannot clear the flag while
                // another navigation is still in flight.
                isMenuTapped = false;
            }
        }

        // 左上アイコン処理
        //------------------------------------------
        private async void OnHomeIcon_Tapped(object sender)
        {
            // Same behaviour as the header logo handler, popping to the root page.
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

        // 左上アイコン処理
        //------------------------------------------
        private async void OnBackIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // Pops only this page, returning to the previous one.
                    await Navigation.PopAsync();
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        //--------------------------------------------
        // メニューアイコン処理
        //--------------------------------------------
        // お知らせアイコン処理
        private async void OnNewsIcon_Tapped(object sender)
        {
            // The flag covers only the transition. It is cleared once PushAsync completes, so the
            // icons work again when the user comes back.
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // 画面推移
                    await Navigation.PushAsync(new NotesListPage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        // FAQアイコン処理
        private async void OnFaqIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // 画面推移
                    await Navigation.PushAsync(new TroublePage());
                }
            }
            finally
            {
                isMenuTapped = false;
            }
        }

        // 設定アイコン処理
        private async void OnSettingIcon_Tapped(object sender)
        {
            if (isMenuTapped) return;
            try
            {
                if (!isMenuTapped)
                {
                    isMenuTapped = true;
                    // 画面推移
                    await Navigation.PushAsync(new SettingMenuPage());
                }
            }
            finally
            {
                // The finally clears the flag even if PushAsync throws, although the exception
                // itself is not caught here.
                isMenuTapped = false;
            }
        }
    }
}
