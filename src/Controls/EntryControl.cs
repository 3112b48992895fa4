/*
 * Defines preset Entry subclasses that share a height from ThemeConfig and black text on a white
 * background.
 */
using Xamarin.Forms;

namespace dentatsukun.Controls
{
    public class EntryControl
    {
    }

    public class MainEntry : Entry
    {
        public MainEntry()
        {
            HeightRequest = ThemeConfig.mainInputHeight;
            TextColor = Color.Black;
            BackgroundColor = Color.White;
        }
    }

    /// <summary>
    /// Shows a numeric keyboard and masks what is typed, with zero margin so the entry adds no
    /// spacing of its own around it.
    /// </summary>
    public class PasswordEntry : Entry
    {
        public PasswordEntry()
        {
            HeightRequest = ThemeConfig.mainInputHeight;
            Keyboard = Keyboard.Numeric;
            TextColor = Color.Black;
            BackgroundColor = Color.White;
            IsPassword = true;
            Margin = 0;
        }
    }

}
