/*
 * Declares a class whose only member is an empty parameterless constructor.
 */
using Xamarin.Forms;

namespace dentatsukun.Views
{
    public class BoolToShowTriangleSwitchConverter
    {
        public BoolToShowTriangleSwitchConverter()
        {
        }
    }
}
