/*
 * Shows, around the user's GPS fix, the stations and today's bus reports within 2 km. On each
 * appearance it centres the map on the fix, clears the old pins and adds one pin for each nearby
 * station whose coordinates parse, listing its buses. It then adds one pin for each report dated
 * today within 2 km, labelled with the bus and the time since the report. An exception from the
 * GPS or any REST call ends the pass with a warning, and pins added before it stay. Tapping a pin
 * hides Grid2 and shows the pin's label and address.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using RestClient.Client;
using Xamarin.Forms.Maps;

namespace projet11.Views
{
    public partial class wereismybus : ContentPage
    {
        public Plugin.Geolocator.Abstractions.Position positionme;
        /// <summary>
        /// Date of the last report that passed the distance test, and the time it was compared
        /// against.
        /// </summary>
        public DateTime dpos;
        public DateTime dnow;
        GenericRestClient<Station> rest = new GenericRestClient<Station>();
        GenericRestClient<Position> restposition = new GenericRestClient<Position>();
        GenericRestClient<Buse> restbus = new GenericRestClient<Buse>();
        public wereismybus()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Haversine formula: a is the squared half-chord, c the central angle in radians, times
        /// the 6371 km radius. Example: points 0.01° of latitude apart on one meridian give dLat ≈
        /// 0.0001745 rad, a ≈ 7.6e-9, c ≈ 0.0001745 and d ≈ 1.11 km.
        /// </summary>
        public double getDistanceFromLatLonInKm(float lat1,float lon1,float lat2,float lon2)
        {
            int R = 6371; // Radius of the earth in km
            double dLat = deg2rad(lat2-lat1);  // deg2rad below
            double dLon = deg2rad(lon2-lon1); 
            double a = 
              Math.Sin(dLat/2) * Math.Sin(dLat/2) +
              Math.Cos(deg2rad(lat1)) * Math.Cos(deg2rad(lat2)) * 
              Math.Sin(dLon/2) * Math.Sin(dLon/2)
              ; 
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1-a)); 
            double d = R * c; // Distance in km
            return d;
        }

        /// <summary>
        /// Example: 180 degrees gives π and 90 gives π/2.
        /// </summary>
        public double deg2rad(double deg)
        {
            return deg * (Math.PI/180);
        }



        protected override async void OnAppearing()

        {

            base.OnAppearing();

            MainMap.IsShowingUser = true;

            try
            {
                var locator = Plugin.Geolocator.CrossGeolocator.Current;
                locator.DesiredAccuracy = 30;

                var position = await locator.GetPositionAsync(100000);
                positionme = position;
                double l1 = positionme.Latitude;
                double l2 = positionme.Longitude;

                // The 3 km radius is wider than the 2 km cut below, so every pin fits in the first
                // view.
                MainMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Xamarin.Forms.Maps.Position(l1, l2), Distance.FromKilometers(3)));

                // Stations are fetched after the fix, so a GPS failure skips the fetch and leaves
                // the old pins on the map.
                List<Station> stations = await rest.GetAsync();
                // The pins of an earlier appearance go, so none is doubled and no old report stays.
                MainMap.Pins.Clear();

            
                foreach (Station item in stations)
                {
                
                    // A station whose coordinates are not numbers in the invariant format is skipped.
                    if (!float.TryParse(item.Long, NumberStyles.Float, CultureInfo.InvariantCulture, out float lat) ||
                        !float.TryParse(item.Lat, NumberStyles.Float, CultureInfo.InvariantCulture, out float lon))
                        continue;
                    // The fix goes through a current-culture string to become a float for the
                    // distance method; ToString and Parse use the same culture.
                    float mylat= float.Parse(l1.ToString());
                    float mylon = float.Parse(l2.ToString());
                
                    // lat comes from the station's Long field and lon from Lat, the same order the
                    // report page writes.
                    var dist = getDistanceFromLatLonInKm(lat, lon, mylat, mylon);
                    // Example: 0.01° of latitude away (≈1.11 km) gets a pin; 0.02° (≈2.22 km) does
                    // not.
                    if (dist < 2)
                    {
   
                        var s = item.Buses;
                        // Designations are joined with no separator, so buses "514" and "527" give
                        // "514527".
                        var stb = "";
                        foreach (Buse element in s)
                        {
                            stb = stb + element.Desig ;
                        }                                       
                        var pin = new Pin()
                        {
                            Position = new Xamarin.Forms.Maps.Position(lat, lon),
                            Label = "Station"+item.Desig,
                            Address = "Buses Liste :"+stb
                        };
                        pin.Clicked += Pin_Clicked;
                        MainMap.Pins.Add(pin);

                    }
                }
                // These fetches run after the station pins are added, so if one fails those pins
                // stay.
                List<Position> positions = await restposition.GetAsync();
                List<Buse> buses = await restbus.GetAsync();
                // Declared outside the loop: a report whose BusId matches no bus keeps the
                // previous report's designation, or "" for the first.
                string stbb = "";
                foreach (Position itemm in positions)
                {
                    foreach (Buse item2 in buses)
                    {   if(item2.BusId==itemm.BusId)
                        {
                            stbb = item2.Desig.ToString();
                        }                
                
                 
                    }             
             
                
                    {   if (!float.TryParse(itemm.Long, NumberStyles.Float, CultureInfo.InvariantCulture, out float lat) ||
                            !float.TryParse(itemm.Lat, NumberStyles.Float, CultureInfo.InvariantCulture, out float lon))
                            continue;
                        float mylat = float.Parse(l1.ToString());
                        float mylon = float.Parse(l2.ToString());

                        var dist = getDistanceFromLatLonInKm(lat, lon, mylat, mylon);
                        if (dist < 2)
                        {

                            // Only reports whose Date falls on today's local date are pinned; dpos
                            // and dnow keep the last compared pair.
                            dpos = itemm.Date;
                            dnow = DateTime.Now;
                            if ((dpos.Date == dnow.Date))
                            {

                                var pin = new Pin()
                                {
                                    Position = new Xamarin.Forms.Maps.Position(lat, lon),

                                    Label = "Bus " + stbb,
                                    Address = (dnow - dpos).ToString(@"h\:m\:s")

                                };
                                pin.Clicked += Pin_Clicked;
                                MainMap.Pins.Add(pin);

                            }

                        }
                    }

                }
            }
            catch(Exception)
            {
                await DisplayAlert("Warning","GPS,Connexion","Cancel");
            }
               
           
           
        }

        /// <summary>
        /// DisplayAlert is not awaited, so the handler returns at once; if sender is not a Pin, the
        /// alert shows a null title and message.
        /// </summary>
        void Pin_Clicked(object sender, EventArgs eventArgs)
        {
            var HotSpot = sender as Pin;

            //display the data for the hot spot
            Grid2.IsVisible = false;
            DisplayAlert(HotSpot?.Label, HotSpot?.Address, "Done");
        }
        /// <summary>
        /// Does nothing; the tap leaves the page unchanged.
        /// </summary>
        async void OnTapGestureRecognizerTapped(object sender, EventArgs e)
        {
        }

    }
}
