/*
 * Page that displays the file at the given path by handing that same path to both the Source and
 * the Uri of its pdf_Webview control.
 */
using dentatsukun.TemplatePage;
using System;
using System.Security;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dentatsukun.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PDFWebViewPage : ContentPage
    {

        AppConfig config = AppConfig.getInstance();

        public PDFWebViewPage(string filePath)
        {
            InitializeComponent();

            pdf_Webview.Source = filePath;
            pdf_Webview.Uri = filePath;

        }
    }
}
