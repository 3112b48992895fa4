using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace dentatsukun.Controls
{
    /// <summary>
    /// Lets XAML content placed inside the element set Source, so an image source can be given
    /// directly as child content.
    /// </summary>
    [ContentProperty(nameof(ZxingView.Source))]
    public class ZxingView : ContentView
    {
        private readonly ZXingScannerView scanner;
        public ZXingScannerView Scanner => scanner;

        #region Source property

        /// <summary>
        /// Identifies the <see cref="Source"/> bindable property.
        /// </summary>
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(
                nameof(Source),
                typeof(ImageSource),
                typeof(ZxingView),
                defaultValue: null,
                propertyChanged: (bindable, oldValue, newValue) => ((ZxingView)bindable).OnSourceChanged());

        /// <summary>
        /// Gets or sets the zoomable content of this image.
        /// </summary>
        /// <remarks>
        /// Type of the source can be any of <see cref="StreamImageSource"/>,
        /// <see cref="FileImageSource"/>, or <see cref="UriImageSource"/>.
        /// </remarks>
        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        #endregion

        public ZxingView()
        {
            // Fixed 250x250 request; the scanner is the only content of this view and is exposed
            // through Scanner.
            scanner = new ZXingScannerView
            {
                WidthRequest = 250,
                HeightRequest = 250
            };
            Content = scanner;
        }

        void OnSourceChanged() =>
            OnSourceChanged(Source);

        /// <summary>
        /// Wraps the new value in a Source helper, applies it to the scanner, then writes back the
        /// helper's ImageSource, which re-raises the property-changed callback only if that value
        /// differs.
        /// </summary>
        void OnSourceChanged(ImageSource source)
        {
            // Builds a fresh helper for every change; nothing is kept between calls.
            Source sourceHelper = new Source(source);
            sourceHelper.OnSourceChanged(scanner);
            Source = sourceHelper.ImageSource;

        }
    }
}
