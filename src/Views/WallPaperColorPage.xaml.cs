/*
 * Lets the user pick the two end colours of a gradient wallpaper for one account and stores them
 * in the app configuration. OnAppearing finds the account's entry in config.accountList by uid and
 * server_address and loads its colours into two string fields and two colour wheels. Each wheel's
 * change event rewrites one field as a hex string. The register button copies both fields back
 * into every matching list entry, and into config.currentAccount when it is the same account,
 * marks the gradient as selected, and saves. A canvas handler paints a light grey checker pattern,
 * and every handler sends exceptions to LogMessage.displayError, showing an offline alert when
 * that returns null.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace dentatsukun.Views
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class WallPaperColorPage : TemplatePage.WallPaperTemplatePage
    {
        /// <summary>
        /// Holds the account list and current account that this page reads, updates and persists
        /// through Save.
        /// </summary>
        AppConfig config = AppConfig.getInstance();
        Datas.ApiClient api;
        /// <summary>
        /// The constructor replaces this instance; only its uid and server_address are read, to
        /// find matching configuration entries.
        /// </summary>
        Models.Account account = new Models.Account();
        bool isDisplayedOfflineAlert = false;

        /// <summary>
        /// Both start from the stored colours in OnAppearing; the matching wheel's
        /// SelectedColorChanged replaces each, and registration stores whatever they hold.
        /// </summary>
        string start_color;
        /// <summary>
        /// If no entry matches and a wheel never reports a change, the field stays null and
        /// registration writes null.
        /// </summary>
        string end_color;

        /// <summary>
        /// The account being edited can differ from config.currentAccount, which supplies the
        /// header text.
        /// </summary>
        public WallPaperColorPage(Models.Account account)
        {
            InitializeComponent();

            this.account = account;

            // The header shows organisation and class separated by a full-width space, then the
            // user name on the next line.
            this.CurrentAccount = config.currentAccount.org_belong + "　" + config.currentAccount.class_belong + "\r\n" + config.currentAccount.user_name;
            this.PageTitle = Resx.AppResources.Gradation;
            this.PageTitleColor = Color.FromHex(ThemeConfig.mainColor);

            // Both wheels get a fifth of the device height, e.g. a deviceHeight of 800 gives 160
            // each.
            var colorWheelHeight = config.deviceHeight * 0.2;
            ColorWheel1.HeightRequest = colorWheelHeight;
            ColorWheel2.HeightRequest = colorWheelHeight;

            // ヘッダータップ時のメソッドをセット
            this.OnHeaderLogoTapped = new Command(this.HeaderLogoTapped);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // The stored colours are looked up by uid and server_address, the entry they are
                // written back to.
                foreach (Models.Account acc in config.accountList)
                {
                    // The loop does not stop at the first match, so if several entries match, the
                    // last one's colours are loaded.
                    if (acc.uid == account.uid && acc.server_address == account.server_address)
                    {
                        start_color = acc.wallPaper.start_color;
                        end_color = acc.wallPaper.end_color;
                        ColorWheel1.SelectedColor = Color.FromHex(acc.wallPaper.start_color);
                        ColorWheel2.SelectedColor = Color.FromHex(acc.wallPaper.end_color);
                    }
                }

            }
            catch (Exception ex)
            {
                // An error is only reported while a current uid exists; the alert is not awaited
                // because this override is synchronous.
                if (config.currentAccount.uid != null)
                {
                    if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:WallPaperColorPage.OnAppearing()]") == null)
                    {
                        DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }


        /// <summary>グラデーション用色見画像作成</summary>
        void SKCanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                SKCanvas canvas = e.Surface.Canvas;                         // キャンバス設定
                var rectangleDiameter = 21f;                                // 透過格子の実寸

                // The outline covers two 21×21 squares meeting at the origin, one up-left and one
                // down-right, i.e. one diagonal of a 2×2 checker cell.
                SKPath path = new SKPath();
                path.MoveTo(-1f * rectangleDiameter, -1f * rectangleDiameter);
                path.LineTo(0f * rectangleDiameter, -1f * rectangleDiameter);
                path.LineTo(0f * rectangleDiameter, 0f * rectangleDiameter);
                path.LineTo(1f * rectangleDiameter, 0f * rectangleDiameter);
                path.LineTo(1f * rectangleDiameter, 1f * rectangleDiameter);
                path.LineTo(0f * rectangleDiameter, 1f * rectangleDiameter);
                path.LineTo(0f * rectangleDiameter, 0f * rectangleDiameter);
                path.LineTo(-1f * rectangleDiameter, 0f * rectangleDiameter);
                path.LineTo(-1f * rectangleDiameter, -1f * rectangleDiameter);

                // Scaling by 21*2/1 = 42 sets the repeat spacing, so each 42×42 cell is stamped
                // with the path's two squares and adjacent cells line up into an alternating
                // checkerboard.
                var matrix = SKMatrix.MakeScale(rectangleDiameter * 2 / 1f, rectangleDiameter * 2 / 1f); //上記のPath分の拡大・縮小設定用
                var paint = new SKPaint
                {
                    PathEffect = SKPathEffect.Create2DPath(matrix, path),                   // 正方形格子模様
                    Color = Color.LightGray.ToSKColor(),                                    // 模様のColor
                    IsAntialias = true                                                      // アンチエイリアス
                };

                // The rectangle spans the full canvas in pixels, so the pattern tiles the whole
                // surface.
                SKRect rect = new SKRect
                                (
                                    0,
                                    0,
                                    ((SKCanvasView)sender).CanvasSize.Width,
                                    ((SKCanvasView)sender).CanvasSize.Height
                                );

                //描画
                canvas.Save();
                // With the 2D path effect, drawing the rectangle fills it with the repeated
                // squares instead of a solid block; the unfilled squares leave the background
                // visible.
                canvas.DrawRect(rect, paint);
                canvas.Restore();

            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:WallPaperColorPage.SKCanvasView_PaintSurface()]") == null)
                    {
                        DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }

        /// <summary>
        /// カラーホイール0_色変更イベント
        /// </summary>
        void ColorWheel01_SelectedColorChanged(object sender, ColorPicker.BaseClasses.ColorPickerEventArgs.ColorChangedEventArgs e)
        {
            try
            {
                Color color = e.NewColor;
                // ToHex yields #AARRGGBB; replacing #FF drops a fully opaque alpha, e.g. #FF3366CC
                // becomes #3366CC, while a translucent colour such as #803366CC keeps all eight
                // digits.
                this.start_color = color.ToHex().Replace("#FF", "#");
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:WallPaperColorPage.ColorWheel01_SelectedColorChanged()]") == null)
                    {
                        DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }

        /// <summary>
        /// カラーホイール1_色変更イベント
        /// </summary>
        void ColorWheel02_SelectedColorChanged(object sender, ColorPicker.BaseClasses.ColorPickerEventArgs.ColorChangedEventArgs e)
        {
            try
            {
                Color color = e.NewColor;
                // Same conversion as the first wheel, stored as the gradient's end colour.
                this.end_color = color.ToHex().Replace("#FF", "#");
            }
            catch (Exception ex)
            {
                if (config.currentAccount.uid != null)
                {
                    if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:WallPaperColorPage.ColorWheel02_SelectedColorChanged()]") == null)
                    {
                        DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    }
                }
            }
        }


        /// <summary>
        /// ヘッダーロゴタップ時のメソッド
        /// </summary>
        async void HeaderLogoTapped(object obj)
        {
            // Returns to the root page with animation.
            await Navigation.PopToRootAsync(true);
        }

        async void OnRegistButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // ボタン連打抑止
                (sender as Button).IsEnabled = false;

                // Config is saved inside the loop, once per matching entry, so every entry with
                // the same uid and server gets the same colours.
                foreach (Models.Account acc in config.accountList)
                {
                    if (acc.uid == account.uid && acc.server_address == account.server_address)
                    {
                        acc.wallPaper.start_color = this.start_color;
                        acc.wallPaper.end_color = this.end_color;
                        acc.wallPaper.selectedGradient = true;
                        config.Save();
                    }
                }

                // The current account is also updated through its own reference, so it receives
                // the colours whether or not it is the same object as a list entry.
                if (config.currentAccount.uid == account.uid && config.currentAccount.server_address == account.server_address)
                {
                    config.currentAccount.wallPaper.start_color = this.start_color;
                    config.currentAccount.wallPaper.end_color = this.end_color;
                    config.currentAccount.wallPaper.selectedGradient = true;
                    config.Save();
                }

                // The button stays disabled until this alert is dismissed, since re-enabling only
                // happens after the await.
                await this.DisplayAlert(Resx.AppResources.Gradation, Resx.AppResources.Changed_to_Gradation, "OK");

                // ボタン連打抑止開放
                (sender as Button).IsEnabled = true;
            }
            catch (Exception ex)
            {
                (sender as Button).IsEnabled = true;
                // The button is re-enabled before error handling so a failure does not leave it
                // disabled.
                if (config.currentAccount.uid != null)
                {
                    if (new LogMessage().displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:WallPaperImagePage.OnremovePhotoButtonClicked()]") == null)
                    {
                        await this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    }
                }
            }

        }
    }
}
