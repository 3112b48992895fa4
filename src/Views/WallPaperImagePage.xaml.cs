/*
 * Lets the user pick, restore or remove the wallpaper image of one account, and pinch-zoom the
 * image shown. Images are files in the personal documents folder, named by a prefix plus the
 * account's server address and uid. setImage loads them and saveSelectedImage writes them. Every
 * handler finds the account in config.accountList and in config.currentAccount by matching both
 * uid and server_address, changes the wallPaper fields there, and calls config.Save(). On failure,
 * each handler passes the exception to LogMessage.displayError and shows an offline alert when
 * that returns null.
 */
using dentatsukun.Datas;
using dentatsukun.Dependency;
using dentatsukun.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace dentatsukun.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WallPaperImagePage : ContentPage
    {
        ApiClient api;
        /// <summary>
        /// Shared settings singleton; its accountList and currentAccount hold the wallPaper values
        /// that are persisted through Save().
        /// </summary>
        AppConfig config = AppConfig.getInstance();
        /// <summary>
        /// Replaced by the account passed to the constructor; it supplies the uid and
        /// server_address used for file names and matching.
        /// </summary>
        Models.Account account = new Models.Account();
        bool isDisplayedOfflineAlert = false;

        // 倍率
        double currentScale = 1;
        // ピンチ開始時の倍率
        double startScale = 1;
        // 増減した幅
        public double _xOffset = 0;
        // 増減した高さ
        public double _yOffset = 0;

        /// <summary>
        /// File name prefixes; setImage and saveSelectedImage must build names the same way, or a
        /// saved image is not found when it is loaded.
        /// </summary>
        string defaultimageStr = "default_image";
        string selectedimageStr = "selected_image";

        public WallPaperImagePage(Models.Account account)
        {
            InitializeComponent();
            this.account = account;
        }

        /// <summary>
        /// Picks what to show, in order of precedence: a chosen image, then the gradient, then the
        /// default image, then the "no image" label.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                if (account.wallPaper.selected_image != null)
                {
                    //存在している場合は表示
                    setImage(selectedimageStr);

                    // The restore button is offered only when a default image exists to go back
                    // to.
                    if (account.wallPaper.default_image != null)
                        defaultButton.IsVisible = true;
                }
                else if (account.wallPaper.selectedGradient == true)
                {
                    noImageLabel.IsVisible = true;
                    defaultButton.IsVisible = true;
                }
                else if (account.wallPaper.default_image != null)
                {
                    //存在している場合は表示
                    setImage(defaultimageStr);
                    // The default image is already showing, so there is nothing to restore.
                    defaultButton.IsVisible = false;
                    uploadButton.IsVisible = true;
                    RemoveButton.IsVisible = true;
                }
                else
                {
                    noImageLabel.IsVisible = true;
                    defaultButton.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                LogMessage LogMessage = new LogMessage();
                // Errors are reported only when the current account has a uid. Otherwise the
                // exception is swallowed silently.
                if (config.currentAccount.uid != null)
                {
                    if (LogMessage.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:WallPaperImagePage.OnAppearing()]") == null)
                        _ = this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    return;
                }
            }
        }

        void setImage(string filepath)
        {
            try
            {
                //ファイルパス
                string filename = filepath + "_" + account.server_address.Replace("https://", "") + "_" + account.uid;

                // Stays empty when the file is missing, so the image source is built from an empty
                // path rather than from a file that does not exist.
                string filepath_return = "";

                string path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), filename);

                //ファイルの存在チェック
                if (System.IO.File.Exists(path))
                {
                    filepath_return = path;
                }
                image.Source = ImageSource.FromFile(filepath_return);
                image.Aspect = Aspect.AspectFill;
                // iosは,WidthRequestとHeightRequestが必須
                image.WidthRequest = config.deviceWidth;
                image.HeightRequest = config.deviceHeight;
                // The scale saved from the last pinch is restored here, so reopening the page
                // shows the same zoom, and the next pinch goes on from it.
                image.Scale = account.wallPaper.scale;
                currentScale = image.Scale;
                RemoveButton.IsVisible = true;
                noImageLabel.IsVisible = false;
            }
            catch (Exception ex)
            {
                LogMessage LogMessage = new LogMessage();
                if (config.currentAccount.uid != null)
                {
                    if (LogMessage.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:WallPaperImagePage.setImage()]") == null)
                        _ = this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    return;
                }
            }
        }

        /// <summary>
        /// There is no await inside the try, so the file write and the config update finish before
        /// the caller goes on. OnPickPhotoButtonClicked relies on this when it calls setImage right
        /// afterwards.
        /// </summary>
        async void saveSelectedImage(byte[] image_data)
        {
            try
            {
                //ファイルパス
                string filename = selectedimageStr + "_" + account.server_address.Replace("https://", "") + "_" + account.uid;

                string filepath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), filename);

                // Overwrites any earlier chosen image for this account, because the file name
                // depends only on the prefix, the server address and the uid.
                System.IO.File.WriteAllBytes(filepath, image_data);

                account.wallPaper.selected_image = filepath;
                foreach (var acc in config.accountList)
                {
                    if (account.uid == acc.uid && account.server_address == acc.server_address)
                    {
                        acc.wallPaper.selected_image = filepath;
                    }
                }

                if (config.currentAccount.uid == account.uid && config.currentAccount.server_address == account.server_address)
                {
                    config.currentAccount.wallPaper.selected_image = filepath;
                    // selectedGradient is cleared here only for the current account. For the list
                    // entries, OnPickPhotoButtonClicked clears it after this call.
                    config.currentAccount.wallPaper.selectedGradient = false;
                }
                config.Save();
            }
            catch (Exception ex)
            {
                LogMessage LogMessage = new LogMessage();
                if (LogMessage.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:HomePage.saveSelectedImage()]") == null)
                {
                    await Application.Current.MainPage.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    return;
                }
            }
        }

        /// <summary>
        /// The button is disabled while the picker is open so it cannot be pressed again. It is
        /// enabled again only when the try block completes.
        /// </summary>
        async void OnPickPhotoButtonClicked(object sender, EventArgs e)
        {
            try
            {
                (sender as Button).IsEnabled = false;

                // The picker comes from the platform through DependencyService. A null stream
                // means nothing was picked, and the page is left unchanged.
                System.IO.Stream stream = await DependencyService.Get<IPhotoPickerService>().GetImageStreamAsync();

                if (stream != null)
                {
                    //保存
                    using (var ms = new MemoryStream())
                    {
                        // The picked stream is copied into memory and disposed, and then the bytes
                        // are written to file by saveSelectedImage.
                        stream.CopyTo(ms);
                        stream.Dispose();
                        saveSelectedImage(ms.ToArray());
                        foreach (var acc in config.accountList)
                        {
                            if (acc.uid == account.uid && acc.server_address == account.server_address)
                            {
                                acc.wallPaper.selectedGradient = false;
                                // Reloads from the file just written, and shows it at the
                                // account's saved scale.
                                setImage(selectedimageStr);
                            }
                        }
                        // A second Save is needed because the selectedGradient change above comes
                        // after the Save inside saveSelectedImage.
                        config.Save();
                    }
                    RemoveButton.IsVisible = true;
                }

                (sender as Button).IsEnabled = true;
            }
            catch (Exception ex)
            {
                LogMessage LogMessage = new LogMessage();
                if (config.currentAccount.uid != null)
                {
                    if (LogMessage.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:WallPaperImagePage.OnremovePhotoButtonClicked()]") == null)
                        await this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    return;
                }
            }
        }

        /// <summary>
        /// Clears the chosen image and the gradient flag, so OnAppearing will fall back to the
        /// default image the next time.
        /// </summary>
        async void OnRestoreButtonClicked(object sender, EventArgs e)
        {
            try
            {
                (sender as Button).IsEnabled = false;

                foreach (var acc in config.accountList)
                {
                    if (acc.uid == account.uid && acc.server_address == account.server_address)
                    {
                        acc.wallPaper.selected_image = null;
                        acc.wallPaper.selectedGradient = false;
                        // If no default image file exists, setImage builds the source from an
                        // empty path.
                        setImage(defaultimageStr);
                    }
                }

                if (config.currentAccount.uid == account.uid && config.currentAccount.server_address == account.server_address)
                {
                    config.currentAccount.wallPaper.selected_image = null;
                    config.currentAccount.wallPaper.selectedGradient = false;
                }

                config.Save();

                (sender as Button).IsEnabled = true;
            }
            catch (Exception ex)
            {
                LogMessage LogMessage = new LogMessage();
                if (config.currentAccount.uid != null)
                {
                    if (LogMessage.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:WallPaperImagePage.OnRestoreButtonClicked()]") == null)
                        await this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    return;
                }
            }
        }


        /// <summary>
        /// Switches the account to the gradient wallpaper. The image is cleared, but the chosen
        /// file stays in the documents folder.
        /// </summary>
        async void OnRemovePhotoButtonClicked(object sender, EventArgs e)
        {
            try
            {
                (sender as Button).IsEnabled = false;
                //画像を削除
                foreach (var acc in config.accountList)
                {
                    if (acc.uid == account.uid && acc.server_address == account.server_address)
                    {
                        acc.wallPaper.selectedGradient = true;
                        acc.wallPaper.selected_image = null;
                        image.Source = null;
                        RemoveButton.IsVisible = true;
                        noImageLabel.IsVisible = true;
                        // Awaited inside the loop, so the alert appears once for each matching
                        // entry before the current account is updated.
                        await this.DisplayAlert(Resx.AppResources.Change_wallpaper, Resx.AppResources.Changed_to_Gradation, "OK");
                    }
                }

                if (config.currentAccount.uid == account.uid && config.currentAccount.server_address == account.server_address)
                {
                    config.currentAccount.wallPaper.selectedGradient = true;
                    config.currentAccount.wallPaper.selected_image = null;
                    image.Source = null;
                    RemoveButton.IsVisible = true;
                    noImageLabel.IsVisible = true;
                }

                config.Save();
                // Whatever was set above, the remove button ends hidden, because there is no
                // chosen image left to remove.
                RemoveButton.IsVisible = false;
                (sender as Button).IsEnabled = true;
            }
            catch (Exception ex)
            {
                LogMessage LogMessage = new LogMessage();
                if (config.currentAccount.uid != null)
                {
                    if (LogMessage.displayError(ex, config.currentAccount.server_address, config.currentAccount.uid, "[ERR:WallPaperImagePage.OnremovePhotoButtonClicked()]") == null)
                        await this.DisplayAlert(Resx.AppResources.Internet_Offline, Resx.AppResources.Check_signal_status, "OK");
                    return;
                }
            }
        }

        // ピンチしたときの処理
        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            // Anchoring at the top-left corner makes the scaled image grow right and down. The
            // translation clamp below depends on this.
            if (e.Status == GestureStatus.Started)
            {
                startScale = image.Scale;
                image.AnchorX = 0;
                image.AnchorY = 0;
            }
            // 拡大(倍率変更)
            if (e.Status == GestureStatus.Running)
            {
                // Each Running update adds its step, scaled by the size at the start of the pinch.
                // With startScale 1, e.Scale values of 1.2 and then 1.1 give a scale of 1.2 and
                // then 1.3. Math.Max stops it from going below 1.
                currentScale += (e.Scale - 1) * startScale;
                currentScale = Math.Max(1, currentScale);

                // X, Y軸における移動座標を基準にスケールの原点を計算
                double originX = (image.X + _xOffset) / image.Width;
                // X, Y軸に対するスケール倍率
                double scaleX = image.Width / (image.Width * startScale);
                // スケール後の座標
                double pointerX = (e.ScaleOrigin.X - originX) * scaleX;

                // The same calculation as for X: the pinch origin is measured from the current
                // offset and divided by startScale.
                double originY = (image.Y + _yOffset) / image.Height;
                double scaleY = image.Height / (image.Height * startScale);
                double pointerY = (e.ScaleOrigin.Y - originY) * scaleY;

                // X, Y軸における始点を計算
                double xOffesetClamp = _xOffset - (pointerX * image.Width * (currentScale - startScale));
                // Shifts the image so the point under the fingers stays put as the scale grows
                // from startScale to currentScale.
                double yOffesetClamp = _yOffset - (pointerY * image.Height * (currentScale - startScale));

                // X, Y軸のオフセットに使用する値を制限
                image.TranslationX = xOffesetClamp.Clamp(-image.Width * (currentScale - 1), 0);
                // The range keeps the scaled image covering its frame. For a width of 400 at scale
                // 1.5, TranslationX stays between -200 and 0. Clamp comes from
                // Xamarin.Forms.Internals.
                image.TranslationY = yOffesetClamp.Clamp(-image.Height * (currentScale - 1), 0);

                // 倍率を反映
                image.Scale = currentScale;
            }
            // Only the scale is saved. _xOffset and _yOffset begin at 0 each time the page is
            // created, and setImage does not restore any translation.
            if (e.Status == GestureStatus.Completed)
            {
                // 移動した大きさを引用
                _xOffset = image.TranslationX;
                _yOffset = image.TranslationY;

                foreach (var acc in config.accountList)
                {
                    // The account is matched on uid and server_address, as in the other handlers.
                    if (acc.uid == account.uid && acc.server_address == account.server_address)
                    {
                        // The new scale is written to the matching list entry, and also to the
                        // current account when it is the same account, so setImage restores it
                        // later.
                        acc.wallPaper.scale = currentScale;
                        if (config.currentAccount.uid == acc.uid && config.currentAccount.server_address == acc.server_address)
                        {
                            config.currentAccount.wallPaper.scale = currentScale;
                        }
                        config.Save();
                    }
                }
            }
        }

    }
}
