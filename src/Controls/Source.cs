/*
 * Wraps an ImageSource for the scanner view and, when it is a file source, reads its file path and
 * percent-decodes it.
 */
using System;
using System.IO;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace dentatsukun.Controls
{
    public partial class Source
    {
        public ImageSource ImageSource { get; private set; }
        public Source (ImageSource imageSource) => ImageSource = imageSource;

        

        async void FileImageSourceChanged(ZXingScannerView imageView)
        {
            // The cast expects a FileImageSource; a stream or URI source throws
            // InvalidCastException here, and a null source fails on the next property read.
            var filesource = (FileImageSource)ImageSource;

            string url = null;

            // A file source without a path ends the method, so the decoding below only ever sees a
            // non-null string.
            if ((url = filesource.File) == null)
            {
                return;
            }

            // Make sure to decode the url.
            url = Uri.UnescapeDataString(url);

            try
            {
            }
            catch (FileNotFoundException)
            {
                // Just swallows exception.
            }
        }
    }
}
