// Stand-in for the ZXing.Net.Mobile.Forms package (not served by NuGet here): there is no camera,
// so the scanner page shows its overlay texts and takes the code's text in an Entry; completing it
// (Enter or the Scan button) reports a ZXing.Result with that text while IsScanning is true.
using System.Text;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerPage : ContentPage
    {
        readonly Label topLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
        readonly Label bottomLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
        readonly Entry codeEntry = new Entry { Placeholder = "QR code text" };

        public ZXingScannerPage()
        {
            var scanButton = new Button { Text = "Scan" };
            codeEntry.Completed += (sender, e) => Scan();
            scanButton.Clicked += (sender, e) => Scan();
            Content = new StackLayout
            {
                Padding = 10,
                Children = { topLabel, codeEntry, scanButton, bottomLabel }
            };
        }

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; } = true;

        public string DefaultOverlayTopText
        {
            get => topLabel.Text;
            set => topLabel.Text = value;
        }

        public string DefaultOverlayBottomText
        {
            get => bottomLabel.Text;
            set => bottomLabel.Text = value;
        }

        void Scan()
        {
            string text = codeEntry.Text;
            if (!IsScanning || string.IsNullOrEmpty(text))
            {
                return;
            }
            OnScanResult?.Invoke(new Result(text, Encoding.UTF8.GetBytes(text), new ResultPoint[0], BarcodeFormat.QR_CODE));
        }
    }

    // The camera view; only its size is set by the app.
    public class ZXingScannerView : View
    {
    }
}

namespace ZXing.Mobile
{
    // Declares the namespace that the app imports.
    internal static class NamespaceMarker
    {
    }
}
