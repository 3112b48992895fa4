/*
 * Defines preset Frame subclasses, so pages can declare styled frames without repeating shadow,
 * padding, corner and color settings. Several take their background from a dynamic resource key,
 * so they recolor when that key's value in the resource dictionary changes. The badge frames use a
 * fixed red instead.
 */
using Xamarin.Forms;

namespace dentatsukun.Controls
{
    public class FrameControl
    {
    }

    public class MainFrame : Frame
    {
        public MainFrame()
        {
            HasShadow = false;
            Padding = 0;
            // SetDynamicResource keeps the lookup live rather than copying the color once, so a
            // theme change also updates frames that already exist.
            SetDynamicResource(BackgroundColorProperty, "ControlBackgroundColor");
        }
    }

    public class MainBorderFrame : Frame
    {
        public MainBorderFrame()
        {
            BorderColor = Color.FromHex("#aaa");
            HasShadow = false;
            Padding = 5;
            SetDynamicResource(BackgroundColorProperty, "ControlBackgroundColor");
        }
    }

    public class HomeButtonFrame : Frame
    {
        public HomeButtonFrame()
        {
            HasShadow = false;
            CornerRadius = 5;
            Padding = 0;
        }
    }


    public class PickerBorderFrame : Frame
    {
        public PickerBorderFrame()
        {
            BorderColor = Color.FromHex("#aaa");
            HasShadow = false;
            Padding = 0;
            SetDynamicResource(BackgroundColorProperty, "ControlBackgroundColor");
        }
    }

    /// <summary>
    /// The badge variants differ only in corner radius (20, 15, 10) and padding. The radius is not
    /// tied to the frame's size, so how round a badge looks depends on the size it gets from its
    /// layout.
    /// </summary>
    public class MainBadgeFrame : Frame
    {
        public MainBadgeFrame()
        {
            HasShadow = false;
            Padding = 0;
            BackgroundColor = Color.Red;
            CornerRadius = 20;
        }
    }

    public class SecondaryBadgeFrame : Frame
    {
        public SecondaryBadgeFrame()
        {
            HasShadow = false;
            Padding = new Thickness(5);
            BackgroundColor = Color.Red;
            CornerRadius = 15;
        }
    }


    public class SmallBadgeFrame : Frame
    {
        public SmallBadgeFrame()
        {
            HasShadow = false;
            Padding = new Thickness(5);
            BackgroundColor = Color.Red;
            CornerRadius = 10;
        }
    }

    /// <summary>
    /// A margin of 5 above and below gives 10 units between cards stacked one after another.
    /// </summary>
    public class CardFrame : Frame
    {
        public CardFrame()
        {
            HasShadow = false;
            Padding = new Thickness(5);
            Margin = new Thickness(0, 5, 0, 5);
            SetDynamicResource(BackgroundColorProperty, "CardBackgroundColor");
        }
    }

    /// <summary>
    /// A fixed 40 by 40 square, centered vertically in its container.
    /// </summary>
    public class CategoryFrame : Frame
    {
        public CategoryFrame()
        {
            HasShadow = false;
            Padding = 0;
            WidthRequest = 40;
            HeightRequest = 40;
            VerticalOptions = LayoutOptions.Center;
            Margin = new Thickness(0, 0, 0, 0);
        }
    }

    public class LINEBannerFrame : Frame
    {
        public LINEBannerFrame()
        {
            this.HasShadow = false;
            this.Padding = 5;
            this.VerticalOptions = LayoutOptions.Center;
            this.Margin = new Thickness(0, 10, 0, 10);

            // The hex string is read and parsed once, at construction. Changing
            // ThemeConfig.LINEColor later does not recolor frames that already exist.
            this.BorderColor = Color.FromHex(ThemeConfig.LINEColor);
        }
    }
}
