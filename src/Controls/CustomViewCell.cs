/*
 * Provides a list cell that stores a bindable color for its selected state; nothing in this class
 * applies that color to the display.
 */
using Xamarin.Forms;

namespace dentatsukun.Controls
{
    public class CustomViewCell : ViewCell
    {
        /// <summary>
        /// Color.Default stands for no explicit color chosen.
        /// </summary>
        public static readonly BindableProperty SelectedBackgroundColorProperty = BindableProperty.Create(
            propertyName: "SelectedBackgroundColor",
            returnType: typeof(Color),
            declaringType: typeof(CustomViewCell),
            defaultValue: Color.Default);

        public Color SelectedBackgroundColor
        {
            get { return (Color)GetValue(SelectedBackgroundColorProperty); }
            set { SetValue(SelectedBackgroundColorProperty, value); }
        }
    }
}
