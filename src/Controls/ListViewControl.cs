/*
 * Defines preset ListView subclasses that set background, row height, separators, margin and
 * pull-to-refresh. Row heights come either from fixed numbers or from ThemeConfig.
 * PaginateMainListView inherits MainListView, while the other paginated variants derive straight
 * from ListView; all three turn pull-to-refresh off.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace dentatsukun.Controls
{
    public class ListViewControl
    {
    }

    public class MainListView : ListView
    {
        public MainListView()
        {
            // Separators are hidden, so any visual division between rows must come from the cell
            // templates.
            SeparatorVisibility = SeparatorVisibility.None;
            // With pull-to-refresh on, the page has to handle the refresh and set IsRefreshing
            // back to false, or the spinner stays visible.
            IsPullToRefreshEnabled = true;
            BackgroundColor = Color.Transparent;
            Margin = new Thickness(0, 10, 0, 10);
            RowHeight = ThemeConfig.MainListViewRowHeight;
        }
    }

    public class MenuListView : ListView
    {
        public MenuListView()
        {
            IsPullToRefreshEnabled = false;
            BackgroundColor = Color.Transparent;
            RowHeight = 60;
            HasUnevenRows = true;
            Margin = new Thickness(0, 5, 0, 0);
        }
    }

    public class MidiumListView : ListView
    {
        public MidiumListView()
        {
            IsPullToRefreshEnabled = false;
            BackgroundColor = Color.Transparent;
            RowHeight = 80;
            HasUnevenRows = true;
            Margin = new Thickness(0, 5, 0, 0);
        }
    }

    /// <summary>
    /// The base constructor runs first and turns pull-to-refresh on. This constructor then turns it
    /// off and keeps every other MainListView setting.
    /// </summary>
    public class PaginateMainListView : MainListView
    {
        public PaginateMainListView()
        {
            IsPullToRefreshEnabled = false;
        }
    }

    public class PaginateMidiumListView : ListView
    {
        public PaginateMidiumListView()
        {
            IsPullToRefreshEnabled = false;
            BackgroundColor = Color.Transparent;
            RowHeight = ThemeConfig.MidiumListViewRowHeight;
            Margin = new Thickness(0, 5, 0, 0);
        }
    }

    public class PaginateLargeListView : ListView
    {
        public PaginateLargeListView()
        {
            IsPullToRefreshEnabled = false;
            BackgroundColor = Color.Transparent;
            RowHeight = ThemeConfig.ExLargeListViewRowHeight;
            Margin = new Thickness(0, 5, 0, 0);
        }
    }

    /// <summary>
    /// Sets no margin and leaves pull-to-refresh at the ListView default.
    /// </summary>
    public class LargeListView : ListView
    {
        public LargeListView()
        {
            BackgroundColor = Color.Transparent;
            RowHeight = ThemeConfig.LargeListViewRowHeight;
            HasUnevenRows = true;
        }
    }
}
