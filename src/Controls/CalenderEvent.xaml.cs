/*
 * Wraps a tappable view that turns a tap into a call on a bindable command. Only when the view's
 * binding context is an AdvancedEventModel is that model passed to the command; any other context
 * makes the tap do nothing.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace dentatsukun.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalenderEvent : ContentView
    {
        /// <summary>
        /// The default of null means a tap has no effect until a page binds a command to this
        /// property.
        /// </summary>
        public static BindableProperty CalenderEventCommandProperty = BindableProperty.Create(
            propertyName: "CalenderEventCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(CalenderEvent),
            defaultValue: null);

        public CalenderEvent()
        {
            InitializeComponent();
        }

        public ICommand CalenderEventCommand
        {
            get { return (ICommand)GetValue(CalenderEventCommandProperty); }
            set { SetValue(CalenderEventCommandProperty, value); }
        }

        /// <summary>
        /// The command gets the model itself as its parameter. CanExecute is not checked before
        /// Execute is called.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var viewModel = BindingContext as Models.AdvancedEventModel;

            if (viewModel != null)
            {
                CalenderEventCommand?.Execute(viewModel);
            }
        }
    }
}
