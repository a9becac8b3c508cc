/*
 * Runs a startup screen that identifies the device by a key kept in settings, fetches all clients
 * over REST, deducts 5 points from each client whose key matches, and registers a new client with
 * 50 points when none matches. A progress bar then advances on a timer and, once past 0.9,
 * replaces the app's main page with a tabbed navigation root. Show is started from the constructor
 * and cannot be awaited, so the page appears before the network calls finish.
 */
using Newtonsoft.Json;
using Plugin.Geolocator;
using System;
using System.Collections.Generic;
using RestClient.Client;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Xamarin.Forms.Maps;
using Plugin.Geolocator.Abstractions;
using projet11.Views;
using projet11.Helpers;
using Plugin.DeviceInfo;
namespace projet11
{
	public partial class Page1: ContentPage
	{
        /// <summary>
        /// Holds the ClientId of the last matching client, or 0 when none matched.
        /// </summary>
        public int idme;
        public string pointnum;
        public Plugin.Geolocator.Abstractions.Position positionme;
        GenericRestClient<projet11.Views.Client> rest = new GenericRestClient<projet11.Views.Client>();
        GenericRestClient<projet11.Views.Position> restposition = new GenericRestClient<projet11.Views.Position>();
        public Page1()
		{
			InitializeComponent ();
            Show();
        }
        protected async void Show()
        {
            idme = 0;
            pointnum = "";
            projet11.Views.Client c1 = new projet11.Views.Client();
            string key1 = Settings.GeneralSettings;           
            string key2 = CrossDeviceInfo.Current.Id;
            // Counts matching clients: 0 after the loop triggers registration, and -1 marks a
            // failed fetch.
            int i = 0;
            string guid = Guid.NewGuid().ToString();
            // An empty stored key means no key has been saved yet, so a new GUID is stored and
            // used as this device's key.
            if(key1 =="")
            {                             
                Settings.GeneralSettings=guid;
                key1 = guid;
            }
            try
            {
                List<projet11.Views.Client> clientlist = await rest.GetAsync();
                foreach (var it in clientlist)
                {

                    if (it.key1.ToString() == key1)
                    {                        
                        i++;
                        idme = it.ClientId;
                        pointnum = it.Point.ToString();
                        // int.Parse throws on non-numeric text, which lands in the catch and
                        // blocks registration.
                        int pminus = int.Parse(pointnum);
                        projet11.Views.Client delp= new projet11.Views.Client();
                        delp.ClientId = idme;
                        delp.key1 = it.key1;
                        delp.Key2 = it.Key2;
                        // Each match is sent back with 5 fewer points and both keys unchanged, so
                        // 50 becomes 45.
                        delp.Point = pminus-5;
                        await rest.PutAsync(idme,delp);
                        // The label gets the count read before the deduction, appended to its
                        // existing text.
                        userpoint.Text = userpoint.Text + pminus;
                    }
                }
            }
            catch(Exception e)
            {
                // The client list is unknown, so no client is posted: it could be a duplicate.
                i = -1;
                await DisplayAlert("Warning","GPS,Connexion","Cnacel");
            }

            // Only a successful fetch with no match posts a new client.
            if (i== 0)
            {
                c1.key1 = key1;
                c1.Key2 = key2;
                c1.Point = 50;
                await rest.PostAsync(c1);
            }
            // Starting from 0, the progress passes 0.9 on the tenth tick, about 2 seconds in.
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
               progress1.Progress += 0.1;
               if (progress1.Progress > 0.9)
               {
                    TabbedPage tabbedPage = new TabbedPage
                    {                      
                      BarBackgroundColor = Color.FromHex("#3189C8")
                    };
                    tabbedPage.Children.Add(new wereismybus());                    
                    tabbedPage.Children.Add(new MainPage());
                    tabbedPage.Children.Add(new Gps());                    
                    NavigationPage main = new NavigationPage(tabbedPage);
                    NavigationPage.SetHasNavigationBar(main.CurrentPage, false);
                    Application.Current.MainPage = main;
                    Navigation.PopToRootAsync();
                  // Returning false stops the timer so the page is replaced once, while true keeps
                  // it ticking.
                  return false;
               }
               return true;
            });
        }
    }
}
