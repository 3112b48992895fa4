/*
 * Holds a XAML-defined page; the code only loads the layout and keeps the shared AppConfig
 * instance.
 */
using dentatsukun.Datas;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dentatsukun.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class SettingPlacePage : ContentPage
    {
        //Appconfigクラス
        private AppConfig config = AppConfig.getInstance();

        public SettingPlacePage()
        {
            InitializeComponent();
        }
    }
}
