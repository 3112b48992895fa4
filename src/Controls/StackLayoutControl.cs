/*
 * Layout and line presets for page parts. Each constructor sets a background, either from a named
 * resource that is tracked for changes or from a fixed colour. The header also fixes its
 * orientation and its height from ThemeConfig. StackLayoutControl holds no members.
 */
using Xamarin.Forms;

namespace dentatsukun.Controls
{
    public class StackLayoutControl
    {
    }

    public class HeaderStackLayout : StackLayout
    {
        public HeaderStackLayout()
        {
            // Horizontal orientation lays the header's children left to right, in a strip of the
            // fixed header height.
            Orientation = StackOrientation.Horizontal;
            HeightRequest = ThemeConfig.headerHeight;
            SetDynamicResource(BackgroundColorProperty, "HeaderBackgroundColor");
        }
    }

    public class FooterStackLayout : StackLayout
    {
        public FooterStackLayout()
        {
            SetDynamicResource(BackgroundColorProperty, "FooterBackColor");
        }
    }

    public class LayerStackLayout : StackLayout
    {
        public LayerStackLayout()
        {
            BackgroundColor = Color.Transparent;
        }
    }

    public class MainStackLayout : StackLayout
    {
        public MainStackLayout()
        {
            SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor");
        }
    }

    public class LineBoxView : BoxView
    {
        public LineBoxView()
        {
            HeightRequest = ThemeConfig.lineHeight;
            Color = Color.FromHex(ThemeConfig.mainColor);
        }
    }
}
