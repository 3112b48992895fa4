/*
 * Code-behind for a XAML page that only loads its markup.
 */
using Xamarin.Essentials;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dentatsukun
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class git_hub : ContentPage
    {
        public git_hub()
        {
            InitializeComponent();
        }
    }
}
