/*
 * Data template whose content is defined in its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dentatsukun.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CalendarHeader : DataTemplate
	{
		public CalendarHeader()
		{
			// Loads the template's content from its XAML when the template is constructed.
			InitializeComponent();
		}
	}
}
