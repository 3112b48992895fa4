/*
 * Defines preset Image subclasses. Three of them size their width as a fraction of the device
 * width taken from the AppConfig singleton. The rest use fixed sizes.
 */
using Xamarin.Forms;

namespace dentatsukun.Controls
{
    public class ImageControl
    {
    }

    public class MainImage : Image
    {
        private AppConfig config = AppConfig.getInstance();

        public MainImage()
        {
            // The width is computed once, at construction. On a device 400 wide this gives 0.8 ×
            // 400 = 320, and a later change to deviceWidth does not resize existing images.
            WidthRequest = config.deviceWidth * 0.8;
        }
    }

    public class LogoImageLarge : Image
    {
        private AppConfig config = AppConfig.getInstance();
        public LogoImageLarge()
        {
            // 90 percent of the device width, so 360 on a device 400 wide.
            WidthRequest = config.deviceWidth * 0.9;
        }
    }
    public class ScrollImage : Image
    {
        public ScrollImage()
        {
            WidthRequest = 40;
            Margin = new Thickness(0, 0, 10, 10);
            HorizontalOptions = LayoutOptions.End;
            VerticalOptions = LayoutOptions.End;
            // Loaded as an embedded resource by its manifest name. The image must be built into
            // the assembly under exactly this name.
            Source = ImageSource.FromResource("dentatsukun.img.scroll_arrow.png");
        }
    }

    public class LogoImageSmall : Image
    {
        private AppConfig config = AppConfig.getInstance();

        public LogoImageSmall()
        {
            // 70 percent of the device width, so 280 on a device 400 wide.
            WidthRequest = config.deviceWidth * 0.7;

        }
    }

    public class FooterMenuImage : Image
    {
        public FooterMenuImage()
        {
            // A fixed 40 by 40 icon, fully opaque and centered vertically.
            WidthRequest = 40;
            HeightRequest = 40;
            VerticalOptions = LayoutOptions.Center;
            Opacity = 1;
        }
    }
}
