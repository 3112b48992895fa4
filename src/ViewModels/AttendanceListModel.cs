/*
 * Holds the bindable state of an attendance calendar screen: the shown month and year, the
 * selected date, the culture, the allowed date range, a collection of calendar events and five
 * command slots. It also holds the titles, texts, colors and visibility flags of a picker, an
 * editor and a button. Each property setter goes through BaseViewModel.SetProperty, so a binding
 * is told of a change only when the new value differs from the stored one. The date defaults are
 * read from DateTime.Today once, when the instance is created.
 */
using Xamarin.Plugin.Calendar.Models;
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Input;
using Xamarin.Forms;

namespace dentatsukun.ViewModels
{
    /// <summary>
    /// Has no constructor of its own; all starting values come from the field initializers below.
    /// </summary>
    public class AttendanceListModel : BaseViewModel
    {
        /// <summary>
        /// Starts as the invariant culture, so anything formatted with Culture is culture-neutral
        /// until a caller sets another one.
        /// </summary>
        CultureInfo _culture = CultureInfo.InvariantCulture;
        /// <summary>
        /// Month and year start at today's values, e.g. an instance created on any day in March
        /// starts with Month 3 and the current year.
        /// </summary>
        int _month = DateTime.Today.Month;
        int _year = DateTime.Today.Year;
        /// <summary>
        /// Nullable so that null can stand for no selected day; it starts as today at midnight,
        /// since DateTime.Today has no time part.
        /// </summary>
        DateTime? _selectedDate = DateTime.Today;
        
        string _input_title;
        string _picker_title;
        IList _items_source;
        bool _pickerIsVisible;
        bool _editorIsVisible;
        int _selectedIndex;
        bool _buttonIsVisible;
        /// <summary>
        /// A handler kept as a bindable property rather than an event; assigning the same delegate
        /// again raises no notification, because delegates with the same target and method compare
        /// equal.
        /// </summary>
        EventHandler _selectedIndexChanged;
        string _pickedText;
        string _buttonText;
        string _editorText;
        Color _buttonColor;
        Color _textColor;
        string _dateText;
        /// <summary>
        /// Fixed lower bound for selectable dates, independent of today.
        /// </summary>
        DateTime _minimumDate = new DateTime(2019, 4, 29);
        /// <summary>
        /// Upper bound of five months after today, computed once at creation; AddMonths clamps the
        /// day, e.g. the 31st of a month moved into a 30-day month lands on the 30th.
        /// </summary>
        DateTime _maximumDate = DateTime.Today.AddMonths(5);
        /// <summary>
        /// Getter-only and created once; callers change its contents instead of replacing it, and
        /// this class raises no PropertyChanged for it.
        /// </summary>
        public EventCollection Events { get; } = new EventCollection();
        /// <summary>
        /// The commands are plain auto-properties without notification, so a binding sees only a
        /// command assigned before it reads the property.
        /// </summary>
        public ICommand DayTappedCommand { get; set; }
        public ICommand EventSelectedCommand { get; set; }
        public ICommand PrevTappedCommand { get; set; }
        public ICommand NextTappedCommand { get; set; }
        public ICommand UpdateButtonCommand { get; set; }
        

        /// <summary>
        /// プロパティ：InputTitle
        /// </summary>
        public string InputTitle
        { 
            get { return this._input_title; }
            set
            {
                this.SetProperty(ref _input_title, value);
            }
        }

        /// <summary>
        /// プロパティ：PickerTitle
        /// </summary>
        public string PickerTitle
        {
            get { return this._picker_title; }
            set
            {
                this.SetProperty(ref _picker_title, value);
            }
        }

        /// <summary>
        /// プロパティ：PickerItemsSource
        /// </summary>
        public IList PickerItemsSource
        {
            get { return this._items_source; }
            set
            {
                // Equality here is that of the list object, so for list types that don't override
                // Equals, assigning the same instance again after changing its items raises no
                // notification.
                this.SetProperty(ref _items_source, value);
            }
        }

        /// <summary>
        /// プロパティ：PickerIsVisible
        /// </summary>
        public bool PickerIsVisible
        {
            get { return this._pickerIsVisible; }
            set
            {
                this.SetProperty(ref _pickerIsVisible, value);
            }
        }

        /// <summary>
        /// プロパティ：EditorIsVisible
        /// </summary>
        public bool EditorIsVisible
        {
            get { return this._editorIsVisible; }
            set
            {
                this.SetProperty(ref _editorIsVisible, value);
            }
        }

        /// <summary>
        /// プロパティ：SelectedIndex
        /// </summary>
        public int SelectedIndex
        {
            get { return this._selectedIndex; }
            set
            {
                // Starts at 0, the int default; no range check against PickerItemsSource is made.
                this.SetProperty(ref _selectedIndex, value);
            }
        }

        /// <summary>
        /// プロパティ：ButtonIsVisible
        /// </summary>
        public bool ButtonIsVisible
        {
            get { return this._buttonIsVisible; }
            set
            {
                this.SetProperty(ref _buttonIsVisible, value);
            }
        }

        /// <summary>
        /// プロパティ：Attendance_SelectedIndexChanged
        /// </summary>
        public EventHandler Attendance_SelectedIndexChanged
        {
            get { return this._selectedIndexChanged; }
            set
            {
                this.SetProperty(ref _selectedIndexChanged, value);
            }
        }

        /// <summary>
        /// プロパティ：PickedText
        /// </summary>
        public string PickedText
        {
            get { return this._pickedText; }
            set
            {
                this.SetProperty(ref _pickedText, value);
            }
        }

        /// <summary>
        /// プロパティ：ButtonText
        /// </summary>
        public string ButtonText
        {
            get { return this._buttonText; }
            set
            {
                this.SetProperty(ref _buttonText, value);
            }
        }

        /// <summary>
        /// プロパティ：EditorText
        /// </summary>
        public string EditorText
        {
            get { return this._editorText; }
            set
            {
                this.SetProperty(ref _editorText, value);
            }
        }

        /// <summary>
        /// プロパティ：ButtonColor
        /// </summary>
        public Color ButtonColor
        {
            get { return this._buttonColor; }
            set
            {
                this.SetProperty(ref _buttonColor, value);
            }
        }

        /// <summary>
        /// プロパティ：TextColor
        /// </summary>
        public Color TextColor
        {
            get { return this._textColor; }
            set
            {
                this.SetProperty(ref _textColor, value);
            }
        }

        /// <summary>
        /// プロパティ：DateText
        /// </summary>
        public string DateText
        {
            get { return this._dateText; }
            set
            {
                this.SetProperty(ref _dateText, value);
            }
        }

        /// <summary>
        /// プロパティ：Culture
        /// </summary>
        public CultureInfo Culture
        {
            get { return this._culture; }
            set
            {
                this.SetProperty(ref _culture, value);
            }
        }

        /// <summary>
        /// プロパティ：Month
        /// </summary>
        public int Month
        {
            get { return this._month;}
            set {
                // No range check: any int, including 0 or 13, is stored and reported to bindings
                // as is.
                this.SetProperty(ref _month, value);
            }
        }

        /// <summary>
        /// プロパティ：Year
        /// </summary>
        public int Year
        {
            get { return this._year; }
            set {
                this.SetProperty(ref _year, value);
            }
        }

        /// <summary>
        /// プロパティ：SelectedDate
        /// </summary>
        public DateTime? SelectedDate
        {
            get { return this._selectedDate; }
            set {
                // Setting null clears the selection and notifies; setting a date equal to the
                // stored one, time part included, does nothing.
                this.SetProperty(ref _selectedDate, value);
            }
        }

        /// <summary>
        /// プロパティ：MinimumDate
        /// </summary>
        public DateTime MinimumDate
        {
            get { return this._minimumDate; }
            set
            {
                this.SetProperty(ref _minimumDate, value);
            }
        }

        /// <summary>
        /// プロパティ：MaximumDate
        /// </summary>
        public DateTime MaximumDate
        {
            get { return this._maximumDate; }
            set
            {
                // Not checked against MinimumDate; a value earlier than it is stored unchanged.
                this.SetProperty(ref _maximumDate, value);
            }
        }
    }
}
