// Stand-in for the phone that hosts the app: it gives Xamarin.Forms what a platform gives, starts App,
// runs its handlers, timers and the typed commands in order on one main thread, prints and answers its
// alerts and draws its pages as text. Commands, one a line: show, tab N, type NAME TEXT, tap NAME,
// click TEXT, pin N, quit.
using System.Collections.Concurrent;
using System.Reflection;
using projet11;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;

public class Phone : SynchronizationContext, IPlatformServices, ISystemResourcesProvider
{
    static readonly object alerts = new();
    readonly BlockingCollection<Action> queue = new();
    readonly TextWriter output;
    bool quit;

    Phone(TextWriter output) => this.output = output;

    public App App { get; private set; } = null!;

    public static void Main()
    {
        var phone = Start(Console.Out);
        new Thread(() =>
        {
            while (Console.ReadLine() is { } line) phone.Post(_ => phone.Do(line), null);
            phone.Post(_ => phone.quit = true, null);
        }) { IsBackground = true }.Start();
        phone.Until(() => phone.quit, int.MaxValue);
    }

    public static Phone Start(TextWriter output)
    {
        var phone = new Phone(output);
        Device.PlatformServices = phone;
        DependencyService.RegisterSingleton<ISystemResourcesProvider>(phone);
        MessagingCenter.Unsubscribe<Page, AlertArguments>(alerts, Page.AlertSignalName);
        MessagingCenter.Subscribe<Page, AlertArguments>(alerts, Page.AlertSignalName, (page, alert) =>
        {
            output.WriteLine($"alert: {alert.Title} / {alert.Message} [{alert.Cancel}]");
            // Every alert is answered at once with false, the Cancel result, and printed. A real
            // platform shows a dialog and waits for the user's choice.
            alert.SetResult(false);
        });
        SetSynchronizationContext(phone);
        phone.App = new App();
        phone.App.PropertyChanged += (_, e) => { if (e.PropertyName == "MainPage") phone.Appear(phone.App.MainPage); };
        phone.Appear(phone.App.MainPage);
        return phone;
    }

    /// <summary>Runs the main thread's work until done is true, or false when nothing comes for ms.</summary>
    public bool Until(Func<bool> done, int ms = 10000)
    {
        SetSynchronizationContext(this);
        while (!done())
        {
            if (!queue.TryTake(out var work, ms)) return false;
            try { work(); }
            catch (Exception e) { output.WriteLine("crash: " + e.Message); }
        }
        return true;
    }

    public void Do(string line)
    {
        var words = line.Split(' ', 3);
        var page = Leaf(App.MainPage);
        switch (words[0])
        {
            case "show": Draw(App.MainPage, ""); break;
            case "tab":
                var tabs = (TabbedPage)page.Parent;
                page.SendDisappearing();
                tabs.CurrentPage = tabs.Children[int.Parse(words[1])];
                Appear(tabs.CurrentPage);
                break;
            case "type": page.FindByName<Entry>(words[1]).Text = words.ElementAtOrDefault(2); break;
            case "tap":
                var view = page.FindByName<View>(words[1]);
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>()) tap.SendTapped(view);
                break;
            case "click": All(page).OfType<Button>().First(b => b.Text == line[6..]).SendClicked(); break;
            case "pin": All(page).OfType<Map>().First().Pins[int.Parse(words[1])].SendClicked(); break;
            case "quit": quit = true; break;
            default: output.WriteLine("commands: show, tab N, type NAME TEXT, tap NAME, click TEXT, pin N, quit"); break;
        }
    }

    void Appear(Page page)
    {
        foreach (var element in All(page).OfType<VisualElement>()) element.IsPlatformEnabled = true;
        page.SendAppearing();
    }

    static Page Leaf(Page page) => page is IPageContainer<Page> container ? Leaf(container.CurrentPage) : page;

    static IEnumerable<Element> All(Element element)
        => new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(All));

    void Draw(Element element, string indent)
    {
        if (element is VisualElement { IsVisible: false }) return;
        var text = element switch
        {
            TabbedPage tabs => string.Join(" | ", tabs.Children.Select((tab, i) => (tab == tabs.CurrentPage ? "*" : "") + i + " " + tab.Title)),
            Label label => label.FormattedText?.ToString() ?? label.Text,
            Entry entry => $"entry [{entry.Text}] ({entry.Placeholder})",
            Button button => $"<{button.Text}>",
            ProgressBar progress => $"progress {progress.Progress:0.0}",
            ListView list => string.Join("\n" + indent, list.ItemsSource?.Cast<object>().Select(item =>
            {
                var cell = (TextCell)list.ItemTemplate.CreateContent();
                cell.BindingContext = item;
                return "- " + cell.Text;
            }) ?? []),
            Map map => $"map {map.VisibleRegion?.Radius.Kilometers} km around {map.VisibleRegion?.Center.Latitude},{map.VisibleRegion?.Center.Longitude}"
                + string.Concat(map.Pins.Select((pin, i) => $"\n{indent}pin {i}: {pin.Label} / {pin.Address}")),
            _ => null
        };
        if (text != null) output.WriteLine(indent + text);
        var children = element is IPageContainer<Page> container ? [container.CurrentPage] : ((IElementController)element).LogicalChildren;
        foreach (var child in children) Draw(child, indent + "  ");
    }

    public override void Post(SendOrPostCallback callback, object? state) => queue.Add(() => callback(state));
    /// <summary>
    /// This always reports that the caller is on the main thread, where a platform checks the
    /// calling thread.
    /// </summary>
    public bool IsInvokeRequired => false;
    public void BeginInvokeOnMainThread(Action action) => queue.Add(action);
    public async void StartTimer(TimeSpan interval, Func<bool> callback)
    {
        do await Task.Delay(interval); while (callback());
    }
    public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
    public string RuntimePlatform => "Phone";
    public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
    /// <summary>
    /// Every named size gives 14, whatever the size or element type, unlike a platform, which gives
    /// a size for each NamedSize.
    /// </summary>
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
    public Color GetNamedColor(string name) => Color.Default;
    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new();
    public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    /// <summary>
    /// Tickers, hashing, streams, isolated storage and opening links throw NotSupportedException
    /// here, where a platform implements them.
    /// </summary>
    public Ticker CreateTicker() => throw new NotSupportedException();
    public string GetHash(string input) => throw new NotSupportedException();
    public string GetMD5Hash(string input) => throw new NotSupportedException();
    public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
    public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
    public void OpenUriAction(Uri uri) => throw new NotSupportedException();
    public void QuitApplication() => quit = true;
}
