/*
 * Starts the app with a new Page1 as its main page.
 */
using Xamarin.Forms;

namespace projet11
{
    public class App : Application
    {
        public App()
        {
            MainPage = new Page1();
        }
    }
}
