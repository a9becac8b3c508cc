/*
 * Lets the user report where a bus is now. A tap shows the entry form. The post handler finds the
 * user's client id by matching the stored settings key against clients from the REST service,
 * takes a GPS fix, maps the typed bus number to a bus id and posts a Position. OnAppearing only
 * builds the coloured slogan.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using projet11.Helpers;
using Plugin.DeviceInfo;

using projet11.Views;
using RestClient.Client;


namespace projet11
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Reset to 0 at every post, then set to the ClientId of each client whose key1 equals the
        /// stored key, so the last match wins; with no match the position is posted with UserId 0.
        /// </summary>
        public int idme = 0;
        public string pointnum;

        public Plugin.Geolocator.Abstractions.Position positionme;
        GenericRestClient<Client> rest = new GenericRestClient<Client>();
        GenericRestClient<Position> restposition = new GenericRestClient<Position>();



        public MainPage()
        {
            InitializeComponent();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            var laberl = new FormattedString();
            laberl.Spans.Add(new Span { Text = " Sharing ", ForegroundColor = Color.FromHex("#cd7638"), Font = Font.SystemFontOfSize(18) });
            laberl.Spans.Add(new Span { Text = " is ", ForegroundColor = Color.FromHex("#cd7638"), Font = Font.SystemFontOfSize(18) });
            laberl.Spans.Add(new Span { Text = " Carring ", ForegroundColor = Color.FromHex("#38cd76"), Font = Font.SystemFontOfSize(32) });
            mze.FormattedText = laberl;

        }

        async void OnTapGestureRecognizerTapped(object sender, EventArgs e)
        {
            Grid3.BackgroundColor = Color.FromHex("#D3D3D3");
            grid2.BackgroundColor = Color.FromHex("#3189C8");
            grid2.Opacity = 0.9;
            Grid3.Opacity = 0.7;
            Grid3.IsVisible = true;
            grid2.IsVisible = true;

        }

        async void Post_OnClicked(object sender, EventArgs e)
        {
            var i = 0;
            idme = 0;
            var key1 = Settings.GeneralSettings;


            try
            {
                List<Client> alllist = await rest.GetAsync();

            
            
                foreach (Client item in alllist)
                {


                    if (item.key1.ToString() == key1)
                    {
                        i = i + 1;
                        idme = item.ClientId;
                    }


                }






                Position locat = new Position();

                // The form is hidden while the fix and the post run, and is shown again only for
                // an invalid number or a failure.
                grid2.IsVisible = false;
                Grid3.IsVisible = false;

                var locator = Plugin.Geolocator.CrossGeolocator.Current;
                locator.DesiredAccuracy = 30;
                var position = await locator.GetPositionAsync(100000);
                positionme = position;



                double l1 = positionme.Latitude;
                double l2 = positionme.Longitude;



                locat.UserId = idme;
                // Long receives the latitude l1 and Lat the longitude l2, and the map page reads
                // them back in the same order, so the pair stays consistent. Invariant culture
                // writes a dot separator, which that page's invariant parse expects.
                locat.Long = l1.ToString(CultureInfo.InvariantCulture);
                locat.Lat = l2.ToString(CultureInfo.InvariantCulture);

                // Time and Date get the same local timestamp; the map page pins a report only if
                // this Date falls on today.
                DateTime x = DateTime.Now;
                locat.Time = x;
                locat.Date = x;

                int b;
                // TryParse leaves b at 0 for empty or non-numeric text, which falls to the invalid
                // branch; "514" posts BusId 1 and "527" posts BusId 3.
                int.TryParse(numberbuspost.Text, out b);
                if (b == 514)
                {
                    locat.BusId = 1;
                    await restposition.PostAsync(locat);
                    numberbuspost.Placeholder = " Number of Bus";



                }
                else if (b == 527)
                {
                    locat.BusId = 3;
                    await restposition.PostAsync(locat);
                    numberbuspost.Placeholder = " Number of Bus";

                }
                else
                {
                
                    grid2.IsVisible = true;
                    Grid3.IsVisible = true;
                    numberbuspost.Placeholder = "Alert Number non Valid";
                }
                    // Runs after either branch, but not when an exception jumps to the catch, so
                    // there the typed number stays.
                    numberbuspost.Text = "";
            }
            catch(Exception)
            {
                // The GPS or the connection failed: the form comes back with the number kept.
                grid2.IsVisible = true;
                Grid3.IsVisible = true;
                await DisplayAlert("Warning","GPS,Connexion","Cancel");
            }
        }


    }
}
