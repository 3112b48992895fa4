// Stand-in for the ColorPicker.Xamarin.Forms package (not served by NuGet here): instead of a
// drawn wheel, an Entry where the colour is typed as #RRGGBB, and a swatch and Label showing the
// selected colour. Each change of SelectedColor, typed or set from code, raises
// SelectedColorChanged.
using System;
using System.Text.RegularExpressions;
using ColorPicker.BaseClasses.ColorPickerEventArgs;
using Xamarin.Forms;

namespace ColorPicker.BaseClasses.ColorPickerEventArgs
{
    public class ColorChangedEventArgs : EventArgs
    {
        public ColorChangedEventArgs(Color newColor)
        {
            NewColor = newColor;
        }

        public Color NewColor { get; }
    }
}

namespace ColorPicker
{
    public class ColorWheel : ContentView
    {
        // Stored only: this picker has no sliders or wheel to lay out.
        public static readonly BindableProperty ShowAlphaSliderProperty =
            BindableProperty.Create(nameof(ShowAlphaSlider), typeof(bool), typeof(ColorWheel), false);
        public static readonly BindableProperty ShowLuminositySliderProperty =
            BindableProperty.Create(nameof(ShowLuminositySlider), typeof(bool), typeof(ColorWheel), false);
        public static readonly BindableProperty ShowLuminosityWheelProperty =
            BindableProperty.Create(nameof(ShowLuminosityWheel), typeof(bool), typeof(ColorWheel), false);
        public static readonly BindableProperty VerticalProperty =
            BindableProperty.Create(nameof(Vertical), typeof(bool), typeof(ColorWheel), false);

        public static readonly BindableProperty SelectedColorProperty =
            BindableProperty.Create(nameof(SelectedColor), typeof(Color), typeof(ColorWheel), Color.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((ColorWheel)bindable).OnSelectedColorChanged((Color)newValue));

        static readonly Regex HexColor = new Regex("^#[0-9A-Fa-f]{6}$");

        readonly Entry colorEntry = new Entry { Placeholder = "#RRGGBB", MaxLength = 7 };
        readonly BoxView swatch = new BoxView { WidthRequest = 30, HeightRequest = 30 };
        readonly Label colorLabel = new Label { VerticalTextAlignment = TextAlignment.Center };

        public ColorWheel()
        {
            colorEntry.TextChanged += (sender, e) =>
            {
                if (e.NewTextValue != null && HexColor.IsMatch(e.NewTextValue))
                {
                    SelectedColor = Color.FromHex(e.NewTextValue);
                }
            };
            Content = new StackLayout
            {
                Children =
                {
                    colorEntry,
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { swatch, colorLabel } }
                }
            };
        }

        public event EventHandler<ColorChangedEventArgs> SelectedColorChanged;

        public bool ShowAlphaSlider
        {
            get => (bool)GetValue(ShowAlphaSliderProperty);
            set => SetValue(ShowAlphaSliderProperty, value);
        }

        public bool ShowLuminositySlider
        {
            get => (bool)GetValue(ShowLuminositySliderProperty);
            set => SetValue(ShowLuminositySliderProperty, value);
        }

        public bool ShowLuminosityWheel
        {
            get => (bool)GetValue(ShowLuminosityWheelProperty);
            set => SetValue(ShowLuminosityWheelProperty, value);
        }

        public bool Vertical
        {
            get => (bool)GetValue(VerticalProperty);
            set => SetValue(VerticalProperty, value);
        }

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        void OnSelectedColorChanged(Color color)
        {
            string hex = "#" + ((int)Math.Round(color.R * 255)).ToString("X2")
                + ((int)Math.Round(color.G * 255)).ToString("X2") + ((int)Math.Round(color.B * 255)).ToString("X2");
            if (!HexColor.IsMatch(colorEntry.Text ?? "") || Color.FromHex(colorEntry.Text) != color)
            {
                colorEntry.Text = hex;
            }
            swatch.Color = color;
            colorLabel.Text = hex;
            SelectedColorChanged?.Invoke(this, new ColorChangedEventArgs(color));
        }
    }
}
