/*
 * Preset button kinds for the app's pages. Each constructor gives the same height and corner
 * radius from ThemeConfig. Each then sets its own colours, either fixed from ThemeConfig hex
 * strings or, for TertiaryButton, taken from a resource. ButtonControl itself holds no members.
 */
using Xamarin.Forms;

namespace dentatsukun.Controls
{
    public class ButtonControl
    {
    }

    public class MainButton : Button
    {
        public MainButton()
        {
            // These are local values, so a Style's setters cannot override them. An attribute
            // written in XAML can, because it is applied after this constructor runs.
            HeightRequest = ThemeConfig.mainButtonHeight;
            CornerRadius = ThemeConfig.mainButtonCornerRadius;
            BackgroundColor = Color.FromHex(ThemeConfig.mainButtonBackgroundColor);
            TextColor = Color.White;
        }
    }

    /// <summary>
    /// No colours are set, so the background and text colour stay at the platform default or come
    /// from a Style.
    /// </summary>
    public class CancelButton : Button
    {
        public CancelButton()
        {
            HeightRequest = ThemeConfig.mainButtonHeight;
            CornerRadius = ThemeConfig.mainButtonCornerRadius;
        }
    }

    public class PageButton : Button
    {
        public PageButton()
        {
            HeightRequest = ThemeConfig.mainButtonHeight;
            CornerRadius = ThemeConfig.mainButtonCornerRadius;
            BackgroundColor = Color.White;
            TextColor = Color.FromHex(ThemeConfig.pageButtonTextColor);
        }
    }

    public class BorderButton : Button
    {
        public BorderButton()
        {
            HeightRequest = ThemeConfig.mainButtonHeight;
            CornerRadius = ThemeConfig.mainButtonCornerRadius;
            BorderWidth = 1;
            BorderColor = Color.FromHex(ThemeConfig.mainButtonBackgroundColor);
            BackgroundColor = Color.White;
            TextColor = Color.FromHex(ThemeConfig.mainButtonBackgroundColor);
        }
    }

    public class DeleteButton : Button
    {
        public DeleteButton()
        {
            HeightRequest = ThemeConfig.mainButtonHeight;
            CornerRadius = ThemeConfig.mainButtonCornerRadius;
            BackgroundColor = Color.FromHex(ThemeConfig.redColor);
            TextColor = Color.White;
        }
    }

    public class TertiaryButton : Button
    {
        public TertiaryButton()
        {
            HeightRequest = ThemeConfig.mainButtonHeight;
            CornerRadius = ThemeConfig.mainButtonCornerRadius;
            // A dynamic resource keeps tracking the "PrimaryTextColor" entry, so the text colour
            // follows whenever that resource is replaced. This differs from the fixed colours of
            // the other kinds.
            SetDynamicResource(TextColorProperty, "PrimaryTextColor");
        }
    }
}
