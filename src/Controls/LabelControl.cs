/*
 * Defines preset Label subclasses that fix font size, color, alignment and spacing. Those that
 * call SetDynamicResource follow theme keys such as "PrimaryTextColor" and update when the key's
 * value changes; the others have fixed colors. PressSecondaryLabel adds a LongPress event, which
 * fires only when something calls OnLongPress, because a Forms Label has no long-press gesture of
 * its own.
 */
using System;
using Xamarin.Forms;

namespace dentatsukun.Controls
{
    public class LabelControl
    {
    }

    public class MainLabel : Label
    {
        public MainLabel()
        {
            FontSize = 22;
            // A dynamic resource rather than a fixed color, so the text color changes with the
            // theme.
            SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
        }
    }

    public class DeviceInfoLabel : Label
    {
        public DeviceInfoLabel()
        {
            FontSize = 22;
            // A key of its own, so device information can be colored apart from primary text.
            SetDynamicResource(Label.TextColorProperty, "DeviceInfoColor");
        }
    }

    public class HomeLabel : Label
    {
        public HomeLabel()
        {
            FontSize = 22;
            TextColor = Color.Black;
        }
    }

    public class SecondaryLabel : Label
    {
        public SecondaryLabel()
        {
            FontSize = 16;
            SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
        }
    }

    public class PressSecondaryLabel : Label
    {
        /// <summary>
        /// Raised only from OnLongPress. Nothing in this class detects a press itself.
        /// </summary>
        public event EventHandler LongPress;

        /// <summary>
        /// Unlike the other labels here, it sets no font or color, so the Label defaults apply.
        /// </summary>
        public PressSecondaryLabel()
        { }

        public void OnLongPress()
        {
            // With no handler attached, the event is skipped. Handlers get this label as sender
            // and empty EventArgs.
            if (LongPress != null)
            {
                LongPress(this, new EventArgs());
            }

        }

    }

    public class LinkLabel : Label
    {
        public LinkLabel()
        {
            FontSize = 18;
            TextColor = Color.Blue;
            TextDecorations = TextDecorations.Underline;
        }
    }

    public class GrayLabel : Label
    {
        public GrayLabel()
        {
            FontSize = 16;
            TextColor = Color.Gray;
        }
    }

    public class PageTitleLabel : Label
    {
        public PageTitleLabel()
        {
            FontSize = 24;
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.CenterAndExpand;
            VerticalTextAlignment = TextAlignment.Center;
            // Padding of 7 on every side puts space between the title text and its neighbours.
            Padding = 7;
            SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
        }
    }

    public class LargeLabel : Label
    {
        public LargeLabel()
        {
            FontSize = 28;
            SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
        }
    }

    public class TitleLabel : Label
    {
        public TitleLabel()
        {
            FontSize = 24;
            SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
        }
    }

    public class HomeTitleLabel : Label
    {
        public HomeTitleLabel()
        {
            FontSize = 22;
            TextColor = Color.White;
            FontAttributes = FontAttributes.Bold;
            HorizontalTextAlignment = TextAlignment.Center;
            // The top margin of 20 separates the title from whatever sits above it.
            Margin = new Thickness(0, 20, 0, 0);
        }
    }

    public class CopyrightLabel : Label
    {
        public CopyrightLabel()
        {
            FontSize = 16;
            TextColor = Color.Black;
            HorizontalTextAlignment = TextAlignment.Center;
            // Top padding of 20 falls inside the label's own bounds, unlike a margin.
            Padding = new Thickness(0, 20, 0, 0);
        }
    }

    public class CautionLabel : Label
    {
        public CautionLabel()
        {
            FontSize = 16;
            TextColor = Color.Red;
        }
    }


    public class BadgeLabel : Label
    {
        public BadgeLabel()
        {
            TextColor = Color.White;
            FontSize = 16;
            HorizontalTextAlignment = TextAlignment.Center;
            // The text is centered both ways, so it sits in the middle of whatever area the label
            // fills.
            VerticalTextAlignment = TextAlignment.Center;
        }
    }

    public class CategoryLabel : Label
    {
        public CategoryLabel()
        {
            FontSize = 16;
            TextColor = Color.White;
            VerticalTextAlignment = TextAlignment.Center;
            HorizontalTextAlignment = TextAlignment.Center;
            FontAttributes = FontAttributes.Bold;
        }
    }
}
