/*
 * Each time the page appears, it fetches all stations from the REST service and lists them in
 * MainListView. A failed fetch shows the GPS/connection warning and leaves the list as it was.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using RestClient.Client;


namespace projet11.Views
{
    public partial class Gps : ContentPage
    {        public Position positionme;


        GenericRestClient<Station> rest = new GenericRestClient<Station>();

        public Gps()
        {

            InitializeComponent();



        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                List<Station> stations = await rest.GetAsync();



                MainListView.ItemsSource = stations;
            }
            catch(Exception)
            {
                await DisplayAlert("Warning","GPS,Connexion","Cancel");
            }




        }

    }
}
