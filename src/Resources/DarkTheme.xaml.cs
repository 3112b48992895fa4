/*
 * Code-behind for a Xamarin.Forms resource dictionary whose XAML is compiled at build time.
 */
namespace dentatsukun.Resources {
    using Xamarin.Forms;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class DarkTheme : global::Xamarin.Forms.ResourceDictionary {
        
        public DarkTheme() {
            // Loads the dictionary's entries from its XAML; without this call the dictionary stays
            // empty.
            this.InitializeComponent();
        }
    }
}
