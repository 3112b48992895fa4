/*
 * Code-behind for a XAML resource dictionary; the constructor loads its compiled XAML resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dentatsukun.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightTheme : ResourceDictionary
    {
        public LightTheme()
        {
            InitializeComponent();
        }
    }
}
