// Stand-in for the phone's screen and touch input: the shown page printed as numbered text lines,
// and the typed commands turned into what a platform's renderers raise (Clicked, Tapped, item
// taps, Completed, swipes, pinches, long presses, the back button, alert answers, Appearing).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using dentatsukun.Controls;
using dentatsukun.Dependency;
using dentatsukun.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public sealed class StandInPhone
    {
        /// <summary>Idle = nothing queued and nothing arriving for this long.</summary>
        public static TimeSpan QuietPeriod = TimeSpan.FromMilliseconds(200);
        /// <summary>How long a command waits for a busy main thread.</summary>
        public static TimeSpan BusyLimit = TimeSpan.FromSeconds(60);

        static readonly Rectangle Screen = new Rectangle(0, 0, PhoneDeviceInfo.Width, PhoneDeviceInfo.Height);
        static MainLoop loop;
        static StandInPhone current;

        /// <summary>Open dialogs, the newest last: AlertArguments, ActionSheetArguments or a PhotoPrompt.</summary>
        readonly List<object> dialogs = new List<object>();
        readonly List<Spot> spots = new List<Spot>();
        readonly Dictionary<WebView, string> webPages = new Dictionary<WebView, string>();
        readonly Dictionary<(ItemsView, object), View> itemViews = new Dictionary<(ItemsView, object), View>();
        readonly HashSet<ScrollView> scrollViews = new HashSet<ScrollView>();
        Application app;
        Page shown;

        sealed class Spot { public Element Element; public string Link; }

        /// <summary>A command the phone cannot carry out (no such element, no open alert...).</summary>
        public sealed class PhoneError : Exception
        {
            public PhoneError(string message) : base(message) { }
        }

        sealed class PhotoPrompt { public TaskCompletionSource<string> Path = new TaskCompletionSource<string>(); }

        /// <summary>
        /// Sets the phone up once per process: the settings (see README), then Forms' platform
        /// services, before anything touches Forms, IsolatedStorage or the special folders.
        /// </summary>
        public StandInPhone()
        {
            lock (typeof(StandInPhone))
            {
                if (loop == null) SetUpPlatform();
            }
            current = this;
            loop.AfterEach = SyncShownPage;
        }

        static void SetUpPlatform()
        {
            // The folder the app's data is kept in.
            var dataDir = Environment.GetEnvironmentVariable("PHONE_DATA_DIR");
            if (string.IsNullOrEmpty(dataDir))
                dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dentatsukun-phone");
            dataDir = Path.GetFullPath(dataDir);
            // MyDocuments resolves to $HOME/Documents, and only when that folder exists.
            Directory.CreateDirectory(Path.Combine(dataDir, "Documents"));
            // AppConfig's IsolatedStorageFile.GetUserStoreForApplication() and the MyDocuments
            // folder are found from HOME / XDG_DATA_HOME, so both point into the data folder.
            Environment.SetEnvironmentVariable("PHONE_DATA_DIR", dataDir);
            Environment.SetEnvironmentVariable("HOME", dataDir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dataDir, ".local", "share"));
            var culture = Environment.GetEnvironmentVariable("PHONE_CULTURE");
            Localize.MachineCulture = string.IsNullOrEmpty(culture) ? CultureInfo.CurrentCulture : new CultureInfo(culture);
            CultureInfo.DefaultThreadCurrentCulture = Localize.MachineCulture;
            CultureInfo.DefaultThreadCurrentUICulture = Localize.MachineCulture;

            loop = new MainLoop();
            Device.PlatformServices = new PlatformServices(loop, Path.Combine(dataDir, "forms"));
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            // The head project's part: the app's own DependencyService implementations.
            DependencyService.Register<ILocalize, Localize>();
            DependencyService.Register<IPhotoPickerService, PhotoPicker>();
            // Page.DisplayAlert / DisplayActionSheet send these for the platform to show.
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(StandInPhone), Page.AlertSignalName,
                (page, args) => current?.Open(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(StandInPhone), Page.ActionSheetSignalName,
                (page, args) => current?.Open(args));
        }

        /// <summary>What the launcher does: `new App()`, then OnStart.</summary>
        public string Start()
        {
            PhotoPicker.Phone = this;
            loop.Invoke(() =>
            {
                PushRegistration.Register();
                app = new dentatsukun.App();
                SyncShownPage();
                app.SendStart();
            }, BusyLimit);
            return Settle();
        }

        public string Show() => loop.Invoke(Render, BusyLimit);

        public string Tap(int n) => Command(() =>
        {
            var spot = SpotAt(n);
            if (spot.Link != null && Ancestors(spot.Element).All(e => !(e is VisualElement v) || v.IsEnabled)) OpenLink((WebView)spot.Element, spot.Link);
            else if (!TapAt(spot.Element)) throw new PhoneError($"nothing to tap at {n}");
        });

        public string Type(int n, string text) => Command(() =>
        {
            var element = SpotAt(n).Element;
            if (!(element is InputView input) || !input.IsEnabled || input.IsReadOnly)
                throw new PhoneError($"{n} takes no text");
            SetFocus(input, true);
            // A phone's keyboard changes the text key by key, raising TextChanged for each key.
            // Here the whole text replaces the old one in a single change, and Completed follows
            // at once, whether or not an ending key would have been pressed.
            input.Text = text;
            if (input is Entry entry) ((IEntryController)entry).SendCompleted();
            if (input is Editor editor) editor.SendCompleted();
            SetFocus(input, false);
        });

        public string Pick(int n, string item) => Command(() =>
        {
            if (!(SpotAt(n).Element is Picker picker) || !picker.IsEnabled) throw new PhoneError($"{n} is no picker");
            int index = picker.Items.IndexOf(item);
            if (index < 0) index = picker.Items.ToList().FindIndex(i => string.Equals(i, item?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (index < 0 && int.TryParse(item, out var number) && number >= 0 && number < picker.Items.Count) index = number;
            if (index < 0) throw new PhoneError($"the picker has no item \"{item}\"");
            SetFocus(picker, true);
            // A phone shows the items in a dialog and sets SelectedIndex when one is chosen. Here
            // the index is set at once, with focus given before and taken after, as the dialog's
            // opening and closing would do.
            picker.SelectedIndex = index;
            SetFocus(picker, false);
        });

        public string Toggle(int n) => Command(() =>
        {
            var element = SpotAt(n).Element;
            if (element is Switch s && s.IsEnabled) s.IsToggled = !s.IsToggled;
            else if (element is CheckBox c && c.IsEnabled) c.IsChecked = !c.IsChecked;
            else throw new PhoneError($"{n} is no switch or check box");
        });

        public string Swipe(int n, string direction) => Command(() =>
        {
            if (!Enum.TryParse(direction, true, out SwipeDirection dir)) throw new PhoneError("swipe left, right, up or down");
            foreach (var view in Ancestors(SpotAt(n).Element).OfType<View>())
            {
                var swipes = view.GestureRecognizers.OfType<SwipeGestureRecognizer>().Where(g => g.Direction.HasFlag(dir)).ToList();
                if (swipes.Count == 0) continue;
                // A phone raises Swiped only after the finger has travelled past the recognizer's
                // Threshold. Here it is sent directly, whatever the threshold is.
                foreach (var swipe in swipes) swipe.SendSwiped(view, dir);
                return;
            }
            throw new PhoneError($"nothing at {n} takes a swipe {direction}");
        });

        public string Pinch(int n, double scale) => Command(() =>
        {
            foreach (var view in Ancestors(SpotAt(n).Element).OfType<View>())
            {
                var pinches = view.GestureRecognizers.OfType<PinchGestureRecognizer>().ToList();
                if (pinches.Count == 0) continue;
                // A real pinch reports the fingers' centre and many small scale steps. Here the
                // origin is always the view's centre (0.5, 0.5 of its size) and the whole scale
                // arrives in one step. For example, a pinch of 2 gives the handler a single update
                // of 2 instead of several smaller factors.
                var origin = new Point(0.5, 0.5);
                foreach (IPinchGestureController pinch in pinches)
                {
                    pinch.SendPinchStarted(view, origin);
                    pinch.SendPinch(view, scale, origin);
                    pinch.SendPinchEnded(view);
                }
                return;
            }
            throw new PhoneError($"nothing at {n} takes a pinch");
        });

        /// <summary>A long press: the platform half of PressSecondaryLabel (it raises LongPress).</summary>
        public string Hold(int n) => Command(() =>
        {
            var label = Ancestors(SpotAt(n).Element).OfType<PressSecondaryLabel>().FirstOrDefault();
            if (label == null) throw new PhoneError($"nothing at {n} takes a long press");
            label.OnLongPress();
        });

        /// <summary>The hardware back button, as Android's Forms platform handles it.</summary>
        public string Back() => Command(() =>
        {
            var modal = app.NavigationProxy.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed()) app.MainPage.Navigation.PopModalAsync();
            }
            else if (app.MainPage != null && !app.MainPage.SendBackButtonPressed())
            {
                Console.Out.WriteLine("[phone] back: the app went to the background");
                app.SendSleep();
            }
        });

        public string Sleep() => Command(() => app.SendSleep(), false);

        public string Resume() => Command(() => app.SendResume(), false);

        /// <summary>
        /// Answers the open alert (a button's text, or `ok` / `cancel`), action sheet (the chosen
        /// button's text) or photo prompt (an image file's path; empty cancels).
        /// </summary>
        public string Answer(string button) => Command(() =>
        {
            var dialog = dialogs.LastOrDefault() ?? throw new PhoneError("no alert is open");
            var answer = (button ?? "").Trim();
            bool Is(string text) => text != null && string.Equals(text.Trim(), answer, StringComparison.OrdinalIgnoreCase);
            switch (dialog)
            {
                case AlertArguments alert:
                    if (Is(alert.Accept) || (Is("ok") && alert.Accept != null && !Is(alert.Cancel))) alert.SetResult(true);
                    else if (Is(alert.Cancel) || Is("ok") || Is("cancel")) alert.SetResult(false);
                    else throw new PhoneError($"the alert has no button \"{answer}\"");
                    break;
                case ActionSheetArguments sheet:
                    var chosen = (sheet.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { sheet.Destruction, sheet.Cancel }).FirstOrDefault(Is);
                    if (chosen == null && Is("cancel")) chosen = sheet.Cancel;
                    if (chosen == null) throw new PhoneError($"the action sheet has no button \"{answer}\"");
                    sheet.SetResult(chosen);
                    break;
                case PhotoPrompt prompt:
                    if (answer.Length > 0 && !Is("cancel") && !File.Exists(answer))
                        throw new PhoneError($"no such file: {answer}");
                    prompt.Path.SetResult(Is("cancel") ? "" : answer);
                    break;
            }
            dialogs.Remove(dialog);
        }, false);

        /// <summary>Parses one typed line and runs it; returns what to print.</summary>
        public string Run(string line)
        {
            line = (line ?? "").Trim();
            try
            {
                var dialog = loop.Invoke(() => dialogs.LastOrDefault(), BusyLimit);
                if (dialog is PhotoPrompt) return Answer(line);
                var parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                string command = parts.Length > 0 ? parts[0].ToLowerInvariant() : "show";
                int N() => parts.Length > 1 && int.TryParse(parts[1], out var n) ? n : throw new PhoneError($"usage: {command} N ...");
                string Rest() => parts.Length > 2 ? parts[2] : throw new PhoneError($"usage: {command} N TEXT");
                if (dialog != null && !new[] { "show", "sleep", "resume", "quit" }.Contains(command)) return Answer(line);
                switch (command)
                {
                    case "tap": return Tap(N());
                    case "type": return Type(N(), parts.Length > 2 ? parts[2] : "");
                    case "pick": return Pick(N(), Rest());
                    case "toggle": return Toggle(N());
                    case "swipe": return Swipe(N(), Rest());
                    case "pinch": return Pinch(N(), double.Parse(Rest(), CultureInfo.InvariantCulture));
                    case "hold": return Hold(N());
                    case "back": return Back();
                    case "show": return Show();
                    case "sleep": return Sleep();
                    case "resume": return Resume();
                    case "quit": return "";
                    default: throw new PhoneError($"unknown command \"{command}\" (see README)");
                }
            }
            catch (Exception e) when (e is PhoneError || e is FormatException || e is TimeoutException)
            {
                return "[phone] " + e.Message + Environment.NewLine;
            }
        }

        /// <summary>The gallery stand-in's question; answered through Answer.</summary>
        internal Task<string> AskForPhoto()
        {
            var prompt = new PhotoPrompt();
            Open(prompt);
            return prompt.Path.Task;
        }

        void Open(object dialog)
        {
            if (loop.IsMainThread) dialogs.Add(dialog);
            else loop.Enqueue(() => dialogs.Add(dialog));
        }

        /// <summary>Runs a command on the main thread, lets the loop settle, returns the screen.</summary>
        string Command(Action action, bool blockedByDialog = true)
        {
            loop.Invoke(() =>
            {
                if (blockedByDialog && dialogs.Count > 0) throw new PhoneError("an alert is open: answer it first");
                if (app == null) throw new PhoneError("the app is not started");
                try
                {
                    action();
                }
                catch (Exception e) when (!(e is PhoneError))
                {
                    MainLoop.Report(e);
                }
            }, BusyLimit);
            return Settle();
        }

        string Settle()
        {
            if (!loop.WaitIdle(QuietPeriod, BusyLimit)) throw new TimeoutException("the phone's main thread is not responding");
            return Show();
        }

        Spot SpotAt(int n) =>
            n >= 1 && n <= spots.Count ? spots[n - 1] : throw new PhoneError($"no element {n} on the screen (1..{spots.Count})");

        static IEnumerable<Element> Ancestors(Element element)
        {
            for (var e = element; e != null && !(e is Page); e = e.Parent) yield return e;
        }

        // Forms sets IsFocused only from a platform renderer, through an internal key (no public way).
        static readonly BindablePropertyKey IsFocusedKey = (BindablePropertyKey)typeof(VisualElement)
            .GetField("IsFocusedPropertyKey", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        static void SetFocus(VisualElement element, bool focused) =>
            ((IElementController)element).SetValueFromRenderer(IsFocusedKey, focused);

        /// <summary>A touch: the innermost view (or list item) that answers it.</summary>
        bool TapAt(Element element)
        {
            foreach (var e in Ancestors(element))
            {
                if (e is VisualElement v && !v.IsEnabled) return false;
                switch (e)
                {
                    case Button button:
                        ((IButtonController)button).SendClicked();
                        return true;
                    case Switch s:
                        s.IsToggled = !s.IsToggled;
                        return true;
                    case CheckBox c:
                        c.IsChecked = !c.IsChecked;
                        return true;
                    // Only recognizers asking for one tap are raised. One that requires two or
                    // more taps never fires here, while a phone raises it on a double tap.
                    case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.NumberOfTapsRequired == 1):
                        foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired == 1).ToList())
                            tap.SendTapped(view);
                        return true;
                    case Cell cell when cell.Parent is ListView list:
                        if (!cell.IsEnabled) return false;
                        var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                        ((IListViewController)list).NotifyRowTapped(cells.GetGlobalIndexOfItem(cell.BindingContext), cell);
                        return true;
                    case View item when item.Parent is SelectableItemsView items && itemViews.ContainsKey((items, item.BindingContext)):
                        if (items.SelectionMode == SelectionMode.Single) items.SelectedItem = item.BindingContext;
                        else if (items.SelectionMode == SelectionMode.Multiple)
                        {
                            if (!items.SelectedItems.Remove(item.BindingContext)) items.SelectedItems.Add(item.BindingContext);
                        }
                        return true;
                }
            }
            return false;
        }

        static bool Tappable(Element e) =>
            e is Button || e is Switch || e is CheckBox || (e is Cell cell && cell.Parent is ListView)
            || (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.NumberOfTapsRequired == 1));

        /// <summary>A web view's link tapped: Navigating, then (unless cancelled) Navigated.</summary>
        void OpenLink(WebView webView, string url)
        {
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            ((IWebViewController)webView).SendNavigating(navigating);
            if (navigating.Cancel) return;
            // The linked page is not fetched or drawn, unlike on a phone. From now on the web view
            // only shows this address.
            webPages[webView] = url;
            ((IWebViewController)webView).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success));
        }

        /// <summary>
        /// What the platform does when the shown page changes (push, pop, modal, MainPage
        /// replaced): lays the page out at the phone's size and sends Disappearing / Appearing.
        /// </summary>
        void SyncShownPage()
        {
            var top = Application.Current?.NavigationProxy.ModalStack.LastOrDefault() ?? Application.Current?.MainPage;
            var page = top;
            while (page is IPageContainer<Page> container && container.CurrentPage != null) page = container.CurrentPage;
            if (page == shown) return;
            var old = shown;
            shown = page;
            old?.SendDisappearing();
            if (top == null) return;
            EnablePlatform(top);
            top.Layout(Screen);
            page.Layout(Screen);
            page.SendAppearing();
        }

        static void EnablePlatform(Element element)
        {
            if (element is VisualElement v) v.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)element).LogicalChildren) EnablePlatform(child);
        }

        // ---- the screen ----

        StringBuilder screen;

        string Render()
        {
            screen = new StringBuilder();
            spots.Clear();
            var page = shown;
            if (page == null) screen.AppendLine("(no page)");
            else
            {
                screen.AppendLine(string.IsNullOrEmpty(page.Title) ? $"# {page.GetType().Name}" : $"# {page.GetType().Name}: {OneLine(page.Title)}");
                EnablePlatform(page);
                Walk(page, false);
            }
            foreach (var dialog in dialogs)
            {
                switch (dialog)
                {
                    case AlertArguments alert:
                        screen.AppendLine($"--- Alert: {OneLine(alert.Title)}");
                        if (!string.IsNullOrEmpty(alert.Message)) screen.AppendLine("    " + OneLine(alert.Message));
                        screen.AppendLine("    buttons: " + string.Join(" | ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null)));
                        break;
                    case ActionSheetArguments sheet:
                        screen.AppendLine($"--- Action sheet: {OneLine(sheet.Title)}");
                        screen.AppendLine("    buttons: " + string.Join(" | ", (sheet.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null)));
                        break;
                    case PhotoPrompt _:
                        screen.AppendLine("--- Gallery: type an image file's path (empty line: cancel)");
                        break;
                }
            }
            return screen.ToString();
        }

        void Line(Element element, string kind, string text, bool tappable, string link = null, string gestures = null)
        {
            spots.Add(new Spot { Element = element, Link = link });
            screen.AppendLine($"[{spots.Count}]{(tappable ? "*" : "")} {kind}: {OneLine(text)}{gestures}");
        }

        static string OneLine(string text) =>
            Regex.Replace((text ?? "").Trim(), @"\s*(\r\n|\r|\n)\s*", " / ");

        static string Gestures(Element element)
        {
            var names = new List<string>();
            foreach (var e in Ancestors(element))
            {
                if (e is View v && v.GestureRecognizers.OfType<SwipeGestureRecognizer>().Any() && !names.Contains("swipe")) names.Add("swipe");
                if (e is View p && p.GestureRecognizers.OfType<PinchGestureRecognizer>().Any() && !names.Contains("pinch")) names.Add("pinch");
                if (e is PressSecondaryLabel && !names.Contains("hold")) names.Add("hold");
            }
            return names.Count == 0 ? "" : "  (" + string.Join(", ", names) + ")";
        }

        /// <summary>Prints the element and what it holds, in visual-tree order; hidden ones are skipped.</summary>
        void Walk(Element element, bool inTappable)
        {
            if (element is VisualElement visual)
            {
                if (!visual.IsVisible) return;
                visual.IsPlatformEnabled = true;
            }
            if (element is ScrollView scrollView && scrollViews.Add(scrollView))
            {
                // A renderer scrolls and reports the scroll done; nothing is drawn here.
                ((IScrollViewController)scrollView).ScrollToRequested += (s, e) =>
                {
                    ((IScrollViewController)scrollView).SetScrolledPosition(e.ScrollX, e.ScrollY);
                    ((IScrollViewController)scrollView).SendScrollFinished();
                };
            }
            bool tap = (inTappable || Tappable(element)) && !(element is VisualElement off && !off.IsEnabled);
            int before = spots.Count;
            string gestures = Gestures(element);
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    // An empty label shows nothing, unless it is what a finger can press.
                    if (!string.IsNullOrWhiteSpace(text) || Tappable(label) || label is PressSecondaryLabel)
                        Line(label, "Label", text, tap, null, gestures);
                    return;
                case Button button:
                    Line(button, "Button", button.Text + (button.IsEnabled ? "" : " (disabled)"), tap, null, gestures);
                    return;
                case Entry entry:
                    Line(entry, "Entry", InputText(entry, entry.IsPassword), tap, null, gestures);
                    return;
                case Editor editor:
                    Line(editor, "Editor", InputText(editor, false), tap, null, gestures);
                    return;
                case Picker picker:
                    Line(picker, "Picker", $"{picker.Title} = {(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)")}"
                        + $"  {{{string.Join(" | ", picker.Items.Select((item, i) => $"{i}: {item}"))}}}", tap, null, gestures);
                    return;
                case Switch s:
                    Line(s, "Switch", s.IsToggled ? "on" : "off", tap, null, gestures);
                    return;
                case CheckBox c:
                    Line(c, "CheckBox", c.IsChecked ? "checked" : "unchecked", tap, null, gestures);
                    return;
                // On a phone a tap opens a date dialog. Here no command changes the date, since
                // Tap, Type, Pick and Toggle all reject a DatePicker.
                case DatePicker date:
                    Line(date, "DatePicker", date.Date.ToString(date.Format ?? "d"), tap, null, gestures);
                    return;
                case TimePicker time:
                    Line(time, "TimePicker", DateTime.Today.Add(time.Time).ToString(time.Format ?? "t"), tap, null, gestures);
                    return;
                case ActivityIndicator spinner:
                    if (spinner.IsRunning) Line(spinner, "ActivityIndicator", "running", tap, null, gestures);
                    return;
                case Image image:
                    Line(image, "Image", SourceText(image.Source) + (image.Scale != 1 ? " (zoomed x" + image.Scale.ToString(CultureInfo.InvariantCulture) + ")" : ""), tap, null, gestures);
                    return;
                case ImageButton imageButton:
                    Line(imageButton, "ImageButton", SourceText(imageButton.Source), true, null, gestures);
                    return;
                case WebView web:
                    WalkWebView(web, tap, gestures);
                    return;
                case ListView list:
                    if (list.Header is View header) Walk(header, tap);
                    var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    for (int i = 0; i < cells.Count; i++) WalkCell(cells[i], tap);
                    if (list.Footer is View footer) Walk(footer, tap);
                    return;
                // A phone's CollectionView builds views only for the items on screen. Here every
                // item of ItemsSource gets a view, created once per item and view pair and then
                // reused from itemViews.
                case ItemsView items:
                    foreach (var item in items.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
                    {
                        var view = ItemView(items, item);
                        if (view != null) Walk(view, tap || items is SelectableItemsView sel && sel.SelectionMode != SelectionMode.None);
                        else Line(items, "Item", item?.ToString(), tap);
                    }
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList()) Walk(child, tap);
            // A layout that shows nothing but a gradient background: its colours, top to bottom.
            if (spots.Count == before && element is Layout painted && painted.Background is GradientBrush brush && !brush.IsEmpty)
                Line(painted, "Gradient", string.Join(" -> ", brush.GradientStops.Select(stop => stop.Color.ToHex())), tap, null, gestures);
            // A tappable box or layout that shows no text still gets a number to tap.
            if (spots.Count == before && Tappable(element) && !(element is Page))
                Line(element, element.GetType().Name, "", tap, null, gestures);
        }

        void WalkCell(Cell cell, bool inTappable)
        {
            if (cell == null) return;
            bool tap = inTappable || cell.IsEnabled;
            switch (cell)
            {
                case ViewCell viewCell when viewCell.View != null:
                    Walk(viewCell.View, tap);
                    break;
                case TextCell text:
                    Line(text, "Item", string.IsNullOrEmpty(text.Detail) ? text.Text : text.Text + " / " + text.Detail, tap);
                    break;
                case SwitchCell switchCell:
                    Line(switchCell, "Item", $"{switchCell.Text}: {(switchCell.On ? "on" : "off")}", tap);
                    break;
                case EntryCell entryCell:
                    Line(entryCell, "Item", $"{entryCell.Label}: {entryCell.Text}", tap);
                    break;
            }
        }

        View ItemView(ItemsView items, object item)
        {
            if (itemViews.TryGetValue((items, item), out var view)) return view;
            var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
            var content = template?.CreateContent();
            view = content as View ?? (content as ViewCell)?.View;
            if (view == null) return null;
            view.BindingContext = item;
            view.Parent = items;
            itemViews[(items, item)] = view;
            return view;
        }

        void WalkWebView(WebView web, bool tap, string gestures)
        {
            if (webPages.TryGetValue(web, out var url))
            {
                Line(web, "WebView", "(showing " + url + ")", false, null, gestures);
                return;
            }
            if (web.Source is UrlWebViewSource page)
            {
                Line(web, "WebView", "(showing " + page.Url + ")", false, null, gestures);
                return;
            }
            var html = (web.Source as HtmlWebViewSource)?.Html ?? "";
            html = Regex.Replace(html, @"<(script|style|head)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            var links = Regex.Matches(html, @"<a\b[^>]*?href\s*=\s*[""']([^""']*)[""'][^>]*>(.*?)</a\s*>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            var text = Regex.Replace(html, @"<(br|/p|/div|/li|/h\d|/tr)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
            text = Regex.Replace(text, @"[ \t\u00a0]+", " ");
            text = Regex.Replace(text, @"\s*\n\s*", "\n").Trim();
            Line(web, "WebView", text, false, null, gestures);
            foreach (Match link in links)
            {
                var linkText = WebUtility.HtmlDecode(Regex.Replace(link.Groups[2].Value, "<[^>]*>", "")).Trim();
                Line(web, "Link", $"{linkText} -> {WebUtility.HtmlDecode(link.Groups[1].Value)}", web.IsEnabled, WebUtility.HtmlDecode(link.Groups[1].Value));
            }
        }

        // ImageSource.FromResource keeps the resource's name only inside its stream delegate; Forms
        // has no public way to read it back, so the delegate's captured strings are looked at (a
        // closure's only: a page's own fields are not the image).
        static string ResourceName(Delegate loader, int depth)
        {
            if (loader?.Target == null || depth > 3 || !loader.Target.GetType().IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute))) return null;
            foreach (var field in loader.Target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var value = field.GetValue(loader.Target);
                if (value is string text && Regex.IsMatch(text, @"\.(png|jpe?g|gif|svg|webp)$", RegexOptions.IgnoreCase)) return text;
                if (value is Delegate inner && ResourceName(inner, depth + 1) is string found) return found;
            }
            return null;
        }

        static string InputText(InputView input, bool password)
        {
            var text = input.Text;
            if (string.IsNullOrEmpty(text)) return "(" + (input is Entry e ? e.Placeholder : (input as Editor)?.Placeholder) + ")";
            return password ? new string('•', text.Length) : text;
        }

        // Like a renderer, the phone loads each image source once.
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ImageSource, string> loadedImages =
            new System.Runtime.CompilerServices.ConditionalWeakTable<ImageSource, string>();

        /// <summary>An image as the screen tells it: its file or address, or its size in bytes.</summary>
        static string SourceText(ImageSource source) =>
            source == null ? "(none)" : loadedImages.GetValue(source, LoadImage);

        static string LoadImage(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case FontImageSource font: return "glyph " + font.Glyph;
                case StreamImageSource stream:
                    var name = ResourceName(stream.Stream, 0);
                    if (name != null) return name;
                    try
                    {
                        using (var data = stream.Stream(default).Result)
                        {
                            if (data == null) return "(missing image)";
                            var bytes = new MemoryStream();
                            data.CopyTo(bytes);
                            return $"image, {bytes.Length} bytes";
                        }
                    }
                    catch (Exception)
                    {
                        return "(unreadable image)";
                    }
                default: return source.GetType().Name;
            }
        }
    }
}
