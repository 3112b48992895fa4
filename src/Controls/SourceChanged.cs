using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace dentatsukun.Controls
{
    public partial class Source
    {
        /// <summary>
        /// Hands the scanner to the handler of the source's kind; other kinds leave it as it is.
        /// </summary>
        internal void OnSourceChanged(ZXingScannerView scanner)
        {
            if (ImageSource is FileImageSource)
            {
                FileImageSourceChanged(scanner);
            }
        }
    }
}
