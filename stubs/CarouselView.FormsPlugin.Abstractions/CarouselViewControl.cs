// Stand-in for the CarouselView.FormsPlugin package (not served by NuGet here): a ContentView that
// shows the item of ItemsSource at Position through ItemTemplate and moves on to the next item
// every AutoplayInterval seconds, back to the first after the last when InfiniteScrolling.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public enum HorizontalIndicatorsPosition
    {
        Bottom
    }

    public enum CarouselViewOrientation
    {
        Horizontal
    }

    public class CarouselViewControl : ContentView
    {
        IEnumerable itemsSource;
        int position;
        int autoplayInterval;
        int timerRuns;

        // Stored only: there are no arrows, indicators or page transitions here.
        public bool ShowArrows { get; set; }
        public bool ShowIndicators { get; set; }
        public Color CurrentPageIndicatorTintColor { get; set; }
        public Color IndicatorsTintColor { get; set; }
        public HorizontalIndicatorsPosition HorizontalIndicatorsPosition { get; set; }
        public CarouselViewOrientation Orientation { get; set; }
        public int InterPageSpacing { get; set; }

        public bool InfiniteScrolling { get; set; }
        public DataTemplate ItemTemplate { get; set; }

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                itemsSource = value;
                Position = 0;
            }
        }

        public int Position
        {
            get => position;
            set
            {
                position = value;
                OnPropertyChanged();
                ShowItem();
            }
        }

        // Seconds between pages; 0 or less stops the autoplay.
        public int AutoplayInterval
        {
            get => autoplayInterval;
            set
            {
                autoplayInterval = value;
                int run = ++timerRuns;
                if (value > 0)
                {
                    Device.StartTimer(TimeSpan.FromSeconds(value), () => run == timerRuns && Advance());
                }
            }
        }

        bool Advance()
        {
            int count = itemsSource?.Cast<object>().Count() ?? 0;
            if (position + 1 < count)
            {
                Position = position + 1;
            }
            else if (InfiniteScrolling && count > 1)
            {
                Position = 0;
            }
            return true;
        }

        void ShowItem()
        {
            object item = itemsSource?.Cast<object>().ElementAtOrDefault(position);
            if (item == null)
            {
                Content = null;
                return;
            }
            View view = ItemTemplate?.CreateContent() as View ?? new Label { Text = item.ToString() };
            view.BindingContext = item;
            Content = view;
        }
    }
}
