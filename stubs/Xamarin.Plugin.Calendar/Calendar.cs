// Stand-in for the Xamarin.Plugin.Calendar package (not served by NuGet here): a month calendar
// made of plain Forms views. It shows the HeaderSectionTemplate's content (bound to the calendar),
// the week day names of Culture and one Button a day, its text the day number. Days before
// MinimumDate are disabled, days that are keys of Events take the event's colours (the background
// colour also written after the number), and tapping a day selects it and runs DayTappedCommand
// with that date.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Plugin.Calendar.Enums;
using Xamarin.Plugin.Calendar.Interfaces;
using Xamarin.Plugin.Calendar.Models;

namespace Xamarin.Plugin.Calendar.Enums
{
    /// <summary>
    /// Background is the only value here, while the plugin's EventIndicatorType also has dot
    /// styles. The value set on Calendar never changes how this stub draws events.
    /// </summary>
    public enum EventIndicatorType
    {
        Background
    }
}

namespace Xamarin.Plugin.Calendar.Interfaces
{
    public interface IPersonalizableDayEvent
    {
        Color? EventIndicatorColor { get; }
        Color? EventIndicatorSelectedColor { get; }
        Color? EventIndicatorTextColor { get; }
        Color? EventIndicatorSelectedTextColor { get; }
    }
}

namespace Xamarin.Plugin.Calendar.Models
{
    // The events of each day; a calendar showing them is redrawn when a day is added or removed.
    public class EventCollection : Dictionary<DateTime, ICollection>
    {
        internal event EventHandler Changed;

        public new void Add(DateTime date, ICollection events)
        {
            base.Add(date, events);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public new bool Remove(DateTime date)
        {
            bool removed = base.Remove(date);
            if (removed)
            {
                Changed?.Invoke(this, EventArgs.Empty);
            }
            return removed;
        }
    }
}

namespace Xamarin.Plugin.Calendar.Controls
{
    public class Calendar : ContentView
    {
        readonly StackLayout stack = new StackLayout { Spacing = 0 };
        /// <summary>
        /// The selected day's fill is fixed at SkyBlue. The plugin lets it be set through
        /// SelectedDayBackgroundColor.
        /// </summary>
        readonly Color selectedFillColor = Color.SkyBlue;
        DateTime shownMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        View header;

        bool showMonthPicker = true;
        bool headerSectionVisible = true;
        bool otherMonthDayIsVisible = true;
        CultureInfo culture = CultureInfo.CurrentCulture;
        Color monthLabelColor = Color.Default;
        Color todayFillColor = Color.Default;
        Color todayTextColor = Color.Default;
        Color disabledDayColor = Color.Default;
        Color eventIndicatorColor = Color.Default;
        Color eventIndicatorTextColor = Color.Default;
        Color deselectedDayTextColor = Color.Default;
        Color otherMonthDayColor = Color.Default;
        float dayViewCornerRadius;
        Style daysLabelStyle;
        DateTime minimumDate = DateTime.MinValue;
        DateTime? selectedDate;
        EventCollection events;
        DataTemplate headerSectionTemplate;

        public Calendar()
        {
            PrevLayoutUnitCommand = new Command(() => ShowMonth(shownMonth.AddMonths(-1)));
            NextLayoutUnitCommand = new Command(() => ShowMonth(shownMonth.AddMonths(1)));
            Content = stack;
            Build();
        }

        // Stored only: this calendar has no year picker, swipe, footer or arrows of its own.
        public bool ShowYearPicker { get; set; }
        public bool SwipeUpToHideEnabled { get; set; }
        public bool FooterArrowVisible { get; set; }
        public bool FooterSectionVisible { get; set; }
        public Color ArrowsColor { get; set; }
        public EventIndicatorType EventIndicatorType { get; set; }
        public ICommand DayTappedCommand { get; set; }

        public ICommand PrevLayoutUnitCommand { get; }
        public ICommand NextLayoutUnitCommand { get; }
        public string LayoutUnitText => culture.DateTimeFormat.GetMonthName(shownMonth.Month);

        public int Year
        {
            get => shownMonth.Year;
            set => ShowMonth(new DateTime(value, shownMonth.Month, 1));
        }

        /// <summary>
        /// These are plain properties that raise PropertyChanged, with no BindableProperty fields
        /// like the plugin's, so a XAML binding cannot target them.
        /// </summary>
        public bool ShowMonthPicker { get => showMonthPicker; set => Set(ref showMonthPicker, value); }
        public bool HeaderSectionVisible { get => headerSectionVisible; set => Set(ref headerSectionVisible, value); }
        public bool OtherMonthDayIsVisible { get => otherMonthDayIsVisible; set => Set(ref otherMonthDayIsVisible, value); }
        public Color MonthLabelColor { get => monthLabelColor; set => Set(ref monthLabelColor, value); }
        public Color TodayFillColor { get => todayFillColor; set => Set(ref todayFillColor, value); }
        public Color TodayTextColor { get => todayTextColor; set => Set(ref todayTextColor, value); }
        public Color DisabledDayColor { get => disabledDayColor; set => Set(ref disabledDayColor, value); }
        public Color EventIndicatorColor { get => eventIndicatorColor; set => Set(ref eventIndicatorColor, value); }
        public Color EventIndicatorTextColor { get => eventIndicatorTextColor; set => Set(ref eventIndicatorTextColor, value); }
        public Color DeselectedDayTextColor { get => deselectedDayTextColor; set => Set(ref deselectedDayTextColor, value); }
        public Color OtherMonthDayColor { get => otherMonthDayColor; set => Set(ref otherMonthDayColor, value); }
        public float DayViewCornerRadius { get => dayViewCornerRadius; set => Set(ref dayViewCornerRadius, value); }
        public Style DaysLabelStyle { get => daysLabelStyle; set => Set(ref daysLabelStyle, value); }
        public DateTime MinimumDate { get => minimumDate; set => Set(ref minimumDate, value); }

        public CultureInfo Culture
        {
            get => culture;
            set
            {
                Set(ref culture, value);
                OnPropertyChanged(nameof(LayoutUnitText));
            }
        }

        // Selecting a day shows its month.
        public DateTime? SelectedDate
        {
            get => selectedDate;
            set
            {
                selectedDate = value;
                OnPropertyChanged();
                if (value.HasValue)
                {
                    ShowMonth(value.Value);
                }
                else
                {
                    Build();
                }
            }
        }

        public EventCollection Events
        {
            get => events;
            set
            {
                if (events != null)
                {
                    events.Changed -= OnEventsChanged;
                }
                if (value != null)
                {
                    value.Changed += OnEventsChanged;
                }
                Set(ref events, value);
            }
        }

        public DataTemplate HeaderSectionTemplate
        {
            get => headerSectionTemplate;
            set
            {
                header = value?.CreateContent() as View;
                if (header != null)
                {
                    header.BindingContext = this;
                }
                Set(ref headerSectionTemplate, value);
            }
        }

        void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            OnPropertyChanged(name);
            Build();
        }

        void OnEventsChanged(object sender, EventArgs e) => Build();

        void ShowMonth(DateTime date)
        {
            shownMonth = new DateTime(date.Year, date.Month, 1);
            OnPropertyChanged(nameof(LayoutUnitText));
            OnPropertyChanged(nameof(Year));
            Build();
        }

        void Build()
        {
            stack.Children.Clear();
            if (HeaderSectionVisible && header != null)
            {
                stack.Children.Add(header);
            }

            var grid = new Grid { ColumnSpacing = 2, RowSpacing = 2 };
            for (int i = 0; i < 7; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }

            DayOfWeek firstDay = culture.DateTimeFormat.FirstDayOfWeek;
            for (int column = 0; column < 7; column++)
            {
                var dayName = new Label
                {
                    Text = culture.DateTimeFormat.GetAbbreviatedDayName((DayOfWeek)(((int)firstDay + column) % 7)),
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = DaysLabelStyle
                };
                grid.Children.Add(dayName, column, 0);
            }

            // Whole weeks from the one holding the 1st to the one holding the month's last day.
            int offset = ((int)shownMonth.DayOfWeek - (int)firstDay + 7) % 7;
            int cells = offset + DateTime.DaysInMonth(shownMonth.Year, shownMonth.Month);
            DateTime start = shownMonth.AddDays(-offset);
            for (int cell = 0; cell < (cells + 6) / 7 * 7; cell++)
            {
                DateTime date = start.AddDays(cell);
                bool otherMonth = date.Month != shownMonth.Month;
                if (otherMonth && !OtherMonthDayIsVisible)
                {
                    continue;
                }
                grid.Children.Add(DayButton(date, otherMonth), cell % 7, cell / 7 + 1);
            }
            stack.Children.Add(grid);
        }

        Button DayButton(DateTime date, bool otherMonth)
        {
            bool selected = SelectedDate.HasValue && SelectedDate.Value.Date == date;
            var button = new Button
            {
                Text = date.Day.ToString(CultureInfo.InvariantCulture),
                IsEnabled = date >= MinimumDate.Date,
                CornerRadius = (int)DayViewCornerRadius,
                Padding = 0,
                TextColor = otherMonth ? OtherMonthDayColor : DeselectedDayTextColor
            };
            ICollection dayEvents = null;
            if (events != null && events.TryGetValue(date, out dayEvents))
            {
                var personal = dayEvents as IPersonalizableDayEvent;
                button.BackgroundColor = (selected ? personal?.EventIndicatorSelectedColor : null)
                    ?? personal?.EventIndicatorColor ?? EventIndicatorColor;
                button.TextColor = (selected ? personal?.EventIndicatorSelectedTextColor : null)
                    ?? personal?.EventIndicatorTextColor ?? EventIndicatorTextColor;
                // No colour reaches the console screen, so the day's text names its indicator colour.
                button.Text += " [" + button.BackgroundColor.ToHex() + "]";
            }
            else if (selected)
            {
                button.BackgroundColor = selectedFillColor;
            }
            else if (date == DateTime.Today)
            {
                button.BackgroundColor = TodayFillColor;
                button.TextColor = TodayTextColor;
            }
            if (!button.IsEnabled)
            {
                button.TextColor = DisabledDayColor;
            }
            button.Clicked += (sender, e) =>
            {
                SelectedDate = date;
                if (DayTappedCommand != null && DayTappedCommand.CanExecute(date))
                {
                    DayTappedCommand.Execute(date);
                }
            };
            return button;
        }
    }
}
