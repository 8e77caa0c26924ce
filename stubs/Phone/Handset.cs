// Stands in for the phone: it starts FenneLin.App on one main thread, drives the page life cycle and
// shows the alerts as a phone's renderers do, writes each screen as text and takes taps and typing
// as command lines, each through the entry point that a renderer uses.
using System.Reflection;
using System.Text;
using Lottie.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class Handset : IDisposable
    {
        readonly MainThread mainThread = new MainThread();
        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        List<Page> shown = new List<Page>();
        Dictionary<Element, string> names = new Dictionary<Element, string>();
        SynchronizationContext previousContext;

        public Handset(string propertiesPath)
        {
            var platform = new PhonePlatform(mainThread, propertiesPath);
            Device.PlatformServices = platform;
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(platform);
            DependencyService.RegisterSingleton<IDeserializer>(platform);
            DependencyService.RegisterSingleton<FenneLin.Helpers.IPackageName>(platform);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => alerts.Add(alert));
        }

        Application App { get; set; }

        public string Start()
        {
            previousContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(mainThread);
            App = new FenneLin.App();
            UpdateLifeCycle();
            return Settle();
        }

        /// <summary>Takes one command line and answers the screen it leads to.</summary>
        public string Do(string line)
        {
            line = line.Trim();
            if (!(alerts.Count > 0 ? Answer(line) : Act(line)))
                return "nothing on this screen answers to '" + line + "'" + Environment.NewLine;
            return Settle();
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            SynchronizationContext.SetSynchronizationContext(previousContext);
        }

        string Settle()
        {
            do
                mainThread.RunUntilIdle(() => alerts.Count, TimeSpan.FromSeconds(20));
            while (UpdateLifeCycle());
            return Screen();
        }

        // Every page that a renderer would hold is enabled for the platform, so that its alerts are
        // shown; the pages that left the screen disappear and the pages now on it appear.
        bool UpdateLifeCycle()
        {
            foreach (var page in Enumerable.Prepend(App.MainPage.Navigation.ModalStack, App.MainPage))
                Enable(page);
            var now = new List<Page>();
            for (var page = App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                now.Add(page);
            if (now.SequenceEqual(shown))
                return false;
            foreach (var page in Enumerable.Reverse(shown).Except(now))
                page.SendDisappearing();
            foreach (var page in now)
                page.SendAppearing();
            shown = now;
            names = new Dictionary<Element, string>();
            foreach (var field in now.Last().GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                if (field.GetValue(now.Last()) is Element element)
                    names[element] = field.Name;
            return true;
        }

        static void Enable(Page page)
        {
            page.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)page).LogicalChildren.OfType<Page>())
                Enable(child);
        }

        public string Screen()
        {
            var text = new StringBuilder();
            if (alerts.Count > 0)
            {
                var alert = alerts[0];
                text.AppendLine("== alert: " + alert.Title + " ==").AppendLine(alert.Message);
                return text.AppendLine("buttons: " + string.Join(" | ", AlertButtons(alert))).ToString();
            }
            var page = shown[0] is NavigationPage ? shown[1] : shown[0];
            text.AppendLine("== " + (page.Title ?? page.GetType().Name) + " ==");
            if (page is TabbedPage tabs)
                text.AppendLine("tabs: " + string.Join(" ", tabs.Children.Select(c => c == tabs.CurrentPage ? "[" + c.Title.Trim() + "]" : c.Title.Trim())));
            foreach (var item in page.ToolbarItems)
                text.AppendLine("toolbar: " + (item.Text ?? (item.IconImageSource as FileImageSource)?.File));
            Block(Content, text);
            return text.ToString();
        }

        void Block(View view, StringBuilder text)
        {
            if (view == null || !view.IsVisible)
                return;
            if (view is ListView list)
            {
                var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                for (int i = 0; i < rows.Count; i++)
                    text.AppendLine("row " + (i + 1) + ": " + Inline((rows[i] as ViewCell)?.View));
            }
            else if (view is ScrollView scroll)
                Block(scroll.Content, text);
            else if (view is StackLayout stack && stack.Orientation == StackOrientation.Vertical)
                foreach (var child in stack.Children)
                    Block(child, text);
            else if (Inline(view) is var line && line.Length > 0)
                text.AppendLine(line);
        }

        // One line for a view; a row of views reads as one line, joined where the layout leaves room.
        string Inline(View view)
        {
            if (view == null || !view.IsVisible)
                return "";
            switch (view)
            {
                case Label label:
                    return label.Text ?? "";
                case Button button:
                    return "[" + button.Text + "]";
                case InputView input:
                    return Name(input) + ": [" + input.Text + "]";
                case Switch toggle:
                    return Name(toggle) + ": " + (toggle.IsToggled ? "on" : "off");
                case AnimationView _:
                    return "(loading)";
                case Image image when image.GestureRecognizers.Count > 0:
                    return "(" + Name(image) + ")";
                case StackLayout stack:
                    var line = new StringBuilder();
                    foreach (var child in stack.Children)
                    {
                        var part = Inline(child);
                        if (part.Length > 0 && line.Length > 0 && (stack.Orientation == StackOrientation.Vertical || stack.Spacing > 0 || child.Margin.Left > 0))
                            line.Append(' ');
                        line.Append(part);
                    }
                    return line.ToString();
                default:
                    return "";
            }
        }

        // What the page on top shows.
        View Content => (shown.Last() as ContentPage)?.Content;

        string Name(Element element) => names.TryGetValue(element, out var name) ? name : element.GetType().Name;

        IEnumerable<View> Visible(View view)
        {
            if (view == null || !view.IsVisible)
                yield break;
            yield return view;
            // Only a Layout<View> or a ScrollView is entered, so views inside a ContentView or
            // Frame are neither found nor tapped here, though a phone shows and touches them.
            var children = view is Layout<View> layout ? layout.Children : view is ScrollView scroll ? new[] { scroll.Content } : new View[0];
            foreach (var child in children)
                foreach (var inner in Visible(child))
                    yield return inner;
        }

        T Find<T>(Func<T, bool> match) where T : View
            => Visible(Content).OfType<T>().FirstOrDefault(match);

        bool Act(string line)
        {
            var words = line.Split(' ', 2);
            var rest = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "tap":
                    return Tap(rest);
                case "type":
                    var parts = rest.Split(' ', 2);
                    var input = Find<InputView>(v => Name(v) == parts[0]);
                    if (input == null)
                        return false;
                    // The text is set even when the entry is disabled, which a phone's keyboard
                    // would not allow; toggle likewise flips a disabled Switch.
                    input.Text = parts.Length > 1 ? parts[1] : "";
                    return true;
                case "search":
                    var bar = Find<SearchBar>(_ => true);
                    ((ISearchBarController)bar)?.OnSearchButtonPressed();
                    return bar != null;
                case "row":
                    var list = Find<ListView>(_ => true);
                    if (list == null || !int.TryParse(rest, out var row) || row < 1 || row > ((ITemplatedItemsView<Cell>)list).TemplatedItems.Count)
                        return false;
                    list.NotifyRowTapped(row - 1, ((ITemplatedItemsView<Cell>)list).TemplatedItems[row - 1]);
                    return true;
                case "toggle":
                    var toggle = Find<Switch>(s => Name(s) == rest);
                    if (toggle != null)
                        toggle.IsToggled = !toggle.IsToggled;
                    return toggle != null;
                case "tab":
                    var tabs = shown.OfType<TabbedPage>().FirstOrDefault();
                    var tab = tabs?.Children.FirstOrDefault(c => c.Title.Trim() == rest);
                    if (tab != null)
                        tabs.CurrentPage = tab;
                    return tab != null;
                case "toolbar":
                    // Whatever follows 'toolbar' is ignored and only the first item of the shown
                    // pages is activated, where a phone lets each item be tapped.
                    var item = shown.SelectMany(p => p.ToolbarItems).FirstOrDefault();
                    ((IMenuItemController)item)?.Activate();
                    return item != null;
                case "back":
                    return Back();
                default:
                    return false;
            }
        }

        bool Tap(string target)
        {
            foreach (var view in Visible(Content))
            {
                if (Name(view) != target && (view as Label)?.Text != target && (view as Button)?.Text != target)
                    continue;
                if (view is Button button)
                {
                    ((IButtonController)button).SendClicked();
                    return true;
                }
                var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                taps.ForEach(t => t.SendTapped(view));
                if (taps.Count > 0)
                    return true;
            }
            return false;
        }

        // The hardware back button: the page on top may handle it; if not, the top modal is popped,
        // and a NavigationPage pops its own pages.
        bool Back()
        {
            var modal = App.MainPage.Navigation.ModalStack.LastOrDefault();
            if (modal == null)
                return App.MainPage.SendBackButtonPressed();
            if (!modal.SendBackButtonPressed())
                App.MainPage.Navigation.PopModalAsync();
            return true;
        }

        static List<string> AlertButtons(AlertArguments alert)
            => new[] { alert.Accept, alert.Cancel }.Where(b => b != null).ToList();

        bool Answer(string line)
        {
            var alert = alerts[0];
            var buttons = AlertButtons(alert);
            var index = line == "1" || line == "2" ? int.Parse(line) - 1 : buttons.IndexOf(line);
            if (index < 0 || index >= buttons.Count)
                return false;
            alerts.RemoveAt(0);
            alert.SetResult(alert.Accept != null && index == 0);
            return true;
        }
    }
}
