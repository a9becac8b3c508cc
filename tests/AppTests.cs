using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using projet11;
using projet11.Helpers;
using projet11.Views;
using RestClient.Client;
using Xamarin.Forms;
using Map = Xamarin.Forms.Maps.Map;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs the app on the phone stand-in against a server stand-in of its own, with a new
// settings file, a GPS fix near the data file's stations Barcelone and Passage (Ariana is far) and a
// culture with a decimal comma.
public class AppTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test takes the next port: 5181, 5182 and
    /// so on. Earlier servers keep running on background threads.
    /// </summary>
    static int port = 5180;
    readonly StringWriter output = new();

    public AppTests()
    {
        var url = $"http://127.0.0.1:{++port}";
        Environment.SetEnvironmentVariable("PROJET11_API", url + "/api/");
        // GetTempFileName creates an empty file, which the settings stub reads as no keys, so the
        // app sees a first start.
        Environment.SetEnvironmentVariable("PROJET11_SETTINGS", Path.GetTempFileName());
        Environment.SetEnvironmentVariable("PROJET11_GPS", "36.8,10.18");
        Environment.SetEnvironmentVariable("Logging__LogLevel__Default", "Warning");
        CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
        // This runs the Server assembly's entry point with the address as its only argument.
        // app.Run blocks, hence the background thread.
        var server = Assembly.Load("Server").EntryPoint!;
        new Thread(() => server.Invoke(null, [new[] { url }])) { IsBackground = true }.Start();
        // This polls GET Buses up to 100 times, 100 ms apart (about 10 s). ContinueWith turns a
        // refused connection into false instead of an exception.
        for (var tries = 0; tries < 100 && !Task.Run(() => new HttpClient().GetAsync(url + "/api/Buses")).ContinueWith(t => t.IsCompletedSuccessfully).Result; tries++)
            Thread.Sleep(100);
    }

    /// <summary>
    /// Task.Run keeps the awaits off Phone's SynchronizationContext, whose queue only runs inside
    /// Until, so Result cannot wait on a continuation that is never run.
    /// </summary>
    static List<T> Rows<T>() => Task.Run(new GenericRestClient<T>().GetAsync).Result;

    Phone Start()
    {
        var phone = Phone.Start(output);
        // Until gives false, failing the test, if no work arrives for 10 s before Page1 is
        // replaced.
        Assert.True(phone.Until(() => phone.App.MainPage is NavigationPage));
        return phone;
    }

    static TabbedPage Tabs(Phone phone) => (TabbedPage)((NavigationPage)phone.App.MainPage).CurrentPage;

    [Fact]
    public void FirstStartRegistersWithFiftyPointsAndLaterStartsTakeFive()
    {
        var phone = Start();
        // A first start creates exactly one client with 50 points. Key2 is the DeviceInfo stub's
        // machine name.
        var client = Assert.Single(Rows<Client>());
        Assert.Equal(Settings.GeneralSettings, client.key1);
        Assert.Equal(Environment.MachineName, client.Key2);
        Assert.Equal(50, client.Point);
        Assert.False(NavigationPage.GetHasNavigationBar(Tabs(phone)));
        // The tab order fixes the indices the other tests use: 0 is the map, 1 the post form, 2
        // the station list.
        Assert.Equal([typeof(wereismybus), typeof(MainPage), typeof(Gps)], Tabs(phone).Children.Select(page => page.GetType()));

        // A second Start with the same settings file acts as a restart. The label shows 50 while
        // the stored row already holds 45.
        phone = Phone.Start(output);
        Assert.True(phone.Until(() => phone.App.MainPage.FindByName<Label>("userpoint").Text == "50"));
        Assert.Equal(45, Assert.Single(Rows<Client>()).Point);
    }

    [Fact]
    public void WithTheServerDownOrNoGpsFixEveryPageWarnsAndNothingCrashes()
    {
        var api = Environment.GetEnvironmentVariable("PROJET11_API");
        // Port 9 is used so that every request fails to connect.
        Environment.SetEnvironmentVariable("PROJET11_API", "http://127.0.0.1:9/api/");
        var phone = Start();
        phone.Do("tab 2");
        // This waits until the exact "Warning / GPS,Connexion" alert has been printed three times.
        Assert.True(phone.Until(() => Regex.Matches(output.ToString(), "alert: Warning / GPS,Connexion").Count == 3));

        Environment.SetEnvironmentVariable("PROJET11_API", api);
        // With no GPS fix the Geolocator stub throws TimeoutException, so the post fails even
        // though the server is back.
        Environment.SetEnvironmentVariable("PROJET11_GPS", null);
        phone.Do("tab 1");
        phone.Do("tap mze");
        phone.Do("type numberbuspost 514");
        phone.Do("click Post");
        Assert.True(phone.Until(() => Regex.Matches(output.ToString(), "alert: Warning / GPS,Connexion").Count == 4));
        var post = Tabs(phone).CurrentPage;
        // After the failed post the form stays open, keeps "514" and stores no row.
        Assert.True(post.FindByName<Grid>("Grid3").IsVisible);
        Assert.Equal("514", post.FindByName<Entry>("numberbuspost").Text);
        Assert.Empty(Rows<Position>());
        Assert.DoesNotContain("crash:", output.ToString());
    }

    [Fact]
    public void MapPinsTheNearStationsAndTappingOneShowsIt()
    {
        var phone = Start();
        var page = (wereismybus)Tabs(phone).CurrentPage;
        var map = page.FindByName<Map>("MainMap");
        // Only Barcelone and Passage lie near the fix, so exactly two pins are expected, and none
        // for Ariana.
        Assert.True(phone.Until(() => map.Pins.Count == 2));
        Assert.Equal(3, map.VisibleRegion.Radius.Kilometers);
        Assert.Equal(36.8, map.VisibleRegion.Center.Latitude);
        Assert.Equal(["StationBarcelone / Buses Liste :514527", "StationPassage / Buses Liste :514"], map.Pins.Select(pin => pin.Label + " / " + pin.Address));
        // A 0.01° step in latitude is about 0.01 × 111.2 ≈ 1.11 km, checked to two decimals.
        Assert.Equal(1.11, page.getDistanceFromLatLonInKm(36.80f, 10.18f, 36.81f, 10.18f), 2);

        phone.Do("pin 1");
        // Grid2 is hidden at once by the click handler, before any queued work runs. The alert
        // comes later.
        Assert.False(page.FindByName<Grid>("Grid2").IsVisible);
        Assert.True(phone.Until(() => output.ToString().Contains("alert: StationPassage / Buses Liste :514 [Done]")));
    }

    [Fact]
    public void MapPinsOnlyTodaysBusesNearby()
    {
        // This posts on the thread pool for the same reason as Rows. The latitude goes into Long
        // and 10.18 into Lat.
        void Report(string latitude, DateTime date) => Task.Run(() => new GenericRestClient<Position>().PostAsync(
            new Position { Long = latitude, Lat = "10.18", Date = date, BusId = 3 })).Wait();
        // Of these five reports (empty, decimal comma, today, yesterday, and 36.90, about 11 km
        // north), the test expects only one to become a pin.
        Report("", DateTime.Now);
        Report("36,81", DateTime.Now);
        Report("36.81", DateTime.Now);
        Report("36.81", DateTime.Now.AddDays(-1));
        Report("36.90", DateTime.Now);

        var phone = Start();
        var map = Tabs(phone).CurrentPage.FindByName<Map>("MainMap");
        Assert.True(phone.Until(() => map.Pins.Count == 3));
        // Until gives false after 1 s with no queued work, which shows that no fourth pin arrives.
        Assert.False(phone.Until(() => map.Pins.Count > 3, 1000));
        Assert.Equal("Bus 527", map.Pins[2].Label);
        // The address must read "0:0:" followed by a single digit.
        Assert.Matches(@"^0:0:\d$", map.Pins[2].Address);
        Assert.Equal(36.81, map.Pins[2].Position.Latitude, 4);
    }

    [Fact]
    public void PostingBus514ReportsWhereIAm()
    {
        var phone = Start();
        phone.Do("tab 1");
        phone.Do("tap mze");
        phone.Do("type numberbuspost 514");
        phone.Do("click Post");
        // Each Until step runs one queued item, then asks the server again.
        Assert.True(phone.Until(() => Rows<Position>().Count == 1));
        var position = Rows<Position>()[0];
        // Bus 514 is BusId 1. The coordinates are sent with dots despite the fr-FR culture.
        Assert.Equal((1, Rows<Client>()[0].ClientId, "36.8", "10.18"), (position.BusId, position.UserId, position.Long, position.Lat));
        // A successful post clears the entry and closes Grid3.
        Assert.True(phone.Until(() => Tabs(phone).CurrentPage.FindByName<Entry>("numberbuspost").Text == ""));
        Assert.False(Tabs(phone).CurrentPage.FindByName<Grid>("Grid3").IsVisible);
    }

    [Fact]
    public void PostTakesBus527AndRejectsAnyOtherNumber()
    {
        var phone = Start();
        phone.Do("tab 1");
        var page = Tabs(phone).CurrentPage;
        var entry = page.FindByName<Entry>("numberbuspost");
        // "12" and an empty entry are both rejected. The text is cleared, the placeholder warns
        // and Grid3 stays open.
        foreach (var text in new[] { "12", "" })
        {
            phone.Do("tap mze");
            phone.Do("type numberbuspost " + text);
            phone.Do("click Post");
            Assert.True(phone.Until(() => entry.Placeholder == "Alert Number non Valid" && entry.Text == ""));
            Assert.True(page.FindByName<Grid>("Grid3").IsVisible);
            // Resetting the placeholder makes the next pass wait for the warning to be set again.
            entry.Placeholder = null;
        }
        Assert.Empty(Rows<Position>());

        // Grid3 is still open, so no tap is needed before typing.
        phone.Do("type numberbuspost 527");
        phone.Do("click Post");
        Assert.True(phone.Until(() => Rows<Position>().Count == 1));
        // Bus 527 is stored as BusId 3.
        Assert.Equal(3, Rows<Position>()[0].BusId);
    }

    [Fact]
    public void StationsTabListsEveryStation()
    {
        var phone = Start();
        phone.Do("tab 2");
        var list = Tabs(phone).CurrentPage.FindByName<ListView>("MainListView");
        Assert.True(phone.Until(() => list.ItemsSource != null));
        // "show" renders each ListView item through its TextCell template as "- " followed by the
        // cell text.
        phone.Do("show");
        Assert.Contains("- Barcelone\n", output.ToString());
        Assert.Contains("- Passage\n", output.ToString());
        Assert.Contains("- Ariana\n", output.ToString());
    }
}
