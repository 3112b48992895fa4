/*
 * Holds one reply choice's text and colour; only setting choice_color raises PropertyChanged, so
 * bindings follow colour changes, while later changes to reply_choice are not announced.
 */
using System.ComponentModel;

using Xamarin.Forms;

namespace dentatsukun.Views
{
    public class Choice : INotifyPropertyChanged
    {
        public string reply_choice { get; set; }
        private Color _choice_color;
        public Color choice_color
        {
            get
            {
                return _choice_color;
            }
            set
            {
                _choice_color = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(choice_color)));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
